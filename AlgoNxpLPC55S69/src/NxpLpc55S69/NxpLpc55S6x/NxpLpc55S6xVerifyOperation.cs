/*
 * Verify operation. BeginWrite pings the device and then either runs a VerifyMemory command over
 * the slice's flash range, or only drains the slice from the DMA buffer without comparing it. The
 * drain path is taken when security programming is on and an encrypted signed image, firmware
 * protection or CMPA-enabled PRINCE encryption applies. EndWrite repeats the same test and waits
 * on the matching DMA completion. Both methods work on the byte offset set by BeginRange and share
 * one failure path: they put the module into an unusable state and then throw a verify-failed
 * exception.
 */
using System;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using AlgoNxpLPC55S69;
using AlgoPhy;
using ViperExceptions;
using AlgoFoundation;
using AlgoNxpLPC55S69.ISPProtocol;
namespace NxpLpc55S69.NxpLpc55S6x
{
    [Serializable]
    public class NxpLpc55S6xVerifyOperation :
        NxpLpc55S6xMemRegionOperations
    {
      /// <summary>
      /// Security settings that decide between verifying the data and only draining it.
      /// </summary>
      private NxpLpc55S6xSecurityData _secData;
      
      #region ctor
      public NxpLpc55S6xVerifyOperation(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data, NxpLpc55S6xSecurityData secData)
          : base(param, data)
      {
          _api = api;
          _secData = secData;
      }
      #endregion

     #region NxpLPC55S69MemRegionOperations impl

        public override string Name { get { return "Verify Operation"; } }

        public override void BeginWrite(IMultiSlice slice)
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info,  " Dut {0} - Entering {1} ", _param.DutId, System.Reflection.MethodBase.GetCurrentMethod().Name);
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;

            // A nonzero ping result skips all verification; the error code is carried to the
            // failure path at the end.
            int result = _data.Packetizer.Ping(3, 200);
            if (0 != result)
            {
                retVal = AlgoErrCode.ERROR_PING_COMMAND;
            }
            else
            {
                // Byte count of this slice group; for example, 4 slices of 512 bytes give 2048.
                Int32 binSize = (Int32)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);

                //Check if Prince Encryption is enabled.
                bool EncIsEnabled = PrinceEncIsEnabledByRegisters();
                // Verifies when security programming is off, or when it is on but none of the
                // three encryption conditions holds. For example, security on with a plain image,
                // no firmware protection and an all-zero CMPA span still verifies, while any
                // single one of them being set selects the drain branch.
                if(!_data.ptr.IsSecurityProgrammingEnabled() || !((_secData.ImageType == ImageTypeOptions.EncSignedImage || _secData.FirmwareProtection) | EncIsEnabled))
                {
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, String.Format(" Dut {0} - Verify data - offset: 0x{1:X8}, length: 0x{2:X8}",
                                             _param.DutId, _startOffset, binSize));
                    VerifyMemory verifyMemory = new VerifyMemory(_data.Packetizer, _param.AlgoUartDesignNxpLpc55S69);
                    // The range starts at the offset from BeginRange; a false return becomes
                    // ERROR_COMMAND_EXEC.
                    if (!verifyMemory.Execute(_startOffset, (uint)binSize, 0))
                    {
                        retVal = AlgoErrCode.ERROR_COMMAND_EXEC;
                    }

                }
                else
                {
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, String.Format(" Dut {0} - Empty DMA buffer - offset: 0x{1:X8}, length: 0x{2:X8}",
                                                     _param.DutId, _startOffset, binSize));
                    MbApiResponse response = new MbApiResponse() { Fail = true, ResponseString = "DMA Operation in Progress" };
                    // The initial response object is replaced by this call's result, so only the
                    // returned Fail flag decides the outcome.
                    response = _param.AlgoUartDesignNxpLpc55S69.UART_ConsumeDma((uint)binSize);
                    if (response.Fail)
                    {
                           retVal = AlgoErrCode.ERROR_COMMAND_EXEC;
                    }
                }
            }
            if (AlgoErrCode.ERROR_OK != retVal)
            {
                // A failure to disable the module is only logged; the exception below is thrown
                // either way.
                if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.PutModuleInUnusableState(_param, _data))
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _param.DutId);
                }
                throw new ViperException(ErrorCodes.VERIFY_FAILED, String.Format("DUT{0}: Verify failed with error {1}.", _param.DutId, retVal));
            }
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info,  " Dut {0} - Leaving {1} ", _param.DutId, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }


        #endregion

        #region NxpLPC55S69MemRegionOperations impl

        public override void EndWrite(IMultiSlice slice)
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info,  " Dut {0} - Entering {1} ", _param.DutId, System.Reflection.MethodBase.GetCurrentMethod().Name); 
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;

            UInt32 binSize = (UInt32)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);
            bool EncIsEnabled = PrinceEncIsEnabledByRegisters();
            MbApiResponse response = new MbApiResponse() { Fail = true, ResponseString = "DMA Operation in Progress" };
            // Repeats the BeginWrite test so the wait chosen here corresponds to the transfer
            // BeginWrite started. The CMPA check is evaluated again, so the page must not change
            // between the two calls.
            if (!_data.ptr.IsSecurityProgrammingEnabled() || !((ImageTypeOptions.EncSignedImage == _secData.ImageType || _secData.FirmwareProtection) | EncIsEnabled))
            {
                response = _param.AlgoUartDesignNxpLpc55S69.UART_WaitVerifyBlockDma(_startOffset, binSize);
            }
            else
            {
                response = _param.AlgoUartDesignNxpLpc55S69.UART_WaitConsumeDma();
            }
            // A failed wait maps to ERROR_COMMAND_STATUS, whereas failed commands in BeginWrite
            // report ERROR_COMMAND_EXEC.
            if (response.Fail)
            {
                retVal = AlgoErrCode.ERROR_COMMAND_STATUS;
            }

            if (AlgoErrCode.ERROR_OK != retVal)
            {
                if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.PutModuleInUnusableState(_param, _data))
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _param.DutId);
                }
                throw new ViperException(ErrorCodes.VERIFY_FAILED, String.Format("DUT{0}: Verify failed with error {1}.", _param.DutId, retVal));
            }
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info,  " Dut {0} - Leaving {1} ", _param.DutId, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }


        #endregion

    }
}
