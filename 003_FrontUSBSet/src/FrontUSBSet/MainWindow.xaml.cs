/*
 * A WPF settings window whose OK and Apply buttons pass the settings to client.OnApply. The title
 * and button captions come from an INI language file. On load it saves every monitor into static
 * fields and moves the window onto the monitor numbered by App.IsDeskTopNum, using a minimize,
 * move and timer-restore sequence. Setting_Changed turns Apply on or off from client.IsChanged. It
 * subscribes to the static DisplaySettingsChanged event and closes itself when the display setup
 * changes; it also unsubscribes when closing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;


namespace FrontUSBSet
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        #region Public Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            InitializeString();
            // Apply stays disabled until Setting_Changed sees client.IsChanged become true.
            applyBtn.IsEnabled = false;

            // フルスクリーン設定
            if (App.IsFullScreen == true)
            {
                // WPF allows AllowsTransparency only with WindowStyle.None and only before the
                // window is shown, so these are set together here in the constructor.
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
                this.AllowsTransparency = true;
                // An alpha of 0x81 (129 of 255) gives a partly see-through black backdrop behind
                // the maximized content.
                this.Background = new SolidColorBrush(Color.FromArgb(0x81, 0, 0, 0));
            }
        }

        #endregion // Public Constructor

        #region Private Methods
        /// <summary>
        /// 言語設定適用関数
        /// </summary>
        private void InitializeString()
        {
            // Each caption falls back to the text already set in XAML when the key is missing or
            // empty in the language file.
            this.Title = iDisplayCommon.AppCommon.GetLocalizeString(App.IsIniSectionName, "Title", App.IsLangFilePath, this.Title);
            this.okBtn.Content = iDisplayCommon.AppCommon.GetLocalizeString(App.IsIniSectionName, "OK", App.IsLangFilePath, this.okBtn.Content.ToString());
            this.cancelBtn.Content = iDisplayCommon.AppCommon.GetLocalizeString(App.IsIniSectionName, "Cancel", App.IsLangFilePath, this.cancelBtn.Content.ToString());
            this.applyBtn.Content = iDisplayCommon.AppCommon.GetLocalizeString(App.IsIniSectionName, "Apply", App.IsLangFilePath, this.applyBtn.Content.ToString());
        }

        /// <summary>
        /// ウィンドウロード時の処理
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            client.Initialize(); //初期化を行う

            // ディスプレイ情報取得
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                // Screens keep the order of Screen.AllScreens, so desktop number n is later read
                // from index n - 1.
                strScreen[nDispNum] = screen;
                nDispNum++;
            }

            // ウィンドウ表示
            // ウィンドウの位置得決定
            Change_Screen(App.IsDeskTopNum);


            // ディスプレイ設定
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            // このwindowを最前面にもってくる
            iDisplayCommon.NativeMethods.SetWindowPos(Process.GetCurrentProcess().MainWindowHandle, new IntPtr(-1), (int)this.Left, (int)this.Top, (int)this.Width, (int)this.Height, 0x0040);
        }

        /// <summary>
        /// ウィンドウを閉じようとした時の処理
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The static event must not keep the closed window.
            SystemEvents.DisplaySettingsChanged -= new EventHandler(this.SystemEvents_DisplaySettingsChanged);
        }

        /// <summary>
        /// OKボタン押下時の処理
        /// </summary>
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Apply, OK applies and then closes; Cancel closes without calling OnApply.
            client.OnApply();
            this.Close();
        }

        /// <summary>
        /// Cancelボタン押下時の処理
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Applyボタン押下時の処理
        /// </summary>
        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            client.OnApply();
        }

        /// <summary>
        /// 設定内容に変更があった時に発生する処理
        /// </summary>
        private void Setting_Changed(object sender, RoutedEventArgs e)
        {
            // The button state is worked out again on every change, so Apply turns off again when
            // client.IsChanged goes back to false.
            if (client.IsChanged == true)
            {
                applyBtn.IsEnabled = true; //Applyを有効化
            }
            else
            {
                applyBtn.IsEnabled = false; //Applyを無効化
            }
        }

        /// <summary>
        /// ディスプレイ情報取得関数
        /// </summary>
        private void Change_Screen(byte cScreenNum)
        {
            // The window is minimized before it is moved, and the timer restores it (maximized
            // in full screen) after the move, so the maximize lands on the target monitor instead
            // of the old one.
            this.WindowState = System.Windows.WindowState.Minimized;      //一度最小化してもとにもどす。

            // Because cScreenNum is a byte it is never negative. For example, with 2 screens: 0 or
            // 3 selects the primary screen, and 2 selects strScreen[1].
            if (cScreenNum == 0 || nDispNum < cScreenNum)
            {
                //デスクトップ番号が0、又はデスクトップ番号がみつからなかった場合はプライマリーの表示する。
                this.Left = System.Windows.Forms.Screen.PrimaryScreen.Bounds.X;
                this.Top = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y;
            }
            else
            {
                //デスクトップ番号から取得
                this.Left = strScreen[cScreenNum - 1].Bounds.X;
                this.Top = strScreen[cScreenNum - 1].Bounds.Y;
            }

            // The timer and its Tick handler are created once and reused, so repeated calls do not
            // stack up handlers.
            if (ScreenChangeTimer == null)
            {
                ScreenChangeTimer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
                ScreenChangeTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            }

            // The restore runs on a later dispatcher tick about 10 ms away, after the new Left and
            // Top are set.
            ScreenChangeTimer.Interval = TimeSpan.FromMilliseconds(10);
            ScreenChangeTimer.Start();
        }

        /// <summary>
        /// 強制的に画面をモニター全体に表示
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Full-screen mode maximizes on the monitor the window now sits on; otherwise the
            // window goes back to normal size at the new position.
            if (App.IsFullScreen == true)
                this.WindowState = System.Windows.WindowState.Maximized;    //表示位置を変更した後にフルスクリーンにする
            else
                this.WindowState = System.Windows.WindowState.Normal;

            // Stopping here makes the timer fire only once for each Change_Screen call.
            if (ScreenChangeTimer != null)
                ScreenChangeTimer.Stop();               //タイマー終了
        }

        /// <summary>
        /// Window_Loaded後にDisplayの情報が変更された時に発生する処理
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // The saved screen list and position are not rebuilt; the window just closes. Removing
            // the handler twice (here and in Window_Closing) is harmless, because removing a
            // delegate that is not subscribed does nothing.
            SystemEvents.DisplaySettingsChanged -= new EventHandler(this.SystemEvents_DisplaySettingsChanged);
            this.Close();
        }

        #endregion // Private Methods

        #region Private Vaiable

        private DispatcherTimer ScreenChangeTimer = null;            //表示位置変更後の最大化用タイマー

        #endregion Private Vaiable

        /// <summary>
        /// These fields are static, so they are shared by all MainWindow instances. The array has 8
        /// slots, and nDispNum counts the filled ones; Change_Screen compares the desktop number
        /// against that count.
        /// </summary>
        private static System.Windows.Forms.Screen[] strScreen = new System.Windows.Forms.Screen[8];         //ディスプレイデータ格納用
        private static int nDispNum = 0;                                 //ディスプレイの数を数えて格納
    }
}
