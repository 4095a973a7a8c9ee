/*
 * Opens Windows settings pages chosen by the clicked icon's Tag, reading the program path and its
 * arguments from the language file. Further launches are blocked until the started process exits.
 * The flag reset and the WindowChanged event follow the same pattern as DisplayClient, with a
 * static flag of its own.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using iDisplayCommon;

namespace Launcher
{
    /// <summary>
    /// PCClient.xaml の相互作用ロジック
    /// Windows の設定を開きます。プログラムと引数は言語ファイルの App.IsIniProcSectionName
    /// セクションの "(Tag)Proc" と "(Tag)Arg" です。
    /// </summary>
    public sealed partial class PCClient : UserControl
    {
        internal static readonly RoutedEvent WindowChangedEvent =
            EventManager.RegisterRoutedEvent(
            "WindowChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(PCClient));

        internal event RoutedEventHandler WindowChanged
        {
            add { this.AddHandler(WindowChangedEvent, value); }
            remove { this.RemoveHandler(WindowChangedEvent, value); }
        }

        /// <summary>
        /// Static and shared by all PCClient instances, independent of DisplayClient's flag.
        /// </summary>
        private static bool windowChanged = false;

        /// <summary>
        /// ここから起動したプログラムが動いている間 true になります。
        /// </summary>
        internal static bool IsWindowChanged
        {
            get { return windowChanged; }
        }

        public PCClient()
        {
            InitializeComponent();
        }

        internal void Initialize()
        {
            lblTitle.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "PCTitle", App.IsLangFilePath, lblTitle.Content.ToString());
            iconDisplay.SetItem("Display", "Display");
            iconTabletPC.SetItem("TabletPC", "Tablet PC");
            // Tablet PC の設定は Windows 7 以降のみ
            iconTabletPC.Visibility = App.IsTabletPCEn ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Icon_IconClicked(object sender, RoutedEventArgs e)
        {
            if (windowChanged)
            {
                return;
            }
            // For Tag "Display" the keys read are "DisplayProc" and "DisplayArg".
            string key = (string)((UCIcon)sender).Tag;
            // Environment variables in the stored path, such as %SystemRoot%, are expanded; a
            // missing key gives an empty path.
            string filePath = Environment.ExpandEnvironmentVariables(
                AppCommon.GetLocalizeString(App.IsIniProcSectionName, key + "Proc", App.IsLangFilePath, String.Empty));
            Process process = App.StartProcess(filePath,
                AppCommon.GetLocalizeString(App.IsIniProcSectionName, key + "Arg", App.IsLangFilePath, String.Empty));
            // A null process leaves the flag false, so the next click can try again.
            if (process == null)
            {
                return;
            }
            // Required for Exited to be raised.
            process.EnableRaisingEvents = true;
            // Exited arrives off the UI thread, so the reset is queued on the Dispatcher.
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
