/*
 * Starts the application as a single instance, guarded by a named mutex, and only after a machine
 * check passes. It then resolves the language ini path, fills the application resources with
 * brushes and transforms, initializes MachineControl, and picks a device table entry from the
 * first command-line argument. The steps run in that order, and any failure calls Shutdown before
 * fullScreen is set. The read-only static properties expose the chosen indices, the language path
 * and the full-screen flag to the rest of the program. Application_Exit releases the mutex only
 * while the mutex field is still non-null.
 */
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;

namespace BLBrightSet
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The mutex is named, so it is shared between processes: a second launch opens the same
        /// mutex and fails to acquire it.
        /// </summary>
        private const string AppMutexName = "iBLBrightSetMutex";
        private const string FullScreenWindowArg = "-fsw";
        private const string LocaleFolder = @"Locale\";
        private const string LangIniFileName = "Language.ini";
        private const string IniSectionName = "iBLBrightSet";

        /// <summary>
        /// The field is non-null only while this process owns the mutex, and Application_Exit
        /// relies on that to decide whether to release it.
        /// </summary>
        private static Mutex mutex;
        /// <summary>
        /// These getters only read the private statics set during startup. Before
        /// Application_Startup finishes they return 0, false, or the bare ini file name.
        /// </summary>
        internal static bool IsFullScreen { get { return fullScreen; } }
        internal static byte IsDeskTopNum { get { return ucDeskTopNum; } }
        internal static byte IsCmdIndex { get { return ucCmdIndex; } }
        internal static byte IsUsbNum { get { return ucUsbNum; } }
        internal static string IsIniSectionName { get { return IniSectionName; } }
        internal static string IsLangFilePath { get { return langFilePath; } }

        /// <summary>
        /// The argument check below accepts indices 0 to 7, which is eight values.
        /// </summary>
        internal const int ScreenNumMax = 8;

        /// <summary>
        /// Lookups must use these exact key strings, including "ForcusTransform" as spelled. The
        /// same ScaleTransform instance is also placed inside PressTransform, so a pressed element
        /// is scaled by 1.1 and then shifted 5,5.
        /// </summary>
        internal static void SetResources(ResourceDictionary rd)
        {
            System.Windows.Media.ScaleTransform focusTr = new System.Windows.Media.ScaleTransform(1.1, 1.1);
            rd["ForcusTransform"] = focusTr;
            System.Windows.Media.TransformGroup pressTg = new System.Windows.Media.TransformGroup();
            pressTg.Children.Add(focusTr);
            pressTg.Children.Add(new System.Windows.Media.TranslateTransform(5, 5));
            rd["PressTransform"] = pressTg;
            rd["PBlueBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 91, 172));
            rd["PBlueGradBrush"] = GetVerticalLinearBrush(System.Windows.Media.Color.FromArgb(255, 89, 176, 255), System.Windows.Media.Color.FromArgb(255, 0, 91, 172));
            rd["NormalBorderBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 127, 127, 127));
            rd["NormalGradBrush"] = GetVerticalLinearBrush(System.Windows.Media.Color.FromArgb(255, 239, 239, 239), System.Windows.Media.Color.FromArgb(255, 207, 207, 207));
            rd["DisableTextBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 191, 191, 191));
            rd["DisableBorderBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 191, 191, 191));
            rd["DisableGradBrush"] = GetVerticalLinearBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255), System.Windows.Media.Color.FromArgb(255, 223, 223, 223));
            rd["PressTextBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
        }

        /// <summary>
        /// The folder name is the UI culture's LCID; for example, 1041 gives
        /// Locale\1041\Language.ini. If that file is missing, the path falls back to Locale\1033\
        /// without checking that this file exists.
        /// </summary>
        private static void Initialize()
        {
            string lcidStr = System.Globalization.CultureInfo.CurrentUICulture.LCID.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\\";
            string langPath = iDisplayCommon.AppCommon.GetFullPath(".\\" + LocaleFolder + lcidStr);
            if (!File.Exists(langPath + LangIniFileName))
            {
                langPath = iDisplayCommon.AppCommon.GetFullPath(".\\" + LocaleFolder + "1033\\");
            }
            langFilePath = langPath + LangIniFileName;
        }

        private static byte ucDeskTopNum = 0;
        private static byte ucCmdIndex = 0;
        private static byte ucUsbNum = 0;
        private static string langFilePath = LangIniFileName;

        private static bool fullScreen = false;

        /// <summary>
        /// Start (0.5,0) and end (0.5,1) are relative to the painted area, so topColor is at the
        /// top edge and bottomColor is at the bottom edge.
        /// </summary>
        private static System.Windows.Media.Brush GetVerticalLinearBrush(System.Windows.Media.Color topColor, System.Windows.Media.Color bottomColor)
        {
            System.Windows.Media.LinearGradientBrush linearBrush = new System.Windows.Media.LinearGradientBrush();
            linearBrush.StartPoint = new System.Windows.Point(0.5, 0);
            linearBrush.EndPoint = new System.Windows.Point(0.5, 1);
            System.Windows.Media.GradientStop color1 = new System.Windows.Media.GradientStop();
            color1.Color = topColor;
            color1.Offset = 0.0;
            linearBrush.GradientStops.Add(color1);
            System.Windows.Media.GradientStop color2 = new System.Windows.Media.GradientStop();
            color2.Color = bottomColor;
            color2.Offset = 1.0;
            linearBrush.GradientStops.Add(color2);
            return linearBrush;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Mutex を作成して多重起動を防ぐ
            mutex = new Mutex(false, AppMutexName);
            // A timeout of 0 returns at once, and false means another process already owns the
            // mutex.
            if (!mutex.WaitOne(0, false))
            {           // Mutexが作れなかったら終了
                SetForeground();
                mutex.Close();
                // This process never acquired the mutex, so nulling it keeps Application_Exit from
                // calling ReleaseMutex, which throws for a mutex it does not own.
                mutex = null;
                this.Shutdown();
                return;
            }
            if (!MachineControl.CheckExtendID())
            {
                mutex.Close();
                // The mutex was acquired here, and nulling it means Application_Exit will not
                // release it again after it has been closed.
                mutex = null;
                this.Shutdown();
                return;
            }
            // This runs before MachineControl.Initialize, so the language path is already set when
            // later code reads IsLangFilePath.
            Initialize();
            SetResources(this.Resources);
            // On this failure the mutex stays set, so Application_Exit releases it.
            if (!MachineControl.Initialize())
            {
                this.Shutdown();
                return;
            }
            // Entry 0 is the default when no valid argument is given.
            ucCmdIndex = 0;
            ucDeskTopNum = MachineControl.DeviceTables[ucCmdIndex].ucScreenNo;
            // The body reads only e.Args[0], so every pass gives the same result, and with no
            // arguments the loop does not run.
            foreach (string arg in e.Args)
            {
                if (1 <= e.Args.Length)
                {
                    // A first character outside ASCII encodes to a byte at 0x80 or above, which
                    // fails the digit range check below.
                    byte[] byteStr = Encoding.GetEncoding("Shift_JIS").GetBytes(e.Args[0]);
                    // Only the first byte of the first argument is read, and it must be an ASCII
                    // digit '0'..'7'. For example, "3" gives 0x33 - 0x30 = 3 and selects
                    // DeviceTables[3], and "35" also gives 3. An empty argument keeps entry 0.
                    if (1 <= byteStr.Length && 0x30 <= byteStr[0] && byteStr[0] < 0x38)
                    {
                        ucCmdIndex = (byte)(byteStr[0] - 0x30);
                        ucDeskTopNum = MachineControl.DeviceTables[ucCmdIndex].ucScreenNo;
                    }
                }
            }
            // This is reached only when every check has passed. Any earlier Shutdown leaves the
            // flag false.
            fullScreen = true;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }

        /// <summary>
        /// 実行中の同じアプリケーションのウィンドウを前面に表示する
        /// </summary>
        private static void SetForeground()
        {
            // Processes are matched by name, and this process's own Id is skipped. A process
            // without a main window gives a zero handle.
            Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            // 実行中の同じアプリケーションのプロセスを取得する
            foreach (Process p in System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName))
            {
                if (p.Id != currentProcess.Id)
                {
                    iDisplayCommon.NativeMethods.BringWindowToTop(p.MainWindowHandle);
                    iDisplayCommon.NativeMethods.SetForegroundWindow(p.MainWindowHandle);
                }
            }
        }
    }
}
