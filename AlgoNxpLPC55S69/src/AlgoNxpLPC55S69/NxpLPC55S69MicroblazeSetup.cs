/*
 * Prepares the Microblaze side for UART transfers to the device. It first forces the device into
 * ISP mode, then logs a version string taken from the stored bytecode. Next it loads that
 * bytecode, performs the startup handshake and configures the UART at BaudRate, 8N1. Finally it
 * routes EX7 and EX8 to UART receive and transmit. Enabled always reports true and ignores
 * assignments, so the constructor's assignment has no effect.
 */
using System;
using System.Reflection;
using System.Text;
using AlgoBase;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoNxpLPC55S69
{
    public class NxpLPC55S69MicroblazeSetup : IRun
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private NxpLPC55S69Helper.NxpLPC55S69Parameters _params;
        private IAlgoFpgaMB3 _api;
       
        public NxpLPC55S69MicroblazeSetup(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param)
        {
            _api = api;
            _params = param;
            Enabled = true;
        }

        public bool Optional => false;
        public bool Enabled
        {
            get => true;
            set { }
        }
        public string Name => "Setup Microblaze";
        public bool ModifiesDevice => false;

        public void Run()
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, $" DUT {_params.DutId} - Entering {MethodBase.GetCurrentMethod().DeclaringType?.Name} ");

            NxpLPC55S69Helper.EnterISPMode(_api);

            var mbVersion = new byte[NxpLPC55S69Const.MBAPP_VERSION_SIZE];

            // The version is the MBAPP_VERSION_SIZE bytes at MBAPP_VERSION_ADDR within the
            // bytecode, decoded as ASCII only for the log line. Array.Copy throws if the bytecode
            // is shorter than that range.
            Array.Copy(_params.AlgoUartDesignNxpLpc55S69.GetByteCode(), NxpLPC55S69Const.MBAPP_VERSION_ADDR, mbVersion, 0, mbVersion.Length);

            Logger.Info("DUT{0}: Microblaze Version: {1}", _params.DutId, Encoding.ASCII.GetString(mbVersion));

            MicroBlazeHandler.LoadByteCode(_params.AlgoUartDesignNxpLpc55S69, _api);

            // Runs after LoadByteCode, so the handshake is with the code just loaded.
            _params.AlgoUartDesignNxpLpc55S69.HandshakeWithMbCodeAtStartup();
            
            Logger.Info("DUT{0}: Setting UART BaudRate at {1}.", _params.DutId, _params.BaudRate);

            _api.UART_Setup(_params.BaudRate, UART_DATA_FORMAT.UART_8N1);

            // EX7 was driven as a plain output during EnterISPMode; it is reassigned to UART
            // receive only after ISP entry has finished.
            _api.SetPinFunction("EX7", Pin_Function.APP_UART_RX);
            _api.SetPinFunction("EX8", Pin_Function.APP_UART_TX);

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, $" DUT {_params.DutId} - Leaving {MethodBase.GetCurrentMethod().DeclaringType?.Name} ");
        }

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

        public bool RunSerial => false;
    }
}
