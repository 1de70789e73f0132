/*
 * Reads a configuration page from the device and fails unless every byte read is 0x00. BeginRange
 * stores the region and computes the device start address. BeginWrite then pings the device,
 * issues a read command, pulls the page over the UART DMA path into the slice buffer, copies it
 * into _buffer and scans it. Any failure puts the module in an unusable state and throws a
 * ViperException. RepeatData exposes _buffer, so after a BeginWrite it holds the last page read.
 */
using System;
using System.Diagnostics;
using System.Collections.ObjectModel;
using DataIO.Viper.DriverInterface.Driver;
using AlgoFoundation;
using AlgoNxpLPC55S69;
using AlgoNxpLPC55S69.ISPProtocol;
using NxpLPC55S69Parameters = AlgoNxpLPC55S69.NxpLPC55S69Helper.NxpLPC55S69Parameters;
using AlgoPhy;
using ViperExceptions;
using DataIO.Logger;

namespace NxpLpc55S69.NxpLpc55S6x
{
    [Serializable]
    public class NxpLpc55S6xConfigBlankCheck : IRepeatDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        #region Members

        private NxpLPC55S69Parameters _parms;
        private NxpLPC55S69Data _data;
        private IAlgoFpgaMB3 _api;
        private bool _enabled;
        /// <summary>
        /// Sized to pageSize in the constructor; BeginWrite copies dataLength bytes into it, so
        /// dataLength must not exceed pageSize or BlockCopy throws.
        /// </summary>
        private readonly byte[] _buffer;
        /// <summary>
        /// Set by BeginRange and read by BeginWrite, so BeginRange must run first for each range.
        /// </summary>
        protected IMemoryRegion _currentRegion;
        private uint _startOffset;

        #endregion

        #region Constructors

        /// <summary>
        /// Class Constructor for NxpLpc55S6xConfigBlankCheck
        /// </summary>
        /// <param name="api">AlgoPhy.IAlgoFpgaMB3 object</param>
        /// <param name="parameters">RunTime Parameters</param>
        /// <param name="pageSize">pageSize</param>
        /// <param name="data">NxpLPC55S69Data</param>
        public NxpLpc55S6xConfigBlankCheck( IAlgoFpgaMB3 api, NxpLPC55S69Parameters parameters, long pageSize, NxpLPC55S69Data data)
        {
            _parms = parameters;
            _api = api;
            _enabled = true;
            SliceSize = pageSize;
            _data = data;
            _buffer = new byte[pageSize];
        }
        #endregion

        #region IConsumeDataV3 Members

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

        public string Name
        {
            get { return "BlankCheck Configuration Page"; }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public long SliceSize
        {
            get;
            set;
        }

        /// <summary>
        /// The setter discards its value; the repeat length always follows SliceSize.
        /// </summary>
        public long RepeatLength
        {
            get
            { return SliceSize; }

            set
            { }
        }

        /// <summary>
        /// Returns the live _buffer rather than a copy, and the setter ignores assignments, so
        /// callers see whatever the last BeginWrite read.
        /// </summary>
        public byte[] RepeatData
        {
            get
            {
                return _buffer;
            }
            set
            {
            }
        }

        public void BeginWrite( IMultiSlice slice )
        {
            // Bytes to read for this call: for example 1 slice of 512 bytes gives 0x200.
            uint dataLength = (uint)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "DUT{0}: Entering BeginWrite : addr {1:X}, length {2:X}", _parms.DutId, _startOffset, dataLength);
            
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;
            // A nonzero status means the ping did not succeed; no read is attempted in that case.
            int retStatus = _data.Packetizer.Ping( 3, 200 );
            if( 0 != retStatus )
            {
                retVal = AlgoErrCode.ERROR_PING_COMMAND;
            }
            else
            {
                ReadMemory readMemory = new ReadMemory(_data.Packetizer, _parms.AlgoUartDesignNxpLpc55S69);
                if (!readMemory.Execute(_startOffset, dataLength, 0))
                {
                    retVal = AlgoErrCode.ERROR_COMMAND_EXEC;
                }
                else
                {
                    // Runs only after the read command above succeeded, and fetches dataLength
                    // bytes from _startOffset into slice.Data.
                    MbApiResponse response = _parms.AlgoUartDesignNxpLpc55S69.UART_ReadBlockDma(_startOffset, (int)dataLength, slice.Data, _data.Packetizer.MaxSerialPacketSize, _data.Packetizer.GetMaxSBRetry, _data.Packetizer.GetMaxNakRetry);
                    if (response.Fail)
                    {
                        retVal = AlgoErrCode.ERROR_COMMAND_STATUS;
                    }
                    else
                    {
                        Buffer.BlockCopy(slice.Data, 0, _buffer, 0, (int)dataLength);

                        NxpLPC55S69Helper.WriteDebugBuffer("Config Page read at BlankCheck: ", _buffer, (ushort)dataLength, 0, (DebugLevel.Info));
                        // Stops at the first nonzero byte: with _startOffset 0x1400 and 0xFF at
                        // index 5, the log names address 0x00001405 and the remaining bytes are
                        // not checked.
                        for (int counter = 0; counter < dataLength; counter++)
                        {
                            if (0x00 != _buffer[counter])
                            {
                                retVal = AlgoErrCode.ERROR_BLANK_CHECK_FAILED;
                                Logger.Error(" DUT{0}: Blank Check Config Page failed at address : 0x{1:X8}. Value expected: 0x00, received: 0x{2:X}.", _parms.DutId, _startOffset + counter, _buffer[counter]);
                                break;
                            }
                        }
                    }
                }
            }

            if (AlgoErrCode.ERROR_OK != retVal)
            {
                // A failure to mark the module unusable is only logged; the exception below is
                // thrown either way.
                if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.PutModuleInUnusableState(_parms, _data))
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _parms.DutId);
                }

                throw new ViperException(ErrorCodes.ERROR_BLANK_CHECK, String.Format(" DUT{0}: Config Page BlankCheck failed with error {1}.", _parms.DutId, retVal));
            }
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "DUT{0}: Leaving BeginWrite : addr {1:X}, length {2:X}", _parms.DutId, _startOffset, dataLength);
        }

        public void EndWrite(IMultiSlice slice)
        {}

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            _currentRegion = region;
            // Example: startSliceIndex 2 with 512-byte slices and MemoryMapOffset 0x1000 gives
            // 0x400 + 0x1000 = 0x1400; the uint cast drops any higher bits.
            _startOffset = (uint)(startSliceIndex * region.SliceSizeBytes + region.MemoryMapOffset);
        }

        public void EndRange( int[] rangeCrc )
        {}

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool Test( System.Collections.ObjectModel.Collection<DataIO.Viper.DriverInterface.Driver.DriverValidationError> errors )
        { return false; }
        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }

        #endregion
    }
}
