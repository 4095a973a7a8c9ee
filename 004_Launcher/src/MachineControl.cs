/*
 * Re-reads the connected port count and the device rows from DispApi.dll on each call, and returns
 * false quietly on any failure.
 */
using System;

using DispApiCommon;

namespace Launcher
{
    /// <summary>
    /// 本体のデバイステーブルを扱います。毎秒呼ばれることがあり、iDisplay が無くても
    /// メッセージは出しません(ランチャーはデバイス無しでも動きます)。
    /// </summary>
    internal static class MachineControl
    {
        public const int DeviceNumMax = 8;

        /// <summary>
        /// Only the first portNum rows are overwritten, so rows beyond them keep their earlier
        /// contents.
        /// </summary>
        private static NativeMethods.DISP_DEV_TABLE[] deviceTables = new NativeMethods.DISP_DEV_TABLE[DeviceNumMax];

        internal static NativeMethods.DISP_DEV_TABLE[] DeviceTables
        {
            get { return deviceTables; }
        }

        /// <summary>
        /// 接続台数をその都度数え直し、デバイステーブルを読み込みます。
        /// </summary>
        /// <returns>台数が 1..DeviceNumMax でテーブルを読めたら true</returns>
        internal static bool Initialize()
        {
            bool bRet = false;
            uint portNum = 0;

            try
            {
                bRet = NativeMethods.DispDeviceGetPortNum(ref portNum);
            }
            catch (DllNotFoundException)
            {
                bRet = false;
            }

            // Because of short-circuit order, DispApiInit_s runs only when the count is between 1
            // and 8.
            if (!bRet || portNum == 0 || portNum > DeviceNumMax || !App.DispApiInit_s())
            {
                return false;
            }

            NativeMethods.DISP_DEV_TABLE[] temp;
            bRet = NativeMethods.DispDeviceGetLinkTable(out temp, portNum);
            // Called after the read whatever its result, pairing with the successful DispApiInit_s
            // above.
            App.DispApiDestroy_s();
            if (bRet)
            {
                for (int i = 0; i < portNum; i++)
                {
                    deviceTables[i] = temp[i];
                }
            }
            return bRet;
        }
    }
}
