/*
 * Starts the buzzer settings app only when it is the sole running instance and passes both
 * MachineControl checks, then picks the device from the first command-line argument. The results
 * are kept in static fields that other classes read through the Is* properties. A named mutex
 * taken at startup is held for the whole run and released in Application_Exit.
 */
using iDisplayCommon;
using System.Globalization;
using System.Windows;

namespace BuzzerSet
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        private const string AppMutexName = "iBuzzerSetMutex";
        private const string IniSectionName = "iBuzzerSet";
        private const string LocaleFolder = @"Locale\";
        private const string LangIniFileName = "Language.ini";

        internal static bool IsFullScreen => fullScreen;
        internal static byte IsDeskTopNum => ucDeskTopNum;
        internal static byte IsCmdIndex => ucCmdIndex;
        internal static string IsIniSectionName => IniSectionName;
        internal static string IsLangFilePath => langFilePath;

        private static System.Threading.Mutex mutex;
        private static bool fullScreen = false;
        private static byte ucDeskTopNum = 0;
        private static byte ucCmdIndex = 0;
        /// <summary>
        /// Holds only the bare file name until Initialize replaces it with a full path.
        /// </summary>
        private static string langFilePath = LangIniFileName;

        /// <summary>
        /// 多言語ファイルのパスを決める(Locale\LCID\、無ければLocale\1033\)
        /// </summary>
        private static void Initialize()
        {
            // With an LCID of 1041 this gives .\Locale\1041\; if Language.ini is absent there, the
            // 1033 folder is used without checking that its file exists.
            string langFolder = AppCommon.GetFullPath($@".\{LocaleFolder}{CultureInfo.CurrentUICulture.LCID.ToString(CultureInfo.InvariantCulture)}\");
            if (!System.IO.File.Exists(langFolder + LangIniFileName))
            {
                langFolder = AppCommon.GetFullPath($@".\{LocaleFolder}1033\");
            }
            langFilePath = langFolder + LangIniFileName;
        }

        /// <summary>
        /// 起動中のアプリケーションをアクティブにする
        /// </summary>
        private static void SetForeground()
        {
            System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName))
            {
                // Skips the current process, so only other processes with the same name are
                // brought forward.
                if (p.Id != currentProcess.Id)
                {
                    NativeMethods.BringWindowToTop(p.MainWindowHandle);
                    NativeMethods.SetForegroundWindow(p.MainWindowHandle);
                }
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // 多重起動なら起動中のものを前面に出して終了
            mutex = new System.Threading.Mutex(false, AppMutexName);
            // A zero timeout returns at once; false means another process owns the mutex, so this
            // one never owned it and closes it without ReleaseMutex.
            if (!mutex.WaitOne(0, false))
            {
                SetForeground();
                mutex.Close();
                mutex = null;
                Shutdown();
                return;
            }
            // ucCmdIndex is still 0 here, because the argument is parsed further down.
            if (!MachineControl.CheckExtendID())
            {
                mutex.Close();
                mutex = null;
                Shutdown();
                return;
            }
            Initialize();
            // On this path the mutex stays owned and is released by Application_Exit after
            // Shutdown.
            if (!MachineControl.Initialize())
            {
                Shutdown();
                return;
            }

            // 第1引数の1文字目 '0'～'7' が表示するデバイスのIndex
            ucCmdIndex = 0;
            // For an argument "3x" the index is 3; an empty or missing argument, or a first
            // character such as '9', leaves 0.
            if (1 <= e.Args.Length && 1 <= e.Args[0].Length && '0' <= e.Args[0][0] && e.Args[0][0] < '8')
            {
                ucCmdIndex = (byte)(e.Args[0][0] - '0');
            }
            ucDeskTopNum = MachineControl.DeviceTables[ucCmdIndex].ucScreenNo;

            fullScreen = true;
        }

        /// <summary>
        /// 排他制御の解除
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
    }
}
