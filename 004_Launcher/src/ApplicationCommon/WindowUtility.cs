/*
 * Defines the device-change message for a running iLauncher and imports FindWindow, which returns
 * IntPtr.Zero when no top-level window matches.
 */
using System;
using System.Runtime.InteropServices;

namespace ApplicationCommon
{
    /// <summary>
    /// 起動中の iLauncher へ送るメッセージ。wParam は表示するデバイスの Index です。
    /// </summary>
    internal enum WakeUpMsg : uint
    {
        WM_CHANGEINDEX = 1025
    }

    internal static class WindowUtility
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindow(string className, string windowName);
    }
}
