/*
 * Writes and verifies the device's CMPA or CFPA configuration page from caller-supplied page
 * images. The abstract base holds the shared state, computes the device start address in
 * BeginRange, and provides GenerateCmpaPage and GenerateCfpaPage. Those two copy only selected
 * fields of an image into a fresh 512-byte buffer and mask two CMPA bytes. The write operation
 * saves the raw image into NxpLPC55S69Data, replaces the slice data with the filtered page, starts
 * an ISP write in BeginWrite and waits for it in EndWrite. The verify operation builds the same
 * filtered page in BeginWrite and drains DMA data, then reads the page back in EndWrite and
 * compares selected ranges. Each failure marks the module unusable and throws.
 */
using System;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Linq;
using DataIO.Viper.DriverInterface.Driver;
using AlgoNxpLPC55S69;
using AlgoNxpLPC55S69.ISPProtocol;
using NxpLPC55S69Parameters = AlgoNxpLPC55S69.NxpLPC55S69Helper.NxpLPC55S69Parameters;
using AlgoPhy;
using ViperExceptions;
using AlgoFoundation;
using DataIO.Logger;

namespace NxpLpc55S69.NxpLpc55S6x
{
    [Serializable]
    public abstract class NxpLpc55S6xConfigMemRegionOperations : IConsumeDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        #region Members

        protected bool _enabled;
        protected NxpLPC55S69Parameters _params;
        protected NxpLPC55S69Data _data;
        /// <summary>
        /// Its FirmwareProtection flag decides which fields the Generate methods copy and which
        /// byte ranges the verify step compares.
        /// </summary>
        protected NxpLpc55S6xSecurityData _secData;
        protected IAlgoFpgaMB3 _api;
        /// <summary>
        /// _startOffset and _currentRegion are only set by BeginRange, which must precede
        /// BeginWrite and EndWrite.
        /// </summary>
        protected uint _startOffset;
        protected IMemoryRegion _currentRegion;

        #endregion

        #region Constructors

        /// <summary>
        /// Enabled starts true; pageSize only sets SliceSize, while the Generate methods and the
        /// write and verify steps work on fixed 512-byte buffers.
        /// </summary>
        public NxpLpc55S6xConfigMemRegionOperations( IAlgoFpgaMB3 api, NxpLPC55S69Parameters parameters, long pageSize, NxpLPC55S69Data data, NxpLpc55S6xSecurityData secData)
        {
            _params = parameters;
            _api = api;
            SliceSize = pageSize;
            _data = data;
            _secData = secData;
            Enabled = true;
        }

        #endregion

        #region IConsumeDataV3 Members

