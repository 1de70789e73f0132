/*
 * Programs a slice range into device memory in two phases. BeginWrite pings the device and sends
 * ISPWriteMemory with slice.Data at the offset recorded by BeginRange. EndWrite waits through
 * UART_WaitBlockDma for the same byte count and throws if it reports failure. _startOffset is not
 * advanced by either phase, so a new range needs a new BeginRange.
 */
using System;
using AlgoFoundation;
using AlgoNxpLPC55S69.ISPProtocol;
using AlgoPhy;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoNxpLPC55S69
{
    [Serializable]
    public class NxpLPC55S69WriteOperation : NxpLPC55S69MemRegionOperations


    {
        public NxpLPC55S69WriteOperation(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data) : base(param, data)
        {
            _api = api;
            _enabled = true;
        }

        public override void BeginWrite(IMultiSlice slice)
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, $" Dut {_param.DutId} - Entering {System.Reflection.MethodBase.GetCurrentMethod().Name} ");
            var xx = (int)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, $"Writing {xx} bytes at address 0x{_startOffset:X8}.");

            var res = _data.Packetizer.Ping(3, 200);
            if (res != 0)
            {
                throw new ViperException(ErrorCodes.NxpLPC55S69BinfileWriteOpInvalidSlices, $"DUT{_param.DutId}: Error while sending Ping to device");
            }
            // Unlike WritePageInFlash, this command gets the UART design and true, and its length
            // comes from the slice count rather than a fixed 512.
            var cmd = new ISPWriteMemory(_data.Packetizer, _param.AlgoUartDesignNxpLpc55S69, true);
            if (!cmd.Execute(slice.Data, _startOffset, (uint)xx, memoryId: 0))
            {
                throw new ViperException(ErrorCodes.FileReadDataLengthInvalid, $"DUT{_param.DutId}: Error - Failed WriteMemory execution.");

            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, $" DUT {_param.DutId} - Leaving {System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType?.Name} ");

        }

        public override void EndWrite(IMultiSlice slice)
        {
            // Recomputed from the slice rather than stored, so EndWrite must see the same
            // NumberOfSlices as BeginWrite.
            uint byteCount = (uint)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);
            MbApiResponse resp = _param.AlgoUartDesignNxpLpc55S69.UART_WaitBlockDma(_startOffset, byteCount);

            if (resp.Fail)
            {
                throw new ViperException(ErrorCodes.FlexWriteDataLengthInvalid, resp.ResponseString);
            }
        }

        public override bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public override string Name => "Binary File Write Operation";
    }
}
