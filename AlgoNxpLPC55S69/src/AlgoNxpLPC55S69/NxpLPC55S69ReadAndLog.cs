/*
 * Reads identification data from the device as one run step that does not change it. It pings the
 * bootloader, then issues four GetProperty queries in a fixed order over the shared
 * _data.Packetizer, each with its own ISPGetProperty object. A failed ping throws a ViperException
 * and ends the run, while a failed query is only logged and the run continues. The flash sector
 * size and available commands are logged, the system device ID is stored through _data.SetSysId,
 * and the reserved regions are logged by ISPGetProperty itself.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AlgoFoundation;
using AlgoPhy;
using AlgoUartDesignNxpLpc55S69;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using ViperExceptions;

namespace AlgoNxpLPC55S69
{
    public class NxpLPC55S69ReadAndLog : IRun
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private NxpLPC55S69Helper.NxpLPC55S69Parameters _params;
        private IAlgoFpgaMB3 _api;

        private NxpLPC55S69Data _data;

        public NxpLPC55S69ReadAndLog(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param,
            NxpLPC55S69Data data)
        {
            _api = api;
            _params = param;
            _data = data;
            Enabled = true;
        }

        #region IRun - Interface Members - Public

        #region IOperation - Interface Members - Public

        public bool Optional
        {
            get { return false; }
        }

        /// <summary>
        /// Always reports true; any assigned value, including the constructor's, is discarded.
        /// </summary>
        public bool Enabled
        {
            get { return true; }
            set { }
        }

        public string Name
        {
            get { return "Read and Log Operation"; }
        }

        #endregion IOperation - Interface Members - Public

        /// <summary>
        /// False because the step only issues GetProperty queries, which read values.
        /// </summary>
        public bool ModifiesDevice
        {
            get { return false; }
        }

        public void Run()
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT {0} - Entering {1} ", _params.DutId,
                MethodBase.GetCurrentMethod().DeclaringType.Name);

            // Any ping result other than kStatus_Success aborts the run before any property is
            // queried.
            if (_data.Packetizer.Ping(3, 200) != (int) ISPProtocol.GenericStatus.kStatus_Success)
            {
                throw new ViperException(ErrorCodes.Phy, string.Format("DUT{0}: Error while sending Ping to device",
                    _params.DutId));
            }

            ISPProtocol.ISPGetProperty GetPropertyFlashSectorSize = new ISPProtocol.ISPGetProperty(_data.Packetizer);
            // A failed Execute is only logged; the code below still reads whatever values the
            // query recorded.
            if (!GetPropertyFlashSectorSize.Execute(ISPProtocol.PropertyTag.kPropertyTag_FlashSectorSize))
            {
                Logger.Error("DUT{0}: Error while sending 'GetProperty {1:X2}' command.", _params.DutId,
                    (byte) ISPProtocol.PropertyTag.kPropertyTag_FlashSectorSize);
            }

            List<uint> responseValues = GetPropertyFlashSectorSize.GetResponseValues();
            // Two entries can only mean success: ProcessResponse stops after the status on
            // failure, so the list then holds one entry.
            if (responseValues.Count == 2)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug,
                    string.Format("DUT{0} - Flash Sector size in bytes: {1}", _params.DutId, responseValues[1]));
            }
            else
            {
                Logger.Error("DUT{0} - Unable to read Flash Sector size.", _params.DutId);
            }

            ISPProtocol.ISPGetProperty GetPropertyAvailableCommands = new ISPProtocol.ISPGetProperty(_data.Packetizer);
            if (!GetPropertyAvailableCommands.Execute(ISPProtocol.PropertyTag.kPropertyTag_AvailableCommands))
            {
                Logger.Error("DUT{0}: Error while sending 'GetProperty {1:X2}' command.", _params.DutId,
                    (byte) ISPProtocol.PropertyTag.kPropertyTag_AvailableCommands);
            }

            responseValues = GetPropertyAvailableCommands.GetResponseValues();
            if (responseValues.Count == 2)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug,
                    string.Format("DUT{0} - Available commands: 0x{1:X}", _params.DutId, responseValues[1]));

                // Prints the status and the command names decoded from the mask into
                // m_responseDetails.
                GetPropertyAvailableCommands.LogResponse();
            }
            else
            {
                Logger.Error("DUT{0} - Unable to read Available Commands from device.", _params.DutId);
            }

            ISPProtocol.ISPGetProperty GetPropertySystemDeviceId = new ISPProtocol.ISPGetProperty(_data.Packetizer);
            if (!GetPropertySystemDeviceId.Execute(ISPProtocol.PropertyTag.kPropertyTag_SystemDeviceId))
            {
                Logger.Error("DUT{0}: Error while sending 'GetProperty {1:X2}' command.", _params.DutId,
                    (byte) ISPProtocol.PropertyTag.kPropertyTag_SystemDeviceId);
            }

            responseValues = GetPropertySystemDeviceId.GetResponseValues();
            // Three entries mean a successful reply carrying two data words; only the first is
            // used as the device ID.
            if (responseValues.Count == 3)
            {
                if (responseValues[0] == (uint) ISPProtocol.GenericStatus.kStatus_Success)
                {
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug,
                        string.Format("DUT{0} - Device ID: 0x{1:X}.", _params.DutId, responseValues[1]));
                    // Stores the ID in the shared data object so later steps can read it.
                    _data.SetSysId(responseValues[1]);
                }
                else
                {
                    Logger.Error("DUT{0}: Error receiving SystemDevId. Status: 0x{1:X8}", _params.DutId,
                        responseValues[0]);
                }
            }
            else
            {
                Logger.Error(
                    "DUT{0}: Error extracting SystemDevId. Parameters expected 2, parameters received {1}. Rev 0A is not supported. Only Rev 1B of the device is supported.",
                    _params.DutId, responseValues.Count);
            }

            // Only the outcome is checked here; the decoded region list is written to the debug
            // log inside ISPGetProperty.ProcessResponse.
            ISPProtocol.ISPGetProperty GetPropertyReservedRegions = new ISPProtocol.ISPGetProperty(_data.Packetizer);
            if (!GetPropertyReservedRegions.Execute(ISPProtocol.PropertyTag.kPropertyTag_ReservedRegions))
            {
                Logger.Error("DUT{0}: Error while sending 'GetProperty {1:X2}' command.", _params.DutId,
                    (byte) ISPProtocol.PropertyTag.kPropertyTag_ReservedRegions);
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info,
                string.Format(" DUT {0} - Leaving {1} ", _params.DutId,
                    MethodBase.GetCurrentMethod().DeclaringType.Name));
        }

        /// <summary>
        /// Validate and Test return false without adding to errors; the Put, Get and data methods
        /// below return null or empty arrays.
        /// </summary>
        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        public bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        public string Put(string cmd)
        {
            return null;
        }

        public string Get(string msg)
        {
            return null;
        }

        public byte[] PutData(byte[] data)
        {
            return new byte[0];
        }

        public byte[] GetData(byte[] data)
        {
            return new byte[0];
        }

        public bool RunSerial
        {
            get { return false; }
        }

        #endregion IRun - Interface Members - Public
    }
}
