/*
 * Runs a flash blank check in two steps driven by the IRepeatDataV3 calls: BeginWrite starts a DMA
 * blank check over the slice's byte range, and EndWrite waits for that same range to finish. Both
 * compute the length as slice count times the current region's slice size, and both use the
 * inherited start offset. The two calls must therefore see the same slice and offset for the wait
 * to match the check that was started. A failure in either step marks the module unusable and then
 * throws a blank-check exception.
 */
using System;

using AlgoBase;
using AlgoFoundation;
using AlgoNxpLPC55S69;
using AlgoPhy;

using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverInterface.Driver.SpecialFeature;

using ViperExceptions;

namespace NxpLpc55S69.NxpLpc55S6x
{
    /// <summary>
    /// Handles Blank Check of an NXP LPC55SxxD device.
    /// </summary>
    [Serializable]
    public class NxpLpc55S6xBlankCheck : NxpLPC55S69BlankCheck, IRepeatDataV3
    {
        #region Constructor

        /// <summary>
        /// NxpLpc55S6xBlankCheck constructor
        /// </summary>
        /// <param name="api">FPGA object</param>
        /// <param name="param">Utility parameters</param>
        /// <param name="data">Utility data</param>
        /// <param name="pageSize">Page size</param>
        public NxpLpc55S6xBlankCheck(
            IAlgoFpgaMB3 api, 
            NxpLPC55S69Helper.NxpLPC55S69Parameters param,
            NxpLPC55S69Data data,
            long pageSize)
            :base(api, param, data, pageSize, true)
        {

        }

        #endregion

        /// <summary>
        /// Only starts the check; the result is collected later by EndWrite. The maximum serial
        /// packet size and the two retry limits passed along come from the shared packetizer.
        /// </summary>
        public void BeginWrite(DataIO.Viper.DriverInterface.Driver.IMultiSlice slice)
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT{0}: Entering NxpLpc55S6xBlankCheck.", _params.DutId);

            AlgoErrCode errorCode = AlgoErrCode.ERROR_OK;
            // Byte count to check, derived from the slice rather than from slice.Length; for
            // example 4 slices of 0x200 bytes give 0x800.
            uint length = (uint)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);

            // Start a Blank Check on the device
            MbApiResponse ret = _params.AlgoUartDesignNxpLpc55S69.UART_StartBlankCheckDma(_startOffset,
                                                                                          length,
                                                                                          (uint)_data.Packetizer.MaxSerialPacketSize,
                                                                                          (uint)_data.Packetizer.GetMaxSBRetry,
                                                                                          (uint)_data.Packetizer.GetMaxNakRetry);

            // A failed start is recorded as ERROR_COMMAND_EXEC, which differs from the code
            // EndWrite records, so the thrown message shows which step failed.
            if (ret.Fail)
            {
                errorCode = AlgoErrCode.ERROR_COMMAND_EXEC;
            }

            if (AlgoErrCode.ERROR_OK != errorCode)
            {
                // The module is marked unusable before throwing; a failure here is only logged, so
                // the blank-check error is still the one reported to the caller.
                AlgoErrCode rc = NxpLpc55S6xHelper.PutModuleInUnusableState(_params, _data);

                if (AlgoErrCode.ERROR_OK != rc)
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _params.DutId);
                }

                throw new ViperException(ErrorCodes.ERROR_BLANKCHECK, String.Format(" DUT{0}: Flash BlankCheck failed with error {1}.", _params.DutId, errorCode));
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT{0}: Leaving NxpLpc55S6xBlankCheck.", _params.DutId);
        }

        public void EndWrite(DataIO.Viper.DriverInterface.Driver.IMultiSlice slice)
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT{0}: Entering Blank Check EndWrite - NumberOfSlices={1:X} Length={2:X}, SliceOffset={3:X}", 
                  _params.DutId, 
                  slice.NumberOfSlices,
                  slice.Length,
                  slice.SliceOffset);
            // Recomputed the same way as in BeginWrite so the wait covers exactly the range that
            // was started.
            uint length = (uint)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);
            AlgoErrCode errorCode = AlgoErrCode.ERROR_OK;
            // Waits on the same start offset and length that BeginWrite used; a failed response is
            // recorded as ERROR_BLANK_CHECK_FAILED.
            MbApiResponse ret = _params.AlgoUartDesignNxpLpc55S69.UART_WaitBlankCheckDma(_startOffset, length);

            if (ret.Fail)
            {
                errorCode = AlgoErrCode.ERROR_BLANK_CHECK_FAILED;
            }
            if (AlgoErrCode.ERROR_OK != errorCode)
            {
                // Same cleanup as in BeginWrite: mark the module unusable, log if that fails, then
                // throw ERROR_BLANKCHECK with the recorded code in the message.
                AlgoErrCode rc = NxpLpc55S6xHelper.PutModuleInUnusableState(_params, _data);

                if (AlgoErrCode.ERROR_OK != rc)
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _params.DutId);
                }

                throw new ViperException(ErrorCodes.ERROR_BLANKCHECK, String.Format(" DUT{0}: Flash BlankCheck failed with error {1}.", _params.DutId, errorCode));
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT{0}: Leaving Blank Check EndWrite - NumberOfSlices={1:X} Length={2:X}, SliceOffset={3:X}", 
                  _params.DutId, 
                  slice.NumberOfSlices,
                  slice.Length,
                  slice.SliceOffset);
        }
    }
}
