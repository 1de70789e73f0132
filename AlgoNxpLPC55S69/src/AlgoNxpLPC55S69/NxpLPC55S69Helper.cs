/*
 * Static helpers shared by the LPC55S69 operations. The nested parameter class carries device
 * geometry, addresses and UART settings. Formatting helpers turn byte buffers and sizes into text.
 * Thin wrappers run one ISP erase, write or read command through data.Packetizer and reduce the
 * outcome to an int status: 1 when the command fails or returns no values, otherwise the first
 * response value. A pin sequence puts the device into ISP mode.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlgoBase;
using AlgoFoundation;
using AlgoNxpLPC55S69;
using AlgoNxpLPC55S69.ISPProtocol;
using AlgoPhy;
using AlgoSwd;
using AlgoUartDesignNxpLpc55S69;
using DataIO.Logger;
using DataIO.Viper.DriverBase.Driver;
using ViperExceptions;

namespace AlgoNxpLPC55S69
{
    [Serializable]
    public static class NxpLPC55S69Helper
    {
        private static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        [Serializable]
        public class NxpLPC55S69Parameters : SwdParameters
        {
            public long PageSize;
            public long McuFlashSize;
            public long NumUserPages;
            public uint CfpaScratchAddress;
            public uint CmpaAddress;
            public bool ReadAndLog;
            public int BaudRate;

            public global::AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69 AlgoUartDesignNxpLpc55S69;

            /// <summary>
            /// Defaults are a page size and user page count of 1, 115200 baud, zero addresses and
            /// flash size, and no UART design. The design must be assigned before the setup, read,
            /// verify and write operations run, because they call into it without a null check.
            /// </summary>
            public NxpLPC55S69Parameters()
            {
                IsDebug = false;
                PageSize = 1;
                NumUserPages = 1;
                BaudRate = 115200;
                McuFlashSize = 0;
                CfpaScratchAddress = 0;
                CmpaAddress = 0;
                DutId = 0;
                JobProcess = 0;
                ReadAndLog = false;
                AlgoUartDesignNxpLpc55S69 = null;
            }
        }

        public static void WriteDebugLine(DebugLevel dbgLvl, string format, params object[] args)
        {
        }

        public static void WriteDebugBuffer(string startText, byte[] buffer, ushort inputDataLen, ushort offset = 0,
            DebugLevel dbgLvl = DebugLevel.All)
        {
        }

        public static void WriteDebugBuffer(string startText, byte[] buffer,
           DebugLevel dbgLvl = DebugLevel.All)
        {
        }

        public static void WriteDebugTextAndBuffer(DebugLevel dbgLvl, string format, byte[] buffer, params object[] args)
        {
        }

        /// <summary>
        /// Logs startText followed by each byte as two uppercase hex digits and a space, so {0x0A,
        /// 0xFF} gives "0A FF " with a trailing space. A null buffer logs startText alone.
        /// </summary>
        public static void WriteBufferToLogFile(string startText, byte[] buffer)
        {
            var dbgBuff = new StringBuilder();
            dbgBuff.Append(startText);
            if (buffer != null)
            {
                foreach (var b in buffer)
                {
                    dbgBuff.Append($"{b:X2} ");
                }
            }
            Logger.Info(dbgBuff.ToString());
        }
        /// <summary>
        /// Each byte is prefixed with a space, so {0x0A, 0xFF} becomes " 0A FF". Unlike
        /// WriteBufferToLogFile there is no null check, so a null buffer throws.
        /// </summary>
        public static string ConvertByteToString(byte[] buffer)
        {
            var dbgBuff = new StringBuilder();
            foreach (var b in buffer)
            {
                dbgBuff.Append($" {b:X2}");
            }
            return dbgBuff.ToString();
        }

        /// <summary>
        /// Fills the array in place from the last index down and returns the same instance, so it
        /// can be chained after new byte[n].
        /// </summary>
        public static byte[] Initialize(this byte[] array, byte defaultByte)
        {
            for (var i = array.Length - 1; i >= 0; i--)
                array[i] = defaultByte;
            return array;
        }

        /// <summary>
        /// Uses the largest 1024-based unit that yields at least 1. Whole multiples show at most
        /// one decimal and others up to three, so 2048 gives "2 KB" and 1536 gives "1.5 KB". Values
        /// under 1024, including 0, come out as "N bytes".
        /// </summary>
        public static string ScaleBytes(ulong sizeInBytes)
        {
            double BytesLeft = sizeInBytes; double resultSize = 0;
            resultSize = BytesLeft / 1073741824;
            if (resultSize >= 1)
                return sizeInBytes % 1073741824 != 0 ? resultSize.ToString("0.### GB") : resultSize.ToString("0.# GB");

            resultSize = BytesLeft / 1048576;
            if (resultSize >= 1)
                return sizeInBytes % 1048576 != 0 ? resultSize.ToString("0.### MB") : resultSize.ToString("0.# MB");

            resultSize = BytesLeft / 1024;
            if (resultSize >= 1)
                return sizeInBytes % 1024 != 0 ? resultSize.ToString("0.### KB") : resultSize.ToString("0.# KB");

            return BytesLeft.ToString("0 bytes");

        }

        /// <summary>
        /// Returns the argument with the smaller absolute value and keeps its sign, so (-3, 5)
        /// gives -3. On equal magnitudes y is returned.
        /// </summary>
        public static int GetMin(int x, int y) => Math.Abs(x) < Math.Abs(y) ? x : y;

        public static byte[] GetBytes(uint no, bool isLittleEndian = true)
        {
            var arr = new byte[4];

            var value = no;

            arr = BitConverter.GetBytes(value);

            if (isLittleEndian)
            {
                Array.Reverse(arr);
            }

            return arr;
        }

        /// <summary>
        /// Returns true only when pageBuff holds exactly pageSize bytes, resp is non-empty, resp[0]
        /// is 0 and every page byte is zero. An empty resp or a nonzero status returns false
        /// without scanning the buffer.
        /// </summary>
        public static bool CheckPageIsEmpty(List<uint> resp, byte[] pageBuff, int pageSize, string pageName)
        {
            if (pageBuff.Length != pageSize)
            {
                WriteDebugLine(DebugLevel.Error,
                    $"{pageName} Page - No. of bytes read is different then expected.");
                return false;
            }
            var pageIsEmpty = false;
            if (resp.Count > 0)
            {
                var res = resp[0];
                if (res == 0)
                {
                    pageIsEmpty = true;
                    for (var i = 0; i < pageSize; i++)
                    {
                        if (pageBuff[i] != 0)
                        {
                            WriteDebugBuffer($"{pageName} Page: ", pageBuff, (ushort)pageBuff.Length, 0, DebugLevel.Info | DebugLevel.Error | DebugLevel.Warning | DebugLevel.Mandatory);
                            pageIsEmpty = false;
                            break;
                        }
                    }

                    if (pageIsEmpty)
                    {
                        WriteDebugLine(DebugLevel.Info, $"{pageName} Page is empty.");
                    }
                }
            }

            return pageIsEmpty;
        }

        /// <summary>
        /// Erases len bytes at addr. The result is 1 when Execute fails or returns no values;
        /// otherwise the device's first response value is passed through.
        /// </summary>
        public static int EraseFlashRegion(NxpLPC55S69Data data, uint addr, uint len)
        {
            var resp = 1;
            var cmdEraseFlash = new ISPFlashEraseRegion(data.Packetizer);
            var flashErased = cmdEraseFlash.Execute(addr, len);
            if (flashErased)
            {
                var vals = cmdEraseFlash.GetResponseValues();
                if (vals.Count > 0)
                {
                    resp = (int)vals[0];
                }

            }

            return resp;
        }

        /// <summary>
        /// The write length is fixed at 512 bytes whatever dataBuffer.Length is, so the buffer must
        /// hold at least that many bytes. The command is built without a UART design.
        /// </summary>
        public static int WritePageInFlash(NxpLPC55S69Data data, uint addr, byte[] dataBuffer)
        {
            var resp = 1;
            var cmdWP = new ISPWriteMemory(data.Packetizer, null, false);
            var pageWritten = cmdWP.Execute(dataBuffer, addr, 512, memoryId: 0);
            if (pageWritten)
            {
                var vals = cmdWP.GetResponseValues();
                if (vals.Count > 0)
                {
                    resp = (int)vals[0];
                }
            }

            return resp;
        }

        /// <summary>
        /// pageData is replaced only when a response value came back. Otherwise it keeps what the
        /// caller passed in, and 1 is returned.
        /// </summary>
        public static int ReadPageFromFlash(NxpLPC55S69Data data, uint addr,
            uint pageSize, ref byte[] pageData)
        {
            var resp = 1;
            var cmdRM = new ISPReadMemory(data.Packetizer);
            var pageReaded = cmdRM.Execute(addr, pageSize, 0);
            if (pageReaded)
            {
                var vals = cmdRM.GetResponseValues();
                if (vals.Count > 0)
                {
                    resp = (int)vals[0];
                    pageData = cmdRM.GetInData();
                }

            }

            return resp;
        }

        /// <summary>
        /// Drives EX5, EX6 and EX7 high, then lowers EX6 and pulses EX5 low for 50 ms while EX6
        /// stays low. EX6 is raised again only 100 ms after EX5 returns high, and the sequence
        /// blocks the thread for about 350 ms. Reordering the steps changes EX6's level at the
        /// moment EX5 is released.
        /// </summary>
        public static void EnterISPMode(IAlgoFpgaApi api)
        {
            api.SetPin("EX5", true);  //POR
            api.SetPin("EX6", true);  //ISP
            api.SetPin("EX7", true);  //RST

            System.Threading.Thread.Sleep(50);

            api.SetPin("EX6", false); //ISP
            System.Threading.Thread.Sleep(50);

            api.SetPin("EX5", false); //POR
            System.Threading.Thread.Sleep(50);

            api.SetPin("EX5", true); //POR
            System.Threading.Thread.Sleep(100);

            api.SetPin("EX6", true); //ISP
            System.Threading.Thread.Sleep(100);

            WriteDebugLine(DebugLevel.Warning, "Device is in ISP Mode.");

        }
    }
}
