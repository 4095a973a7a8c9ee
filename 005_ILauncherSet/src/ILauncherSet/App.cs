/*
 * Sets up the WPF application at startup. It allows only one running instance through a named
 * mutex, and a second instance brings the other instance's window forward and shuts down. It then
 * turns the locale-specific Language.ini and the ini\Setting.ini paths into absolute paths based
 * on the executable's folder, initializes MachineControl, and chooses a device table entry and
 * screen number from the first command-line argument. GetLocalizeString and GetSettingString read
 * through the static paths that Initialize sets, so they point at the resolved files only after
 * Startup has run Initialize. SetResources fills a dictionary with shared transforms and brushes,
 * and Exit releases the mutex only when this instance acquired it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Windows;
using System.Reflection;
using System.IO;
using System.Globalization;
using System.Windows.Media;
using System.Security.Permissions;
using System.Diagnostics;
using System.Threading;
using System.Windows.Interop;

namespace ILauncherSet
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App
    {
        //- 変数宣言 --------------------------------------------
        static string langFilePath = "Language.ini";
        /// <summary>
        /// Holds only the bare file name until Initialize replaces it with the absolute path under
        /// the ini folder; langFilePath is replaced the same way.
        /// </summary>
        static string SettingFilePath = "Setting.ini";
        static bool fullScreen = true;
        /// <summary>
        /// Screen number of the chosen device table entry; Application_Startup sets it from entry 0
        /// and may override it from the first argument.
        /// </summary>
        static byte desktopNum = 0;
        /// <summary>
        /// Index into MachineControl.DeviceTables; Application_Startup can set it only to a value
        /// from 0 to 7.
        /// </summary>
        static byte cmdIndex = 0;
        //- 接続フラグ
        public static bool bMultiUnitSupport = false;

        /// <summary>
        /// 起動の多重化を防止するMutex
        /// </summary>
        private static Mutex mutex = null;
        /// <summary>
        /// 起動の多重化を防止するMutex制御文字列
        /// </summary>
        private const string AppMutexName = "LauncherSetMutex";
        /// <summary>
        /// デスクトップ番号を取得する引数文字列
        /// </summary>
		private const string DeskTopNumArg = "1";
        /// <summary>
        /// iniファイルからロケールデータを取得するセクション名
        /// </summary>
        private const string IniSectionName = "iLauncherSet";
        /// <summary>
        /// ロケールデータフォルダ名
        /// </summary>
		private const string LocaleFolder = @"Locale\";
        /// <summary>
        /// ロケールデータのファイル名
        /// </summary>
        private const string LangIniFileName = "Language.ini";
        /// <summary>
        /// インストール設定データファイルのセクション名
        /// </summary>
        private const string SettingIniSectionName = "Settings";
        /// <summary>
        /// インストール設定データファイルのフォルダ名
        /// </summary>
		private const string SettingFolder = @"ini\";
        /// <summary>
        /// インストール設定データファイル
        /// </summary>
        private const string SettingIniFileName = "Setting.ini";

        /// <summary>
        /// アプリケーションが起動しているWindowsプラットフォームがWindows XPかどうかを見定めます。
        /// </summary>
        internal static bool IsWinXP
        {
            get
            {
                if (System.Environment.OSVersion.Version.Major < 6)
                {
                    //メジャーバージョンが6未満ならWindows XPかそれ以前
                    return true;
                }
                return false;
            }
        }

		/// <summary>
		/// アプリケーションが全画面で起動されたかどうかを返します。
		/// </summary>
		internal static bool IsFullScreen
		{
			get { return App.fullScreen; }
		}

		/// <summary>
        /// アプリケーション起動時の引数から判断した、アプリケーションを表示するデスクトップ番号を返します。
        /// </summary>
        internal static byte IsDeskTopNum
        {
            get { return App.desktopNum; }
        }

        /// <summary>
        /// リソース辞書を設定します。
        /// </summary>
        /// <param name="rd">設定するリソース辞書</param>
        internal static void SetResources(ResourceDictionary rd)
        {
            //スタイル用
			ScaleTransform scaleTransform = new ScaleTransform(1.1, 1.1);
			// The same ScaleTransform instance is also the first child of PressTransform, so both
			// resources share one object.
			rd["ForcusTransform"] = scaleTransform;

			// TransformGroup applies its children in order, so the 1.1 scale is applied first and
			// the 5,5 offset afterwards, unscaled.
			TransformGroup transGroup = new TransformGroup();
			transGroup.Children.Add(scaleTransform);
			transGroup.Children.Add(new TranslateTransform(5, 5));
			rd["PressTransform"] = transGroup;

			rd["PBlueBrush"] =                                     //!< 青の原色(表示で使われている色)
				new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x5B, 0xAC));
			rd["PBlueGradBrush"] =                                 //!< 青の原色グラデーション
				GetVerticalLinearBrush(Color.FromArgb(0xFF,0x59,0xB0,0xFF), Color.FromArgb(0xFF, 0x00, 0x5B, 0xAC));
			rd["NormalBorderBrush"] =                              //!< 境界線の色
				new SolidColorBrush(Color.FromArgb(0xFF, 0x7f, 0x7f, 0x7f));
			rd["NormalGradBrush"] =                                //!< 標準色のグラデーション
				GetVerticalLinearBrush(Color.FromArgb(0xFF, 0xEF, 0xEF, 0xEF), Color.FromArgb(0xFF, 0xCF, 0xCF, 0xCF));
			rd["DisableTextBrush"] =                               //!< 文字変更不可の色
				new SolidColorBrush(Color.FromArgb(0xFF,0xBF, 0xBF, 0xBF));
			rd["DisableBorderBrush"] =                             //!< 境界線の色(無効時)
				new SolidColorBrush(Color.FromArgb(0xFF,0xBF, 0xBF, 0xBF));
			rd["DisableGradBrush"] =                               //!< 標準色のグラデーション(無効時)
				GetVerticalLinearBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF), Color.FromArgb(0xFF, 0xDF, 0xDF, 0xDF));
			rd["PressTextBrush"] =                                 //!< 押下時の文字列の色
				new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
        }

        /// <summary>
        /// 設定データのファイルから文字列を取得します。
        /// </summary>
        /// <param name="key">取得する文字列のキー</param>
        /// <param name="defStr">取得する文字列が存在しないときの初期値</param>
        /// <returns>取得された文字列</returns>
        internal static string GetSettingString(string key, string defStr)
        {
            string value = String.Empty;
            try
            {
                int MULTI = 1;
                StringBuilder temp = new StringBuilder(256 * MULTI);
                // GetPrivateProfileString returns the number of characters copied, and it returns
                // capacity minus one when the value was cut off. In that case the buffer grows by
                // 256 and the read is repeated. For example, a 300-character value returns 255
                // with 256 slots, then 300 with 512, and the loop stops.
                while (NativeMethods.GetPrivateProfileString(SettingIniSectionName, key, null, temp, (uint)temp.Capacity, SettingFilePath) == (temp.Capacity - 1))
                {
                    temp.Remove(0, temp.Length);
                    MULTI++;
                    temp = new StringBuilder(256 * MULTI);
                }
                // A missing key and a key with an empty value both return defStr, because null is
                // passed as the native default.
                if (!String.IsNullOrEmpty(temp.ToString()))
                {
                    value = temp.ToString();
                }
                else
                {
                    return defStr;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // When this exception is thrown during the read, the caller gets defStr instead of
                // a partial value.
                return defStr;
            }
            return value;
        }

        /// <summary>
        /// ローカライズデータのファイルから文字列を取得します。
        /// </summary>
        /// <param name="key">取得する文字列のキー</param>
        /// <param name="defStr">取得する文字列が存在しないときの初期値</param>
        /// <returns>取得された文字列</returns>
        internal static string GetLocalizeString(string key, string defStr)
        {
            string value = String.Empty;
            try
            {
                int MULTI = 1;
                StringBuilder temp = new StringBuilder(256*MULTI);
                // Works the same way as GetSettingString, except that it reads the iLauncherSet
                // section of the resolved Language.ini.
                while (NativeMethods.GetPrivateProfileString(IniSectionName, key, null, temp, (uint)temp.Capacity, langFilePath) == (temp.Capacity - 1))
                {
                    temp.Remove(0, temp.Length);
                    MULTI++;
                    temp = new StringBuilder(256*MULTI);
                }
                if (!String.IsNullOrEmpty(temp.ToString()))
                {
                    value = temp.ToString();
                }
                else
                {
                    return defStr;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return defStr;
            }
            return value;
        }

        /// <summary>
        /// 指定された相対パスを、アプリケーション実行ファイルの位置を基準に絶対パスに直します。
        /// </summary>
        /// <param name="path">変換する相対パス</param>
        /// <returns>変換された絶対パス</returns>
        internal static string GetFullPath(string path)
        {
            Assembly ass = Assembly.GetExecutingAssembly();
            // Keeping the trailing backslash makes the Uri a folder, so relative paths resolve
            // inside it instead of replacing the last segment. For example,
            // C:\App\ILauncherSet.exe gives C:\App\, and .\ini\ then resolves to C:\App\ini\.
            Uri baseUri = new Uri(ass.Location.Substring(0, ass.Location.LastIndexOf('\\') + 1));
            string retPath = baseUri.LocalPath;
            try
            {
                // If resolution throws one of the caught exceptions, the method returns the
                // executable's folder itself.
                Uri resultUri = new Uri(baseUri, path);
                retPath = resultUri.LocalPath;
            }
            catch (ArgumentNullException)
            {
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (UriFormatException)
            {
            }
            return retPath;
        }

        /// <summary>
        /// アプリケーションを初期化します。
        /// カレントフォーマットに従ったフォルダからローカライズデータ、プロパティのデータを読み込みます。
        /// </summary>
        static void Initialize()
        {
            //現在のLocaleディレクトリ決定
            string culture = CultureInfo.CurrentUICulture.LCID.ToString(CultureInfo.InvariantCulture) + "\\";
            // The folder name is the UI culture's LCID written in invariant digits, for example
            // Locale\1041\ for a culture whose LCID is 1041.
            string localeDir = GetFullPath(@".\" + LocaleFolder + culture);
            // When the current culture has no Language.ini, the Locale\1033\ folder is used
            // instead, and that file's existence is not checked.
            if (!File.Exists(localeDir + LangIniFileName))
            {
                localeDir = GetFullPath(@".\Locale\1033\");
            }
            langFilePath = localeDir + LangIniFileName;
            // Setting.ini is always taken from the ini folder next to the executable and does not
            // depend on the culture.
            SettingFilePath = GetFullPath(@".\" + SettingFolder) + SettingIniFileName;
        }

        /// <summary>
        /// 起動済みのインスタンスがあるなら、そのウィンドウをフォアグラウンドにします。
        /// </summary>
        static void SetForeground()
        {
            System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            // Processes are matched by name, so every other process with this executable's process
            // name gets its main window raised.
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName);

            foreach (System.Diagnostics.Process process in processes)
            {
                if (process.Id != currentProcess.Id)
                {
                    NativeMethods.BringWindowToTop(process.MainWindowHandle);
                    NativeMethods.SetForegroundWindow(process.MainWindowHandle);
                }
            }
        }

        /// <summary>
        /// Builds a gradient from topColor to bottomColor that runs from the top edge to the bottom
        /// edge, using relative coordinates across the horizontal center.
        /// </summary>
        static internal Brush GetVerticalLinearBrush(Color topColor, Color bottomColor)
        {
            LinearGradientBrush ret = new LinearGradientBrush();
            ret.StartPoint = new Point(0.5, 0);
            ret.EndPoint = new Point(0.5, 1);
            GradientStop GradStop = new GradientStop();
            GradStop.Color = topColor;
            GradStop.Offset = 0;
            ret.GradientStops.Add(GradStop);
            GradStop = new GradientStop();
            GradStop.Color = bottomColor;
            GradStop.Offset = 1;
            ret.GradientStops.Add(GradStop);
            return ret;
        }

        /// <summary>
        /// アプリケーション開始時に実行される処理です。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベントデータ</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            mutex = new System.Threading.Mutex(false, AppMutexName);
            // A zero timeout makes the check non-blocking, and false means another instance
            // already owns the named mutex.
            if (!mutex.WaitOne(0,false))
            {
                SetForeground();
                // This instance never owned the mutex, so it only closes the handle. Setting mutex
                // to null stops Application_Exit from calling ReleaseMutex.
                mutex.Close();
                mutex = null;

                //アプリケーションの終了を実行
                Shutdown();
                return;
            }

            // Paths are resolved before MachineControl starts, so any later string lookup reads
            // the located ini files.
            Initialize();
             
            // If MachineControl fails to initialize, the application shuts down, and
            // Application_Exit still releases the mutex this instance holds.
            if( !MachineControl.Initialize() ) { Shutdown(); return; }

            cmdIndex   = 0;
            // With no usable argument, the screen from device table entry 0 is used.
            desktopNum = MachineControl.DeviceTables[cmdIndex].ucScreenNo;
           
         
            // DeskTopNumArg has length 1, so this only checks that at least one argument was
            // given.
            if (DeskTopNumArg.Length <= e.Args.Length)
            {
                // Digits encode to their ASCII byte values in Shift_JIS, so the comparison below
                // works on the first character's code.
                byte[] code = Encoding.GetEncoding("Shift_JIS").GetBytes(e.Args[0]);

                // Only the first byte is checked. The digits '0' to '7' (0x30 to 0x37) select
                // device table entries 0 to 7, so "3" gives index 3 and "12" gives index 1. An
                // empty argument keeps entry 0.
                if (1 <= code.Length && 0x30 <= code[0] && code[0] < 0x38)
                {
                    cmdIndex = (byte)(code[0] - 0x30);
                    desktopNum = MachineControl.DeviceTables[cmdIndex].ucScreenNo;
                }
            }

        }


        /// <summary>
        /// アプリケーション終了時に実行される処理です。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベントデータ</param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // mutex is non-null only in the instance that acquired it at startup, so only the
            // owner calls ReleaseMutex.
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
    }
}
