/*
 * Declares P/Invoke entry points for kernel32, user32 and DispApi.dll, plus sequential structs
 * whose field order and sizes must match the native layouts. The link-table wrappers hide the
 * count argument. The read wrapper allocates an array of the requested count and marshals it in
 * and out, so native writes come back to managed code. The write wrapper sends the whole array
 * with its own length. The callback delegate is marshalled as a stdcall function pointer, so the
 * caller must keep it referenced for as long as native code may call it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ILauncherSet {
	/// <summary>
	/// NativeMethods
	/// </summary>
	/// <remarks>Windows (kernel32/user32) と DispApi.dll (表示器、タッチパネル) の呼び出し</remarks>
	internal static class NativeMethods {
		/// <summary>
		/// DispApi.dll が読み書きするデバイステーブル(C: unsigned char x2, char[260])
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		internal struct DISP_DEV_TABLE {
			/// <summary>
			/// MainWindow reads ucScreenNo as the device's current screen number.
			/// </summary>
			public byte ucEnumID;
			public byte ucScreenNo;
			/// <summary>
			/// ByValTStr embeds a fixed 260-char ANSI buffer in the struct; longer strings are cut
			/// to 259 chars plus a terminator.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string cTouchInstance;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct DISP_LED_STATE {
			public int iColor;
			public int iState;
			public int iPatternState;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct ST_TOUCH_DATA_ {
			/// <summary>
			/// Marshalled as a 4-byte Win32 BOOL rather than a 1-byte bool.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool bStatus;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct TPFILTER_POINT {
			public int lx;
			public int ly;
		}

		/// <summary>
		/// Offset and scale are each an x/y pair, passed by ref to TpFilterSetCoordOffset.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct TPFILTER_CALIBRATE {
			public TPFILTER_POINT stOffset;
			public TPFILTER_POINT stScale;
		}

		/// <summary>
		/// TpFilterAssigneScreenNo の結果通知(タッチされたら true)
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate void FindedTouchPanel(bool successFlag);

		/// <summary>
		/// size must not exceed buf's capacity; the return value is the number of characters
		/// copied.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern uint GetPrivateProfileString(string section, string key, string def, StringBuilder buf, uint size, string file);

		[DllImport("user32.dll")]
		internal static extern bool BringWindowToTop(IntPtr hWnd);

		[DllImport("user32.dll")]
		internal static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr after, int x, int y, int cx, int cy, uint flags);

		[DllImport("DispApi.dll")]
		internal static extern bool DispApiInit();

		[DllImport("DispApi.dll")]
		internal static extern bool DispApiDestroy();

		/// <summary>
		/// The native side writes the count through ref; that count then sizes the array for
		/// DispDeviceGetLinkTable.
		/// </summary>
		[DllImport("DispApi.dll")]
		internal static extern bool DispDeviceGetPortNum(ref uint count);

		/// <summary>
		/// Arrays are marshalled In-only by default, so [In, Out] is what copies the native writes
		/// back.
		/// </summary>
		[DllImport("DispApi.dll")]
		private static extern bool DispDeviceGetLinkTable([In, Out] DISP_DEV_TABLE[] table, uint count);

		/// <summary>
		/// count 件のテーブルを確保して読み込む
		/// </summary>
		internal static bool DispDeviceGetLinkTable(out DISP_DEV_TABLE[] table, uint count) {
			// A count of 0 yields an empty array passed with count 0.
			table = new DISP_DEV_TABLE[count];
			return DispDeviceGetLinkTable(table, count);
		}

		/// <summary>
		/// Without [Out], changes made by native code are not copied back.
		/// </summary>
		[DllImport("DispApi.dll")]
		private static extern bool DispDeviceSetLinkTable(DISP_DEV_TABLE[] table, uint count);

		/// <summary>
		/// テーブル全件を書き込む
		/// </summary>
		internal static bool DispDeviceSetLinkTable(DISP_DEV_TABLE[] table) {
			// Taking the count from table.Length keeps the count and the array size in agreement.
			return DispDeviceSetLinkTable(table, (uint)table.Length);
		}

		[DllImport("DispApi.dll")]
		internal static extern bool DispGetLEDInfoEx(int index, ref DISP_LED_STATE state);

		[DllImport("DispApi.dll")]
		internal static extern bool DispSetLEDInfoEx(int index, ref DISP_LED_STATE state);

		[DllImport("DispApi.dll")]
		internal static extern bool DispSetLEDColorEx(int index, int color);

		/// <summary>
		/// タッチパネルを開き、その数を返す
		/// </summary>
		[DllImport("DispApi.dll")]
		internal static extern int iTpcCtrlOpen();

		[DllImport("DispApi.dll")]
		internal static extern bool iTpcCtrlClose();

		[DllImport("DispApi.dll")]
		internal static extern bool iTpcCtrlGetTouchData(int index, ref ST_TOUCH_DATA_ data);

		/// <summary>
		/// The caller must give path enough capacity for the native side to write the instance
		/// path.
		/// </summary>
		[DllImport("DispApi.dll")]
		internal static extern bool iTpcCtrlGetTouchInstance(int index, StringBuilder path);

		[DllImport("DispApi.dll")]
		internal static extern bool TpFilterOpen();

		[DllImport("DispApi.dll")]
		internal static extern bool TpFilterClose();

		[DllImport("DispApi.dll")]
		internal static extern bool TpFilterGetDeviceInstPath(byte index, StringBuilder path);

		/// <summary>
		/// timeoutMs の間タッチを待ち、結果を callback に通知する
		/// </summary>
		[DllImport("DispApi.dll")]
		internal static extern bool TpFilterAssigneScreenNo(byte index, int timeoutMs, FindedTouchPanel callback);

		/// <summary>
		/// Cancels a pending TpFilterAssigneScreenNo wait.
		/// </summary>
		[DllImport("DispApi.dll")]
		internal static extern bool TpFilterCancelScreenNo();

		[DllImport("DispApi.dll")]
		internal static extern bool TpFilterSetCoordOffset(byte index, ref TPFILTER_CALIBRATE calibrate);
	}
}
