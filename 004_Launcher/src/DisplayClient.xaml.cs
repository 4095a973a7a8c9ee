/*
 * Launches a display settings tool named by the clicked icon's Tag, passing it the current device
 * index, and blocks further launches until that process exits. Exit is detected through
 * Process.Exited and marshalled back to the UI thread. There the static flag is reset and
 * WindowChanged bubbles up to the host.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using iDisplayCommon;

namespace Launcher
{
    /// <summary>
    /// DisplayClient.xaml の相互作用ロジック
    /// 表示器の設定ツール(Tag の exe)を iLauncher と同じフォルダから起動します。
    /// </summary>
    public sealed partial class DisplayClient : UserControl
    {
        internal static readonly RoutedEvent WindowChangedEvent =
            EventManager.RegisterRoutedEvent(
            "WindowChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(DisplayClient));

        internal event RoutedEventHandler WindowChanged
        {
            add { this.AddHandler(WindowChangedEvent, value); }
            remove { this.RemoveHandler(WindowChangedEvent, value); }
        }

        /// <summary>
        /// Static, so it is shared by every DisplayClient but kept separate from PCClient's flag.
        /// </summary>
        private static bool windowChanged = false;

        /// <summary>
        /// ここから起動したプログラムが動いている間 true になります。
        /// </summary>
        internal static bool IsWindowChanged
        {
            get { return windowChanged; }
        }

        public DisplayClient()
        {
            InitializeComponent();
        }

        internal void Initialize()
        {
            lblTitle.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "DisplayTitle", App.IsLangFilePath, lblTitle.Content.ToString());
            iconBrightness.SetItem("Brightness", "Brightness");
            iconBuzzer.SetItem("Buzzer", "Buzzer");
            iconFrontUSB.SetItem("FrontUSB", "Front USB");
            iconLauncherSet.SetItem("LauncherSet", "Display Setting");
        }

        /// <summary>
        /// 起動したプログラムが終わるまでは次のクリックを受け付けません。
        /// </summary>
        private void Icon_IconClicked(object sender, RoutedEventArgs e)
        {
            if (windowChanged)
            {
                return;
            }
            // Index 2 gives the argument " 2"; a tool such as BuzzerSet then reads '2' as the
            // first character of its first argument.
            Process process = App.StartProcess(AppCommon.GetFullPath(@".\" + ((UCIcon)sender).Tag), string.Format(" {0}", App.IsCmdIndex));
            if (process == null)
            {
                return;
            }
            // Without this, Exited is never raised.
            process.EnableRaisingEvents = true;
            // Exited fires off the UI thread, so the reset is queued on the Dispatcher before the
            // routed event is raised.
            process.Exited += (s, args) => Dispatcher.BeginInvoke(new Action(() => SetWindowChanged(false)));
            SetWindowChanged(true);
        }

        private void SetWindowChanged(bool flag)
        {
            windowChanged = flag;
            this.RaiseEvent(new RoutedEventArgs(WindowChangedEvent));
        }
    }
}
