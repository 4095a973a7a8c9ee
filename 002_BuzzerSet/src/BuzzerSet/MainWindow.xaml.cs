/*
 * Hosts the settings window. It localizes its captions, shows the client control, and moves itself
 * to the display chosen by App.IsDeskTopNum once it has loaded. Window_Loaded records the screens,
 * calls Change_Screen, initializes the client and subscribes to display setting changes.
 * Change_Screen minimizes the window and starts a short timer whose tick restores it, maximized in
 * full-screen mode. OK applies the client's settings and closes, Apply applies without closing,
 * and Cancel closes without applying. A display settings change closes the window, and both that
 * handler and Window_Closing remove the static subscription.
 */
namespace BuzzerSet {
    using System;
    using System.Windows;
    using System.Windows.Threading;
    using Microsoft.Win32;
    using System.Diagnostics;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Forms;

    using iDisplayCommon;

    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class MainWindow : Window {
        /// <summary>
        /// Shared by every instance and filled in Window_Loaded. Slot i holds AllScreens[i], so
        /// display number n maps to slot n-1.
        /// </summary>
        private static Screen[] strScreen = new Screen[8];
        /// <summary>
        /// Count of slots filled in strScreen. Change_Screen falls back to the primary screen for
        /// display numbers above it.
        /// </summary>
        private static int dispNum = 0;
        /// <summary>
        /// Created on the first Change_Screen call and reused on later calls.
        /// </summary>
        private DispatcherTimer screenChangeTimer = null;

        public MainWindow() {
            this.InitializeComponent();
            this.InitializeString();
            // Stays disabled until Setting_Changed sees unapplied changes in the client.
            this.applyBtn.IsEnabled = false;
            if (App.IsFullScreen) {
                // WPF rejects AllowsTransparency unless WindowStyle is None, so the style is set
                // first, and both must be set before the window is shown. The background is black
                // at alpha 129 of 255, about half see-through.
                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Maximized;
                AllowsTransparency = true;
                Background = new SolidColorBrush(Color.FromArgb(129, 0, 0, 0));
            }
        }


        #region 内部メソッド

        /// <summary>
        /// ローカライズされた文字列をセットする
        /// </summary>
        private void InitializeString() {
            // Each caption is looked up under its key in the language file section, and the value
            // from the XAML is the fallback when the key is missing or empty.
            Title = AppCommon.GetLocalizeString(App.IsIniSectionName, "Title", App.IsLangFilePath, Title);
            okBtn.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "OK", App.IsLangFilePath, okBtn.Content.ToString());
            cancelBtn.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "Cancel", App.IsLangFilePath, cancelBtn.Content.ToString());
            applyBtn.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "Apply", App.IsLangFilePath, applyBtn.Content.ToString());
        }

        #endregion

        #region 外部イベントハンドラ

        /// <summary>
        /// ロード完了後の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++) {
                strScreen[dispNum] = System.Windows.Forms.Screen.AllScreens[i];
                dispNum++;
            }
            // Runs after the screens are recorded, because Change_Screen uses dispNum and
            // strScreen to pick the target.
            Change_Screen(App.IsDeskTopNum);
            this.client.Initialize();
            // Subscribed only after loading, and removed again in Window_Closing.
            SystemEvents.DisplaySettingsChanged += new EventHandler(this.SystemEvents_DisplaySettingsChanged);
               // AlwaysTOPで表示
            NativeMethods.SetWindowPos(Process.GetCurrentProcess().MainWindowHandle, new IntPtr(-1), (int)Left, (int)Top, (int)Width, (int)Height, 0x0040);
        }

        /// <summary>
        /// 終了前処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // The static event must not keep the closed window.
            SystemEvents.DisplaySettingsChanged -= new EventHandler(this.SystemEvents_DisplaySettingsChanged);
        }

        /// <summary>
        /// OKボタンのハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkBtn_Click(object sender, RoutedEventArgs e) {
            // Applies before closing, since closing alone, as Cancel does, leaves the client's
            // changes unapplied.
            client.OnApply();
            this.Close();
        }

        /// <summary>
        /// Cancelボタンのハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelBtn_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Applyボタンのハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ApplyBtn_Click(object sender, RoutedEventArgs e) {
            client.OnApply();
        }

        /// <summary>
        /// View設定の変更時に呼ばれる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Setting_Changed(object sender, RoutedEventArgs e) {
            // Mirrors client.IsChanged, so Apply is enabled only while there is something to
            // apply.
            if (client.IsChanged) {
                applyBtn.IsEnabled = true;
            }
            else {
                applyBtn.IsEnabled = false;
            }

        }

        /// <summary>
        /// 表示をプライマリまたはセカンダリディスプレイに移動する
        /// </summary>
        /// <param name="screenNum">表示先ディスプレイ番号（0の場合はプライマリ）</param>
        private void Change_Screen(byte screenNum) {
            // The window is minimized while it moves. The timer tick restores it, maximized when
            // the app runs full screen.
            WindowState = WindowState.Minimized;

            // Display numbers start at 1, and 0 or a number above the recorded count selects the
            // primary screen. With two screens, 2 selects strScreen[1] and 3 falls back to the
            // primary. Only the top-left corner is moved, and the size is left as it is.
            if (screenNum == 0 || dispNum < screenNum) {
                this.Left = System.Windows.Forms.Screen.PrimaryScreen.Bounds.X;
                this.Top = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y;
            }
            else {
                this.Left = strScreen[screenNum - 1].Bounds.X;
                this.Top = strScreen[screenNum - 1].Bounds.Y;
            }
            if (this.screenChangeTimer == null) {
                // ウィンドウの初期化目的（ディスプレイ移動時に解像度が異なるとスケールが過剰になり真っ黒になる現象の回避のため）
                this.screenChangeTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
                this.screenChangeTimer.Tick += new EventHandler(this.DispatcherTimer_Tick);
            }
            // The 10 ms interval lets the move take effect before the tick restores the window,
            // and a repeat call restarts the same timer.
            this.screenChangeTimer.Interval = TimeSpan.FromMilliseconds(10);
            this.screenChangeTimer.Start();
        }

        /// <summary>
        /// タイマーにより、指定の時間経過後に呼ばれる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DispatcherTimer_Tick(object sender, EventArgs e) {
            // BuzzerSetはMainWindowの一つのみ想定
            if (App.IsFullScreen) {
                WindowState = WindowState.Maximized;
            }
            else {
                WindowState = WindowState.Normal;
            }
            if (this.screenChangeTimer != null) {
                // Stopping here makes the timer fire once per Change_Screen call.
                this.screenChangeTimer.Stop();
            }
        }

        /// <summary>
        /// ディスプレイ設定の変更時に呼ばれる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e) {
            // テンポラリの初期化目的
            SystemEvents.DisplaySettingsChanged -= new EventHandler(this.SystemEvents_DisplaySettingsChanged);
            // The handler removes itself before closing. Window_Closing then removes it again,
            // which has no effect on a delegate that is already gone.
            this.Close();
        }
        #endregion
    }
}
