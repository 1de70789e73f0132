/*
 * Reads a configuration page from the device into the caller's slice buffer. BeginRange records
 * the region and the byte offset of the first slice. Read then pings the device, sends a read
 * command at that offset and pulls the bytes by DMA into the slice. BeginRange must run before
 * Read, because Read uses _currentRegion and _startOffset. A failure at any step throws a
 * ViperException with the read-failed code.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Collections.ObjectModel;
using AlgoFoundation;
using DataIO.Viper.DriverInterface.Driver;
using AlgoNxpLPC55S69;
using AlgoNxpLPC55S69.ISPProtocol;
using NxpLPC55S69Parameters = AlgoNxpLPC55S69.NxpLPC55S69Helper.NxpLPC55S69Parameters;
using AlgoPhy;
using ViperExceptions;
using DataIO.Logger;

namespace NxpLpc55S69.NxpLpc55S6x
{
    /// <summary>
    /// Reads a configuration page into the slice. Like write, verify and blank-check, the device
    /// address adds the region's MemoryMapOffset to the slice offset.
    /// </summary>
    [Serializable]
    public class NxpLpc55S6xConfigRead : IProduceDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        #region Members

        private bool _enabled = true;
        private NxpLPC55S69Parameters _params;
        private NxpLPC55S69Data _data;
        private IAlgoFpgaMB3 _api;
        /// <summary>
        /// Holds only the slice byte offset within the region. Unlike
        /// NxpLpc55S6xConfigMemRegionOperations, which folds MemoryMapOffset into its _startOffset,
        /// this class adds MemoryMapOffset at each use in Read.
        /// </summary>
        private uint _startOffset;
        protected IMemoryRegion _currentRegion;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Class Constructor for NxpLpc55S6xConfigRead
        /// </summary>
        /// <param name="api">AlgoPhy.IAlgoFpgaMB3 object</param>
        /// <param name="parameters">RunTime Parameters</param>
        /// <param name="pageSize">pageSize</param>
        /// <param name="data">NxpLPC55S69Data</param>
        public NxpLpc55S6xConfigRead(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters parameters, long pageSize, NxpLPC55S69Data data)
        {
            _api = api;
            _params = parameters;
            _data = data;
            // Read sizes its transfer from the region's SliceSizeBytes, not from this SliceSize
            // value.
            SliceSize = pageSize;
        } 
        #endregion

        #region IConsumeData Members

        public void Read(IMultiSlice dataSlice)
        {
            // Example: 2 slices of 512 bytes give a dataLength of 1024. The product is cast to
            // uint, so it must stay below 4 GiB to keep its value.
            uint dataLength = (uint)(dataSlice.NumberOfSlices * _currentRegion.SliceSizeBytes);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "DUT{0}: Entering Read: addr {1:X}, length {2:X}", _params.DutId, _startOffset + (uint)_currentRegion.MemoryMapOffset, dataLength);
            
            // A non-zero Ping result aborts the read before any memory command is sent.
            int retStatus = _data.Packetizer.Ping(3, 200);
            if (0 != retStatus)
            {
                throw new ViperException(ErrorCodes.ERROR_READ_FAILED, string.Format("DUT{0}: Error while sending Ping to device", _params.DutId));
            }

            // ReadMemory only issues the read command. The page bytes arrive in the later
            // UART_ReadBlockDma call, so the two calls must stay in this order.
            ReadMemory readMemory = new ReadMemory(_data.Packetizer, _params.AlgoUartDesignNxpLpc55S69);  //StartOffset = execution region start offset + readRegion offset + SliceStart
            if (!readMemory.Execute(_startOffset + (uint)_currentRegion.MemoryMapOffset, dataLength, 0))
            {
                throw new ViperException(ErrorCodes.ERROR_READ_FAILED, string.Format("DUT{0}: Error - Failed ReadMemory execution.", _params.DutId));
            }

            // The data comes back straight into dataSlice.Data, so that buffer must hold at least
            // dataLength bytes.
            MbApiResponse result = _params.AlgoUartDesignNxpLpc55S69.UART_ReadBlockDma( _startOffset + (uint)_currentRegion.MemoryMapOffset, (int)dataLength, dataSlice.Data, _data.Packetizer.MaxSerialPacketSize, _data.Packetizer.GetMaxSBRetry, _data.Packetizer.GetMaxNakRetry);
            if (result.Fail)
            {
                throw new ViperException(ErrorCodes.ERROR_READ_FAILED, result.ResponseString);
            }
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "DUT{0}: Leaving Read: addr {1:X}, length {2:X}", _params.DutId, _startOffset + (uint)_currentRegion.MemoryMapOffset, dataLength);
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            _currentRegion = region;
            // Example: a startSliceIndex of 3 with 512-byte slices gives 1536. The uint cast drops
            // the high bits of any product of 4 GiB or more.
            _startOffset = (uint)(startSliceIndex * region.SliceSizeBytes);
        }

        /// <summary>
        /// The range CRC is ignored, and nothing needs to be released when a range ends.
        /// </summary>
        public void EndRange( int[] rangeCrc )
        {}

        public bool Optional
        {
            get { return false; }
        }

        public bool Enabled
        {
            get
            {
                return _enabled; ;
            }
            set
            {
                _enabled = value;
            }
        }

        public string Name
        {
            get { return "Read Configuration Page"; }
        }

        /// <summary>
        /// Reports false because the step only reads from the device.
        /// </summary>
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
        /// Always reports false, and Test does the same below. Get and Put answer null for every
        /// message or command.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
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
    }
}
