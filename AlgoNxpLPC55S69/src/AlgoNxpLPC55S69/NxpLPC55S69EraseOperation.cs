/*
 * Erases the whole device flash with one ISP FlashEraseAll command, after a ping through the
 * shared data object's packetizer confirms that the device responds. The reply is checked in
 * stages: the command must execute, the response must carry exactly two values, and the first
 * value must be zero. A failure at any stage throws a ViperException: DEVICE_COMM_ERROR for the
 * ping and TEST_FAILURE for the rest. The step is always enabled and is declared as modifying the
 * device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlgoNxpLPC55S69.ISPProtocol;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using AlgoFoundation;
using DataIO.Viper.DriverInterface;

namespace AlgoNxpLPC55S69
{
    /// <summary>
    /// Erases the whole flash memory
    /// </summary>
    public class NxpLPC55S69EraseOperation : IRun
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        protected NxpLPC55S69Helper.NxpLPC55S69Parameters _params;

        protected NxpLPC55S69Data _data;

        public NxpLPC55S69EraseOperation(NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data)
        {
            _params = param;
            _data = data;
            Enabled = true;
        }

        public bool Optional
        {
            get { return false; }
        }

        /// <summary>
        /// The getter always returns true and the setter discards its value, so the constructor's
        /// assignment and any caller's attempt to disable the step have no effect.
        /// </summary>
        public bool Enabled
        {
            get { return true; }
            set { }
        }

        public string Name
        {
            get { return "Erase Operation"; }
        }

        public bool ModifiesDevice
        {
            get { return true; }
        }

        public void Run()
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT {0} - Entering {1} ", _params.DutId, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

            // First, check if device responds
            int rc = _data.Packetizer.Ping(3, 200);
            if (rc != 0)
            {
                throw new ViperException(ErrorCodes.DEVICE_COMM_ERROR, String.Format("DUT{0}: Error while sending Ping to device", _params.DutId));
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, String.Format("DUT{0}: Send 'FlashEraseAll' command.", _params.DutId));
            var erase = new ISPFlashEraseAll(_data.Packetizer);

            // A false result here means the command itself did not complete, before any reply
            // values are examined.
            if (!erase.Execute(0))
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while executing 'FlashEraseAll' command.", _params.DutId));
            }

            List<uint> responseValues = erase.GetResponseValues();
            // Any count other than two, such as 1 or 3, is rejected, and the received count is
            // included in the message.
            if (2 != responseValues.Count)
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error reading response to 'FlashEraseAll' command : no. of parameters received {1}, expected 2.", _params.DutId, responseValues.Count));
            }

            // The first value is treated as a status, where zero means success; a nonzero value is
            // passed into the exception text as a number.
            if (0 != responseValues[0])
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while executing 'FlashEraseAll' command : {1}.", _params.DutId, responseValues[0]));
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT {0} - Leaving {1} ", _params.DutId, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
        }

        /// <summary>
        /// Validate and Test return false without adding to errors, and the data-exchange members
        /// below return null or empty arrays.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }
        public bool Test(Collection<DriverValidationError> errors)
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
            get
            {
                return false;
            }
        }
    }
}
