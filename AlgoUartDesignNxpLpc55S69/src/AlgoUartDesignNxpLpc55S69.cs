/*
 * Drives a program running on the MB through a mailbox of 32-bit words, read and written via an
 * IAlgoFpgaMB3. The host puts arguments into the parameter words, writes a command code into
 * MB_COMMAND_WORD, and then polls: a command word that reads zero means "accepted", and a status
 * word that is zero or low means "finished". SWD calls and MBUartWrite/MBUartRead complete in a
 * single method, with UART bytes packed little-endian into the data buffer at 0x3400. Most DMA
 * operations are split into a Start method, which loads the registers and checks that the command
 * was taken, and a Wait method, which polls the status word and decodes the 18-byte generic
 * response the MB leaves at 0x3800. HandshakeWithMbCodeAtStartup checks the two handshake codes
 * the MB posts and leaves the command word at zero.
 */
using System;
using System.Threading;
using AlgoBase;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using ViperExceptions;

namespace AlgoUartDesignNxpLpc55S69



{
    /// <summary>
    /// Holds no state besides the api reference, and every operation reuses the same mailbox words,
    /// so one command has to finish before the next one is issued.
    /// </summary>
    public class AlgoUartDesignNxpLpc55S69 : IMicroBlaze
    {
        /// <summary>
        /// Every register access goes through this field; it is null after the parameterless
        /// constructor, so on such an instance only GetByteCode can be called without a
        /// NullReferenceException.
        /// </summary>
        private readonly IAlgoFpgaMB3 _api;
        /// <summary>
        /// Used by the debug output of SWD_Read32 and by the success message of the handshake.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Word addresses of the mailbox shared with the MB, spaced 4 bytes apart from 0x3FFC down
        /// to 0x3FD8. Status, command, length and address have fixed roles, while the PARAM words
        /// change meaning per command: PARAM_C carries the SB retry limit into a DMA command and is
        /// read back as the received word after a failed verify.
        /// </summary>
        public class MbRegister
        {
            public const uint MB_STATUS_WORD = 0x3FFC;
            public const uint MB_COMMAND_WORD = 0x3FF8;
            public const uint MB_DATA_LENGTH = 0x3FF4;
            public const uint MB_ADDRESS = 0x3FF0;
            public const uint MB_PARAM_A = 0x3FEC;
            public const uint MB_PARAM_B = 0x3FE8;
            public const uint MB_PARAM_C = 0x3FE4;
            public const uint MB_PARAM_D = 0x3FE0;
            public const uint MB_PARAM_E = 0x3FDC;
            public const uint MB_PARAM_F = 0x3FD8;
            /// <summary>
            /// Values the MB posts in MB_STATUS_WORD during the two handshake steps; they are
            /// compared for exact equality and the host never writes them.
            /// </summary>
            public const uint HS_CODE1 = 0x127755AA;
            public const uint HS_CODE2 = 0x6733AA55;
        }

        /// <summary>
        /// Codes written into MB_COMMAND_WORD to start an operation; the callers then wait for that
        /// word to read zero.
        /// </summary>
        private class MbCommands
        {
            public const uint SWD_WRITE32 = 1;
            public const uint SWD_READ32 = 2;
            public const uint SWD_WRITE_BLK = 3;
            public const uint SWD_READ_BLK = 4;
            public const uint SWD_INIT = 5;
            public const uint MB_UART_WRITE = 22;
            public const uint MB_UART_READ = 23;
            public const uint MB_UART_WRITE_DMA = 24;
            public const uint MB_UART_VERIFY_DMA = 25;
            public const uint MB_UART_READ_DMA = 26;
            public const uint MB_UART_BLANKCHK_DMA = 27;
            public const uint MB_UART_CONSUME_DMA = 28;
        }

        /// <summary>
        /// Fixed MB RAM areas: UART data is staged at MB_DATA_ADDRESS, and generic responses are
        /// read from MB_GENRESP_ADDRESS.
        /// </summary>
        private class MbConstants
        {
            public const uint MB_DATA_ADDRESS = 0x3400;
            public const uint MB_DEBUG_ADDRESS = 0x3000;
            public const uint MB_GENRESP_ADDRESS = 0x3800;
        }

