/*
 * Checks that a connected LPC55S69 is reachable and usable over the ISP link, then sets up the
 * host side for later transfers. Run pings through the Packetizer in the shared NxpLPC55S69Data,
 * reads the protocol version, and sends GetProperty queries for bootloader version, security
 * state, unique ID, flash size, flash start address and maximum packet size, each on a new
 * ISPGetProperty over the same Packetizer. The version strings and UUID are stored in the data
 * object, and the packet size goes into the Packetizer. NxpLPC55S69Data.Init must have run first,
 * since it creates the Packetizer and sets the expected FlashSize. Most failed checks throw
 * ViperException and stop the sequence, so later queries are skipped and earlier stored values
 * remain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlgoNxpLPC55S69.ISPProtocol;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using AlgoSwd;
using AlgoFoundation;
using DataIO.Viper.DriverInterface;

namespace AlgoNxpLPC55S69
{
    /// <summary>
    /// Gets versions information
    /// </summary>
    public class NxpLPC55S69EnterProgMode : IRun
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private NxpLPC55S69Helper.NxpLPC55S69Parameters _params;

        private NxpLPC55S69Data _data;

        private IAlgoFpgaMB3 _api;

        /// <summary>
        /// Keeps references rather than copies, so values that Run writes into data can be seen by
        /// every other holder of the same NxpLPC55S69Data instance.
        /// </summary>
        public NxpLPC55S69EnterProgMode(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data)
        {
            _api = api;
            _params = param;
            _data = data;
            Enabled = true;
        }

        public bool Optional
        {
            get { return false; }
        }

        /// <summary>
        /// The getter always returns true and the setter discards its value, so the assignment in
        /// the constructor has no effect and this step cannot be disabled through this property.
        /// </summary>
        public bool Enabled
        {
            get { return true; }
            set { }
        }

        public string Name
        {
            get { return "Enter Programming Mode"; }
        }

        /// <summary>
        /// Run only pings and queries properties, and the one setting it changes is the host-side
        /// Packetizer packet size, so no device memory is written.
        /// </summary>
        public bool ModifiesDevice
        {
            get { return false; }
        }

        public void Run()
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, String.Format(" DUT {0} - Entering {1} ", _params.DutId, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name));

            // First, check if device responds
            int rc = _data.Packetizer.Ping(3, 200);
            if (rc != 0)
            {
                // Any nonzero return from Ping counts as failure, and the code is shown as eight
                // hex digits in the message.
                throw new ViperException(ErrorCodes.DEVICE_COMM_ERROR, String.Format("DUT{0}: Error while sending Ping to device (0x{1:X8})", _params.DutId, rc));
            }

            // Check ROM bootloader Protocol Version
            uint protocolVersion = _data.Packetizer.getVersion();
            // SetProtVersion turns the word into text: a top byte of 80 gives the "P" prefix and
            // anything else gives "p", followed by the three lower bytes in decimal, so 0x50020100
            // becomes "P2.1.0".
            _data.SetProtVersion(protocolVersion);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "Protocol Version: {0}", _data.ProtocolVersion);

            // Get ROM bootloader version
            var get = new ISPGetProperty(_data.Packetizer);
            // Execute returning false means the command exchange itself failed, so no response
            // values are read and the step throws.
            if (!get.Execute(PropertyTag.kPropertyTag_BootloaderVersion))
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while sending 'GetProperty {1:X2}' command.", _params.DutId, (byte)PropertyTag.kPropertyTag_BootloaderVersion));
            }
            // In every property reply used below, word 0 is the status code and the following
            // words carry the property value.
            List<UInt32> responseValues = get.GetResponseValues();
            // A bad bootloader version reply is only logged and entry continues; BootloaderVersion
            // then keeps its earlier value, "K0.0.0" after Init or Reset.
            if (responseValues.Count != 2)
            {
                // error
                Logger.Error(String.Format("DUT{0}: Error - Unable to update Bootloader Version, parameters expected 2, parameters received {1}", _params.DutId, responseValues.Count));
            }
            else
            {
                // Check setting
                if (responseValues[0] != 0)
                {
                    Logger.Error("DUT{0}: Error - 'GetProperty {1:X2}' command finished with status code {2}.", _params.DutId, (byte)PropertyTag.kPropertyTag_BootloaderVersion, responseValues[0]);
                }
                else
                {
                    // SetBlVersion uses the "K" prefix only when the top byte is 75, and "k" for
                    // any other value.
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, String.Format("DUT{0} - Bootloader version: 0x{1:X8}", _params.DutId, responseValues[1]));

                    // Update bootloader version - need to keef version to switch to corresponding Key Store when burning keys for USB. 
                    _data.SetBlVersion(responseValues[1]);
                }
            }

            // Get Device Lifecycle (0x5AA55AA5: Development / All other: Deployment or Unknown)
            get = new ISPGetProperty(_data.Packetizer);
            if (!get.Execute(PropertyTag.kPropertyTag_SecurityState))
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while sending 'GetProperty {1:X2}' command.", _params.DutId, (byte)PropertyTag.kPropertyTag_SecurityState));
            }
            // This query controls whether the sequence continues, so unlike the bootloader
            // version, any problem with the reply throws.
            responseValues = get.GetResponseValues();

            // Only a count below 2 is rejected; extra words after the state value are ignored.
            if (responseValues.Count < 2)
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error reading response to 'GetProperty {1:X2}' command. Parameters expected more then 2, received {2}", _params.DutId, (byte)PropertyTag.kPropertyTag_SecurityState, responseValues.Count));
            }

            // Make sure RC = 0
            if (responseValues[0] != 0)
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error - 'GetProperty {1:X2}' command finished with status code {2}.", _params.DutId, (byte)PropertyTag.kPropertyTag_SecurityState, responseValues[0]));
            }

            // Make sure device is in Development State
            if (responseValues[1] == NxpLPC55S69Const.DEVICE_LIFECYCLE_DEV)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, String.Format("DUT{0} - Device is in Development lifecycle (0x{1:X8}).", _params.DutId, responseValues[1]));
            }
            else
            {
                // Any state other than DEVICE_LIFECYCLE_DEV stops entry here, before the UUID is
                // read, so UniqueDeviceId keeps whatever it held before.
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Device is in Deployment or Unknown lifecycle state (0x{1:X}).", _params.DutId, responseValues[1]));
            }

            // Get Unique Device Id
            get = new ISPGetProperty(_data.Packetizer);
            if (!get.Execute(PropertyTag.kPropertyTag_UniqueDeviceId))
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while sending 'GetProperty {1:X2}' command.", _params.DutId, (byte)PropertyTag.kPropertyTag_UniqueDeviceId));
            }
            responseValues = get.GetResponseValues();

            // This check must come before responseValues[0] is read, because indexing an empty
            // list would throw an ArgumentOutOfRangeException instead of the ViperException raised
            // here.
            if (responseValues.Count == 0)
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error - No answer received for 'GetProperty {1:X2}' command.", _params.DutId, (byte)PropertyTag.kPropertyTag_UniqueDeviceId));
            }

            // Check RC
            if (responseValues[0] != 0)
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error - 'GetProperty {1:X2}' command finished with status code {2}.", _params.DutId, (byte)PropertyTag.kPropertyTag_UniqueDeviceId, responseValues[0]));
            }

            // Five words means a status plus a 16-byte UUID, the only length that SetUuid stores.
            if (responseValues.Count == 5)
            {
                // Each of the four UUID words is logged as two 16-bit halves with the high half
                // first, so the word 0x12345678 prints as "1234 5678".
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, String.Format("DUT{0} - Unique Device (UUID): {1:X4} {2:X4} {3:X4} {4:X4} {5:X4} {6:X4} {7:X4} {8:X4}.",
                                                                                    _params.DutId,
                                                                                    (responseValues[1] & 0xFFFF0000) >> 16,
                                                                                    (responseValues[1] & 0x0000FFFF),
                                                                                    (responseValues[2] & 0xFFFF0000) >> 16,
                                                                                    (responseValues[2] & 0x0000FFFF),
                                                                                    (responseValues[3] & 0xFFFF0000) >> 16,
                                                                                    (responseValues[3] & 0x0000FFFF),
                                                                                    (responseValues[4] & 0xFFFF0000) >> 16,
                                                                                    (responseValues[4] & 0x0000FFFF)));

                // SetUuid converts words 1 to 4 with GetBytes into the 16 bytes of UniqueDeviceId.
                _data.SetUuid(responseValues);
            }
            else if (responseValues.Count == 3)
            {
                // Three words means a status plus two value words, which is an 8-byte ID, so the
                // length in the message is the literal 8 and is not computed.
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while reading Unique Device (UUID). UUID length ({1}) matches Rev 0A mask which is not supported. Only Rev 1B is supported.",
                                                                                        _params.DutId, (8)));
            }
            else
            {
                // This covers every other count, including 1 (status only), 2 and anything above
                // 5.
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while reading Unique Device (UUID). Parameters expected {1}, parameters received {2}.",
                                                                                        _params.DutId, 5, responseValues.Count));
            }

            // Get Flash Size
            get = new ISPGetProperty(_data.Packetizer);
            if (!get.Execute(PropertyTag.kPropertyTag_FlashSizeInBytes))
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while sending 'GetProperty {1:X2}' command.", _params.DutId, (byte)0x04));
            }
            responseValues = get.GetResponseValues();
            // Validate parameters
            if (responseValues.Count != 2)
            {
                // error
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error - Unable to read Device Flash size. Parameters expected 2, parameters received {1}", _params.DutId, responseValues.Count));
            }
            else
            {
                // Check setting
                if (responseValues[0] != 0)
                {
                    throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error - 'GetProperty {1:X2}' command finished with status code {2}.", _params.DutId, (byte)0x04, responseValues[0]));
                }
                else
                {
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, String.Format("DUT{0} - Flash size in bytes: {1}.", _params.DutId, responseValues[1]));

                    // Make sure Flash Size matches what we have expected
                    if (responseValues[1] != _data.FlashSize)
                    {
                        // The match must be exact: a device that reports more or less flash than
                        // FlashSize, which Init takes from McuFlashSize, fails here.
                        throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error - Device Flash size (0x{1:X8} bytes) different then expected (0x{2:X8} bytes).", _params.DutId, responseValues[1], _data.FlashSize));
                    }
                }
            }

            // Get Flash Start Address
            get = new ISPGetProperty(_data.Packetizer);
            if (!get.Execute(PropertyTag.kPropertyTag_FlashStartAddress))
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while sending 'GetProperty {1:X2}' command.", _params.DutId, (byte)0x03));
            }
            responseValues = get.GetResponseValues();
            // Validate parameters
            if (responseValues.Count != 2)
            {
                // error
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error - Unable to read Flash Start Address.", _params.DutId));
            }
            else
            {
                // Check setting
                if (responseValues[0] != 0)
                {
                    throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error - 'GetProperty {1:X2}' command finished with status code {2}.", _params.DutId, (byte)0x03, responseValues[0]));
                }
                else
                {
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, String.Format("DUT{0} - Flash start address: {1:X8}", _params.DutId, responseValues[1]));

                    // Make sure start address matches
                    if (responseValues[1] > 0x0)
                    {
                        // The value is unsigned, so "greater than zero" means any nonzero start
                        // address fails, and only address 0 passes.
                        throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error - Flash Start Address (0x{1:X8}) is bigger then start address of memory region (0x{2:X8}).", _params.DutId, responseValues[1], 0x0));
                    }
                }
            }

            // Get Packet Size Supported by the Device
            get = new ISPGetProperty(_data.Packetizer);
            if (!get.Execute(PropertyTag.kPropertyTag_MaxPacketSize))
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while sending 'GetProperty {1:X2}' command.", _params.DutId, (byte)11));
            }
            // The count must be exactly 2. A bad count throws below and leaves MaxSerialPacketSize
            // unchanged, while a good count with a nonzero status falls back to 32 instead of
            // throwing.
            responseValues = get.GetResponseValues();
            // Validate parameters
            if (responseValues.Count == 2)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, String.Format("DUT{0} - MaxPacketSize supported by the device: {1}.", _params.DutId, responseValues[1]));

                if (responseValues[0] == 0)
                {
                    // Update the Packet Size internal parameter
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "Updating Packetizer MaxSerialPacketSize to {0}.", responseValues[1]);
                    // Every later transfer on this Packetizer uses this size, replacing the 512
                    // set in Init.
                    _data.Packetizer.MaxSerialPacketSize = (int)responseValues[1];
                }
                else
                {
                    // This error is normal if the target runs on USB Full Speed or HiSpeed
                    Logger.Error(String.Format("DUT{0} - Error reading Supported Packet Size. Updating Packetizer MaxSerialPacketSize to minimum supported size ({1}).", _params.DutId, (ushort)32));
                    // The (ushort)32 in the message above only affects formatting, and the value
                    // actually assigned is this int 32.
                    _data.Packetizer.MaxSerialPacketSize = 32;
                }
            }
            else
            {
                // When this throws, the Packetizer keeps the packet size it had before, which is
                // the SERIAL_PACKET_SUPPORTED_SIZE from Init if nothing else has changed it.
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error - Unable to read Supported Packet Size. Parameters expected 2, received {1}.", _params.DutId, responseValues.Count));
            }

            // Reached only when the ping and all the GetProperty checks have passed, except the
            // bootloader version, whose errors are only logged.
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT {0} - Leaving {1} ", _params.DutId, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
        }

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
            get { return false; }
        }
    }
}
