/*
 * Splits interop into Win32 calls in iDisplayCommon and DispApi.dll calls in DispApiCommon. Both
 * classes are named NativeMethods, so callers choose one through their using directive, as
 * Launcher's MachineControl does with DispApiCommon. The DispApi side covers device enumeration,
 * firmware version, CPU reset, a tablet control count and starting or stopping the touch service.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace iDisplayCommon
{
    /// <summary>
    /// Windows (kernel32/user32) の呼び出しです。
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern uint GetPrivateProfileString(string section, string key, string def, StringBuilder buf, uint size, string file);

        /// <summary>
        /// Queues the message and returns without waiting for the target window to handle it.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr after, int x, int y, int cx, int cy, uint flags);
    }
}

namespace DispApiCommon
{
    /// <summary>
    /// DispApi.dll (表示器とタッチパネル、タッチサービス) の呼び出しです。
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// DispApi.dll が埋めるデバイステーブル(C: unsigned char x2, char[260])
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct DISP_DEV_TABLE
        {
            public byte ucEnumID;
            public byte ucScreenNo;
            /// <summary>
            /// An inline 260-byte Ansi char array that matches the C layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cTouchInstance;
        }

        [DllImport("DispApi.dll")]
        internal static extern bool DispApiInit();

        [DllImport("DispApi.dll")]
        internal static extern bool DispApiDestroy();

        /// <summary>
        /// Launcher's MachineControl calls this before DispApiInit_s, outside any Init/Destroy
        /// pair.
        /// </summary>
        [DllImport("DispApi.dll")]
        internal static extern bool DispDeviceGetPortNum(ref uint count);

        [DllImport("DispApi.dll")]
        private static extern bool DispDeviceGetLinkTable([In, Out] DISP_DEV_TABLE[] table, uint count);

        /// <summary>
        /// count 件のテーブルを確保して読み込みます。
        /// </summary>
        internal static bool DispDeviceGetLinkTable(out DISP_DEV_TABLE[] table, uint count)
        {
            // Allocates one row per counted port; the call without out resolves to the private
            // extern.
            table = new DISP_DEV_TABLE[count];
            return DispDeviceGetLinkTable(table, count);
        }

        /// <summary>
        /// ファームウェア版数(ANSI、NUL終端、4～15文字)を buf に書きます。
        /// </summary>
        [DllImport("DispApi.dll")]
        internal static extern bool DispGetVersionEx(int index, IntPtr buf);

        [DllImport("DispApi.dll")]
        internal static extern bool DispCPUResetEx(int index);

        /// <summary>
        /// Returns a count as int, not a success flag.
        /// </summary>
        [DllImport("DispApi.dll")]
        internal static extern int iTpcCtrlGetNum();

        /// <summary>
        /// command 1 でタッチサービスを開始、2 で停止します。
        /// </summary>
        [DllImport("DispApi.dll")]
        internal static extern bool TouchServiceControl(int command);
    }
}