        public long SliceSize
        {
            get;
            set;
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            _currentRegion = region;
            // Device address of the first slice in the range: the region's MemoryMapOffset plus the
            // slice offset. The uint cast drops the high bits of any product of 4 GiB or more.
            _startOffset = (uint)(startSliceIndex *region.SliceSizeBytes + region.MemoryMapOffset);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT {0} - {1}, Start Slice Index {2}. Slize Size Bytes {3}", _params.DutId, System.Reflection.MethodBase.GetCurrentMethod().Name,
                startSliceIndex, region.SliceSizeBytes);
        }

        /// <summary>
        /// Called per slice after BeginRange; the write subclass starts the transfer here, and the
        /// verify subclass builds the expected page and starts draining DMA data.
        /// </summary>
        public abstract void BeginWrite(IMultiSlice slice);

        /// <summary>
        /// Completes what BeginWrite started for the same slice; both subclasses depend on state
        /// that BeginWrite left behind.
        /// </summary>
        public abstract void EndWrite(IMultiSlice slice);


        public void EndRange( int[] rangeCrc )
        {}

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public bool Optional
        {
            get { return false; }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        public virtual string Name
        {
            get { return "Undefined"; }
        }

        /// <summary>
        /// Defaults to true; the verify subclass overrides it to false.
        /// </summary>
        public virtual bool ModifiesDevice
        {
            get { return true; }
        }

        public virtual bool Test( System.Collections.ObjectModel.Collection<DataIO.Viper.DriverInterface.Driver.DriverValidationError> errors )
        {
            return false;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }

        #endregion
     
        #region Protected Functions

        /// <summary>
        /// Bytes 32..47 are copied only without FirmwareProtection, bytes 80..111 are always
        /// copied, and bytes 28 and 31 are masked; every other byte of dest keeps its prior value.
        /// Example: source[28] = 0xFF and source[31] = 0xFF give dest[28] = 0xC0 and dest[31] =
        /// 0x03. Both arrays must hold at least 112 bytes.
        /// </summary>
        public void GenerateCmpaPage(byte[] source, ref byte[] dest)
        {
            if (!_secData.FirmwareProtection)
            {
                Buffer.BlockCopy(source, 32, dest, 32, 16);
            }

            Buffer.BlockCopy(source, 80, dest, 80, 32);

            dest[28] = (byte)(source[28] & 0xc0);
            dest[31] = (byte)(source[31] & 0x3);
        }

        /// <summary>
        /// Bytes 4..7 and 24..27 are always copied, and bytes 48..215 (168 bytes) only without
        /// FirmwareProtection; every other byte of dest keeps its prior value. Both arrays need at
        /// least 216 bytes when that block is copied.
        /// </summary>
        public void GenerateCfpaPage(byte[] source, ref byte[] dest)
        {
            Buffer.BlockCopy(source, 4, dest, 4, 4);
            Buffer.BlockCopy(source, 24, dest, 24, 4);

            if (!_secData.FirmwareProtection)
            {
                Buffer.BlockCopy(source, 48, dest, 48, 168); 
            }
        }
        #endregion
    }

    [Serializable]
    public class NxpLpc55S6xConfigWrite : NxpLpc55S6xConfigMemRegionOperations
    {
        #region Members
        /// <summary>
        /// Filtered page that BeginWrite builds and sends to the device; it is rebuilt on every
        /// call.
        /// </summary>
        byte[] _configBuffer;

        #endregion

        #region Constructors

        /// <summary>
        /// Class Constructor for NxpLpc55S6xConfigWrite
        /// </summary>
        /// <param name="api">AlgoPhy.IAlgoFpgaMB3 object</param>
        /// <param name="parameters">RunTime Parameters</param>
        /// <param name="pageSize">pageSize</param>
        /// <param name="data">NxpLPC55S69Data</param>
        /// <param name="secData">NxpLpc55S6xSecurityData</param>
        public NxpLpc55S6xConfigWrite(IAlgoFpgaMB3 api, NxpLPC55S69Parameters parameters, long pageSize, NxpLPC55S69Data data, NxpLpc55S6xSecurityData secData) :
           base( api, parameters, pageSize,data, secData)
        {
            _configBuffer = null;
        } 
        #endregion

        #region IConsumeDataV3 Members

        /// <summary>
        /// Starts programming one configuration page; EndWrite must follow to wait for completion
        /// and report the result.
        /// </summary>
        public override void BeginWrite(IMultiSlice slice)
        {
            uint dataLength = (uint)(slice.NumberOfSlices*_currentRegion.SliceSizeBytes);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "DUT{0}: Entering BeginWrite (Write) addr {1:X}, length {2:X}", _params.DutId, _startOffset, dataLength);
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;
            int retStatus = _data.Packetizer.Ping(3, 200);
            if (0 != retStatus)
            {
                retVal = AlgoErrCode.ERROR_PING_COMMAND;                
            }
            else
            {
                NxpLPC55S69Helper.WriteDebugBuffer("Write - Initial Config Page: ", slice.Data, (ushort)dataLength, 0, (DebugLevel.Info));
                // A new 512-byte buffer on each call, so any field the Generate method skips is
                // programmed with the buffer's initial contents instead of the caller's data.
                _configBuffer = NxpLPC55S69Helper.Initialize(new byte[512], 0);

                // Only an exact match with CmpaAddress selects CMPA; any other start address is
                // treated as CFPA.
                if (_params.CmpaAddress == _startOffset)
                {
                    // The unfiltered image is stored in _data before slice.Data is overwritten
                    // below.
                    Buffer.BlockCopy(slice.Data, 0, _data.CmpaPage, 0, (int)dataLength);
                    GenerateCmpaPage(slice.Data, ref _configBuffer);
                }
                else
                {
                    Buffer.BlockCopy(slice.Data, 0, _data.CfpaPage, 0, (int)dataLength);
                    GenerateCfpaPage(slice.Data, ref _configBuffer);
                }

                // Overwrites the first 512 bytes of the slice buffer with the filtered page, so
                // slice.Data must hold at least 512 bytes and the device receives the filtered
                // page, not the caller's image.
                Buffer.BlockCopy(_configBuffer, 0, slice.Data, 0, 512);
                NxpLPC55S69Helper.WriteDebugBuffer("Write - Config Page updated: ", slice.Data, (ushort)dataLength, 0, (DebugLevel.Verbose));

                //execute WriteMemory command and write UART
                ISPWriteMemory writeMemory = new ISPWriteMemory(_data.Packetizer, _params.AlgoUartDesignNxpLpc55S69,true);
                // Execute only starts the transfer; EndWrite checks completion through
                // UART_WaitBlockDma.
                if (!writeMemory.Execute(slice.Data, _startOffset, dataLength, 0))
                {
                    Logger.Error(" DUT{0}: Programming operation failed to start.", _params.DutId);
                    retVal = AlgoErrCode.ERROR_PROGRAM_FAILED;
                }
            }
            if (AlgoErrCode.ERROR_OK != retVal)
            {
                // A failure to mark the module unusable is only logged; the exception is thrown
                // regardless.
                if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.PutModuleInUnusableState(_params, _data))
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _params.DutId);
                }

                throw new ViperException(ErrorCodes.ERROR_PROGRAM_FAILED, String.Format(" DUT{0}: Write - Config Pages failed with error {1}.", _params.DutId, retVal));
            }
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "DUT{0}: Leaving BeginWrite (Write) addr {1:X}, length {2:X}", _params.DutId, _startOffset, dataLength);
        }

        public override void EndWrite(IMultiSlice slice)
        {
            // Recomputed from the slice, so EndWrite must receive the same slice as BeginWrite for
            // the wait length to match the write that was started.
            uint dataLength = (uint)(slice.NumberOfSlices*_currentRegion.SliceSizeBytes);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "DUT{0}: Entering EndWrite (Write) addr {1:X}, length {2:X}", _params.DutId, _startOffset, dataLength);
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;

            //perform final write and wait for response
            MbApiResponse response = _params.AlgoUartDesignNxpLpc55S69.UART_WaitBlockDma(_startOffset, dataLength);
            if (response.Fail)
            {
                Logger.Error(" DUT{0}: Programming operation failed.", _params.DutId);
                retVal = AlgoErrCode.ERROR_PROGRAM_FAILED;
            }

            if (AlgoErrCode.ERROR_OK != retVal)
            {
                if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.PutModuleInUnusableState(_params, _data))
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _params.DutId);
                }

                throw new ViperException(ErrorCodes.ERROR_PROGRAM_FAILED, String.Format(" DUT{0}: Write - Config Pages failed with error {1}.", _params.DutId, retVal));
            }
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "DUT{0}: Leaving EndWrite (Write) addr {1:X}, length {2:X}", _params.DutId, _startOffset, dataLength);
        }

        public override string Name
        {
            get
            {
                return "Write Configuration Page";
            }
        }

        public override bool ModifiesDevice
        {
            get
            {
                return true;
            }
        }
        #endregion
    }

    [Serializable]
    public class NxpLpc55S6xConfigVerify : NxpLpc55S6xConfigMemRegionOperations
    {
        #region Members

        /// <summary>
        /// Expected page built by BeginWrite and compared in EndWrite, so EndWrite must follow
        /// BeginWrite for the same slice.
        /// </summary>
        byte[] _configBuffer;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Class Constructor for NxpLpc55S6xConfigVerify
        /// </summary>
        /// <param name="api">AlgoPhy.IAlgoFpgaMB3 object</param>
        /// <param name="parameters">RunTime Parameters</param>
        /// <param name="pageSize">pageSize</param>
        /// <param name="data">NxpLPC55S69Data</param>
        /// <param name="secData">NxpLpc55S6xSecurityData</param>
        public NxpLpc55S6xConfigVerify(IAlgoFpgaMB3 api, NxpLPC55S69Parameters parameters, long pageSize, NxpLPC55S69Data data, NxpLpc55S6xSecurityData secData) :
           base(api, parameters, pageSize, data, secData)
        {
            _configBuffer = null;
        } 
        #endregion

        #region IConsumeDataV3 Members

        public override void BeginWrite(IMultiSlice slice)
        {
            uint dataLength = (uint)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "DUT{0}: Entering BeginWrite (Verify): addr {1:X}, length {2:X}", _params.DutId, _startOffset, dataLength);

            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;
            int retStatus = _data.Packetizer.Ping(3, 200);
            if (0 != retStatus)
            {
                retVal = AlgoErrCode.ERROR_PING_COMMAND;                
            }
            else
            {
                // Built with the same Generate methods as the write path, so the expected page
                // matches the filtered page that was programmed rather than the caller's raw
                // image.
                _configBuffer = NxpLPC55S69Helper.Initialize(new byte[512], 0);

                if (_params.CmpaAddress == _startOffset)
                {
                    GenerateCmpaPage(slice.Data, ref _configBuffer);
                }
                else
                {
                    GenerateCfpaPage(slice.Data, ref _configBuffer);
                }
                NxpLPC55S69Helper.WriteDebugBuffer("Verify - Initial Config Page: ", _configBuffer, 512, 0, (DebugLevel.Info));

                // clear all pending transmit & receive data on FTDI
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, string.Format(" Dut {0} - Emptying DMA buffer - offset: 0x{1:X8}, length: 0x{2:X8}", _params.DutId, _startOffset, dataLength), new object[] { });
                MbApiResponse response = new MbApiResponse { Fail = true, ResponseString = "DMA Operation in Progress" };
                // Drains dataLength bytes of pending DMA data; EndWrite waits for the drain to
                // finish before reading the page back.
                response = _params.AlgoUartDesignNxpLpc55S69.UART_ConsumeDma(dataLength);
                if (response.Fail)
                {
                    retVal = AlgoErrCode.ERROR_COMMAND_EXEC;
                }                    
            }

            if (AlgoErrCode.ERROR_OK != retVal)
            {
                if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.PutModuleInUnusableState(_params, _data))
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _params.DutId);
                }

                throw new ViperException(ErrorCodes.ERROR_VERIFY_FAILED, String.Format(" DUT{0}: Verify - Config Pages failed with error {1}.", _params.DutId, retVal));
            }
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "DUT{0}: Leaving BeginWrite (Verify): addr {1:X}, length {2:X}", _params.DutId, _startOffset, dataLength);
        }

        public override void EndWrite(IMultiSlice slice)
        {
            // Recomputed from the slice; it bounds the comparisons below and must match the length
            // used in BeginWrite.
            uint dataLength = (uint)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "DUT{0}: Entering EndWrite (Verify): addr {1:X}, length {2:X}", _params.DutId, _startOffset, dataLength);

            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;
            // Read-back buffer of 512 bytes that is compared against _configBuffer.
            byte[] readBuff = NxpLPC55S69Helper.Initialize(new byte[512], 0);

            MbApiResponse response = new MbApiResponse { Fail = true, ResponseString = "DMA Operation in Progress" };
            // Waits for the drain started by UART_ConsumeDma in BeginWrite; the read-back only
            // happens after it succeeds.
            response = _params.AlgoUartDesignNxpLpc55S69.UART_WaitConsumeDma();
            if (response.Fail)
            {
                Logger.Error(" DUT{0}: Verify operation failed.", _params.DutId);
                retVal = AlgoErrCode.ERROR_COMMAND_STATUS;
            } else
            {
                // Reads the page back without DMA once the DMA path has been drained.
                retVal = NxpLpc55S6xHelper.ReadFlashNonDma(_data, _startOffset, dataLength, ref readBuff);
                if (AlgoErrCode.ERROR_OK != retVal)
                {
                    Logger.Error(" DUT{0}: Reading CFPA failed with error {1}.", _params.DutId, retVal);
                } else
                {
                    NxpLPC55S69Helper.WriteDebugBuffer("Verify - Config Page read from device: ", readBuff, (ushort)readBuff.Length, 0, (DebugLevel.Verbose));

                    if (_params.CmpaAddress == _startOffset)
                    {
                        // With FirmwareProtection the comparison leaves out bytes 32..47, which
                        // GenerateCmpaPage does not fill in that case, and resumes at offset 48.
                        if (_secData.FirmwareProtection)
                        {
                            retVal = NxpLpc55S6xHelper.CompareByteArrays(_configBuffer, readBuff, 0, 32, _startOffset, _params.DutId);
                            if (AlgoErrCode.ERROR_OK == retVal)
                            {
                                retVal = NxpLpc55S6xHelper.CompareByteArrays(_configBuffer, readBuff, 48, (int)dataLength, _startOffset, _params.DutId);
                            }
                        } 
                        else
                        {
                            retVal = NxpLpc55S6xHelper.CompareByteArrays(_configBuffer, readBuff, 0, (int)dataLength, _startOffset, _params.DutId);
                        }

                        if (AlgoErrCode.ERROR_OK != retVal)
                        {
                            Logger.Error(" DUT{0}: Verify CMPA Page failed with error {1}.", _params.DutId, retVal);
                        }
                    }
                    else
                    { // CFPA
                        // CFPA is checked in three steps, each only if the previous one passed:
                        // the header at offset 0, then a block starting at 4 (or at 8 with
                        // FirmwareProtection), then a tail starting at 48.
                        retVal = NxpLpc55S6xHelper.CompareByteArrays(_configBuffer, readBuff, 0, 4, _startOffset, _params.DutId);                          // Header
                        if (AlgoErrCode.ERROR_OK != retVal)
                        {
                            Logger.Error(" DUT{0}: Verify CFPA Page failed with error {1}.", _params.DutId, retVal);
                        }
                        else
                        {
                            int start = 4;

                            if (_secData.FirmwareProtection)
                            {
                                start = 8;
                            }

                            retVal = NxpLpc55S6xHelper.CompareByteArrays(_configBuffer, readBuff, start, 44, _startOffset, _params.DutId);                      // page_busy, page_fail, ffr_write_otp, revoke_count, page_version and clear_busy field  
                            if (AlgoErrCode.ERROR_OK != retVal)
                            {
                                Logger.Error(" DUT{0}: Verify CFPA Page failed with error {1}.", _params.DutId, retVal);
                            }
                            else
                            {
                                // With FirmwareProtection the tail starts at 216 = 48 + 168, just
                                // past the block that GenerateCfpaPage leaves uncopied in that
                                // case.
                                start = 48;
                                if (_secData.FirmwareProtection)
                                {
                                    start = 216;       // start of NonSecureFwPlusData if Firmware Protection is ON.
                                }
                                // The length argument is dataLength - 32, for example 480 for a
                                // 512-byte page.
                                retVal = NxpLpc55S6xHelper.CompareByteArrays(_configBuffer, readBuff, start, (int)dataLength - 32, _startOffset, _params.DutId);  // varCMACBootPlusTOTP_data, imgCmpa, imgFinishMark, NonSecureFwPlusData if available 
                                if (AlgoErrCode.ERROR_OK != retVal)
                                {
                                    Logger.Error(" DUT{0}: Verify CFPA Page failed with error {1}.", _params.DutId, retVal);
                                }
                            }
                        }                            
                    }
                }
            }

            // Any wait, read or compare failure ends here: the module is marked unusable and the
            // verify fails with ERROR_VERIFY_FAILED.
            if (AlgoErrCode.ERROR_OK != retVal)
            {
                if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.PutModuleInUnusableState(_params, _data))
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _params.DutId);
                }

                throw new ViperException(ErrorCodes.ERROR_VERIFY_FAILED, String.Format(" DUT{0}: Verify - Config Pages failed with error {1}.", _params.DutId, retVal));
            }
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "DUT{0}: Leaving EndWrite (Verify): addr {1:X}, length {2:X}", _params.DutId, _startOffset, dataLength);
        }

        public override string Name
        {
            get
            {
                return "Verify Configuration Page";
            }
        }

        /// <summary>
        /// Verification only reads the device and drains DMA data; it does not program anything.
        /// </summary>
        public override bool ModifiesDevice
        {
            get
            {
                return false;
            }
        }
        #endregion
    }
}
