/*
 * Checks device memory for a slice range in two phases. BeginWrite pings the device and issues
 * VerifyMemory for the range length at the offset set by BeginRange. EndWrite waits through
 * UART_WaitVerifyBlockDma and throws if it reports failure. Both phases compute the length from
 * the slice count, so they must receive the same slice.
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
    public class NxpLPC55S69VerifyOperation : NxpLPC55S69MemRegionOperations
    {
        public NxpLPC55S69VerifyOperation(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data) : base(param, data)
        {
            _api = api;
            _enabled = true;
        }

        public override void BeginWrite(IMultiSlice slice)
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, $" Dut {_param.DutId} - Entering {System.Reflection.MethodBase.GetCurrentMethod().Name} ");

            var res = _data.Packetizer.Ping(3, 200);
            if (res != 0)
            {
                throw new ViperException(ErrorCodes.NxpLPC55S69VerifyOpInvalidSlices, $"DUT{_param.DutId}: Error while sending Ping to device");
            }
            // The length is slices times slice size, so 16 slices of 512 bytes gives 8192. The
            // command gets only offset and length from this method, not slice.Data.
            var xx = (int)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);

            var cmd = new VerifyMemory(_data.Packetizer, _param.AlgoUartDesignNxpLpc55S69);
            if (!cmd.Execute(_startOffset, (uint)xx, memoryId: 0))
            {
                throw new ViperException(ErrorCodes.NxpLPC55S69VerifyOpInvalidSlices, $"DUT{_param.DutId}: Error - Failed VerifyMemory execution.");
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, $" Dut {_param.DutId} - Leaving {System.Reflection.MethodBase.GetCurrentMethod().Name} ");
        }

        public override void EndWrite(IMultiSlice slice)
        {
            uint byteCount = (uint)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);
            MbApiResponse resp = _param.AlgoUartDesignNxpLpc55S69.UART_WaitVerifyBlockDma(_startOffset, byteCount);
            if (resp.Fail)
            {
                throw new ViperException(ErrorCodes.NxpLPC55S69VerifyOpInvalidSlices, resp.ResponseString);
            }
        }


        public override bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public override string Name => "Binary File Verify Operation";
    }
}
