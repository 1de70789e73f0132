/*
 * Powers up the device. Run first sets the control pins to fixed levels and waits 20 ms. It then
 * raises Vcc and then Vio to VccVoltage and VioVoltage, which are 3.3 V each unless changed before
 * Run, and waits another 20 ms before returning.
 */
using System;
using AlgoNxpLPC55S69;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoNxpLPC55S69
{
    [Serializable]
    public class NxpLPC55S69PowerUpOperation : IRun
    {
        private bool _enabled;
        /// <summary>
        /// Both supplies can be changed between construction and Run, which reads them at call
        /// time.
        /// </summary>
        public float VccVoltage { get; set; }
        public float VioVoltage { get; set; }
        private readonly NxpLPC55S69Helper.NxpLPC55S69Parameters _params;
        private readonly IAlgoFpgaMB3 _api;

        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public NxpLPC55S69PowerUpOperation(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param)
        {
            _params = param;
            _api = api;
            VccVoltage = 3.3f;
            VioVoltage = 3.3f;
            Enabled = true;
        }

        public void Run()
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, $" Dut {_params.DutId} - Entering {System.Reflection.MethodBase.GetCurrentMethod().Name} ");

            // EX5, EX6, EX7 and EX9 are set high and EX17 low before any supply is applied, so
            // these levels are already in place when power rises.
            _api.SetPin("EX5", true);  //POR
            _api.SetPin("EX6", true);  //ISP
            _api.SetPin("EX7", true);  //RST
            _api.SetPin("EX9", true);  //TRST
            _api.SetPin("EX17", false); //FBOOT

            System.Threading.Thread.Sleep(20);

            // Vcc is raised before Vio.
            _api.VccPowerUp(VccVoltage);
            _api.VioPowerUp(VioVoltage);

            Logger.Info("DUT{0} - Do PowerUp VCC:{1:f} - VCCio:{2:f} ", _params.DutId, VccVoltage, VioVoltage);
            System.Threading.Thread.Sleep(20);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, $" Dut {_params.DutId} - Leaving {System.Reflection.MethodBase.GetCurrentMethod().Name} ");
        }

        public bool Optional => false;
        public string Name => "Power Up Operation";
        public bool ModifiesDevice => false;
        public bool RunSerial => false;


        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        public byte[] PutData(byte[] dat)
        {
            return null;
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
