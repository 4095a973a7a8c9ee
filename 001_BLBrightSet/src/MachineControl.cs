/*
 * Wraps the native display API for reading and writing the backlight dimming setting of the
 * display at index App.IsCmdIndex. Each operation opens the API with iDispApiInit, performs its
 * EEPROM read or write or its live brightness call, and then closes the API with iDispApiDeinit,
 * so no session survives between calls. The dimming record is a 16-byte block whose last byte is a
 * byte-sum checksum of the first 15 bytes. LoadFromDisp decodes that record, and SaveToDisp
 * rewrites it only when its content differs. Brightness runs from 0 to BrightnessMax here, while
 * the device receives it inverted as BrightnessMax minus brightness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DispApiCommon;
using System.Windows;
using System.Windows.Forms;
using iDisplayCommon;


namespace BLBrightSet
{
    /// <summary>
    /// 本体機能のAPIを扱います。
    /// </summary>
    internal static class MachineControl
    {
        /// <summary>
        /// 調光設定のDispTypeを表します。
        /// </summary>
        /// <strong>
        /// この定義はBrightnessManagerの定義にあわせています。
        /// </strong>
        internal const int TpTypeAnalog = 0; // アナログ調光
        internal const int TpTypeMatrix = 1; // マトリクス調光

        /// <summary>
        /// 自動調光の目標照度 定数
        /// </summary>
        internal const int AutoLevelManual = 0;
        /// <summary>
        /// Levels 1 to 3 are the automatic targets and 0 means manual. AutoLevelMax bounds the
        /// valid range checked by Client and SaveToDisp.
        /// </summary>
        internal const int AutoLevelDark = 1;
        internal const int AutoLevelStandard = 2;
        internal const int AutoLevelBright = 3;
        internal const int AutoLevelMax = AutoLevelBright;

        /// <summary>
        /// 輝度の最大値 定数
        /// </summary>
        internal const int BrightnessMax = 100;

        /// <summary>
        /// Format for the named event, where {0} is the display index; the Global prefix places the
        /// event in the global kernel object namespace.
        /// </summary>
        private const string ServiceEventNameFmt = @"Global\iBrightnessMgrEvt{0}";

        /// <summary>
        /// Upper bound in milliseconds for the retry loops in iDispApiInit and iDispApiDeinit.
        /// </summary>
        private const int DispApiTimeout = 1000; //DispAPIのタイムアウト時間(単位はmsec)

        //マスク定数
        private const byte BlAutoModeMask = 0x03; 

        //オフセット定数
        private const int DispBaseAddr = 320;
        /// <summary>
        /// Added to DispBaseAddr to form the EEPROM address read by GetDispType.
        /// </summary>
        private const int EepromBftOffset = 0x20;

        //extend ID
        private const int OFFSET_EXTEND_ID = 342;
        private const int EXTEND_ID_ZENZAI = 0;//従来機
        private const int EXTEND_ID_IDISP = 1;//iDisplay
        private const int EXTEND_ID_FACT = 0x80;//出荷時

        private const int DISP_BUF_SIZE = 1;

        //DispApiに渡すID
        private const int DISP_ID_EEPROM = 52;
        private const int DISP_ID_BRIGHTNESS = 1;

        /// <summary>
        /// OFFSET_IDISPLAY plus OFFSET_MODE is the EEPROM address of the 16-byte dimming record
        /// read by LoadFromDisp and rewritten by SaveToDisp.
        /// </summary>
        private const int OFFSET_IDISPLAY = 0xD000; //EEPROMオフセット
        private const int OFFSET_MODE = 208; //常用

        /// <summary>
        /// Length of the dimming record: 15 data bytes followed by a checksum byte at index 15.
        /// </summary>
        private const int SIZE_BLBRIGHTNESS = 16; //sizeof(BLBrightness);
        //DispApiの関数の戻り値。FALSEは失敗
        private const bool DISP_SUCCESS = true;
        private const bool DISP_FAIL = false;

        //自動調光判定
        private const byte MODE_MANUAL = 0;
        /// <summary>
        /// These are the device encodings stored in bytes 0 and 1 of the record. They differ from
        /// the AutoLevel constants (for example, LEVEL_DARK is 2 while AutoLevelDark is 1), so
        /// LoadFromDisp and SaveToDisp translate between them.
        /// </summary>
        private const byte MODE_AUTO = 1;
        private const byte LEVEL_DARK = 2;
        private const byte LEVEL_STANDARD = 0;
        private const byte LEVEL_BRIGHT = 1;

        /// <summary>
        /// EEPROM address of the one-byte boot brightness that LoadFromDisp reads after the dimming
        /// record.
        /// </summary>
        private const int OFFSET_BOOT_BRIGHT = 1756;
        private const byte DEFAULT_BRIGHT = 0;
        private const int SIZE_BOOTBRIGHT = 1;

        //iDisplayの画面最大数
        public const int ScreenNumMax = 8;
        //DispAPIに認識させるデバイス最大数
        public const int DeviceNumMax = 8;

        /// <summary>
        /// Screenクラス配列
        /// </summary>
        internal static Screen[] Screens { get { return screens; } }
        /// <summary>
        /// デバイステーブル配列
        /// </summary>
        internal static NativeMethods.DISP_DEV_TABLE[] DeviceTables { get { return deviceTables; } }
        /// <summary>
        /// iDisplayの数
        /// </summary>
        internal static int NumOfDevice { get { return numOfDevice; } }

        /// <summary>
        /// iDisplayが動いているかの確認をしています。
        /// </summary>
        /// <returns>動いていたらtrue、そうでなかったらfalse</returns>
        public static bool Initialize()
        {
            bool bReturn = false;
            UInt32 portNum = 0, deviceNum = 0;

            //接続されているデバイスの数取得
            try
            {
                // A missing native library surfaces as DllNotFoundException on this first call and
                // is treated as zero ports.
                bReturn = NativeMethods.DispDeviceGetPortNum(ref portNum);
            }
            catch (DllNotFoundException)
            {
                portNum = 0;
                bReturn = false;
            }

            if (bReturn)
            {
                bReturn = false;

                // Only 1 to ScreenNumMax ports are accepted, which keeps the copy loop below
                // within the 8-entry deviceTables array.
                if (portNum != 0 && portNum <= ScreenNumMax)
                {
                    if (NativeMethods.DispApiInit())
                    {
                        NativeMethods.DISP_DEV_TABLE[] temp;
                        bReturn = NativeMethods.DispDeviceGetLinkTable(out temp, portNum);
                        // The API session is closed right after the link table is read, before the
                        // result is examined.
                        NativeMethods.DispApiDestroy();
                        if (bReturn)
                        {
                            for (int i = 0; i < portNum; i++)
                            {
                                deviceTables[i] = temp[i];
                            }
                        }
                    }
                }
            }
            // Any failure along the way reports zero devices, which shows the message box and
            // returns false; numOfDevice is assigned only here.
            if (!bReturn)
            {
                portNum = 0;
            }
            numOfDevice = (int)portNum;
            if (numOfDevice == 0)
            {
                System.Windows.MessageBox.Show("Not found iDisplay device.");
                return false;
            }

            return true;//真を返却。
        }

        /// <summary>
        /// extendIDを調べる
        /// </summary>
        /// <returns>動いていたらtrue、そうでなかったらfalse</returns>
        internal static bool CheckExtendID()
        {
            bool bReturn = false;

            int deviceIndex = App.IsCmdIndex;//DispAPIに認識させるデバイスのIndex

            if (iDispApiInit())
            {
                byte[] readBuf = new byte[DISP_BUF_SIZE];

                // Unmanaged one-byte buffer for the native read; it is freed whether or not the
                // read succeeded.
                IntPtr pRead = Marshal.AllocHGlobal(DISP_BUF_SIZE);
                if (NativeMethods.DispReadEEPROMDataEx(deviceIndex, DISP_ID_EEPROM,
                                                        OFFSET_EXTEND_ID, DISP_BUF_SIZE, pRead))
                {
                    Marshal.Copy(pRead, readBuf, 0, DISP_BUF_SIZE);

                    // Only EXTEND_ID_IDISP and EXTEND_ID_FACT yield true. EXTEND_ID_ZENZAI, any
                    // other byte, a failed read or a failed API init all leave false.
                    if (readBuf[0] == EXTEND_ID_ZENZAI)
                    {
                        bReturn = false;
                    }
                    else if (readBuf[0] == EXTEND_ID_IDISP)
                    {
                        bReturn = true;
                    }
                    else if (readBuf[0] == EXTEND_ID_FACT)
                    {
                        bReturn = true;
                    }
                }

                Marshal.FreeHGlobal(pRead);

                iDispApiDeinit();
            }

            return bReturn;
        }


        /// <summary>
        /// 調光設定のタイプを取得します
        /// </summary>
        /// <param name="type">取得したタイプを格納するint変数へのポインタです</param>
        /// <returns>取得に成功すればtrue、失敗したらfalse</returns>
        internal static bool GetDispType(ref int type)
        {
            bool bReturn = false;
            int deviceIndex = App.IsCmdIndex;//DispAPIに認識させるデバイスのIndex

            if (iDispApiInit())
            {
                byte[] readBuf = new byte[4];

                IntPtr pRead = Marshal.AllocHGlobal(4);

                // Four bytes are read, but only bits 4 to 6 of the first byte (mask 0x70) decide
                // the type: matrix when they equal SIZE_BLBRIGHTNESS, analog otherwise. For
                // example, 0x1F masks to 0x10 and gives matrix, while 0x3F masks to 0x30 and gives
                // analog.
                if (NativeMethods.DispReadEEPROMDataEx(deviceIndex, DISP_ID_EEPROM,
                                                       DispBaseAddr + EepromBftOffset, 4, pRead))
                {
                    Marshal.Copy(pRead, readBuf, 0, 4);

                    // type is left untouched when the read or the API init fails; the return value
                    // tells the caller whether it was set.
                    bReturn = true;
                    if ((readBuf[0] & 0x70) == SIZE_BLBRIGHTNESS)
                    {
                        type = TpTypeMatrix;
                    }
                    else
                    {
                        type = TpTypeAnalog;
                    }
                }

                Marshal.FreeHGlobal(pRead);

                iDispApiDeinit();
            }

            return bReturn;
        }

        /// <summary>
        /// 本体から調光設定を読み込む。
        /// </summary>
        /// <param name="autolevel">自動調光目標照度 AutoLevelManualでマニュアル輝度</param>
        /// <param name="brightness">輝度0～</param>
        /// <returns>成功ならtrue, 失敗ならfalse。</returns>
        ///
        /// <strong>
        /// この関数はEEPROM読み込みを行います。
        /// </strong>
        internal static bool LoadFromDisp(ref int autolevel, ref int brightness)
        {
            //初期値
            autolevel = AutoLevelManual;
            // Defaults returned when nothing valid is read: manual mode at full brightness.
            brightness = BrightnessMax;
            bool bReturn = false;

            IntPtr pRead = IntPtr.Zero;

            int deviceIndex = App.IsCmdIndex;//DispAPIに認識させるデバイスのIndex

            // Returns before allocating anything, with the defaults already in the ref parameters.
            if (!iDispApiInit())
            {
                return bReturn;//失敗
            }

            //元値を取得
            byte[] readBuf = new byte[SIZE_BLBRIGHTNESS];

            pRead = Marshal.AllocHGlobal(SIZE_BLBRIGHTNESS);

            //調光設定
            if (NativeMethods.DispReadEEPROMDataEx(deviceIndex, DISP_ID_EEPROM,
                                                    OFFSET_IDISPLAY + OFFSET_MODE, SIZE_BLBRIGHTNESS, pRead))
            {
                Marshal.Copy(pRead, readBuf, 0, SIZE_BLBRIGHTNESS);

                // The record is used only when the byte sum of bytes 0 to 14 equals byte 15. A bad
                // checksum keeps the defaults and does not set success.
                if (GetCheckSum(readBuf, SIZE_BLBRIGHTNESS - 1) == readBuf[SIZE_BLBRIGHTNESS - 1])
                {
                    // Byte 1 is mapped to a target only when byte 0 is MODE_AUTO, and any unknown
                    // byte 1 value in auto mode becomes Standard.
                    if (readBuf[0] == MODE_AUTO)
                    {
                        if (readBuf[1] == LEVEL_DARK)
                        {
                            autolevel = AutoLevelDark;
                        }
                        else if (readBuf[1] == LEVEL_BRIGHT)
                        {
                            autolevel = AutoLevelBright;
                        }
                        else
                        {
                            autolevel = AutoLevelStandard;
                        }
                    }
                    else
                    {
                        autolevel = AutoLevelManual;
                    }

                    // Byte 1 is also taken as the brightness when it is at most BrightnessMax; the
                    // >= 0 test always holds for a byte.
                    if ((readBuf[1] >= 0) && (readBuf[1] <= BrightnessMax))
                    {
                        brightness = readBuf[1];
                    }

                    bReturn = true;
                }
            }

            // The boot brightness read reuses the same 16-byte unmanaged buffer and overrides
            // whatever brightness the record gave.
            if (NativeMethods.DispReadEEPROMDataEx(deviceIndex, DISP_ID_EEPROM,
                                            OFFSET_BOOT_BRIGHT, 1, pRead))//起動時の輝度
            {
                Marshal.Copy(pRead, readBuf, 0, 1);

                // If the high bit is set, brightness becomes BrightnessMax, and this branch does
                // not set success.
                if ((readBuf[0] & 0x80) != 0)//出荷時
                {
                    brightness = BrightnessMax;
                }
                else
                {
                    if ((readBuf[0] >= 0) && (readBuf[0] <= BrightnessMax))
                    {
                        // The stored value is inverted, so a stored 30 gives brightness 70, and
                        // out-of-range values give BrightnessMax. This path sets success even when
                        // the record checksum failed.
                        brightness = BrightnessMax - readBuf[0];
                    }
                    else
                    {
                        brightness = BrightnessMax;
                    }
                    bReturn = true;
                }
            }
            Marshal.FreeHGlobal(pRead);

            iDispApiDeinit();

            return bReturn;
        }
        /// <summary>
        /// 本体に調光設定を書き込む。
        /// </summary>
        /// <param name="autolevel">自動調光目標照度 AutoLevelManualでマニュアル輝度</param>
        /// <param name="brightness">輝度0～</param>
        /// <returns>成功ならtrue, 失敗ならfalse。</returns>
        ///
        /// <strong>
        /// この関数はEEPROM読み込み及び書き込みを行います。
        /// </strong>
        internal static bool SaveToDisp(int autolevel, int brightness)
        {
            bool bReturn = false;
            // the_autolevel is the level actually written. Anything outside 0 to AutoLevelMax is
            // treated as manual, so 7 or -1 writes MODE_MANUAL.
            int the_autolevel = autolevel;

            int deviceIndex = App.IsCmdIndex;//DispAPIに認識させるデバイスのIndex

            if (autolevel < 0 || autolevel > AutoLevelMax) { the_autolevel = AutoLevelManual; }

            if (!iDispApiInit())
            {
                return bReturn;//失敗
            }

            //内部では常用として動いているらしいのでまとめて取得
            byte[] readBuf = new byte[SIZE_BLBRIGHTNESS];
            byte[] writeBuf = new byte[SIZE_BLBRIGHTNESS];

            // This unmanaged buffer is only the read target. It is freed before the write buffer
            // is built, and a new one is allocated for the write.
            IntPtr pWriteBuf = Marshal.AllocHGlobal(SIZE_BLBRIGHTNESS);

            //調光設定
            if (NativeMethods.DispReadEEPROMDataEx(deviceIndex, DISP_ID_EEPROM,
                                                    OFFSET_IDISPLAY + OFFSET_MODE, SIZE_BLBRIGHTNESS, pWriteBuf))
            {
                Marshal.Copy(pWriteBuf, readBuf, 0, SIZE_BLBRIGHTNESS);

                // A record with a bad checksum is replaced by 0xFF filler, as is a failed read, so
                // bytes not set below become 0xFF in both cases.
                if (GetCheckSum(readBuf, SIZE_BLBRIGHTNESS - 1) != readBuf[SIZE_BLBRIGHTNESS - 1])
                {
                    for (int i = 0; i < SIZE_BLBRIGHTNESS; i++)
                    {
                        readBuf[i] = 0xFF;
                    }
                }
                // writeBuf starts as a copy of the current record, so any byte not set below keeps
                // its stored value.
                readBuf.CopyTo(writeBuf, 0);
            }
            else
            {
                for (int i = 0; i < SIZE_BLBRIGHTNESS; i++)
                {
                    writeBuf[i] = 0xFF;
                }
            }
            Marshal.FreeHGlobal(pWriteBuf);

            // Only bytes 0 and 1 are set here; manual mode rewrites byte 0 alone and leaves byte 1
            // as read.
            if (the_autolevel == AutoLevelBright)	//明るい
            {
                writeBuf[0] = MODE_AUTO;
                writeBuf[1] = LEVEL_BRIGHT;
            }
            else if (the_autolevel == AutoLevelDark)	//暗い
            {
                writeBuf[0] = MODE_AUTO;
                writeBuf[1] = LEVEL_DARK;
            }
            else if (the_autolevel == AutoLevelStandard)	//標準
            {
                writeBuf[0] = MODE_AUTO;
                writeBuf[1] = LEVEL_STANDARD;
            }
            else
            {
                writeBuf[0] = MODE_MANUAL;
            }

            // The checksum over bytes 0 to 14 goes into byte 15. For example, if bytes 0 and 1 are
            // both 1 and all others are 0, byte 15 is 2.
            writeBuf[15] = GetCheckSum(writeBuf, SIZE_BLBRIGHTNESS - 1);

            // When the rebuilt record equals what was read, the EEPROM write is skipped and
            // success is reported. After a failed read, readBuf is all zeros while writeBuf holds
            // 0xFF filler, so this match cannot happen and the write proceeds.
            if (Enumerable.SequenceEqual(writeBuf, readBuf))
            {
                bReturn = true;
                iDispApiDeinit();
                return bReturn;
            }

            pWriteBuf = Marshal.AllocHGlobal(SIZE_BLBRIGHTNESS);
            Marshal.Copy(writeBuf, 0, pWriteBuf, SIZE_BLBRIGHTNESS);

            // The result reflects only this write; the outcome of the read above does not affect
            // it.
            if (NativeMethods.DispWriteEEPROMDataEx(deviceIndex, DISP_ID_EEPROM,
                                            OFFSET_IDISPLAY + OFFSET_MODE, SIZE_BLBRIGHTNESS, pWriteBuf))//調光設定
            {
                bReturn = true;
            }

            Marshal.FreeHGlobal(pWriteBuf);

            iDispApiDeinit();
            return bReturn;
        }

        /// <summary>
        /// 輝度を一時的に変更する。
        /// </summary>
        /// <param name="brightness">輝度0～100</param>
        /// <returns>成功ならtrue, 失敗ならfalse。</returns>
        ///
        /// <strong>
        /// この関数はリモート書き込みを用いています。EEPROMは操作しません。
        /// </strong>
        internal static bool SetBrightness(int brightness)
        {
            bool bReturn = false;

            int deviceIndex = App.IsCmdIndex;//DispAPIに認識させるデバイスのIndex

            if (!iDispApiInit())
            {
                return bReturn;//失敗
            }

            // The live value is inverted before sending, so brightness 70 sends 30, and the EEPROM
            // is not touched.
            if (NativeMethods.DispSetBLBrightnessEx(deviceIndex, DISP_ID_BRIGHTNESS,
                                                    BrightnessMax - brightness))
            {
                bReturn = true;
            }

            iDispApiDeinit();

            return bReturn;
        }

        /// <summary>
        /// 輝度を変更する。
        /// </summary>
        /// <param name="brightness">輝度0～100</param>
        /// <returns>成功ならtrue、失敗ならfalse。</returns>
        ///
        /// <strong>
        /// この関数はリモート書き込みとEEPROM書き込みを行います。
        /// </strong>
        internal static bool SaveBrightness(int brightness)
        {
            bool bReturn = false;
            bool bApiInit = false;

            int deviceIndex = App.IsCmdIndex;//DispAPIに認識させるデバイスのIndex

            bApiInit = iDispApiInit();
            if (!bApiInit)
            {
                return bReturn;
            }

            int nid = DISP_ID_BRIGHTNESS;
            int nSaveBrightness = brightness;
            // Captures the current live brightness and its id into nid and nSaveBrightness so they
            // can be restored after the save.
            NativeMethods.DispGetBLBrightnessEx(deviceIndex, ref nid, ref nSaveBrightness); //バックアップ

            // The requested value is set live in inverted form, persisted by
            // DispSaveBLBrightnessEx, and then the captured value is set back. The stored value
            // changes while the screen returns to its previous brightness.
            NativeMethods.DispSetBLBrightnessEx(deviceIndex, DISP_ID_BRIGHTNESS,
                                                BrightnessMax - brightness);
            bApiInit = NativeMethods.DispSaveBLBrightnessEx(deviceIndex);

            NativeMethods.DispSetBLBrightnessEx(deviceIndex, nid, nSaveBrightness); //リストア
            // Only the save call decides the result; the results of the set and restore calls are
            // ignored.
            if (bApiInit)
            {
                bReturn = true;
            }

            // bApiInit is reused to hold the deinit result, which does not affect the return
            // value.
            bApiInit = iDispApiDeinit();
            return bReturn;
        }

        /// <summary>
        /// iDisplay本体に サービスソフトの手動調整を更新してよいか通知する。
        /// </summary>
        /// <param name="id">free disp no</param>
        internal static bool SetEventToService(int id)
        {
            EventWaitHandle ewh = null;
            try
            {
                // OpenExisting does not create the event. If none exists under this name, the
                // WaitHandleCannotBeOpenedException handler leads to a false return.
                ewh = EventWaitHandle.OpenExisting(string.Format(ServiceEventNameFmt, id));
            }
            catch (ArgumentException)
            {
                ewh = null;
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                ewh = null;
            }
            catch (System.IO.IOException)
            {
                ewh = null;
            }
            catch (UnauthorizedAccessException)
            {
                ewh = null;
            }

            if (ewh == null)
            {
                return false;
            }
            // Signals the event once and closes this handle; the return value only tells whether
            // the signal was sent.
            ewh.Set();
            ewh.Close();
            return true;
        }

        // EEPROM上のｻﾑ値算出
        private static byte GetCheckSum(byte[] data, UInt32 size)
        {
            // The byte sum wraps modulo 256, so 200 + 100 gives 44. Only the first size bytes are
            // summed.
            byte byReturn = 0;
            for (UInt32 i = 0; i < size; ++i)
            {
                byReturn += data[i];
            }
            return byReturn;
        }

        /// <summary>
        /// DispApiの初期化関数(リトライ付き)
        /// </summary>
        private static bool iDispApiInit()
        {
            bool bReturn = false;
            // Masking with Int32.MaxValue keeps tick values non-negative, so elapsed time is
            // measured on a 0 to Int32.MaxValue scale.
            int ticks = (Environment.TickCount & Int32.MaxValue);

            while (!bReturn)
            {
                bReturn = NativeMethods.DispApiInit();

                if (!bReturn)
                {
                    int ticks1 = Environment.TickCount & Int32.MaxValue;
                    int diff = ticks1 - ticks;
                    // Handles wraparound of the masked counter. For example, a start of 2147483000
                    // and a current value of 500 give 2147483647 - 2147483000 + 500 = 1147 ms,
                    // which reaches DispApiTimeout and ends the retries.
                    if (ticks1 < ticks)
                    {
                        diff = Int32.MaxValue - ticks + ticks1;
                    }
                    if (diff >= DispApiTimeout)
                    {
                        return false;
                    }
                    // Retries every millisecond until the API reports success or DispApiTimeout
                    // milliseconds have passed.
                    Thread.Sleep(1);
                }
            }

            return true;
        }

        /// <summary>
        /// DispApiの後始末関数(リトライ付き)
        /// </summary>
        private static bool iDispApiDeinit()
        {
            bool bReturn = false;
            int ticks = System.Environment.TickCount & Int32.MaxValue;

            while (!bReturn)
            {
                // Uses the same retry and timeout scheme as iDispApiInit, applied to closing the
                // API; every caller in this class discards the result.
                bReturn = NativeMethods.DispApiDestroy();

                if (!bReturn)
                {
                    int ticks1 = Environment.TickCount & Int32.MaxValue;
                    int diff = ticks1 - ticks;
                    if (ticks1 < ticks)
                    {
                        diff = Int32.MaxValue - ticks + ticks1;
                    }
                    if (diff >= DispApiTimeout)
                    {
                        return false;
                    }
                    Thread.Sleep(1);
                }
            }

            return true;
        }

        /// <summary>
        /// iDisplayのScreenクラス配列
        /// </summary>
        private static Screen[] screens = new Screen[ScreenNumMax];
        /// <summary>
        /// iDisplayのデバイステーブル配列
        /// </summary>
        private static NativeMethods.DISP_DEV_TABLE[] deviceTables = new NativeMethods.DISP_DEV_TABLE[ScreenNumMax];
        /// <summary>
        /// iDisplayの数
        /// </summary>
        private static int numOfDevice = 0;
    }
}
