/*
 * Runs the WPF application's startup and exit for a single instance. The startup handler takes a
 * named mutex, and if another process already holds it, brings that process's windows forward and
 * shuts down. Otherwise it checks the machine with MachineControl, picks the language file for the
 * current UI culture, and installs shared brushes and transforms into the application resources.
 * It then initializes MachineControl and chooses a device table entry from the first command-line
 * argument. Results go into static fields, which other code reads through the internal properties.
 * The exit handler releases the mutex.
 */
using iDisplayCommon;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace FrontUSBSet
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// ディスプレイ台数
        /// バスパワーコネクタの待機モードのディスプレイが含まれる場合もある
        /// </summary>
        internal const int ScreenNumMax = 8;

        /// <summary>
        /// アプリ英名
        /// </summary>
        private const string AppMutexName = "iFrontUSBSetMutex";

        /// <summary>
        /// フルスクリーン起動許可用コマンド引数名
        /// </summary>
        private const string FullScreenWindowArg = "-fsw";

        /// <summary>
        /// 多言語ファイルセクション名
        /// </summary>
        private const string IniSectionName = "iFrontUSB";

        /// <summary>
        /// 多言語ファイルの基準フォルダ
        /// </summary>
        private const string LocaleFolder = @"Locale\";

        /// <summary>
        /// 多言語ファイル名
        /// </summary>
        private const string LangIniFileName = "Language.ini";

        /// <summary>
        /// True only once the startup handler has run to its end, after every check and
        /// initialization has passed.
        /// </summary>
        internal static bool IsFullScreen => fullScreen;

        /// <summary>
        /// Holds the ucScreenNo of the chosen MachineControl.DeviceTables entry, not the index
        /// itself.
        /// </summary>
        internal static byte IsDeskTopNum => ucDeskTopNum;
        internal static byte IsCmdIndex => ucCmdIndex;
        internal static byte IsUsbNum => ucUsbNum;

        internal static string IsIniSectionName => IniSectionName;

        /// <summary>
        /// Holds just the bare file name until Initialize replaces it with a full path.
        /// </summary>
        internal static string IsLangFilePath => langFilePath;

        /// <summary>
        /// Xamlに記載する装飾は可変にできないため、
        /// 代わりにここを書いた。
        /// </summary>
        internal static void SetResources(ResourceDictionary rd)
        {
            // The same ScaleTransform instance serves as the focus transform and as the first
            // child of the press group. Pressing therefore enlarges by 1.1 and then shifts 5 units
            // right and down, and the shift is not scaled because it comes second.
            ScaleTransform forcusScale = new ScaleTransform(1.1, 1.1);
            rd["ForcusTransform"] = forcusScale;

            TransformGroup pressTransform = new TransformGroup();
            pressTransform.Children.Add(forcusScale);
            pressTransform.Children.Add(new TranslateTransform(5.0, 5.0));
            rd["PressTransform"] = pressTransform;

            rd["PBlueBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x5B, 0xAC));
            // The gradient ends on the same color as PBlueBrush, so the solid and gradient blues
            // meet at the bottom edge.
            rd["PBlueGradBrush"] = GetVerticalLinearBrush(
                Color.FromArgb(0xFF, 0x59, 0xB0, 0xFF),
                Color.FromArgb(0xFF, 0x00, 0x5B, 0xAC));

            rd["NormalBorderBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0x7F, 0x7F, 0x7F));
            rd["NormalGradBrush"] = GetVerticalLinearBrush(
                Color.FromArgb(0xFF, 0xEF, 0xEF, 0xEF),
                Color.FromArgb(0xFF, 0xCF, 0xCF, 0xCF));

            rd["BlackBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x00, 0x00));
            rd["DisableTextBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0xBF, 0xBF, 0xBF));
            rd["DisableBorderBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0xBF, 0xBF, 0xBF));
            rd["DisableGradBrush"] = GetVerticalLinearBrush(
                Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF),
                Color.FromArgb(0xFF, 0xDF, 0xDF, 0xDF));
            rd["PressTextBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
        }

        /// <summary>
        /// リソースファイルを多言語化する
        /// </summary>
        private static void Initialize()
        {
            // The LCID is formatted with the invariant culture so the folder name is plain digits.
            // For example, 1041 gives "1041\", which becomes Locale\1041\.
            string currentLanguage = $"{System.Globalization.CultureInfo.CurrentUICulture.LCID.ToString(CultureInfo.InvariantCulture)}\\";
            string langFolder = AppCommon.GetFullPath($@".\{LocaleFolder}{currentLanguage}");

            // When the culture folder has no Language.ini, the 1033 folder is used instead.
            // Whether the file exists there is not checked.
            if (!System.IO.File.Exists(langFolder + LangIniFileName))
            {
                langFolder = AppCommon.GetFullPath(@".\Locale\1033\");
            }

            langFilePath = langFolder + LangIniFileName;
        }

        /// <summary>
        /// 起動中のアプリケーションをアクティブにする
        /// </summary>
        private static void SetForeground()
        {
            // 現在のプロセスの情報を取得
            System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();

            // プロセスの実行ファイル名を指定して配列にする
            System.Diagnostics.Process[] localByName =
                System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName);

            // Every process with the same name except this one is raised and given the foreground.
            foreach (System.Diagnostics.Process p in localByName)
            {
                // 現在のプロセスとは別のプロセスか比較
                if (p.Id != currentProcess.Id)
                {
                    NativeMethods.BringWindowToTop(p.MainWindowHandle);
                    NativeMethods.SetForegroundWindow(p.MainWindowHandle);
                }
            }
        }
        /// <summary>
        /// アプリ固有の縦グラデーションブラシ
        /// </summary>
        /// <param name="topColor">上部RGB</param>
        /// <param name="bottomColor">下部RGB</param>
        /// <returns>グラデーションブラシ</returns>
        private static Brush GetVerticalLinearBrush(Color topColor, Color bottomColor)
        {
            // Both points sit at x = 0.5 in relative coordinates, so the gradient runs straight
            // down from the top color to the bottom color.
            LinearGradientBrush lgBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0.5, 0.0),
                EndPoint = new Point(0.5, 1.0)
            };
            GradientStop lgStopTop = new GradientStop
            {
                Color = topColor,
                Offset = 0.0
            };
            lgBrush.GradientStops.Add(lgStopTop);
            GradientStop lgStopBottom = new GradientStop
            {
                Color = bottomColor,
                Offset = 1.0
            };
            lgBrush.GradientStops.Add(lgStopBottom);
            return lgBrush;
        }
        /// <summary>
        /// Non-null only while this instance has created it. The exit handler relies on that to
        /// decide whether to release it.
        /// </summary>
        private static System.Threading.Mutex mutex;
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            mutex = new System.Threading.Mutex(false, AppMutexName);
            // A zero timeout tests ownership without blocking. False means another process already
            // holds the mutex.
            if (!mutex.WaitOne(0, false))
            {
                SetForeground();
                mutex.Close();
                mutex = null;
                Shutdown();
                return;
            }

            // The mutex is nulled on this path so the exit handler skips releasing it.
            if (!MachineControl.CheckExtendID())
            {
                mutex.Close();
                mutex = null;
                Shutdown();
                return;
            }
            Initialize();
            SetResources(Resources);

            // On this failure the mutex stays set, so the exit handler releases and closes it.
            if (!MachineControl.Initialize())
            {
                Shutdown();
                return;
            }

            // Entry 0 is the default whenever the arguments select nothing.
            ucCmdIndex = 0;
            ucDeskTopNum = MachineControl.DeviceTables[ucCmdIndex].ucScreenNo;
            foreach (string obj in e.Args)
            {
                // Only the first byte of the first argument is read. '0' through '7' select
                // entries 0 through 7, within ScreenNumMax. For example, "3" gives 0x33 - 0x30 =
                // 3. Any other leading character, or an empty argument, keeps entry 0.
                if (1 <= e.Args.Length)
                {
                    byte[] ucTempCommandLine = System.Text.Encoding.GetEncoding("Shift_JIS").GetBytes(e.Args[0]);
                    if (1 <= ucTempCommandLine.Length && '0' <= ucTempCommandLine[0]
                        && ucTempCommandLine[0] < '8')
                    {
                        ucCmdIndex = (byte)(ucTempCommandLine[0] - '0');
                        ucDeskTopNum = MachineControl.DeviceTables[ucCmdIndex].ucScreenNo;
                    }
                }
            }

            fullScreen = true;
        }

        /// <summary>
        /// 排他制御の解除
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // The mutex is null when startup stopped because another instance was running or the
            // ID check failed.
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }


        /// <summary>
        /// Set only at the end of a successful startup.
        /// </summary>
        private static bool fullScreen = false; // サブウィンドウ表示フラグ

        /// <summary>
        /// Copied from the selected device table entry's ucScreenNo.
        /// </summary>
        private static byte ucDeskTopNum = 0;    // USB切り替え先のデスクトップの台数

        /// <summary>
        /// The device table index, from 0 to 7, taken from the first argument.
        /// </summary>
        private static byte ucCmdIndex = 0;      // 最初に選択する台数

        private static byte ucUsbNum = 0;        // USBインターフェース台数

        /// <summary>
        /// Starts as the bare file name, so it is only a usable path once Initialize has run.
        /// </summary>
        private static string langFilePath = LangIniFileName;   // 多言語ファイル
    }
}
