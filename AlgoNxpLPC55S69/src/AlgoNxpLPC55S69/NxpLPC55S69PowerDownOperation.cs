/*
 * Powers the chip down through the FPGA interface: Run removes Vcc first and then Vio, and the
 * shared parameters object is read only for the DUT id in log lines. The remaining members are
 * fixed stubs, with Validate and Test returning false and the data and string exchange calls
 * returning null.
 */
using System;
using AlgoNxpLPC55S69;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoNxpLPC55S69
{
    /// <summary>
    /// Last step of a job. It removes power from the chip and does not change any pin states.
    /// </summary>
    [Serializable]
    public class NxpLPC55S69PowerDownOperation : IRun
    {
        private readonly IAlgoFpgaMB3 _api;
        private bool _enabled;
        private readonly NxpLPC55S69Helper.NxpLPC55S69Parameters _params;

        public NxpLPC55S69PowerDownOperation(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param)
        {
            _api = api;
            _params = param;
            Enabled = true;
        }

        public void Run()
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, $"DUT{_params.DutId} - Entering PowerDownOperation");

            // Vcc is removed before Vio, the same order in which the power-up operation applies
            // them.
            _api.VccPowerDown();
            _api.VioPowerDown();

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, $"DUT{_params.DutId} - Leaving PowerDownOperation");
        }

        public bool Optional => false;
        /// <summary>
        /// Backed by a field, so a caller can disable this step, unlike the setup operation, whose
        /// getter always returns true and whose setter ignores the value.
        /// </summary>
        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public string Name => "Power Down Operation";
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
