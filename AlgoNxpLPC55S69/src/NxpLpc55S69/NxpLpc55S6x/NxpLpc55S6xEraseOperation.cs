/*
 * Erases the whole device flash over the ISP serial protocol. Run first pings the device through
 * the shared packetizer and, only if the ping succeeds, sends a flash-erase-all command and checks
 * its response. The first failure reached sets the error code. Any error then marks the module
 * unusable and throws a bulk-erase exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

using AlgoBase;

using AlgoFoundation;
using AlgoNxpLPC55S69;
using AlgoNxpLPC55S69.ISPProtocol;

using AlgoPhy;
using AlgoSwd;

using AlgoUartDesignNxpLpc55S69;

using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverInterface.Driver.SpecialFeature;

using NxpLpc55S69.NxpLpc55S6x;

using ViperExceptions;

namespace NxpLpc55S69.NxpLpc55S6x
{
    /// <summary>
    /// Handles erasing of an NXP LPC55SxxD device
    /// </summary>
    public class NxpLpc55S6xEraseOperation : NxpLPC55S69EraseOperation, IRun
    {
        /// <summary>
        /// NxpLpc55S6xEraseOperation constructor
        /// </summary>
        /// <param name="param">Utility parameters</param>
        /// <param name="data">Utility data</param>
        public NxpLpc55S6xEraseOperation(NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data)
            : base(param, data)
        {
            // Marks the operation as enabled as soon as it is constructed.
            Enabled = true;
        }

        public void Run()
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT {0} - Entering {1} ", _params.DutId, MethodBase.GetCurrentMethod().DeclaringType.Name);
            
            AlgoErrCode errorCode = AlgoErrCode.ERROR_OK;

            // Any nonzero return from the ping counts as a failure, and in that case the erase
            // command is never sent.
            int iRet = this._data.Packetizer.Ping(3, 200u);
            if (iRet != 0)
            {
                errorCode = AlgoErrCode.ERROR_PING_COMMAND;
            }
            else
            {
                ISPFlashEraseAll eraseCmd = new ISPFlashEraseAll(_data.Packetizer);

                // A false result from Execute means the command exchange did not complete; this is
                // recorded as ERROR_COMMAND_EXEC.
                if (!eraseCmd.Execute(0u))
                {
                    errorCode = AlgoErrCode.ERROR_COMMAND_EXEC;
                }else
                {
                    List<uint> responseValue = eraseCmd.GetResponseValues();

                    // A reply must carry exactly two values, and only then is the first one
                    // tested. For example [0, x] succeeds, [5, x] gives ERROR_COMMAND_STATUS, and
                    // a reply with one value gives ERROR_COMMAND_RESPONSE.
                    if(responseValue.Count != 2)
                    {
                        errorCode = AlgoErrCode.ERROR_COMMAND_RESPONSE;
                    }                    
                    else if(responseValue[0] != 0)
                    {
                        errorCode = AlgoErrCode.ERROR_COMMAND_STATUS;
                    }
                }              
            }

            if (AlgoErrCode.ERROR_OK != errorCode)
            {
                // A failure to mark the module unusable is only logged, so the erase error is
                // still the one thrown.
                AlgoErrCode rc = NxpLpc55S6xHelper.PutModuleInUnusableState(_params, _data);

                if (AlgoErrCode.ERROR_OK != rc)
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _params.DutId);
                }

                throw new ViperException(ErrorCodes.ERROR_BULKERASE, String.Format("DUT{0}: Flash Erase failed with error {1}.", _params.DutId, errorCode));
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT {0} - Leaving {1} ", _params.DutId, MethodBase.GetCurrentMethod().DeclaringType.Name);
        }
    }
}
