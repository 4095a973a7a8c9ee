/*
 * Startup logic for a single-instance WPF launcher. Application_Startup sets the working directory
 * and takes a device index from the first argument. It then either wakes an already running
 * instance and quits, or checks the OS, picks the language file and reads the screen number for
 * that index. The results live in static fields that other classes read through the internal
 * properties, so they hold their final values only once startup has completed. A named mutex marks
 * the running instance; Application_Exit and Application_Restart release it, and a restart passes
 * the current index on to the new process.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;

using DispApiCommon;
using ApplicationCommon;
using iDisplayCommon;
using System.Windows.Media.Animation;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Upper bound on the device index taken from the command line: only the digits '0' to '7'
        /// are accepted.
        /// </summary>
        internal const int ScreenNumMax = 8;
        private const string IniSectionName = "iLauncher";
        /// <summary>
        /// Default process section; CheckOSVersion overwrites it for each supported Windows
        /// version.
        /// </summary>
        static string IniProcSectionName = "Process_7";
        static Boolean fullScreen = false;
        /// <summary>
        /// Set only by CheckOSVersion for a supported version; while it is false, startup shuts the
        /// application down.
        /// </summary>
        static Boolean checkOS = false;
        /// <summary>
        /// Holds just the file name until Initialize replaces it with the path inside the locale
        /// folder.
        /// </summary>
        static string langFilePath = LangIniFileName;
        static bool TabletPCEn = false;
        /// <summary>
        /// Assumed open from the start; SessionEnding destroys the display API only while this is
        /// true, and the DispApi wrappers and IsDeviceOpen keep it current.
        /// </summary>
        static Boolean deviceOpen = true;
        /// <summary>
        /// Cleared when the Windows session ends, after which DispApiInit_s and DispApiDestroy_s no
        /// longer call into the display API.
        /// </summary>
        static Boolean sessionActive = true;
        internal static Boolean IsFullScreen
        {
            get { return fullScreen; }
        }
        static byte ucDeskTopNum = 0;
        internal static byte IsDeskTopNum
        {
            get { return ucDeskTopNum; }
        }
        /// <summary>
        /// Zero-based device index chosen at startup or by RefreshIndexNum; it selects the
        /// DeviceTables entry and is sent both to a running instance and to a restarted one.
        /// </summary>
        static byte ucCmdIndex = 0;
        internal static byte IsCmdIndex
        {
            get { return ucCmdIndex; }
        }
        static byte ucUsbNum = 0;
        internal static byte IsUsbNum
        {
            get { return ucUsbNum; }
        }
        internal static string IsIniSectionName
        {
            get { return IniSectionName; }
        }
        internal static string IsIniProcSectionName
        {
            get { return IniProcSectionName; }
        }
        internal static string IsLangFilePath
        {
            get { return langFilePath; }
        }
        internal static bool IsTabletPCEn
        {
            get { return TabletPCEn; }
        }
        /// <summary>
        /// Sets the open flag that SessionEnding checks before destroying the display API.
        /// </summary>
        public static void IsDeviceOpen(bool flag)
        {
            deviceOpen = flag;
        }
        /// <summary>
        /// アプリケーションの２重起動を防止するためのMutex
        /// </summary>
        private const String AppMutexName = "iLauncherMutex";
        private const String FullScreenWindowArg = "-fsw";
        private static System.Threading.Mutex mutex;

        const string LocaleFolder = "Locale\\";
        const string LangIniFileName = "Language.ini";
        /// <summary>
        /// Fills the given dictionary, which UCIcon passes as its own Resources, with brushes and
        /// transforms under fixed keys. The same ScaleTransform object is stored as ForcusTransform
        /// and inside PressTransform, where a 5,5 offset follows the 1.1 scale.
        /// </summary>
        internal static void SetResources(ResourceDictionary rd)
        {
            //リソース登録
            // 図形、色、ブラシ
            SolidColorBrush pBlueBrush = new SolidColorBrush(
                            Color.FromArgb(255, 00, 91, 172));
            SolidColorBrush nBrack = new SolidColorBrush(
                                        Color.FromArgb(255, 127, 127, 127));
            SolidColorBrush blackBrush = new SolidColorBrush(
                                        Color.FromArgb(255, 0,0,0));
            SolidColorBrush whiteBrush = new SolidColorBrush(
                                        Color.FromArgb(255, 255, 255, 255));

            ScaleTransform myScaleTransform = new ScaleTransform(1.1, 1.1);
            rd["ForcusTransform"] = myScaleTransform;
            TransformGroup myTransformGroup = new TransformGroup();
            myTransformGroup.Children.Add(myScaleTransform);
            myTransformGroup.Children.Add(new TranslateTransform(5, 5));
            rd["PressTransform"] = myTransformGroup;

            rd["PBlueBrush"]       = pBlueBrush;
            rd["PBlueGradBrush"]   = GetVerticalLinearBrush(
                   Color.FromArgb(255,89,176,255), Color.FromArgb(255,00,91,172));
            rd["NormalBorderBrush"] = nBrack;
            rd["NormalGradBrush"]  = GetVerticalLinearBrush(
                         Color.FromArgb(255,239,239,239), Color.FromArgb(255,207,207,207));

            rd["BlackBrush"] = blackBrush;
            rd["WhiteBrush"] = whiteBrush;

            // disable
            rd["DisableTextBrush"] =
                   new SolidColorBrush(Color.FromArgb(255, 191, 191, 191));
            rd["DisableBorderBrush"] =
                    new SolidColorBrush(Color.FromArgb(255, 191, 191, 191));
            rd["DisableGradBrush"] = GetVerticalLinearBrush(
                   Color.FromArgb(255, 255, 255, 255), Color.FromArgb(255, 223, 223, 223));
            // press
            rd["PressTextBrush"] =
                    new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        }

        // It initializes the language file path in the specified locale folder.
        private static void Initialize()
        {
            // LCIDでフォルダ分離
            String locale = CultureInfo.CurrentUICulture.LCID.ToString(CultureInfo.InvariantCulture) + @"\";
            // For a Japanese UI the LCID is 1041, giving .\Locale\1041\ before it is resolved to a
            // full path.
            String localeFolderPath = AppCommon.GetFullPath(@".\" + LocaleFolder + @locale);

            // もし無かったら、英語をデフォルトで
            if (!File.Exists(localeFolderPath + @LangIniFileName))
            {
                // 1033 is the LCID of English (United States).
                localeFolderPath = AppCommon.GetFullPath(@".\" + LocaleFolder + @"1033\");
            }
            langFilePath = localeFolderPath + LangIniFileName;
        }

        /// <summary>
        /// Called when another instance holds the mutex: for every other process with this
        /// process's name, it asks the window titled iLauncher to switch to this launch's index, so
        /// with several such processes the message is posted once per process.
        /// </summary>
        private static void SetForeground()
        {
            //自分自身のプロセスのIDを取得
            Process thisProc = Process.GetCurrentProcess();
            Process[] ps;
            //同じ名前で、IDが違うプロセスを探し、起動されているのを確認
            ps = Process.GetProcessesByName(thisProc.ProcessName);
            foreach (Process p in ps) {
                if (p.Id != thisProc.Id) {
                    WakeupWindow(IniSectionName);
                }
            }
            
        }

        /// <summary>
        /// Finds a top-level window by its title and posts WM_CHANGEINDEX with the current
        /// ucCmdIndex as wParam; PostMessage queues the message without waiting for it to be
        /// handled. Returns false when no window has that title, a result SetForeground ignores.
        /// </summary>
        protected static bool WakeupWindow(string window_name)
        {
            bool flag;
            IntPtr wparam = (IntPtr)ucCmdIndex;
            IntPtr hWnd = WindowUtility.FindWindow(null, window_name);
            if (hWnd != IntPtr.Zero)
            {
                iDisplayCommon.NativeMethods.PostMessage(hWnd, (uint)WakeUpMsg.WM_CHANGEINDEX, wparam, IntPtr.Zero);
                flag = true;
            }
            else
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// Start and end points are in relative coordinates, so the gradient runs from top centre
        /// to bottom centre whatever the element's size.
        /// </summary>
        private static Brush GetVerticalLinearBrush(Color topColor, Color bottomColor)
        {
            LinearGradientBrush linearBrush
            = new LinearGradientBrush();
            linearBrush.StartPoint = new Point(0.5, 0);
            linearBrush.EndPoint = new Point(0.5, 1);

            GradientStop gradientStop = new GradientStop();
            gradientStop.Color = topColor;
            gradientStop.Offset = 0;
            linearBrush.GradientStops.Add(gradientStop);

            gradientStop = new GradientStop();
            gradientStop.Color = bottomColor;
            gradientStop.Offset = 1;
            linearBrush.GradientStops.Add(gradientStop);

            return linearBrush;
        }
        /// <summary>
        /// Chooses the process section and tablet flag from the reported Windows version, and sets
        /// checkOS only for XP (5.1), 6.1, any later 6.x and major 10. Windows 2000, Server 2003,
        /// Vista and any other version or platform leave checkOS false.
        /// </summary>
        static private void CheckOSVersion()
        {
            OperatingSystem os = System.Environment.OSVersion;
            PlatformID id = os.Platform;
            switch (id)
            {
                case PlatformID.Win32NT:
                    switch (os.Version.Major)
                    {
                        case 5:
                            switch(os.Version.Minor)
                            {
                                case 0: //Windows 2000
                                case 2: //Windows Server 2003
                                    break;
                                case 1: //Windows XP
                                    IniProcSectionName = "Process_xp";
                                    TabletPCEn = false;
                                    checkOS = true;
                                    break;
                                default:
                                    break;
                            };
                            break;
                        // For example, version 6.2 takes the default branch below and selects
                        // Process_8.
                        case 6:
                            switch (os.Version.Minor)
                            {
                                case 0: //Windows Vista
                                    break;
                                case 1: //Windows 7 or Windows Server 2008 R2
                                    IniProcSectionName = "Process_7";
                                    TabletPCEn = true;
                                    checkOS = true;
                                    break;
                                default://Windows 8 or newer
                                    IniProcSectionName = "Process_8";
                                    TabletPCEn = true;
                                    checkOS = true;
                                    break;
                            }; 
                            break;
                        case 10: //Windows 10 or newer
                            IniProcSectionName = "Process_10";
                            TabletPCEn = true;
                            checkOS = true;
                            break;
                        default:
                            break;
                    } ;
                    break;
                case PlatformID.Win32S:     //Win32s on Windows 3.1
                case PlatformID.Win32Windows://Windows 95、Windows 98、またはWindows Me
                case PlatformID.WinCE:      //Windows CE
                case PlatformID.Unix:       //Unix
                case PlatformID.Xbox:       //Xbox
                case PlatformID.MacOSX:     //Macintosh
                default:
                    break;
            }
        }
        /// <summary>
        /// Re-runs MachineControl.Initialize and, on success, reads the screen number of the entry
        /// at the current index; on failure it returns false and leaves ucDeskTopNum unchanged.
        /// </summary>
        internal static Boolean RefreshScreenNum()
        {
            Boolean bRet=false;
            if (MachineControl.Initialize())
            {
                ucDeskTopNum = MachineControl.DeviceTables[ucCmdIndex].ucScreenNo;
                bRet = true;
            }
            return (bRet);
        }
        /// <summary>
        /// Switches to another device index and reads its screen number without re-initialising
        /// MachineControl, so DeviceTables must already hold an entry at ucIndex.
        /// </summary>
        internal static byte RefreshIndexNum(byte ucIndex)    //すたんばいのためのIndex更新
        {
            ucCmdIndex = ucIndex;
            ucDeskTopNum = MachineControl.DeviceTables[ucCmdIndex].ucScreenNo;
            return (ucDeskTopNum);
        }
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The working directory is set to the folder of the executable so that relative paths
            // such as the locale folder resolve the same way however the program was started.
            System.IO.Directory.SetCurrentDirectory(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location));
            // Created without requesting ownership; the WaitOne call further down is what acquires
            // it.
            mutex = new Mutex(false, AppMutexName);
            //起動パラメータのチェック
            //パラメータ確認
            foreach (string s in e.Args)
            {
                // Every iteration reads only the first argument, so the outcome does not depend on
                // how many arguments there are. "3" gives index 3, "12" gives 1 because only the
                // first byte counts, and "9" or "a" gives 0.
                if (1 <= e.Args.Length)
                {
                    // An empty first argument gives an empty byte array, which also falls back to 0.
                    byte[] byteArrayCh = System.Text.Encoding.GetEncoding("Shift_JIS").GetBytes(e.Args[0]);
                    if(byteArrayCh.Length >= 1 && byteArrayCh[0] >= '0' && byteArrayCh[0] < '0'+ App.ScreenNumMax){
                            ucCmdIndex = (byte)(byteArrayCh[0] - '0');
                    }else{
                            ucCmdIndex = 0;
                    };
                }
            }
            uint uNum = 0;
            // When the port count can be read, an index beyond the last port falls back to 0: with
            // 2 ports, index 3 exceeds 1 and becomes 0. If the count is 0, uNum - 1 wraps to
            // uint.MaxValue, so the index is kept.
            if ((DispApiCommon.NativeMethods.DispDeviceGetPortNum(ref uNum)) && (ucCmdIndex > (uNum - 1)))
            {   // index not match
                ucCmdIndex = 0;
            }

            // 二重起動していたら抜ける
            if (!(mutex.WaitOne(0, false)))
            {
                // WaitOne with a zero timeout returns at once; false means another process owns
                // the mutex, so the running instance is told this index and this one exits.
                App.SetForeground();
                //ハンドルを閉じて開放
                mutex.Close();
                // Nulled so Application_Exit does not release a mutex this process never owned.
                mutex = null;

                 // Shutdown does not end this handler, so the return below keeps the rest of
                 // startup from running.
                 Shutdown();
                return;         
            }
            //OS毎に表示位置が異なるため、OSバージョンを取得する
            CheckOSVersion();
            // Unsupported versions end here, with the mutex closed and nulled so Application_Exit
            // skips it.
            if (checkOS == false)
            {
                //ハンドルを閉じて開放
                mutex.Close();
                mutex = null;

                Shutdown();
                return;
            }
            Initialize();

            // 初期化
            ucDeskTopNum = 0;
            // If MachineControl cannot be initialised, the screen number stays 0, but startup
            // still completes and fullScreen becomes true.
            if (MachineControl.Initialize())
            {
                ucDeskTopNum = MachineControl.DeviceTables[ucCmdIndex].ucScreenNo;
            }
            fullScreen = true;
        }

        /// <summary>
        /// mutex is non-null here only when this instance acquired it in Application_Startup and no
        /// restart has already released it.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (mutex != null)
            {
                //ハンドルを閉じて開放
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }

        /// <summary>
        /// The mutex is released before the new process starts, so its WaitOne succeeds instead of
        /// treating this instance as already running. The index goes out as a single argument; for
        /// example, index 2 gives " 2", which the new instance parses back into ucCmdIndex.
        /// </summary>
        public static void Application_Restart()
        {
            //ハンドルを閉じて開放
            if (mutex !=  null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
                mutex = null;
            }
            //再起動
            string param = string.Empty;
            param += string.Format(" {0}", ucCmdIndex);

            // Element 0 of the command-line arguments is the program name, used here as the path
            // to start.
            StartProcess(Environment.GetCommandLineArgs()[0],param);  //アプリケーションの起動
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Accepts either an existing file or an existing directory path and starts it with a
        /// normal window and the given arguments.
        /// </summary>
        public static Process StartProcess(string filePath, string parameter)
        {
            // The call returns null when the path does not exist, so no process is started,
            // although Application_Restart still shuts down.
            if (!Directory.Exists(filePath) && !File.Exists(filePath))
            {
                return null;
            }
            var processInfo = new ProcessStartInfo(filePath)
            {
                WindowStyle = ProcessWindowStyle.Normal,
                Arguments = parameter,
            };
            return Process.Start(processInfo);
        }

        /// <summary>
        /// Clearing sessionActive first stops DispApiInit_s and DispApiDestroy_s from calling the
        /// API once the session is ending.
        /// </summary>
        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            sessionActive = false;
            if (deviceOpen == true)
            {
                DispApiCommon.NativeMethods.DispApiDestroy();
                deviceOpen = false;
            }
        }
        /// <summary>
        /// Opens the display API only while the session is active; deviceOpen is set only on
        /// success, and false is returned without any call once the session has ended.
        /// </summary>
        public static Boolean DispApiInit_s()
        {
            Boolean bRet = false;
            if (sessionActive == true)
            {
                bRet = DispApiCommon.NativeMethods.DispApiInit();
                if (bRet == true)
                {
                    deviceOpen = true;
                }
            }
            return (bRet);
        }
        /// <summary>
        /// Clears deviceOpen only when the destroy call reports success, so SessionEnding still
        /// attempts the destroy if this call failed.
        /// </summary>
        public static Boolean DispApiDestroy_s()
        {
            Boolean bRet = false;
            if (sessionActive == true)
            {
                bRet = DispApiCommon.NativeMethods.DispApiDestroy();
                if (bRet == true)
                {
                    deviceOpen = false;
                }
            }
            return (bRet);
        }
 
    }
}