        /// <summary>
        /// kStatus_UnknownCommand is what ProcessResponse returns when the bytes are not a generic
        /// response for the expected command, so callers treat it like any other nonzero failure
        /// status. MaxPacketLength sets how much of the response area is zeroed before a DMA
        /// command.
        /// </summary>
        private class PtConstants
        {
            public const int kStatus_UnknownCommand = 10000;
            public const byte kCommandTag_GenericResponse = 0xA0;
            public const int MaxPacketLength = 0x206;
            public const int GenericResponseLength = 18;
            public const byte kCommandTag_WriteMemory = 0x04;
            public const byte kCommandTag_ReadMemory = 0x03;
            public const byte kCommandTag_ReceiveSbFile = 0x08;
        }

        public AlgoUartDesignNxpLpc55S69()
        {
            _api = null;
        }

        public AlgoUartDesignNxpLpc55S69(IAlgoFpgaMB3 api)
        {
            _api = api;
        }

        public byte[] GetByteCode()
        {
            return MbProgram.Data;
        }

        /// <summary>
        /// Sends SWD_INIT and polls the status word up to 1000 times, sleeping 1 ms between reads;
        /// it returns without any result whether or not the status reached zero.
        /// </summary>
        public void SWD_Init()
        {
            uint mbStatusWord = 1;
            _api.MBWriteMemory(MbCommands.SWD_INIT, MbRegister.MB_COMMAND_WORD);

            for (int i = 0; i < 1000; ++i)
            {
                mbStatusWord = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (mbStatusWord == 0)
                {
                    return;
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// LPC55 SWD Read32
        /// </summary>
        /// <param name="reqPacket"></param>
        /// <param name="pReadData32"></param>
        /// <param name="debug"></param>
        /// <param name="timeout"></param>
        /// <returns>Returns:true - timeout; false - success</returns>
        public bool SWD_Read32(uint reqPacket, ref uint pReadData32, bool debug = false, uint timeout = 1000)
        {
            // PARAM_A is written before the command word, since writing the command is what starts
            // the operation. Each poll sleeps 1 ms, so timeout is roughly a count of milliseconds
            // plus read time; with timeout 0 the loop never runs, the status stays 1, and the call
            // reports a timeout. PARAM_B is read even after a timeout, so pReadData32 then holds
            // whatever that word contains.
            uint mbStatusWord = 1;
            _api.MBWriteMemory(reqPacket, MbRegister.MB_PARAM_A);

            _api.MBWriteMemory(MbCommands.SWD_READ32, MbRegister.MB_COMMAND_WORD);

            for (int i = 0; i < timeout; ++i)
            {
                mbStatusWord = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (mbStatusWord == 0)
                {
                    break;
                }
                Thread.Sleep(1);
            }
            pReadData32 = _api.MBReadMemory(MbRegister.MB_PARAM_B);
            if (debug)
                Logger.Info("SWD_Read32 - Status:{0:X} - Send CMD:{1:X8} - Return Value:{2:X8} ", mbStatusWord, reqPacket, pReadData32);
            return mbStatusWord != 0;
        }

        /// <summary>
        /// LPC55 SWD Write32
        /// </summary>
        /// <param name="reqPacket"></param>
        /// <param name="dataPacket"></param>
        /// <returns>Returns:true - timeout; false - success</returns>
        public bool SWD_Write32(uint reqPacket, uint dataPacket)
        {
            // Same protocol as SWD_Read32, with the data in PARAM_B and a fixed budget of 1000
            // polls; true means the status word was still nonzero after the last poll.
            uint mbStatusWord = 1;
            _api.MBWriteMemory(reqPacket, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(dataPacket, MbRegister.MB_PARAM_B);
            _api.MBWriteMemory(MbCommands.SWD_WRITE32, MbRegister.MB_COMMAND_WORD);

            for (int i = 0; i < 1000; ++i)
            {
                mbStatusWord = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (mbStatusWord == 0)
                {
                    break;
                }
                Thread.Sleep(1);
            }
            return mbStatusWord != 0;
        }

        /// <summary>
        /// check status word
        /// </summary>
        /// <returns></returns>
        public int MBGetStatusWord(int retry)
        {
            // Works in two phases. First the command word must read zero within retry reads,
            // polled back to back without sleeping. Then the status word must reach zero within
            // retry reads, with 1 ms sleeps. Returns -1 if either phase runs out and 0 otherwise;
            // with retry 0 both loops are skipped and the initial value 1 yields -1.
            uint mbStatusWord = 1;
            //wait for flash done!
            for (int i = 0; i < retry; ++i)
            {
                mbStatusWord = _api.MBReadMemory(MbRegister.MB_COMMAND_WORD);
                if (mbStatusWord == 0)
                {
                    break;
                }
            }
            // If the command word never cleared, the status word is not polled at all.
            if (mbStatusWord != 0) return -1;

            for (int i = 0; i < retry; ++i)
            {
                mbStatusWord = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (mbStatusWord == 0)
                {
                    break;
                }
                Thread.Sleep(1);
            }
            if (mbStatusWord != 0) return -1;
            else return 0;
        }

        /// <summary>
        /// Returns false as soon as the command word reads zero, and true if it stays nonzero for
        /// all retry reads, which are made without sleeping. For retry 0 or less it returns true
        /// without reading anything.
        /// </summary>
        public bool MBCheckCmdFailed(int retry)
        {
            bool ret = true;
            for (int i = 0; i < retry; ++i)
            {
                uint mbCmdWord = _api.MBReadMemory(MbRegister.MB_COMMAND_WORD);
                if (mbCmdWord == 0)
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// mb_uart_write() is a MB gateway function for writing bytes over UART from inside the MB
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="bytesCount"></param>
        /// <returns></returns>
        public virtual int MBUartWrite(byte[] bytes, int bytesCount)
        {
            // Bytes are packed little-endian, four per word, from MB_DATA_ADDRESS upward. With
            // bytesCount 6, packetLength is 4: bytes 0..3 form the word at 0x3400, and bytes 4 and
            // 5 go into the low two bytes of the word at 0x3404. The bytes array must hold at
            // least bytesCount entries.
            int packetLength = (bytesCount / 4) * 4;
            //Writes 4 bytes at a time
            for (int i = 0; i < packetLength; i += 4)
            {
                uint temp = bytes[i];
                temp += (uint)bytes[i + 1] << 8;
                temp += (uint)bytes[i + 2] << 16;
                temp += (uint)bytes[i + 3] << 24;
                _api.MBWriteMemory(temp, (MbConstants.MB_DATA_ADDRESS + (uint)i));
            }

            // Writes remaining bytes in the buffer not multiple of 4
            uint tmp = 0;
            // When bytesCount is a multiple of 4 this loop does nothing, and a zero word is still
            // written just past the data.
            for (int i = 0; i < bytesCount - packetLength; ++i)
            {
                tmp = tmp + (((uint)bytes[packetLength + i]) << (8 * i));
            }
            _api.MBWriteMemory(tmp, (MbConstants.MB_DATA_ADDRESS + (uint)packetLength));

            // Length and buffer address are written before the command word, so they are in place
            // when MB_UART_WRITE is seen; the result is MBGetStatusWord's 0 or -1.
            _api.MBWriteMemory((uint)bytesCount, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(MbConstants.MB_DATA_ADDRESS, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(MbCommands.MB_UART_WRITE, MbRegister.MB_COMMAND_WORD);
            return MBGetStatusWord(1000);
        }

        /// <summary>
        /// mb_uart_read() is a MB gateway function for reading bytes from UART inside the MB
        /// </summary>
        /// <param name="bytesReceived"></param>
        /// <param name="bytesCount"></param>
        /// <returns></returns>
        public virtual int MBUartRead(ref byte[] bytesReceived, int bytesCount)
        {
            // MB_DATA_LENGTH is cleared before the command and read back afterward as the number
            // of bytes received, while PARAM_A carries the requested count. bytesReceived must be
            // at least as long as the count the MB reports. Returns that count (0 when nothing
            // arrived, in which case no data words are read) or -1 when MBGetStatusWord fails.
            _api.MBWriteMemory(MbConstants.MB_DATA_ADDRESS, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory((uint)bytesCount, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(0, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(MbCommands.MB_UART_READ, MbRegister.MB_COMMAND_WORD);
            int ok = MBGetStatusWord(1000);
            uint bytesPlusLeftovers = 0;
            if (ok == 0)//SUCCESS
            {
                bytesPlusLeftovers = _api.MBReadMemory(MbRegister.MB_DATA_LENGTH);
                if (bytesPlusLeftovers != 0)
                {
                    //we need index<length in the for loops below because of index jumps of 4
                    int packetLength = ((int)bytesPlusLeftovers / 4) * 4;
                    //Command completed, get status and return data.
                    uint mbReceivedBytes = 0;
                    for (int i = 0; i < packetLength; i += 4)
                    {
                        mbReceivedBytes = _api.MBReadMemory(MbConstants.MB_DATA_ADDRESS + (uint)i);
                        bytesReceived[0 + i] = (byte)mbReceivedBytes;
                        bytesReceived[1 + i] = (byte)(mbReceivedBytes >> 8);
                        bytesReceived[2 + i] = (byte)(mbReceivedBytes >> 16);
                        bytesReceived[3 + i] = (byte)(mbReceivedBytes >> 24);
                    }

                    //rest of data leftovers read - last REG
                    mbReceivedBytes = _api.MBReadMemory(MbConstants.MB_DATA_ADDRESS + (uint)packetLength);
                    // C# takes a uint shift count mod 32, so for 7 bytes (packetLength 4) the
                    // values i = 4, 5, 6 shift the last word by 0, 8 and 16, giving its low three
                    // bytes in order.
                    for (int i = packetLength; i < bytesPlusLeftovers; i++)
                    {
                        bytesReceived[i] = (byte)(mbReceivedBytes >> (i * 8));
                    }
                }
            }
            else
            {
                return -1;//IOFAILED
            }
            return (int)bytesPlusLeftovers;
        }


        /// <summary>
        /// Unlike MBUartRead, each word is split most significant byte first: the word at addr + i
        /// fills resp[i] from bits 31..24 down to resp[i + 3] from bits 7..0. For len 18,
        /// packetLength is 16, so four whole words fill resp[0..15], and a fifth word gives
        /// resp[16] from bits 31..24 and resp[17] from bits 23..16. resp must hold len bytes.
        /// </summary>
        public void ReadGenRespFromRAM(uint addr, ref byte[] resp, int len)
        {
            int packetLength = (len / 4) * 4;
            uint respWord;
            //we need index<length in the for loops below because of index jumps of 4
            for (int i = 0; i < packetLength; i += 4)
            {
                respWord = _api.MBReadMemory(addr + (uint)i);

                //get them in lsb first format as in PT
                resp[3 + i] = (byte)respWord;
                resp[2 + i] = (byte)(respWord >> 8);
                resp[1 + i] = (byte)(respWord >> 16);
                resp[0 + i] = (byte)(respWord >> 24);
            }

            //rest of data leftovers read - last REG
            respWord = _api.MBReadMemory(addr + (uint)packetLength);
            for (int i = 0; i < len - packetLength; i++)
            {
                resp[packetLength + i] = (byte)(respWord >> ((3 - i) * 8));
            }

            return;
        }

        ///will process genric response: Return and return parameter are shared
        public uint ProcessResponse(byte[] bytesReceived, uint cmdTag)
        {
            // Byte 6 must be the generic-response tag 0xA0, and the four bytes at offset 14 must
            // equal cmdTag; otherwise kStatus_UnknownCommand is returned. On a match, the four
            // bytes at offset 10 are returned as the status, so 0 means success. BitConverter
            // reads in the machine's byte order, and the offset-14 read needs an array of at least
            // 18 bytes.
            if (bytesReceived[6] != 0xa0) { return PtConstants.kStatus_UnknownCommand; }

            uint recCommTag = BitConverter.ToUInt32(bytesReceived, 14);
            if (recCommTag != cmdTag)
            {
                return PtConstants.kStatus_UnknownCommand;
            }

            return BitConverter.ToUInt32(bytesReceived, 10);
        }

        /// <summary>
        /// Writes zero words at startAddress, +4, +8 and so on while the offset is below length.
        /// For MaxPacketLength 0x206 that is 130 words, the last at offset 516, so up to four bytes
        /// past length are also cleared. Does nothing for a length of 0 or less.
        /// </summary>
        public void EraseRamRegion (uint startAddress, int length)
        {
            //nulify RAM before any process
            for (var i = 0; i < length; i += 4)
            {
                _api.MBWriteMemory(0, (uint)(startAddress + i));
            }
        }

        /// <summary>
        ///  write_memory DMA 
        /// </summary>
        public MbApiResponse UART_StartWriteBlockDma(uint startAddress, uint length, uint packetSize, uint maxRetrySB, uint maxRetryNak)
        {
            // Clearing the response area first means a leftover response from an earlier command
            // fails the 0xA0 check in ProcessResponse and cannot be read as this one's. Fail in
            // the result only reports whether the MB took the command; the write outcome comes
            // from UART_WaitBlockDma.
            var result = new MbApiResponse { Fail = true, ResponseString = "Write using DMA operation in progress" };
            //nulify RAM before any processs
            EraseRamRegion(MbConstants.MB_GENRESP_ADDRESS, PtConstants.MaxPacketLength);

            _api.MBWriteMemory(startAddress, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(packetSize, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(maxRetrySB, MbRegister.MB_PARAM_C);
            _api.MBWriteMemory(maxRetryNak, MbRegister.MB_PARAM_D);
            _api.MBWriteMemory(1, MbRegister.MB_PARAM_E);
            _api.MBWriteMemory(MbCommands.MB_UART_WRITE_DMA, MbRegister.MB_COMMAND_WORD);

            result.Fail = MBCheckCmdFailed(1000);
            return result;
        }

        /// <summary>
        /// Polls up to 1000 times, 10 ms apart. The first status below 0xFFFF ends the wait, and
        /// the pass/fail verdict then comes from the generic response tagged WriteMemory, not from
        /// the status value. A status above 0xFFFF after the last poll replaces the message with a
        /// timeout text; Fail stays true unless the response decoded to 0.
        /// </summary>
        public MbApiResponse UART_WaitBlockDma(uint startAddress, uint length)
        {
            uint mbStatusWord = 0;
            var result = new MbApiResponse { Fail = true, ResponseString = "DMA Operation in Progress" };
            /* wait for bytecode flash operation to finish */
            for (var i = 0; i < 1000; i++)
            {
                mbStatusWord = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (mbStatusWord < 0x00ffff)
                {
                    // 2 extra bytes at the end of GenericResponse that we need to read for this to work.
                    byte[] genResp = new byte[0x12];
                    ReadGenRespFromRAM(MbConstants.MB_GENRESP_ADDRESS, ref genResp, PtConstants.GenericResponseLength);
                    uint eCommandResult = 1;
                    eCommandResult = ProcessResponse(genResp, PtConstants.kCommandTag_WriteMemory);

                    if (eCommandResult == 0)
                    {
                        result.ResponseString = "Pass";
                        result.Fail = false;
                    }
                    else
                    {
                        result.ResponseString = string.Format("Write Operation Failed - Status: 0x{0:X4}", eCommandResult);
                    }

                    break;
                }
                Thread.Sleep(10);
            }

            if (mbStatusWord > 0x00ffff)
            {
                result.ResponseString = string.Format("Write Operation TimeOut - Status: 0x{0:X8}", mbStatusWord);

            }
            return result;
        }

        /// <summary>
        ///  wait for the MCUBOOT receive-sb-file command to finish
        /// </summary>
        public MbApiResponse UART_WaitReceiveSbDma(uint startAddress, uint length)
        {
            // Same wait as UART_WaitBlockDma, except the generic response must carry the
            // ReceiveSbFile tag (0x08) for the status at offset 10 to be returned.
            uint mbStatusWord = 0;
            var result = new MbApiResponse { Fail = true, ResponseString = "DMA Operation in Progress" };
            /* wait for bytecode flash operation to finish */
            for (var i = 0; i < 1000; i++)
            {
                mbStatusWord = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (mbStatusWord < 0x00ffff)
                {
                    // 2 extra bytes at the end of GenericResponse that we need to read for this to work.
                    byte[] genResp = new byte[0x12];
                    ReadGenRespFromRAM(MbConstants.MB_GENRESP_ADDRESS, ref genResp, PtConstants.GenericResponseLength);
                    uint eCommandResult = 1;

                    eCommandResult = ProcessResponse(genResp, PtConstants.kCommandTag_ReceiveSbFile);

                    if (eCommandResult == 0)
                    {
                        result.ResponseString = "Pass";
                        result.Fail = false;
                    }
                    else
                    {
                        result.ResponseString = string.Format("Write Operation Failed - Status: 0x{0:X4}", eCommandResult);
                    }

                    break;
                }
                Thread.Sleep(10);
            }

            if (mbStatusWord > 0x00ffff)
            {
                result.ResponseString = string.Format("Write Operation TimeOut - Status: 0x{0:X8}", mbStatusWord);
            }
            return result;
        }

        /// <summary>
        /// Loads the same registers as UART_StartWriteBlockDma and clears the response area for the
        /// same reason, but issues MB_UART_VERIFY_DMA; Fail again only reports whether the command
        /// word cleared.
        /// </summary>
        public MbApiResponse UART_StartVerifyBlockDma(uint address, uint length, uint packetSize, uint maxSbRetry, uint maxNakRetry)
        {
            var result = new MbApiResponse { Fail = true, ResponseString = "Verify operation in progress" };
            /*nulify RAM before any proces*/
            EraseRamRegion(MbConstants.MB_GENRESP_ADDRESS, PtConstants.MaxPacketLength);
            /*Write MB registers used on algo*/
            _api.MBWriteMemory(address, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(packetSize, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(maxSbRetry, MbRegister.MB_PARAM_C);
            _api.MBWriteMemory(maxNakRetry, MbRegister.MB_PARAM_D);
            _api.MBWriteMemory(1, MbRegister.MB_PARAM_E);
            /*Send Command*/
            _api.MBWriteMemory(MbCommands.MB_UART_VERIFY_DMA, MbRegister.MB_COMMAND_WORD);
            /*Check if command failed!*/
            result.Fail = MBCheckCmdFailed(1000);
            return result;
        }

        /// <summary>
        /// The verify result is read from a generic response tagged ReadMemory, not WriteMemory. On
        /// failure, PARAM_C, PARAM_D and PARAM_F are read as the received word, the expected word
        /// and the address; these are the same words that carried the retry limits in from
        /// UART_StartVerifyBlockDma.
        /// </summary>
        public MbApiResponse UART_WaitVerifyBlockDma(uint startAddress, uint length)
        {
            uint mbStatusWord = 0;
            var result = new MbApiResponse { Fail = true, ResponseString = "DMA Operation in Progress" };
            /* wait for bytecode flash operation to finish */
            for (var i = 0; i < 1000; i++)
            {
                mbStatusWord = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (mbStatusWord < 0x00ffff)
                {
                    // 2 extra bytes at the end of GenericResponse that we need to read for this to work.
                    byte[] genResp = new byte[PtConstants.GenericResponseLength];
                    ReadGenRespFromRAM(MbConstants.MB_GENRESP_ADDRESS, ref genResp, PtConstants.GenericResponseLength);
                    uint eCommandResult = 1;
                    eCommandResult = ProcessResponse(genResp, PtConstants.kCommandTag_ReadMemory);

                    if (eCommandResult == 0)
                    {
                        result.ResponseString = "Pass";
                        result.Fail = false;
                    }
                    else
                    {
                        uint received = _api.MBReadMemory(MbRegister.MB_PARAM_C);

                        uint expected = _api.MBReadMemory(MbRegister.MB_PARAM_D);
                        uint adr = _api.MBReadMemory(MbRegister.MB_PARAM_F);
                        result.ResponseString = string.Format("Verify Operation Failed - Status: 0x{0:X8}, expected: 0x{1:X8}, received: 0x{2:X8}, address: 0x{3:X8}",
                            eCommandResult, expected, received, adr);
                    }

                    break;
                }

                Thread.Sleep(10);
            }

            if (mbStatusWord > 0x00ffff)
            {
                result.ResponseString = string.Format("Verify Operation TimeOut - Status:0x{0:X8}", mbStatusWord);
            }

            return result;
        }

        /// <summary>
        /// Does the start and the wait in one call. StartReadDmaTransfer is called with data and
        /// length only after the command word is written. Polling and response decoding follow
        /// UART_WaitBlockDma, except that a decoded success ends the loop at once.
        /// </summary>
        public MbApiResponse UART_ReadBlockDma(uint startAddress, int length, Byte[] data, int maxPktSize, int maxSbRetry, int maxNakRetry)
        {
            uint mbStatusWord = 0;
            var result = new MbApiResponse { Fail = true, ResponseString = "Read operation in progress" };
            /*nulify RAM before any proces*/
            EraseRamRegion(MbConstants.MB_GENRESP_ADDRESS, PtConstants.MaxPacketLength);
            /*Write MB registers used on algo*/
            _api.MBWriteMemory(startAddress, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory((uint)length, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory((uint)maxPktSize, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory((uint)maxSbRetry, MbRegister.MB_PARAM_C);
            _api.MBWriteMemory((uint)maxNakRetry, MbRegister.MB_PARAM_D);
            _api.MBWriteMemory(1, MbRegister.MB_PARAM_E);
            /*Send Command*/
            _api.MBWriteMemory(MbCommands.MB_UART_READ_DMA, MbRegister.MB_COMMAND_WORD);

            _api.StartReadDmaTransfer(data, length);

            for (var i = 0; i < 1000; i++)
            {
                mbStatusWord = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (mbStatusWord < 0x00ffff)
                {
                    // 2 extra bytes at the end of GenericResponse that we need to read for this to work.
                    byte[] genResp = new byte[PtConstants.GenericResponseLength];
                    ReadGenRespFromRAM(MbConstants.MB_GENRESP_ADDRESS, ref genResp, PtConstants.GenericResponseLength);
                    uint eCommandResult = 1;
                    eCommandResult = ProcessResponse(genResp, PtConstants.kCommandTag_ReadMemory);

                    if (eCommandResult == 0)
                    {
                        result.ResponseString = "Pass";
                        result.Fail = false;
                        break;
                    }

                    // For this status the failing address is read from PARAM_F; every other
                    // nonzero status gives a generic failure text.
                    if (0x27E3 == eCommandResult) //kStatusMemoryBlankString
                    {
                        uint adr = _api.MBReadMemory(MbRegister.MB_PARAM_F);

                        result.ResponseString = string.Format("Read Operation Failed - Blank Page at address 0x{0:X8} (Status: 0x{1:X4})",
                            adr, eCommandResult);
                    }
                    else
                    {
                        result.ResponseString = string.Format("Read Operation Failed - Status:0x{0:X8}", eCommandResult);
                    }

                    break;
                }

                Thread.Sleep(10);
            }

            // A status above 0xFFFF after 1000 polls, about 10 s of sleeps, overrides any message
            // with the timeout text.
            if (mbStatusWord > 0x00ffff)
            {
                result.ResponseString = string.Format("Read Operation TimeOut - Value:0x{0:X}", mbStatusWord);
                result.Fail = true;
            }

            return result;
        }

        /// <summary>
        /// Unlike the other DMA starts, this method neither clears the response area nor writes
        /// PARAM_E. UART_WaitBlankCheckDma does not read the generic response; it takes its outcome
        /// from the status word.
        /// </summary>
        public MbApiResponse UART_StartBlankCheckDma(uint address, uint length, uint packetSize, uint maxSbRetry, uint maxNakRetry)
        {
            var result = new MbApiResponse { Fail = true, ResponseString = "BlankCheck operation in progress" };

            /*Write MB registers used on algo*/
            _api.MBWriteMemory(address, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(packetSize, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(maxSbRetry, MbRegister.MB_PARAM_C);
            _api.MBWriteMemory(maxNakRetry, MbRegister.MB_PARAM_D);
            /*Send Command*/
            _api.MBWriteMemory(MbCommands.MB_UART_BLANKCHK_DMA, MbRegister.MB_COMMAND_WORD);
            /*Check if command failed!*/
            result.Fail = MBCheckCmdFailed(1000);

            return result;
        }

        /// <summary>
        /// Here the status word itself is the verdict: 0 passes, and any other value below 0xFFFF
        /// fails, with PARAM_F read as the address where the check failed; a value above 0xFFFF
        /// after 1000 polls is a timeout.
        /// </summary>
        public MbApiResponse UART_WaitBlankCheckDma(uint startAddress, uint length)
        {
            uint mbStatusWord = 0;
            var result = new MbApiResponse { Fail = true, ResponseString = "DMA Operation in Progress" };
            /* wait for bytecode flash operation to finish */
            for (var i = 0; i < 1000; i++)
            {
                mbStatusWord = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (mbStatusWord < 0x00ffff)
                {
                    if (mbStatusWord == 0)
                    {
                        result.ResponseString = "Pass";
                        result.Fail = false;
                    }
                    else
                    {
                        var adr = _api.MBReadMemory(MbRegister.MB_PARAM_F);
                        result.ResponseString = string.Format("BlankCheck Operation Failed - Status: 0x{0:X8}, address: 0x{1:X8}",
                            mbStatusWord, adr);
                        result.Fail = true;
                    }

                    break;
                }
                Thread.Sleep(10);
            }

            if (mbStatusWord > 0x00ffff)
            {
                result.ResponseString = string.Format("BlankCheck Operation TimeOut - Status:0x{0:X8}", mbStatusWord);
                result.Fail = true;
            }
            return result;
        }

        /// <summary>
        /// Passes only the length; Fail reports whether the MB took MB_UART_CONSUME_DMA.
        /// </summary>
        public MbApiResponse UART_ConsumeDma(uint length)
        {
            var result = new MbApiResponse { Fail = true, ResponseString = "Consume DMA operation in progress" };

            _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);
            /*Send Command*/
            _api.MBWriteMemory(MbCommands.MB_UART_CONSUME_DMA, MbRegister.MB_COMMAND_WORD);
            result.Fail = MBCheckCmdFailed(1000);

            return result;
        }

        /// <summary>
        /// Success needs the status word to reach exactly 0 within 1000 polls, 10 ms apart; any
        /// other final value, small or large, is reported with the timeout text.
        /// </summary>
        public MbApiResponse UART_WaitConsumeDma()
        {
            uint mbStatusWord = 0;
            var result = new MbApiResponse { Fail = true, ResponseString = "DMA Operation in Progress" };
            /* wait for bytecode flash operation to finish */
            for (var i = 0; i < 1000; i++)
            {
                mbStatusWord = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (mbStatusWord == 0)
                {
                    result.Fail = false;
                    result.ResponseString = "Consume DMA Operation finished successfully.";
                    break;
                }

                Thread.Sleep(10);
            }

            if (mbStatusWord != 0)
            {
                result.ResponseString = string.Format("Write Operation TimeOut - Status: 0x{0:X8}", mbStatusWord);
            }

            return result;
        }

        /// <summary>
        /// Initialize MB and Execute 2 Handshake commands.
        /// First: MB is setup
        /// Second: MB is free to executes commands.
        /// </summary>
        /// <exception cref="ViperException">Handshake fail</exception> 
        public void HandshakeWithMbCodeAtStartup()
        {
            // Each handshake allows only 10 back-to-back reads with no sleep, so the MB must
            // already be posting HS_CODE1 when this runs. After HS_CODE1 the host writes 26 to the
            // command word and waits for HS_CODE2, then writes 0 to the command word so later
            // commands start from an empty command word. Any miss throws ViperException with
            // ErrorCodes.FpgaSupplyException.
            uint rreg;
            rreg = _api.MBReadMemory(MbRegister.MB_ADDRESS); // to pipe LITE near read command
            for (int i = 0; i < 10; i++)
            {
                rreg = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (rreg == MbRegister.HS_CODE1) { break; }
            }
            if (rreg != MbRegister.HS_CODE1)
            {
                // If you see this exception the MB code crashed at the start up or it is not loaded.
                // It is important first to verify that MB in the top design is implemented with ILMB and DLMB memories.
                throw new ViperException(ErrorCodes.FpgaSupplyException, " MB - ByteCode did not start up. No First HS. ");
            }

            // Second Handshake to Setup MB. 
            _api.MBWriteMemory(26, MbRegister.MB_COMMAND_WORD);
            for (int i = 0; i < 10; i++)
            {
                rreg = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (rreg == MbRegister.HS_CODE2) { break; }
            }
            if (rreg != MbRegister.HS_CODE2)
            {
                // If you see this exception the MB code crashed at the start up or it is not loaded.
                throw new ViperException(ErrorCodes.FpgaSupplyException, " MB - ByteCode did not react to 2nd handshake. ");
            }
            _api.MBWriteMemory(0x00000000, MbRegister.MB_COMMAND_WORD);

            Logger.Info("Successful Handshake with MB.");
        }
    }
}
