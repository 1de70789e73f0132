/*
 * Reads a range of device memory into the caller's slice buffer through the UART design.
 * BeginRange must be called first to set the region and byte offset. Read then pings the device,
 * issues a ReadMemory command for the computed length and lets UART_ReadBlockDma fill
 * dataSlice.Data. A failed ping, command or transfer becomes a ViperException.
 */
using System;
using System.Collections.ObjectModel;
using AlgoFoundation;
using AlgoNxpLPC55S69.ISPProtocol;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoNxpLPC55S69
{
    [Serializable]
    public class NxpLPC55S69ReadOperation : IProduceDataV3
    {
        private bool _enabled;
        private IAlgoFpgaMB3 _api;
        private NxpLPC55S69Helper.NxpLPC55S69Parameters _param;
        protected NxpLPC55S69Data _data;
        protected uint _startOffset;
        protected IMemoryRegion _currentRegion;

        public void EndRange()
        {
        }


        public long SliceSize => _param.PageSize;

        public NxpLPC55S69ReadOperation(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data)
        {
            _api = api;
            _param = param;
            _data = data;
            Enabled = true;
        }

        public void Read(IMultiSlice dataSlice)
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, $" Dut {_param.DutId} - Entering {System.Reflection.MethodBase.GetCurrentMethod().Name} ");
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, $" DUT{_param.DutId}: Read Flash  Operation - Size:0x{dataSlice.NumberOfSlices:X}, Offset:0x{dataSlice.SliceOffset:X} - BufferSize:0x{dataSlice.Data.Length:X} ");

            // The length is the slice count times the region slice size, so 8 slices of 512 bytes
            // gives 4096. The same count is passed to the DMA read into dataSlice.Data.
            uint byteCount = (uint)(dataSlice.NumberOfSlices * _currentRegion.SliceSizeBytes);
            // Ping returns 0 when the device answers; any other value aborts before a command is
            // sent.
            var res = _data.Packetizer.Ping(3, 200);
            if (res != 0)
            {
                throw new ViperException(ErrorCodes.NxpLPC55S69ReadOpInvalidSlices, $"DUT{_param.DutId}: Error while sending Ping to device");
            }

            // ReadMemory only starts the transfer. The data arrives through UART_ReadBlockDma,
            // which is given the packetizer's maximum packet size and its two retry limits.
            var cmd = new ReadMemory(_data.Packetizer, _param.AlgoUartDesignNxpLpc55S69);
            
            if (!cmd.Execute(_startOffset, byteCount, memoryId: 0))
            {
                throw new ViperException(ErrorCodes.NxpLPC55S69ReadOpInvalidSlices, $"DUT{_param.DutId}: Error - Failed ReadMemory execution.");
            }
            MbApiResponse resp = _param.AlgoUartDesignNxpLpc55S69.UART_ReadBlockDma(_startOffset, (int)byteCount, dataSlice.Data, _data.Packetizer.MaxSerialPacketSize,
                _data.Packetizer.GetMaxSBRetry, _data.Packetizer.GetMaxNakRetry);

            if (resp.Fail)
            {
                throw new ViperException(ErrorCodes.NxpLPC55S69ReadOpInvalidSlices, resp.ResponseString);
            }

            
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, $" Dut {_param.DutId} - Leaving {System.Reflection.MethodBase.GetCurrentMethod().Name} ");

        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            _currentRegion = region;
            // Same offset rule as the write side: startSliceIndex times SliceSizeBytes, cast to
            // uint.
            _startOffset = (uint)(startSliceIndex * region.SliceSizeBytes);
        }

        public void EndRange(int[] rangeCrc)
        {
        }

        /// <summary>
        /// Reading is marked optional and does not modify the device.
        /// </summary>
        public bool Optional => true;

        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public string Name => "Binary File Read Operation";
        public bool ModifiesDevice => false;



        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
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
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }
}
