/*
 * Blank-checks a flash region through the UART design's DMA commands, in steps driven by the
 * caller. BeginRange stores the region and the range's byte offset. BeginWrite starts a DMA blank
 * check over the slices and EndWrite waits for it, using the same offset and length. A failed
 * response throws ViperException. BeginRange must come before either write call, because both read
 * _currentRegion.
 */
using System;
using System.Collections.ObjectModel;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using ViperExceptions;
using AlgoFoundation;
using AlgoPhy;

namespace AlgoNxpLPC55S69
{
    [Serializable]
    public class NxpLPC55S69BlankCheck : IRepeatDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        protected NxpLPC55S69Helper.NxpLPC55S69Parameters _params;
        protected long _pageSize;
        /// <summary>
        /// Byte offset of the range start, set in BeginRange. For example, slice index 4 with
        /// 512-byte slices gives 2048.
        /// </summary>
        protected uint _startOffset;
        /// <summary>
        /// When false, BeginWrite starts nothing, but EndWrite still sends the wait command.
        /// </summary>
        protected bool _isBlankCheckEnabled;
        protected IMemoryRegion _currentRegion;

        protected IAlgoFpgaMB3 _api;
        protected NxpLPC55S69Data _data;

        public NxpLPC55S69BlankCheck(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data, long pageSize, bool isBlankCheckEnabled = true)
        {
            this._params = param;
            this._api = api;
            this._data = data;
            enabled = true;
            _pageSize = pageSize;
            _isBlankCheckEnabled = isBlankCheckEnabled;
        }

        public bool Optional => true;


        protected bool enabled = true;
        public bool Enabled { get { return enabled; } set { enabled = value; } }

        public string Name { get { return "Blank Check"; } }

        public bool ModifiesDevice { get { return false; } }

        /// <summary>
        /// One slice is one programming page; AlgoNxpLPC55S69 passes 512.
        /// </summary>
        public long SliceSize { get { return _pageSize; } }


        /// <summary>
        /// Fixed at one byte; the setter ignores its value.
        /// </summary>
        public long RepeatLength
        {
            get { return 1; }
            set { }
        }

        public byte[] RepeatData
        {
            // Each read returns a new one-byte zero array.
            get { return new byte[RepeatLength]; }
            set {  }
        }

        /// <summary>
        /// Start the blank check of the slice
        /// </summary>
        /// <param name="slice">slice to check</param>
        public void BeginWrite(IMultiSlice slice)
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT{0}: Entering NxpLPC55S69BlankCheck.", _params.DutId);

            if (_isBlankCheckEnabled)
            {
                // Byte count is slices times slice size. For example, 3 slices of 512 bytes gives
                // 1536, truncated to uint.
                uint blankCheckQty = (uint)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);
                // Packet size and retry limits come from the shared packetizer, so the DMA
                // transfer uses the same settings as the serial link.
                var resp = _params.AlgoUartDesignNxpLpc55S69.UART_StartBlankCheckDma(_startOffset, blankCheckQty, (uint)_data.Packetizer.MaxSerialPacketSize, (uint)_data.Packetizer.GetMaxSBRetry, (uint)_data.Packetizer.GetMaxNakRetry);
                if (resp.Fail)
                {
                    throw new ViperException(ErrorCodes.AlgoBlankCheckOperation, $" DUT{_params.DutId}: BlankCheck Operation Failed: {resp.ResponseString}.");
                }
            }
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT{0}: Leaving NxpLPC55S69BlankCheck.", _params.DutId);
        }

        public void EndWrite(IMultiSlice slice)
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT{0}: Entering Blank Check EndWrite - NumberOfSlices={1:X} Length={2:X}, SliceOffset={3:X}", _params.DutId, slice.NumberOfSlices, slice.Length, slice.SliceOffset);
            // Recomputed from the slice, so the wait covers the same offset and length that
            // BeginWrite started.
            uint blankCheckQty = (uint)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);
            var resp = _params.AlgoUartDesignNxpLpc55S69.UART_WaitBlankCheckDma(_startOffset, blankCheckQty);
            if (resp.Fail)
            {
                throw new ViperException(ErrorCodes.AlgoBlankCheckOperation, resp.ResponseString);
            }
            
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT{0}: Leaving Blank Check EndWrite - NumberOfSlices={1:X} Length={2:X}, SliceOffset={3:X}", _params.DutId, slice.NumberOfSlices, slice.Length, slice.SliceOffset);
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // The offset is cast to uint; regions past 4 GB would wrap.
            _startOffset = (uint)(startSliceIndex * region.SliceSizeBytes);
            _currentRegion = region;
            
        }


        public void EndRange(int[] rangeCrc)
        {
        }

        public void EndRange()
        {
        }

        /// <summary>
        /// Validation and Test add no errors and always return false.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            //nothing to do...
            return false;
        }

        /// <summary>
        /// No auxiliary commands are handled; Get and Put always return null.
        /// </summary>
        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }
    }
}
