/*
 * Holds shared static state for the device tables, the monitors and their display names. It wraps
 * the native calls for displays, LEDs and touch panels. Initialize must run first: it loads the
 * device link table, counts monitors and names them. The settings controls edit DeviceTables in
 * place, and SaveDeviceTable writes the table back. Each display API call is wrapped in its own
 * DispApiInit/DispApiDestroy pair, while the touch filter stays open between calls and is tracked
 * by isFilterOpened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using System.Text;
using System.Globalization;
using System.Windows.Forms;

namespace ILauncherSet {
	/// <summary>
	/// MachineControl
	/// </summary>
	/// <remarks>本体の機能の制御クラス</remarks>
	internal static class MachineControl {
		public const int ScreenNumMax = 8;
		public const int DeviceNumMax = 8;
		const int DispApiTimeout	= 1000;
		const int FpgaApiTimeout	= 1000;
		const uint XramBlBlockStart	= 0x0010;
		const uint XramBlBlockSize	= 0x0010;
		const byte BlModeMask	= 0x03;

		private static Screen[] screens = new Screen[ScreenNumMax];
		internal static Screen[] Screens { get { return screens; } }
		// デバイス情報テーブル
		internal static NativeMethods.DISP_DEV_TABLE[] DeviceTables { get { return deviceTables; } }
		private static NativeMethods.DISP_DEV_TABLE[] deviceTables = new NativeMethods.DISP_DEV_TABLE[DeviceNumMax];


		internal static int NumOfScreen { get {return numOfScreen;} }
		internal static int NumOfDevice { get { return numOfDevice; } }
		internal static int	NumOfTouch { get { return numOfTouch; } }
		private static int numOfScreen = 0;
		private static int numOfDevice = 0;
		private static int numOfTouch = 0;

		internal static string[] ScreenName { get { return screenName; } }
		/// <summary>
		/// Index 0 names an unassigned screen, and indexes 1 to 8 name monitors in the order
		/// Screen.AllScreens returns them.
		/// </summary>
		private static string[] screenName = {"Unknown", "Screen1", "Screen2",
			"Screen3", "Screen4", "Screen5", "Screen6", "Screen7", "Screen8"};

		private static bool isFilterOpened	= false;

		/// <summary>
		/// Initialize
		/// </summary>
		/// <remarks>初期化</remarks>
		/// <returns>処理成否</returns>
		public static bool Initialize() {
			bool bRet = false;
			uint nPort = 0;

			try {
				// If the native library is missing, this counts as zero devices rather than
				// raising an exception.
				bRet = NativeMethods.DispDeviceGetPortNum(ref nPort);
			}
			catch (DllNotFoundException) {
				nPort = 0;
				bRet = false;
			}

			if (bRet == true) {
				bRet = false;
				// The port count must be between 1 and DeviceNumMax before the table is fetched;
				// only the first nPort entries are copied.
				if ((nPort > 0) && (nPort <= DeviceNumMax) && NativeMethods.DispApiInit()) {
					NativeMethods.DISP_DEV_TABLE[] nTable = null;

					bRet = NativeMethods.DispDeviceGetLinkTable(out nTable, nPort);
					NativeMethods.DispApiDestroy();
					if (bRet == true) {
						// デバイス情報テーブルを保存
						for (int i = 0; i < nPort; ++i) {
							deviceTables[i] = nTable[i];
						}
					}
				}
			}

			// Any failure leaves numOfDevice at 0, which shows a message and makes Initialize
			// return false.
			if (!bRet) {
				nPort = 0;
			}
			numOfDevice = (int)nPort;

			// iDisplayのデバイス数が0ならエラー表示
			if (numOfDevice == 0) {
				System.Windows.MessageBox.Show("Not found iDisplay device.");
				return false;
			}

			ScreenName[0]	= App.GetLocalizeString("Screen0", ScreenName[0]);
			string		format	= App.GetLocalizeString("ScreenFmt", "Screen{0}");
			foreach(Screen screen in Screen.AllScreens) {
				screens[numOfScreen]	= screen;
				// With the default format "Screen{0}", the first monitor is stored at index 1 as
				// "Screen1".
				ScreenName[numOfScreen + 1] = string.Format(CultureInfo.InvariantCulture, format, numOfScreen+1);
				numOfScreen++;
			}

			for (int i = 0; i < nPort; ++i) {
				// Stored screen numbers above the monitor count are reset to 0, which is the
				// "Unknown" entry.
				if (deviceTables[i].ucScreenNo > numOfScreen) {
					deviceTables[i].ucScreenNo = 0;
				}
			}
			return true;
		}

		/// <summary>
		/// SaveDeviceTable
		/// </summary>
		/// <remarks>テーブルデータの保存</remarks>
		public static bool	SaveDeviceTable() {
			bool bRet = false;

			// 接続台数が0、上限を超えていれば保存を行わない
			if (numOfDevice > 0 && numOfDevice <= DeviceNumMax) {
				// Only the active entries are sent, so the array length equals the device count.
				NativeMethods.DISP_DEV_TABLE[] setTables = new NativeMethods.DISP_DEV_TABLE[numOfDevice];

				// テーブルデータをセット
				for (int i = 0; i < numOfDevice; ++i)
					setTables[i] = deviceTables[i];

				if (NativeMethods.DispApiInit()) {
					bRet = NativeMethods.DispDeviceSetLinkTable(setTables);
					NativeMethods.DispApiDestroy();
				}
			}
			return bRet;
		}

		/// <summary>
		/// OpenTouchFilter
		/// </summary>
		/// <remarks>タッチパネルドライバを開く</remarks>
		public static bool OpenTouchFilter( byte index, NativeMethods.FindedTouchPanel func ) {
			// Opening happens once. Later calls return true without registering the callback again
			// until CloseTouchFilter succeeds.
			if(!isFilterOpened) {
				if(NativeMethods.TpFilterOpen() == false) return false;
				isFilterOpened		= true;

				// タッチパネル状態変化通知
				NativeMethods.TpFilterAssigneScreenNo( index, 5000, func );
			}
			return true;
		}

		/// <summary>
		/// CloseTouch_TouchFilter
		/// </summary>
		/// <remarks>タッチパネルドライバを閉じる</remarks>
		public static bool	CloseTouchFilter() {
			// Returns true whether or not closing succeeded; the flag is cleared only when
			// TpFilterClose succeeds.
			if(isFilterOpened) {
				NativeMethods.TpFilterCancelScreenNo();
				if(NativeMethods.TpFilterClose() == true) {
					isFilterOpened= false;
					return true;
				}
			}
			return true;
		}

		/// <summary>
		/// OpenTouch
		/// </summary>
		/// <remarks>タッチパネルドライバを開く</remarks>
		public static int		OpenTouch() {
			// The device count returned here becomes NumOfTouch, which bounds the indexes that
			// GetTouchData polls.
			numOfTouch	= NativeMethods.iTpcCtrlOpen();
			return numOfTouch;
		}
		
		/// <summary>
		/// CloseTouch
		/// </summary>
		/// <remarks>タッチパネルドライバを閉じる</remarks>
		public static bool	CloseTouch() {
			return (NativeMethods.iTpcCtrlClose());
		}
		
		/// <summary>
		/// GetTouchData
		/// </summary>
		/// <remarks>タッチパネルの情報を取得する</remarks>
		public static bool	GetTouchData( int index, ref bool bStatus) {
			NativeMethods.ST_TOUCH_DATA_	data = new NativeMethods.ST_TOUCH_DATA_();
            bool ret = NativeMethods.iTpcCtrlGetTouchData(index, ref data);
			// bStatus is copied out even when the call fails, so callers check the return value
			// first, as ScanTouchTimer_Tick does.
			bStatus	= data.bStatus;
			return ret;
		}
		/// <summary>
		/// GetTouchInstance
		/// </summary>
		/// <remarks>タッチパネルのインスタンス文字列を取得する</remarks>
		public static bool	GetTouchInstance( int index, StringBuilder path) {
			return NativeMethods.iTpcCtrlGetTouchInstance( index, path );
		}
		
		/// <summary>
		/// GetLedStatus
		/// </summary>
		/// <remarks>LEDの現在の状態を取得する</remarks>
		public static bool		GetLedStatus( int device, ref NativeMethods.DISP_LED_STATE status) {
			bool	bRet	= false;
			if(NativeMethods.DispApiInit()) {
				bRet = NativeMethods.DispGetLEDInfoEx( device, ref status );
				NativeMethods.DispApiDestroy();
			}
			return bRet;
		}
		/// <summary>
		/// SetLedStatus
		/// </summary>
		/// <remarks>LEDの状態を設定する</remarks>
		public static bool		SetLedStatus( int device, ref NativeMethods.DISP_LED_STATE status) {
			bool	bRet	= false;
			if(NativeMethods.DispApiInit()) {
				bRet = NativeMethods.DispSetLEDInfoEx( device, ref status );
				NativeMethods.DispApiDestroy();
			}
			return bRet;
		}
		/// <summary>
		/// SetLed
		/// </summary>
		/// <remarks>LEDを制御する</remarks>
		public static bool		SetLedColor( int device, int color ) {
			bool	bRet	= false;
			NativeMethods.DISP_LED_STATE ledState = new NativeMethods.DISP_LED_STATE();
			ledState.iColor			= color;
			ledState.iState			= 1;
			ledState.iPatternState	= 0;
			if(NativeMethods.DispApiInit()) {
				// The returned value reflects only DispSetLEDColorEx, because the result of
				// DispSetLEDInfoEx is overwritten.
				bRet = NativeMethods.DispSetLEDInfoEx( device, ref ledState );
				bRet = NativeMethods.DispSetLEDColorEx( device, color );
				NativeMethods.DispApiDestroy();
			}
			return bRet;
		}
	}
}
