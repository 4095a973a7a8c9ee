/*
 * Reads and writes the two buzzer settings, each stored in one byte of the device's configuration
 * EEPROM area, through the native display API, and signals a named global event when settings are
 * applied. Initialize enumerates the attached devices and caches up to eight link table entries.
 * CheckExtendID, LoadFromDisp and SaveToDisp each open an API session with IDispApiInit, and do a
 * one-byte read or read-modify-write through a single unmanaged buffer. Each then frees the buffer
 * and closes the session with IDispApiDeinit. The device addressed is the one selected by
 * App.IsCmdIndex.
 */
using DispApiCommon;
using iDisplayCommon;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace BuzzerSet
{
    internal static class MachineControl
    {
        /// <summary>
        /// Upper bound on the device count accepted by Initialize, and the fixed length of
        /// deviceTables.
        /// </summary>
        public const int DeviceNumMax = 8;

        /// <summary>
        /// Logical values exchanged with BuzzerClient and UCEnableSW: 0 is off and 1 is on for both
        /// buzzers.
        /// </summary>
        internal const int ClickBuzzerDisable = 0;
        internal const int ClickBuzzerEnable = 1;

        internal const int PowerOnBuzzerDisable = 0;
        internal const int PowerOnBuzzerEnable = 1;
        //******************************************************************************
        // ConfigInfo領域に対するオフセット(byte単位)の定義
        //******************************************************************************
        private const int OFFSETEXTENDID         = 342;                                 // 拡張ID
        /// <summary>
        /// Byte offsets into the CONFIG_INFO data block: the power-on setting is one bit of its
        /// byte, while the click setting uses the whole byte.
        /// </summary>
        private const int OFFSETPOWERBZRSET      = 1984;                                // 電源投入時ブザーの有無
        private const int OFFSETTOUCHBZRSET      = 53472;                               // クリックブザーの有無

        //******************************************************************************
        // パラメータの定義
        //******************************************************************************
        private const int EXTENDIDZENZAI = 0;                                           // 拡張ID読込み結果: 全在機
        private const int EXTENDIDIDISP = 1;                                            // 拡張ID読込み結果: iDisp
        private const int EXTENDIDFACT = 128;                                           // 拡張ID読込み結果: FACT

        private const byte CLKBZRENABLE = 1;                                            // クリックブザーの有効値
        private const byte CLKBZRDISABLE = 0;                                           // クリックブザーの無効値

        /// <summary>
        /// Only bit 0 of the power-on byte holds the setting, and SaveToDisp keeps the other seven
        /// bits as read.
        /// </summary>
        private const byte MASKPWRBZR = 0x01;                                           // 電源投入時ブザーの有無(ビット0)

        /// <summary>
        /// Every EEPROM access in this class moves exactly one byte.
        /// </summary>
        private const int DISPBUFSIZE = 1;                                              // バッファサイズ
        private const bool DISPSUCCESS = true;
        private const bool DISPFAIL = false;
        /// <summary>
        /// Milliseconds for which IDispApiInit and IDispApiDeinit keep retrying before they give
        /// up.
        /// </summary>
        private const int DispApiTimeout = 1000;

        /// <summary>
        /// The Global prefix places the event in the global kernel object namespace, so it can be
        /// opened from other sessions.
        /// </summary>
        private const string ServiceEventName = @"Global\DispBuzzerEvt";

        /// <summary>
        /// Filled by Initialize; entries past numOfDevice keep their default values.
        /// </summary>
        private static NativeMethods.DISP_DEV_TABLE[] deviceTables = new NativeMethods.DISP_DEV_TABLE[DeviceNumMax];
        private static int numOfDevice = 0;

        internal static NativeMethods.DISP_DEV_TABLE[] DeviceTables
        {
            get { return deviceTables; }
        }

        public static bool Initialize()
        {
            bool ret = false;
            // This local shadows the static numOfDevice field, which is written only at the end,
            // from the local's final value.
            uint numOfDevice = 0;

            try
            {
                ret = NativeMethods.DispDeviceGetPortNum(ref numOfDevice);
            }
            catch (DllNotFoundException)
            {
                // A missing native library is handled the same way as finding no device.
                numOfDevice = 0;
                ret = false;
            }
            
            if (ret == true)
            {
                ret = false;
                // A count of 0 or one above DeviceNumMax is rejected; for example, 9 devices
                // leaves ret false and leads to the not-found message.
                if ((numOfDevice > 0) && (numOfDevice <= DeviceNumMax))
                {
                    if (NativeMethods.DispApiInit())
                    {
                        NativeMethods.DISP_DEV_TABLE[] deviceTablesTemp = null;

                        ret = NativeMethods.DispDeviceGetLinkTable(out deviceTablesTemp, numOfDevice);
                        // The API session is closed right after the table is fetched, and the copy
                        // below works only on the returned managed array.
                        NativeMethods.DispApiDestroy();

                    if (ret == true)
                        {
                            for (uint i = 0; i < numOfDevice; i++)
                            {
                                // Copies only the first numOfDevice entries, and the fixed array
                                // keeps its length of eight.
                                deviceTables[i] = deviceTablesTemp[i];
                            }
                        }
                    }
                }
            }

            // Any failure along the way, including DispApiInit or the table fetch returning false,
            // ends here and zeroes the count.
            if (ret == false)
            {
                numOfDevice = 0;
            }

            MachineControl.numOfDevice = (int)numOfDevice;
            if (MachineControl.numOfDevice == 0)
            {
                // Shows a blocking message box, while callers see only the false result.
                MessageBox.Show("Not found iDisplay device.");
                return false;
            }
            return true;
        }

        internal static bool CheckExtendID()
        {
            bool ret = false;
            int cmdIndex = App.IsCmdIndex;

            //******************************************************************************
            // dispapi初期化(排他制御を考慮)
            //******************************************************************************
            if (!IDispApiInit())
            {
                // Returns false without touching the device when the session cannot be opened
                // within the timeout.
                return ret;
            }

            //******************************************************************************
            // EEPROM読出
            //******************************************************************************
            byte[] bufData = new byte[DISPBUFSIZE];
            // One unmanaged byte is the transfer buffer: the native read fills it, and
            // Marshal.Copy moves it into the managed array.
            IntPtr ptrData = Marshal.AllocHGlobal(DISPBUFSIZE);
            if (NativeMethods.DispReadEEPROMDataEx(cmdIndex, (int)DISP_DATA_NO.CONFIG_INFO, OFFSETEXTENDID, DISPBUFSIZE, ptrData))
            {
                Marshal.Copy(ptrData, bufData, 0, DISPBUFSIZE);
                // Only the stored values 1 and 128 give true; 0, any other value and a failed read
                // all leave ret false.
                if (bufData[0] == EXTENDIDZENZAI)
                {
                    ret = false;
                }
                else if (bufData[0] == EXTENDIDIDISP)
                {
                    ret = true;
                }
                else if (bufData[0] == EXTENDIDFACT)
                {
                    ret = true;
                }
            }
            // Reached on both paths, because no return lies between the allocation and this line.
            Marshal.FreeHGlobal(ptrData);

            //******************************************************************************
            // dispapi終了(排他制御を考慮)
            //******************************************************************************
            IDispApiDeinit();

            return ret;
        }

        internal static bool LoadFromDisp(ref int clkBzrEn, ref int pwrOnBzrEn)
        {
            // Defaults are set first, so a failed session or a failed read leaves click off and
            // power-on on for the affected value.
            clkBzrEn = ClickBuzzerDisable;
            pwrOnBzrEn = PowerOnBuzzerEnable;

            bool ret = false;
            int cmdIndex = App.IsCmdIndex;

            //******************************************************************************
            // dispapi初期化(排他制御を考慮)
            //******************************************************************************
            if (!IDispApiInit())
            {
                return ret;
            }

            //******************************************************************************
            // EEPROM読出
            //******************************************************************************
            byte[] bufData = new byte[DISPBUFSIZE];
            IntPtr ptrData = Marshal.AllocHGlobal(DISPBUFSIZE);
            //***** 電源ブザー *****
            if (NativeMethods.DispReadEEPROMDataEx(cmdIndex, (int)DISP_DATA_NO.CONFIG_INFO, OFFSETPOWERBZRSET, DISPBUFSIZE, ptrData))
            {
                Marshal.Copy(ptrData, bufData, 0, DISPBUFSIZE);

                // Only bit 0 counts; for example, a stored 0x03 reads as enabled and 0x02 reads as
                // disabled.
                if ((bufData[0] & MASKPWRBZR) == 0x00)
                {
                    pwrOnBzrEn = PowerOnBuzzerDisable;
                }
                else
                {
                    pwrOnBzrEn = PowerOnBuzzerEnable;
                }
                // ret becomes true only when this first read succeeds; the click read can then
                // only keep it or clear it.
                ret = true;
            }
            //***** クリックブザー *****
            if (NativeMethods.DispReadEEPROMDataEx(cmdIndex, (int)DISP_DATA_NO.CONFIG_INFO, OFFSETTOUCHBZRSET, DISPBUFSIZE, ptrData))
            {
                Marshal.Copy(ptrData, bufData, 0, DISPBUFSIZE);

                // Only the exact byte 1 means enabled; for example, 0xFF reads as disabled.
                if (bufData[0] == CLKBZRENABLE)
                {
                    clkBzrEn = ClickBuzzerEnable;
                }
                else
                {
                    clkBzrEn = ClickBuzzerDisable;
                }
                // ANDing with true keeps the power-on result. A failed click buzzer read makes
                // the result false below.
                ret &= true;
            }
            else
            {
                ret = false;
            }
            Marshal.FreeHGlobal(ptrData);

            //******************************************************************************
            // dispapi終了(排他制御を考慮)
            //******************************************************************************
            IDispApiDeinit();

            // True only when both reads succeeded.
            return ret;
        }

        internal static bool SaveToDisp(int clkBzrEn, int pwrOnBzrEn)
        {
            bool ret = false;
            int cmdIndex = App.IsCmdIndex;

            //******************************************************************************
            // dispapi初期化(排他制御を考慮)
            //******************************************************************************
            if (!IDispApiInit())
            {
                return ret;
            }

            //******************************************************************************
            // EEPROM書込
            //******************************************************************************
            byte[] bufData = new byte[DISPBUFSIZE];
            byte newData = 0;
            IntPtr ptrData = Marshal.AllocHGlobal(DISPBUFSIZE);
            //***** 電源ブザー *****
            if (NativeMethods.DispReadEEPROMDataEx(cmdIndex, (int)DISP_DATA_NO.CONFIG_INFO, OFFSETPOWERBZRSET, DISPBUFSIZE, ptrData))
            {
                Marshal.Copy(ptrData, bufData, 0, DISPBUFSIZE);
                // The masked bit is compared with the raw int argument, so an unchanged setting of
                // 0 or 1 skips the write entirely.
                if ((bufData[0] & MASKPWRBZR) == pwrOnBzrEn)
                {
                    ret = true;
                }
                else
                {
                    // Read-modify-write that keeps bits 1 to 7 and takes bit 0 from pwrOnBzrEn.
                    // For example, a stored 0x06 with pwrOnBzrEn 1 gives 0x07, and a stored 0x07
                    // with 0 gives 0x06.
                    newData = (byte)((bufData[0] & ~MASKPWRBZR) | (pwrOnBzrEn & MASKPWRBZR));
                    bufData[0] = newData;

                    // The managed byte is copied back into the same unmanaged buffer before the
                    // native write.
                    Marshal.Copy(bufData, 0, ptrData, DISPBUFSIZE);
                    if (NativeMethods.DispWriteEEPROMDataEx(cmdIndex, (int)DISP_DATA_NO.CONFIG_INFO, OFFSETPOWERBZRSET, DISPBUFSIZE, ptrData))
                    {
                        ret = true;
                    }
                }
            }
            //***** クリックブザー *****
            bool clkRet = false;
            // The click step runs even when the power-on step failed, and it reuses the same
            // buffer.
            if (NativeMethods.DispReadEEPROMDataEx(cmdIndex, (int)DISP_DATA_NO.CONFIG_INFO, OFFSETTOUCHBZRSET, DISPBUFSIZE, ptrData))
            {
                Marshal.Copy(ptrData, bufData, 0, DISPBUFSIZE);
                // Any value other than ClickBuzzerDisable is stored as enabled; for example, 2
                // writes the byte 1.
                if (clkBzrEn == ClickBuzzerDisable)
                {
                    newData = CLKBZRDISABLE;
                }
                else
                {
                    newData = CLKBZRENABLE;
                }

                // The write is skipped when the stored byte already equals the target, so applying
                // with no change leaves the EEPROM untouched.
                if (bufData[0] == newData)
                {
                    // The click buzzer result is kept apart and ANDed into the power-on result
                    // below, so SaveToDisp returns true only when both steps succeed.
                    clkRet = true;
                }
                else
                {
                    bufData[0] = newData;

                    Marshal.Copy(bufData, 0, ptrData, DISPBUFSIZE);
                    if (NativeMethods.DispWriteEEPROMDataEx(cmdIndex, (int)DISP_DATA_NO.CONFIG_INFO, OFFSETTOUCHBZRSET, DISPBUFSIZE, ptrData))
                    {
                        clkRet = true;
                    }
                }
            }
            ret &= clkRet;
            Marshal.FreeHGlobal(ptrData);

            //******************************************************************************
            // dispapi終了(排他制御を考慮)
            //******************************************************************************
            IDispApiDeinit();

            return ret;
        }

        internal static bool SetEventToService()
        {
            EventWaitHandle evt = null;
            try
            {
                // Opens an event that some other process must already have created; each failure
                // caught below yields false.
                evt = EventWaitHandle.OpenExisting(ServiceEventName);                                                                                                                                                 
            }
            catch (ArgumentException)
            {
                evt = null;
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                evt = null;
            }
            catch (System.IO.IOException)
            {
                evt = null;
            }
            catch (UnauthorizedAccessException)
            {
                evt = null;
            }
            if (evt == null)
            {
                return false;
            }
            else
            {
                evt.Set();
                // The handle is needed only for the Set call, so it is closed immediately
                // afterwards.
                evt.Close();
            }
            return true;
        }

        //******************************************************************************
        // dispapi
        //******************************************************************************
        private static bool IDispApiInit()
        {
            bool ret = false;

            // Masking with Int32.MaxValue drops the sign bit, so the tick count stays non-negative
            // even when TickCount itself goes negative.
            int startCount = (Environment.TickCount & Int32.MaxValue);

            while (ret == false)
            {
                // A failed DispApiInit is retried after a 1 ms sleep, until it succeeds or
                // DispApiTimeout milliseconds have passed since the first attempt.
                ret = NativeMethods.DispApiInit();
                if (ret == false)
                {
                    int currentCount = (Environment.TickCount & Int32.MaxValue);
                    int nowCount = currentCount - startCount;
                    if (currentCount < startCount)
                    {
                        // When the masked count wraps past zero, the elapsed time is rebuilt from
                        // the distance to Int32.MaxValue plus the new count; for example, a start
                        // of Int32.MaxValue - 10 and a current count of 5 give 15.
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

        private static bool IDispApiDeinit()
        {
            bool ret = false;

            int startCount = (Environment.TickCount & Int32.MaxValue);

            while (ret == false)
            {
                // Uses the same timed retry loop as IDispApiInit, applied to DispApiDestroy; every
                // caller in this class ignores the result.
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
