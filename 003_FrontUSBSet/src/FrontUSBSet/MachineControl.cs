/*
 * Reads and writes single bytes of a device's CONFIG_INFO EEPROM area to check the machine's
 * extended ID and to load or save the front USB setting. Every EEPROM operation opens DispApi with
 * IDispApiInit, which retries for up to DispApiTimeout milliseconds, and closes it with
 * IDispApiDeinit. The device index comes from App.IsCmdIndex. Initialize separately reads the port
 * count and device table into static state that DeviceTables exposes.
 */
using DispApiCommon;
using iDisplayCommon;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace FrontUSBSet
{
    /// <summary>
    /// フロントUSBの設定を扱う本体APIの呼び出し。各処理は IDispApiInit と IDispApiDeinit の間で
    /// ConfigInfo 領域を1バイトずつ読み書きする。
    /// </summary>
    internal static class MachineControl
    {
        /// <summary>
        /// Fixes the size of deviceTables; Initialize rejects any larger port count.
        /// </summary>
        public const int DeviceNumMax = 8;

        //******************************************************************************
        // ConfigInfo領域に対するオフセット(byte単位)の定義
        //******************************************************************************
        private const int OFFSETEXTENDID         = 342;                                 // 拡張ID
        private const int OFFSETFRONTUSBSET      = 53474;                               // フロントUSBの有効/無効 (どのファイルにも記録がないため、このプログラムが決めた位置)

        //******************************************************************************
        // パラメータの定義
        //******************************************************************************
        private const int EXTENDIDZENZAI = 0;                                           // 拡張ID読込み結果: 全在機
        private const int EXTENDIDIDISP = 1;                                            // 拡張ID読込み結果: iDisp
        private const int EXTENDIDFACT = 128;                                           // 拡張ID読込み結果: FACT

        /// <summary>
        /// LoadFromDisp treats only the value 1 as disabled; any other byte, such as 0 or 255,
        /// counts as enabled.
        /// </summary>
        private const byte FRONTUSBDISABLE = 1;                                         // フロントUSBの無効値(それ以外は有効)
        private const byte FRONTUSBENABLE = 0;                                          // フロントUSBの有効値

        /// <summary>
        /// Every read and write moves exactly one byte, so each buffer is one byte of unmanaged
        /// memory.
        /// </summary>
        private const int DISPBUFSIZE = 1;                                              // バッファサイズ
        /// <summary>
        /// Milliseconds that IDispApiInit and IDispApiDeinit keep retrying before they give up.
        /// </summary>
        private const int DispApiTimeout = 1000;

        /// <summary>
        /// Rows past the current count keep whatever an earlier Initialize copied there, or default
        /// values.
        /// </summary>
        private static NativeMethods.DISP_DEV_TABLE[] deviceTables = new NativeMethods.DISP_DEV_TABLE[DeviceNumMax];
        private static int numOfDevice = 0;

        internal static NativeMethods.DISP_DEV_TABLE[] DeviceTables
        {
            get { return deviceTables; }
        }

        /// <summary>
        /// 接続台数を取得してデバイステーブルを保存する。台数が 1..DeviceNumMax でなければ
        /// メッセージを出して false を返す。
        /// </summary>
        public static bool Initialize()
        {
            bool ret = false;
            // This local shadows the static field, which is set from it only at the end through
            // MachineControl.numOfDevice.
            uint numOfDevice = 0;

            try
            {
                ret = NativeMethods.DispDeviceGetPortNum(ref numOfDevice);
            }
            catch (DllNotFoundException)
            {
                numOfDevice = 0;
                ret = false;
            }

            if (ret == true)
            {
                ret = false;
                // A count of 0 or 9 fails here; 1 to 8 goes on to read the table.
                if ((numOfDevice > 0) && (numOfDevice <= DeviceNumMax))
                {
                    // This path calls DispApiInit once with no retry, unlike the EEPROM methods.
                    if (NativeMethods.DispApiInit())
                    {
                        NativeMethods.DISP_DEV_TABLE[] deviceTablesTemp = null;

                        ret = NativeMethods.DispDeviceGetLinkTable(out deviceTablesTemp, numOfDevice);
                        // Destroy follows the table read whether or not the read succeeded.
                        NativeMethods.DispApiDestroy();

                        if (ret == true)
                        {
                            for (uint i = 0; i < numOfDevice; i++)
                            {
                                deviceTables[i] = deviceTablesTemp[i];
                            }
                        }
                    }
                }
            }

            if (ret == false)
            {
                // Any failure zeroes the count so that the message below is shown.
                numOfDevice = 0;
            }

            MachineControl.numOfDevice = (int)numOfDevice;
            if (MachineControl.numOfDevice == 0)
            {
                MessageBox.Show("Not found iDisplay device.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 拡張IDが EXTENDIDIDISP か EXTENDIDFACT のときだけ true を返す。
        /// </summary>
        internal static bool CheckExtendID()
        {
            bool ret = false;

            // If DispApi cannot be opened within the timeout, the check fails.
            if (!IDispApiInit())
            {
                return ret;
            }

            IntPtr ptrData = Marshal.AllocHGlobal(DISPBUFSIZE);
            if (NativeMethods.DispReadEEPROMDataEx(App.IsCmdIndex, (int)DISP_DATA_NO.CONFIG_INFO, OFFSETEXTENDID, DISPBUFSIZE, ptrData))
            {
                byte extendID = Marshal.ReadByte(ptrData);
                // An ID of 1 or 128 passes; 0 or any other value fails.
                ret = (extendID == EXTENDIDIDISP) || (extendID == EXTENDIDFACT);
            }
            // Freed whether or not the read succeeded.
            Marshal.FreeHGlobal(ptrData);

            // Its result does not change the returned value.
            IDispApiDeinit();

            return ret;
        }

        /// <summary>
        /// 読込みに失敗したときは有効のままにする。
        /// </summary>
        internal static bool LoadFromDisp(ref int frontUSBEn)
        {
            // Preset so that every failure path leaves the switch on enabled.
            frontUSBEn = UCEnableSW.SWEnable;

            bool ret = false;

            if (!IDispApiInit())
            {
                return ret;
            }

            IntPtr ptrData = Marshal.AllocHGlobal(DISPBUFSIZE);
            if (NativeMethods.DispReadEEPROMDataEx(App.IsCmdIndex, (int)DISP_DATA_NO.CONFIG_INFO, OFFSETFRONTUSBSET, DISPBUFSIZE, ptrData))
            {
                if (Marshal.ReadByte(ptrData) == FRONTUSBDISABLE)
                {
                    frontUSBEn = UCEnableSW.SWDisable;
                }
                // True means the read worked, whichever value it found.
                ret = true;
            }
            Marshal.FreeHGlobal(ptrData);

            IDispApiDeinit();

            return ret;
        }

        /// <summary>
        /// 読み込んだ値と違うときだけ書き込む。
        /// </summary>
        internal static bool SaveToDisp(int frontUSBEn)
        {
            bool ret = false;
            int cmdIndex = App.IsCmdIndex;

            if (!IDispApiInit())
            {
                return ret;
            }

            // SWDisable maps to 1; any other switch value maps to 0.
            byte newData = (frontUSBEn == UCEnableSW.SWDisable) ? FRONTUSBDISABLE : FRONTUSBENABLE;
            IntPtr ptrData = Marshal.AllocHGlobal(DISPBUFSIZE);
            // Reading first lets an unchanged byte skip the write and still return true; if the
            // read fails, nothing is written and false is returned.
            if (NativeMethods.DispReadEEPROMDataEx(cmdIndex, (int)DISP_DATA_NO.CONFIG_INFO, OFFSETFRONTUSBSET, DISPBUFSIZE, ptrData))
            {
                if (Marshal.ReadByte(ptrData) == newData)
                {
                    ret = true;
                }
                else
                {
                    Marshal.WriteByte(ptrData, newData);
                    ret = NativeMethods.DispWriteEEPROMDataEx(cmdIndex, (int)DISP_DATA_NO.CONFIG_INFO, OFFSETFRONTUSBSET, DISPBUFSIZE, ptrData);
                }
            }
            Marshal.FreeHGlobal(ptrData);

            IDispApiDeinit();

            return ret;
        }

        //******************************************************************************
        // dispapi
        //******************************************************************************
        private static bool IDispApiInit()
        {
            bool ret = false;

            // Masking with Int32.MaxValue keeps the tick count in 0..2147483647, so the wrap check
            // below works on non-negative values.
            int startCount = (Environment.TickCount & Int32.MaxValue);

            while (ret == false)
            {
                ret = NativeMethods.DispApiInit();
                if (ret == false)
                {
                    int currentCount = (Environment.TickCount & Int32.MaxValue);
                    int nowCount = currentCount - startCount;
                    // If the masked count wraps, for example with start 2147483000 and current
                    // 400, elapsed is (2147483647 - 2147483000) + 400 = 1047, which ends the wait.
                    if (currentCount < startCount)
                    {
                        nowCount = (Int32.MaxValue - startCount) + currentCount;
                    }

                    if (nowCount >= DispApiTimeout)
                    {
                        return false;
                    }

                    // Sleeping 1 ms between attempts keeps the retry loop from spinning.
                    Thread.Sleep(1);
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the same retry and wrap handling as IDispApiInit, applied to DispApiDestroy.
        /// </summary>
        private static bool IDispApiDeinit()
        {
            bool ret = false;

            int startCount = (Environment.TickCount & Int32.MaxValue);

            while (ret == false)
            {
                ret = NativeMethods.DispApiDestroy();
                if (ret == false)
                {
                    int currentCount = (Environment.TickCount & Int32.MaxValue);
                    int nowCount = currentCount - startCount;
                    if (currentCount < startCount)
                    {
                        nowCount = (Int32.MaxValue - startCount) + currentCount;
                    }

                    if (nowCount >= DispApiTimeout)
                    {
                        return false;
                    }

                    Thread.Sleep(1);
                }
            }

            return true;
        }
    }
}
