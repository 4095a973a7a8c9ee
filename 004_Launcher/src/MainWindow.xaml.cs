/*
 * Keeps the launcher window sized to the working area of a chosen monitor, shows a firmware
 * version label and sits in the tray, and runs a two-stage display reset. Window_Loaded records
 * the screens, hooks WndProc and creates the timers; window message 1025 moves the window and
 * message 1026 marks a display index in ucDisplayResetID. A display-settings change or Exit with
 * any index marked starts DisplayRestart_Tick, which resets the marked displays and waits until
 * the iTpcCtrlGetNum count changes or 20 s pass. It then hands over to ServiceRestart_Tick, which
 * polls until the count equals its pre-reset value or 20 s pass, calls TouchServiceControl, and
 * restarts or shuts down the application.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Launcher
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class MainWindow : System.Windows.Window
    {
        private const int WM_WINDOWPOSCHANGED = 0x0047;

        /// <summary>
        /// Twenty seconds, in milliseconds, is the limit used by both restart stages, each timed
        /// from its own starting tick.
        /// </summary>
        private const int SERVICE_RESTART_TIMEOUT = 20 * 1000;

        /// <summary>
        /// Filled in Window_Loaded in Screen.AllScreens order; Change_Screen maps a 1-based display
        /// number n to element n-1.
        /// </summary>
        private static System.Windows.Forms.Screen[] strScreen = new System.Windows.Forms.Screen[8];

        /// <summary>
        /// Number of filled strScreen entries; Change_Screen sends any requested number above it to
        /// the primary screen.
        /// </summary>
        private static int nDispNum = 0;

        /// <summary>
        /// iTpcCtrlGetNum value taken at the start of DisplayRestart_Tick; both restart stages
        /// compare the live count against it.
        /// </summary>
        private static int nTpcNum = 0;
        /// <summary>
        /// Start tick of the ServiceRestart_Tick timeout, set when that stage is scheduled and
        /// masked to non-negative like every other tick reading here.
        /// </summary>
        private static int gstart_tick = 0;

        private System.Windows.Threading.DispatcherTimer ScreenChangeTimer;
        private System.Windows.Threading.DispatcherTimer ConfirmScreenTimer;
        private System.Windows.Threading.DispatcherTimer DisplayRestartTimer;
        private System.Windows.Threading.DispatcherTimer ServiceRestartTimer;

        private Boolean WindowHide = false;

        /// <summary>
        /// Set by Exit while a display reset is pending: ServiceRestart_Tick then shuts down
        /// instead of restarting the launcher.
        /// </summary>
        private bool exitAfterReset = false;

        /// <summary>
        /// One flag per display index 0 to 7, set by message 1026 and cleared by
        /// DisplayRestart_Tick once that display has been reset.
        /// </summary>
        private bool[] ucDisplayResetID = new bool[8];

        private System.Windows.Forms.NotifyIcon _notifyIcon = null;


        public MainWindow()
        {
            InitializeComponent();

            //ローカライズ適用
            InitializeString();

            // タスクトレイのアイコン(左クリックで復帰、メニューの Exit で終了)
            _notifyIcon = new System.Windows.Forms.NotifyIcon();
            _notifyIcon.Icon = System.Drawing.SystemIcons.Application;
            _notifyIcon.Text = Title;
            _notifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            // The menu text reuses the localized Exit button content, so InitializeString must run
            // before this line.
            _notifyIcon.ContextMenuStrip.Items.Add(exitBtn.Content.ToString(), null, exitItem_Click);
            _notifyIcon.MouseClick += _notifyIcon_MouseClick;
            _notifyIcon.Visible = true;

            //リソース（スタイル）の適用
            App.SetResources(Resources);

            //全画面表示
            if (App.IsFullScreen)
            {
                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Normal;
                Change_Screen(App.IsDeskTopNum);
                Topmost = false;

                // 背景色
                AllowsTransparency = true;
                // Alpha 0x81 gives a semi-transparent black; WPF needs AllowsTransparency with
                // WindowStyle.None, and both are set before the window is shown.
                Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x81, 0x00, 0x00, 0x00));
            }
        }

        private void exitItem_Click(Object sender, System.EventArgs e)
        {
            try
            {
                _notifyIcon?.Dispose();
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ex.InnerException?.Message.ToString();
                ex.Message.ToString();
            }
        }

        private void _notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // 左クリックで「Windowの表示、復帰」
            try
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    //Window表示、タスクバーに戻す
                    this.Visibility = Visibility.Visible;
                    WindowState = WindowState.Normal;
                    Change_Screen(App.IsDeskTopNum);
                    // Setting Topmost to true and then false raises the window without leaving it
                    // topmost.
                    Topmost = true;
                    Topmost = false;

                    // Firm版数表示処理追加                
                    if (App.DispApiInit_s())
                    {
                        IntPtr strVerEx = IntPtr.Zero;
                        strVerEx = Marshal.AllocHGlobal(16);

                        if (DispApiCommon.NativeMethods.DispGetVersionEx(App.IsCmdIndex, strVerEx))
                        {
                            String strVer = "";
                            // Only the first four characters of the ANSI string from the API are
                            // shown, so a value beginning "1234" shows "Firm V.1234".
                            strVer = Marshal.PtrToStringAnsi(strVerEx).Substring(0, 4);

                            lblFirmver.Content = "Firm V." + strVer;
                        }
                        Marshal.FreeHGlobal(strVerEx);

                        // Every display API use here is bracketed by DispApiInit_s and
                        // DispApiDestroy_s; Change_Screen and DisplayRestart_Tick follow the same
                        // pattern.
                        App.DispApiDestroy_s();
                    }
                }
            }
            catch (Exception ex)
            {
                ex.InnerException?.Message.ToString();
                ex.Message.ToString();
            }
        }

        internal static int IsDispNum { get { return nDispNum; } }

        internal static System.Windows.Forms.Screen[] IsStrScreen { get { return strScreen; } }

        private void InitializeString()
        {
            // Each localized text falls back to the current XAML text when the language file has
            // no value.
            Title = iDisplayCommon.AppCommon.GetLocalizeString(
                App.IsIniSectionName, "Title", App.IsLangFilePath, Title);

            exitBtn.Content = iDisplayCommon.AppCommon.GetLocalizeString(
                App.IsIniSectionName, "Exit", App.IsLangFilePath, exitBtn.Content.ToString());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            displayclient.Initialize();
            pcclient.Initialize();

            for (int i = 0; i < 8; i++)
            {
                ucDisplayResetID[i] = false;
            }

            //モニター情報取得
            foreach (System.Windows.Forms.Screen item in System.Windows.Forms.Screen.AllScreens)
            {
                strScreen[nDispNum] = item;
                nDispNum++;
            }
           
            //Call back用の処理
            HwndSource source = HwndSource.FromHwnd(
                new System.Windows.Interop.WindowInteropHelper(this).Handle);
            // The handle exists only once the window is loaded, so the hook that receives messages
            // 1025 and 1026 is added here.
            source.AddHook(new HwndSourceHook(WndProc));

            //2画面、3画面、・・１枚目から起動する

            // Window位置
            Change_Screen(App.IsDeskTopNum);

            // The null checks create each timer once, so a second Loaded event does not attach
            // duplicate Tick handlers.
            if (DisplayRestartTimer == null)
            {
                // Display再起動
                DisplayRestartTimer = new System.Windows.Threading.DispatcherTimer(
                    System.Windows.Threading.DispatcherPriority.Normal, Dispatcher);
                DisplayRestartTimer.Tick += new EventHandler(DisplayRestart_Tick);
            }

            if (ServiceRestartTimer == null)
            {
                // サービス再起動
                ServiceRestartTimer = new System.Windows.Threading.DispatcherTimer(
                    System.Windows.Threading.DispatcherPriority.Normal, Dispatcher);
                ServiceRestartTimer.Tick += new EventHandler(ServiceRestart_Tick);
            }

            if (ScreenChangeTimer == null)
            {
                ScreenChangeTimer = new System.Windows.Threading.DispatcherTimer(
                    System.Windows.Threading.DispatcherPriority.Normal, Dispatcher);
            }

            if (ConfirmScreenTimer == null)
            {
                ConfirmScreenTimer = new System.Windows.Threading.DispatcherTimer(
                    System.Windows.Threading.DispatcherPriority.Normal, Dispatcher);
                ConfirmScreenTimer.Tick += new EventHandler(ConfirmScreenTimer_Tick);
                ConfirmScreenTimer.Interval = TimeSpan.FromMilliseconds(1000);
                // Starts the once-a-second check for a change of the chosen desktop number.
                ConfirmScreenTimer.Start();
            }

            // Subscribed last; the handler unsubscribes itself, so one settings change leads to
            // only one restart path.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Change_Screen(byte cScreenNum)
        {
            // Display numbers are 1-based, and 0 means the primary screen: with two screens, 2
            // uses strScreen[1] and 3 uses the primary. The rectangle is then also pushed to the
            // native window through SetWindowPos, and the firmware label is refreshed.
            if (cScreenNum == 0 || nDispNum < cScreenNum)
            {
                //プライマリーをデスクトップで表示
                Left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.X;
                Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Y;
                Width = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
                Height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
            }
            else
            {
                //該当モニターのデスクトップサイズをWindowにセット
                Left = strScreen[cScreenNum - 1].WorkingArea.X;
                Top = strScreen[cScreenNum - 1].WorkingArea.Y;
                Width = strScreen[cScreenNum - 1].WorkingArea.Width;
                Height = strScreen[cScreenNum - 1].WorkingArea.Height;
            }

            // Windowを画面の一番手前にもってくる
            iDisplayCommon.NativeMethods.SetWindowPos(
                new WindowInteropHelper(this).Handle, new IntPtr(0), (int)Left, (int)Top, (int)Width, (int)Height, 0x0040);

            // Firm版数表示処理追加                
            if (App.DispApiInit_s())
            {
                IntPtr strVerEx = IntPtr.Zero;
                strVerEx = Marshal.AllocHGlobal(16);

                if (DispApiCommon.NativeMethods.DispGetVersionEx(App.IsCmdIndex, strVerEx))
                {
                    String strVer = "";
                    strVer = Marshal.PtrToStringAnsi(strVerEx).Substring(0,4);

                    lblFirmver.Content = "Firm V." + strVer;
                }
                Marshal.FreeHGlobal(strVerEx);

                App.DispApiDestroy_s();
            }
        }

        private void ConfirmScreenTimer_Tick(Object sender, EventArgs e)
        {
            // Stopped while it works and restarted at the end, so each check comes one second
            // after the previous one ends; the reset paths stop it for good.
            ConfirmScreenTimer.Stop();

            byte tmpIndex = App.IsDeskTopNum;
            // tmpIndex holds the number from before the refresh, so the window moves only when
            // RefreshScreenNum succeeds and the number actually changed.
            if (App.RefreshScreenNum() && tmpIndex != App.IsDeskTopNum)
            {
                //Window位置
                Change_Screen(App.IsDeskTopNum);
            }

            ConfirmScreenTimer.Interval = TimeSpan.FromMilliseconds(1000);
            ConfirmScreenTimer.Start();
        }

        private void ExitBtn_Click(object sender, RoutedEventArgs e)
        {
           
            // With a display marked for reset, Exit does not close at once: the reset chain runs
            // and exitAfterReset makes its last step shut down.
            if (iDisplayRestartCheck())
            {
                // Unsubscribing first keeps a display change during the reset from starting the
                // restart path a second time.
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
                
                if (DisplayRestartTimer != null)
                {
                    // The reset runs first; ServiceRestart_Tick shuts the launcher down after it.
                    ConfirmScreenTimer.Stop();

                    exitAfterReset = true;
                    DisplayRestartTimer.Interval = TimeSpan.FromMilliseconds(1000);
                    DisplayRestartTimer.Start();
                    return;
                }
            }

            //画面を閉じればアプリケーションも終了します
            _notifyIcon?.Dispose();
            Application.Current.Shutdown();
        }

        private void Display_WindowChanged(System.Object sender, RoutedEventArgs e)
        {
            // The static DisplayClient flag chooses between minimizing and restoring the window
            // onto the chosen monitor.
            WindowHide = DisplayClient.IsWindowChanged;

            if (WindowHide)
            {
                this.WindowState = WindowState.Minimized;
                Topmost = false;
            }
            else
            {
                WindowState = WindowState.Normal;
                Change_Screen(App.IsDeskTopNum);
                Topmost = false;
            }
        }

        private void PC_WindowChanged(System.Object sender, RoutedEventArgs e)
        {
            WindowHide = PCClient.IsWindowChanged;

            if (WindowHide)
            {
                Topmost = false;
            }
            else
            {
                Topmost = false;
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // wParam is passed through App.RefreshIndexNum, and the window is shown, moved to the
            // resulting screen and raised.
            if (msg == 1025)
            {
                Byte index = App.RefreshIndexNum((byte)wParam);

                this.Visibility = Visibility.Visible;
                WindowState = WindowState.Normal;
                Change_Screen(index);
                Topmost = true;
                Topmost = false;
            }

            if (msg == 1026)
            {
                // Only indices 0 to 7 fit ucDisplayResetID, so values from 8 up are ignored.
                if ((int)wParam < 8)
                {
                    ucDisplayResetID[(int)wParam] = true;
                }
            }

            // handled is left false, so WPF still processes every message after this hook.
            return IntPtr.Zero;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;

            // With a display marked, the reset starts after 100 ms and the screen poll stops;
            // otherwise the launcher restarts at once.
            if (iDisplayRestartCheck())
            {
                if ((DisplayRestartTimer != null)
                )
                {
                    ConfirmScreenTimer.Stop();

                    DisplayRestartTimer.Interval = TimeSpan.FromMilliseconds(100);
                    DisplayRestartTimer.Start();
                }
            }
            else
            {
                _notifyIcon?.Dispose();
                App.Application_Restart();
            }
        }

        /// <summary>
        /// True when at least one of the eight reset flags is set.
        /// </summary>
        private bool iDisplayRestartCheck()
        {
            bool flg = false;

            for (int i = 0; i < 8; i++)
            {
                if (ucDisplayResetID[i])
                {
                    flg = true;
                    break;
                }
            }

            return flg;
        }

        /// <summary>
        /// async void lets the wait loop await Task.Delay on the dispatcher, so the window keeps
        /// answering while the reset settles.
        /// </summary>
        private async void DisplayRestart_Tick(System.Object sender, EventArgs e)
        {
            bool flg = false;

            DisplayRestartTimer.Stop();

            // Taken before any reset so the loop below can see the count change.
            nTpcNum = DispApiCommon.NativeMethods.iTpcCtrlGetNum();

            if (App.DispApiInit_s())
            {
                // Display再起動
                for (int i = 0; i < 8; i++)
                {
                    if (ucDisplayResetID[i])
                    {
                        DispApiCommon.NativeMethods.DispCPUResetEx(i);
                        ucDisplayResetID[i] = false;
                        // flg records whether any reset was issued; without one the wait is
                        // skipped and the service stage is scheduled straight away.
                        flg = true;
                    }
                }

                App.DispApiDestroy_s();
            }

            if (flg)
            {
                // 再起動開始時間
                int tick = Environment.TickCount & int.MaxValue;

                // TP Num変更またはTimeoutまで待ちます
                while (true)
                {
                    //サービス数チェック
                    if (nTpcNum != DispApiCommon.NativeMethods.iTpcCtrlGetNum())
                    {
                        break;
                    }

                    // 現在時間
                    int now_tick = Environment.TickCount & int.MaxValue;
                    // Masking keeps readings in 0..int.MaxValue; after a wrap now_tick is below
                    // tick, so elapsed is int.MaxValue - tick + now_tick, e.g. tick 2147483000 and
                    // now 500 give 647 + 500 = 1147 ms.
                    int diff_tick = (now_tick - tick);

                    if (now_tick < tick)
                    {
                        diff_tick = int.MaxValue - tick + now_tick;
                    }

                    // Gives up waiting after 20000 ms even if the count never changes.
                    if (diff_tick >= SERVICE_RESTART_TIMEOUT)
                    {
                        break;
                    }

                    // 100mc待つ (the window keeps answering while it waits)
                    await System.Threading.Tasks.Task.Delay(100);
                }
            }

            // 再起動開始時間
            if (ServiceRestartTimer != null)
            {
                // The service stage first checks 2 s later, and gstart_tick starts its own 20 s
                // limit.
                ServiceRestartTimer.Interval = TimeSpan.FromMilliseconds(2000);
                ServiceRestartTimer.Start();

                gstart_tick = Environment.TickCount & int.MaxValue;
            }
        }

        private void ServiceRestart_Tick(System.Object sender, EventArgs e)
        {
            bool flg = false;

            ServiceRestartTimer.Stop();

            // 現在時間
            int now_tick = Environment.TickCount & int.MaxValue;
            int diff_tick = (now_tick - gstart_tick);

            if (now_tick < gstart_tick)
            {
                diff_tick = int.MaxValue - gstart_tick + now_tick;
            }

            if (diff_tick >= SERVICE_RESTART_TIMEOUT)
            {
                // Timeout
                flg = true;
            }

            // The stage is done once the count is back to the pre-reset nTpcNum; otherwise it
            // checks again every 100 ms.
            if (nTpcNum == DispApiCommon.NativeMethods.iTpcCtrlGetNum())
            {
                flg = true;
            }
            else
            {
                // 100mc Wait
                ServiceRestartTimer.Interval = TimeSpan.FromMilliseconds(100);
                ServiceRestartTimer.Start();
            }

            if (flg)
            {
                // Service Restart
                if (DispApiCommon.NativeMethods.TouchServiceControl(2))
                {
                    // TouchServiceControl(1) is called only when TouchServiceControl(2) returns
                    // true.
                    DispApiCommon.NativeMethods.TouchServiceControl(1);
                }

                // Application 再起動する
                _notifyIcon?.Dispose();
                // Only ExitBtn_Click sets exitAfterReset, which picks shutdown over
                // App.Application_Restart.
                if (exitAfterReset)
                {
                    Application.Current.Shutdown();
                    return;
                }
                App.Application_Restart();
            }
        }

    }
}
