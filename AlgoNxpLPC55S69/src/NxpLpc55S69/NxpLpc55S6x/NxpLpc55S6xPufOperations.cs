/*
 * Provisions PUF-based keys on an LPC55S6x target and checks the related settings beforehand. All
 * configuration properties read and write one shared NxpLpc55S6xSecurityData object, so Validate,
 * CleanUpUserKey and Run work on the same values. Run first pings the device. Only when at least
 * one key setting is active does it enroll the PUF, install each requested key, store the keys,
 * re-enter ISP mode and ping again. It then optionally fetches serial data and checks that it fits
 * a fixed CMPA window, and every failure ends in one exit block that tries to leave the module
 * unusable and then throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using DataIO.Viper.DriverInterface.Driver;
using AlgoFoundation;
using AlgoNxpLPC55S69;
using AlgoPhy;
using SpecialFeature = DataIO.Viper.DriverInterface.Driver.SpecialFeature;
using DebugLevel = AlgoNxpLPC55S69.DebugLevel;
using DataIO.Logger;
using ViperException = ViperExceptions.ViperException;

namespace NxpLpc55S69.NxpLpc55S6x
{
    /// <summary>
    /// Operation object driven through IRun and IOperation. Properties tagged SecurityConfigurable
    /// are exposed as user settings, Validate checks them, and Run does the device work with the
    /// helpers in NxpLpc55S6xHelper.
    /// </summary>
    [Serializable]
    public class NxpLpc55S6xPufOperations : IRun, IOperation
    {
        /// <summary>
        /// Size in bytes of the CMPA window that serial data may occupy. Run rejects serial data
        /// that is longer than this or that ends past the window.
        /// </summary>
        private const int SERIAL_DATA_BUFFER_LEN = 224;
        /// <summary>
        /// Offset from _params.CmpaAddress at which the serial data window starts. With the
        /// 224-byte window, valid data lies from CmpaAddress+256 up to CmpaAddress+480.
        /// </summary>
        private const int PUF_OFFSET_IN_CMPA = 256;

        /// <summary>
        /// Board interface, used here only to put the target back into ISP mode after the keys are
        /// stored.
        /// </summary>
        private readonly IAlgoFpgaMB3 _api;
        /// <summary>
        /// Supplies DutId for every log line and CmpaAddress for the serial window check.
        /// </summary>
        private NxpLPC55S69Helper.NxpLPC55S69Parameters _params;
        /// <summary>
        /// Supplies the packetizer for pings, HSM and chip-data access through ptr, and
        /// UniqueDeviceId as KDF input.
        /// </summary>
        private NxpLPC55S69Data _data;
        /// <summary>
        /// Backing store for nearly every setting; Run also writes the resulting User KEK into its
        /// UserKey.
        /// </summary>
        private NxpLpc55S6xSecurityData _secData;
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        /// <summary>
        /// Backing field for Enabled; the constructor sets it to true.
        /// </summary>
        private bool _enabled;

        [SecurityConfigurable("Firmware Protection on Chip", ConfigurationAccess.ReadWriteAccess,
                "Enable PRINCE encryption for Firmware based on objects(files) added in 'Code Flash' Memory Region.",
            GroupInIRunContainer = false)]
        public bool FirmwareProtection
        {
            // Validate requires at least one PRINCE region key flag when this is true.
            get => _secData.FirmwareProtection;
            set => _secData.FirmwareProtection = value;
        }

        [SecurityConfigurable("User Key Encryption Key", ConfigurationAccess.ReadWriteAccess,
        "Provide Key value or select KDF for User Key Encryption Key (AES-128, AES-192 or AES-256 key; PUF index 0 key).\n" +
                   "Available options are:\n" +
                   "No configuration required - User KEK is not generated;\n" +
                   "Provided by user - User KEK is provided as binary file (AES-128, AES-192 or AES-256);\n" +
                   "Generated in HSM - User KEK is generated in HSM as AES-256 key;\n" +
                   "NIST SP800-38B KDF - User KEK is diversified as AES-128 key;\n" +
                   "NIST SP800-108 KDF - User KEK is diversified as AES-128 key;")]
        public UserKeyOptions UserKey
        {
            // Chooses which branch of Run's switch produces the User KEK. Undefined skips User KEK
            // provisioning, and together with the other key settings decides whether PUF
            // enrollment happens at all.
            get => _secData.UserKeyOption;
            set => _secData.UserKeyOption = value;
        }

        /// <summary>
        /// Holds the HSM handle of the user-supplied User KEK. Run reads the key through this
        /// handle and accepts only 16, 24 or 32 bytes.
        /// </summary>
        [SecurityConfigurable("User Key Encryption Key provided by user", ConfigurationAccess.ReadWriteAccess,
                "Provide User Key Encryption Key (User KEK, PUF index 0 key). Valid values are AES-128, AES-192 or AES-256 keys in binary format. Byte order is LSB to MSB.",
            ConfigurationPresentation.MultiLineBrowse)]
        [DependentConfigurable("User Key Encryption Key", dependentValues: new[] {UserKeyOptions.ProvidedByUser})]
        public SpecialFeature.KeySpecialFeature UserKeyByUser { get; set; }

        [SecurityConfigurable("Message prefix data", ConfigurationAccess.ReadWriteAccess,
            "Binary data for NIST SP800-38B message prefix.",
            ConfigurationPresentation.MultiLine)]
        [DependentConfigurable("User Key Encryption Key", dependentValues: new[] {UserKeyOptions.NistSp80038BKdf})]
        public byte[] UserKeyMessgPrefix
        {
            get => _secData.UserKeyMessgPrefix;
            // The setter calls UserKeyMessgPrefixUpdate on _secData rather than assigning. Run
            // passes the stored prefix to the SP800-38B derivation ahead of the unique device ID.
            set => _secData.UserKeyMessgPrefixUpdate(value);
        }

        [SecurityConfigurable("Message postfix data", ConfigurationAccess.ReadWriteAccess,
            "Binary data for NIST SP800-38B message postfix.",
            ConfigurationPresentation.MultiLine)]
        [DependentConfigurable("User Key Encryption Key", dependentValues: new[] {UserKeyOptions.NistSp80038BKdf})]
        public byte[] UserKeyMessgPostfix
        {
            get => _secData.UserKeyMessgPostfix;
            // Passed to the SP800-38B derivation after the unique device ID. Validate requires 1
            // to 256 bytes when that option is chosen.
            set => _secData.UserKeyMessgPostfixUpdate(value);
        }

        /// <summary>
        /// Run checks that the key behind this handle is 16, 24 or 32 bytes long, but it hands the
        /// handle, not the key bytes, to the SP800-38B derivation.
        /// </summary>
        [SecurityConfigurable("Key Derivation Key NIST SP800-38B", ConfigurationAccess.ReadWriteAccess,
                "Provide Key Derivation Key (KDK, Master Key) for key diversification of User Key Encryption Key (User KEK, PUF index 0 key). KDK shall be AES-128, AES-192 or AES-256 key in binary format. Diversified User KEK is AES-128 key.",
            ConfigurationPresentation.MultiLineBrowse)]
        [DependentConfigurable("User Key Encryption Key", dependentValues: new[] {UserKeyOptions.NistSp80038BKdf})]
        public SpecialFeature.KeySpecialFeature UserKeyKdk38B { get; set; }

        [SecurityConfigurable("Message Label", ConfigurationAccess.ReadWriteAccess,
            "Arbitrary byte string.", ConfigurationPresentation.MultiLine)]
        [DependentConfigurable("User Key Encryption Key", dependentValues: new[] {UserKeyOptions.NistSp800108Kdf})]
        public byte[] UserKeyMessgLabel
        {
            get => _secData.UserKeyMessgLabel;
            // Run passes this label together with _data.UniqueDeviceId to the SP800-108
            // derivation. CleanUpUserKey keeps it only for that option.
            set => _secData.UserKeyMessgLabelUpdate(value);
        }

        /// <summary>
        /// Run requires exactly 16 bytes behind this handle and derives the User KEK from them.
        /// </summary>
        [SecurityConfigurable("Key Derivation Key NIST SP800-108", ConfigurationAccess.ReadWriteAccess,
                "Provide Key Derivation Key (KDK, Master Key) for key diversification of User Key Encryption Key (User KEK, PUF index 0 key). KDK shall be AES-128 key in binary format. Diversified User KEK is AES-128 key.",
            ConfigurationPresentation.MultiLineBrowse)]
        [DependentConfigurable("User Key Encryption Key", dependentValues: new[] {UserKeyOptions.NistSp800108Kdf})]
        public SpecialFeature.KeySpecialFeature UserKeyKdk108 { get; set; }


        [SecurityConfigurable("Secureboot Key Encryption Key", ConfigurationAccess.ReadWriteAccess,
            "Configure Secureboot Key Encryption Key (AES-256 key, PUF index 0 key)."
        )]
        public SbKeyOptions SbKey
        {
            // Any value other than Undefined triggers PUF enrollment in Run, but only
            // ProvidedByUser writes an SB KEK. Validate rejects Undefined when the image type is
            // EncSignedImage.
            get => _secData.SbKeyOption;
            set => _secData.SbKeyOption = value;
        }

        /// <summary>
        /// Run accepts only a 32-byte key behind this handle.
        /// </summary>
        [SecurityConfigurable("Secureboot Key provided by user", ConfigurationAccess.ReadWriteAccess,
                "Provide Secureboot Key Encryption Key (AES-256 key, PUF index 0 key). Byte order is LSB to MSB.",
            ConfigurationPresentation.MultiLineBrowse)]
        [DependentConfigurable("Secureboot Key Encryption Key", dependentValues: new[] {SbKeyOptions.ProvidedByUser})]
        public SpecialFeature.KeySpecialFeature SbKeyByUser { get; set; }

        [SecurityConfigurable("Universal Device Secret Key", ConfigurationAccess.ReadWriteAccess,
                "Enable/Disable generation of Universal Device Secret Key in device (AES-128 key, PUF index 0 key)."
                )]
        public bool GenerateUdsKey
        {
            // When true, Run asks the device to create an intrinsic key in the UdsKek slot; no key
            // bytes are sent for it.
            get => _secData.GenerateUdsKey;
            set => _secData.GenerateUdsKey = value;
        }

        [SecurityConfigurable("Generate PRINCE Region 0 Key", ConfigurationAccess.ReadWriteAccess,
                "Enable/Disable generation of PRINCE Region 0 Key in device (AES-128 key, PUF index 0 key)."
                )]
        public bool PrinceRegion0
        {
            // Each region flag maps by position to the Prince0Kek, Prince1Kek or Prince2Kek slot
            // in Run's generation loop.
            get => _secData.PrinceRegion0;
            set => _secData.PrinceRegion0 = value;
        }

        [SecurityConfigurable("Generate PRINCE Region 1 Key", ConfigurationAccess.ReadWriteAccess,
                "Enable/Disable generation of PRINCE Region 1 Key in device (AES-128 key, PUF index 0 key)."
                )]
        public bool PrinceRegion1
        {
            get => _secData.PrinceRegion1;
            set => _secData.PrinceRegion1 = value;
        }

        [SecurityConfigurable("Generate PRINCE Region 2 Key", ConfigurationAccess.ReadWriteAccess,
                "Enable/Disable generation of PRINCE Region 2 Key in device (AES-128 key, PUF index 0 key)."
                )]
        public bool PrinceRegion2
        {
            get => _secData.PrinceRegion2;
            set => _secData.PrinceRegion2 = value;
        }

        public NxpLpc55S6xPufOperations(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data,
            NxpLpc55S6xSecurityData secData)
        {
            _api = api;
            _params = param;
            _data = data;
            _secData = secData;
            Enabled = true;
            //initialize the special features
            UserKeyByUser = secData.UserKeyObject;
            UserKeyKdk38B = secData.UserKeyObject;
            UserKeyKdk108 = secData.UserKeyObject;
            SbKeyByUser = secData.SbKeyObject;
        }

        #region IOperation Members

        /// <summary>
        /// Denotes whether an operation is an optional feature or not.
        /// </summary>
        public bool Optional => false;

        /// <summary>
        /// Gets or sets a value indicating whether an operation is enabled.
        /// </summary>
        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        /// <summary>
        /// Gets a descriptive name of the Operation.
        /// </summary>
        public string Name { get; } = "Configure PUF based Credentials";

        /// <summary>
        /// Gets a value indicating whether this operation modifies the device state.
        /// </summary>
        public bool ModifiesDevice => true;

        #endregion

        /// <summary>
        /// Runs the whole provisioning sequence. It has no return value: failures surface only as a
        /// ViperException with ExecutionPartiallyCompleted, after an attempt to make the module
        /// unusable.
        /// </summary>
        public void Run()
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT {0} - Entering {1} ", _params.DutId,
                MethodBase.GetCurrentMethod().DeclaringType.Name);


            // Stays ERROR_OK unless a step fails. The block at ErrorCall decides between success
            // and failure from this value alone.
            AlgoErrCode resultCode = AlgoErrCode.ERROR_OK;
            int errorValue;
            // The device has to answer before any key work starts; a non-zero ping result aborts
            // with ERROR_PING_COMMAND.
            errorValue = _data.Packetizer.Ping(3, 200);
            if (errorValue != 0)
            {
                resultCode = AlgoErrCode.ERROR_PING_COMMAND;
                goto ErrorCall;
            }

            // Enrollment and key writes happen only if at least one of these six settings asks for
            // a key. For example, with UserKey and SbKey both Undefined and all three flags false,
            // no key is written and Run goes straight to the serial data step.
            if (UserKeyOptions.Undefined != _secData.UserKeyOption ||
                SbKeyOptions.Undefined != _secData.SbKeyOption ||
                false != _secData.GenerateUdsKey ||
                false != _secData.PrinceRegion0 ||
                false != _secData.PrinceRegion1 ||
                false != _secData.PrinceRegion2)
            {
                // Enrollment runs first in this block, and every key write below happens only
                // after it returned ERROR_OK.
                resultCode = NxpLpc55S6xHelper.PufEnroll(_params, _data);
                if (resultCode != AlgoErrCode.ERROR_OK)
                {
                    Logger.Error(" DUT{0}: PUF Enrollment failed with error {1}.", _params.DutId, resultCode);
                    goto ErrorCall;
                }

                var result = AlgoErrCode.ERROR_OK;
                // derivedKek receives the output of whichever KDF branch runs. The other arrays
                // are each used by one branch only.
                byte[] randomData, kdk38BObj, kdk108Obj, derivedKek = null;
                // Each handled option leaves the User KEK bytes in _secData.UserKey. Undefined
                // reaches default and leaves it unchanged, and the SetUserKey step below is
                // skipped for it.
                switch (_secData.UserKeyOption)
                {
                    case UserKeyOptions.ProvidedByUser:
                    {
                        byte[] userKekObj = null;
                        try
                        {
                            // An HSM exception is logged and mapped to ERROR_HSM_GETDATAOBJECT
                            // instead of propagating, so the exit block still runs.
                            userKekObj = _data.ptr.HsmCall.GetDataObject(UserKeyByUser.Handle);
                        }
                        catch(Exception e)
                        {
                            Logger.Error(" DUT{0}: HsmCall.GetDataObject failed when reading UserKEK with exception message {1}", _params.DutId, e.Message);
                            resultCode = AlgoErrCode.ERROR_HSM_GETDATAOBJECT;
                            goto ErrorCall;
                        }
                        // Only AES key lengths pass: 16, 24 or 32 bytes. A 20-byte object, for
                        // instance, yields ERROR_PUF_USERKEK_LENGTH.
                        if (userKekObj.Length != 16 && userKekObj.Length != 24 && userKekObj.Length != 32)
                        {
                            resultCode = AlgoErrCode.ERROR_PUF_USERKEK_LENGTH;
                            goto ErrorCall;
                        }


                        _secData.UserKey = new byte[userKekObj.Length];
                        _secData.UserKey = userKekObj;

                        break;
                    }

                    case UserKeyOptions.GeneratedInHSM:
                    {
                        randomData = null;
                        try
                        {
                            // The HSM supplies 32 random bytes, which are used directly as a
                            // 256-bit User KEK.
                            randomData = _data.ptr.HsmCall.GetRandom(UInt32.Parse("32"));                        // 32 bytes = 256 bits
                        }
                        catch (Exception e)
                        {
                            Logger.Error(" DUT{0}: HsmCall.GetRandom failed when reading UserKEK with exception message {1}", _params.DutId, e.Message);
                            resultCode = AlgoErrCode.ERROR_HSM_GETRANDOM;
                            goto ErrorCall;
                        }

                        _secData.UserKey = randomData;

                        break;
                    }

                    case UserKeyOptions.NistSp800108Kdf:
                    {
                        kdk108Obj = null;
                        try
                        {
                            kdk108Obj = _data.ptr.HsmCall.GetDataObject(UserKeyKdk108.Handle);
                        }
                        catch(Exception e)
                        {
                            Logger.Error(" DUT{0}: HsmCall.GetDataObject failed when reading UserKdk Kdf108 with exception message {1}", _params.DutId, e.Message);
                            resultCode = AlgoErrCode.ERROR_HSM_GETDATAOBJECT;
                            goto ErrorCall;
                        }

                        // This path takes only a 16-byte KDK; 24- and 32-byte keys are rejected
                        // here, although the SP800-38B path accepts them.
                        if (kdk108Obj.Length != 16)
                        {
                            Logger.Error(" DUT{0}: Invalid UserKdk Kdf108 length.", _params.DutId);
                            resultCode = AlgoErrCode.ERROR_SP800108_INVALID_KEY;
                            goto ErrorCall;
                        }

                        _secData.UserKey = new byte[kdk108Obj.Length];
                        // Inputs are the KDK bytes, the message label, the unique device ID and
                        // the value 1. The output is stored in _secData.UserKey before the result
                        // is checked, and a failure then goes to ErrorCall.
                        result = NxpLpc55S6xHelper.KdfNistSp800108(_data, _params.DutId, kdk108Obj,
                            _secData.UserKeyMessgLabel, _data.UniqueDeviceId, 1, out derivedKek);
                        _secData.UserKey = derivedKek;
                        if (AlgoErrCode.ERROR_OK != result)
                        {
                            resultCode = result;
                            goto ErrorCall;
                        }

                        break;
                    }

                    case UserKeyOptions.NistSp80038BKdf:
                    {
                        kdk38BObj = null;
                        try
                        {
                            kdk38BObj = _data.ptr.HsmCall.GetDataObject(UserKeyKdk38B.Handle);
                        }
                        catch(Exception e)
                        {
                            Logger.Error(" DUT{0}: HsmCall.GetDataObject failed when reading UserKdk Kdf38B with exception message {1}", _params.DutId, e.Message);
                            resultCode = AlgoErrCode.ERROR_HSM_GETDATAOBJECT;
                            goto ErrorCall;
                        }

                        // The key bytes are read here only for this length check, since the
                        // derivation below is given the handle instead.
                        if (kdk38BObj.Length != 16 && kdk38BObj.Length != 24 && kdk38BObj.Length != 32)
                        {
                            Logger.Error(" DUT{0}: Invalid UserKdk Kdf38B length.", _params.DutId);
                            resultCode = AlgoErrCode.ERROR_SP80038B_INVALID_KEY;
                            goto ErrorCall;
                        }

                        _secData.UserKey = new byte[kdk38BObj.Length];
                        // Prefix, unique device ID and postfix are passed in that order. The
                        // derived key replaces _secData.UserKey before the result is checked.
                        result = NxpLpc55S6xHelper.KdfNistSp80038B(_data, UserKeyKdk38B.Handle,
                            _secData.UserKeyMessgPrefix,
                            _data.UniqueDeviceId,
                            _secData.UserKeyMessgPostfix, out derivedKek);
                        _secData.UserKey = new byte[16]; // 128 bit  = AES128
                        _secData.UserKey = derivedKek;
                        if (AlgoErrCode.ERROR_OK != result)
                        {
                            resultCode = result;
                            goto ErrorCall;
                        }

                        break;
                    }

                    default:
                        break;
                }


                // Skipped only for Undefined. For the four options handled above, the switch has
                // already set _secData.UserKey.
                if (UserKeyOptions.Undefined != _secData.UserKeyOption)
                {
                    // A reversed copy goes to the device, so _secData.UserKey keeps its original
                    // order. For example, stored bytes 00 01 … 0F reach SetUserKey as 0F … 01 00.
                    byte[] userKek = new byte[_secData.UserKey.Length];
                    Array.Copy(_secData.UserKey, userKek, _secData.UserKey.Length);
                    Array.Reverse(userKek);
                    resultCode = NxpLpc55S6xHelper.SetUserKey(_params, _data, (uint)KeyTypes.UserKek,
                        userKek);
                    if (resultCode != AlgoErrCode.ERROR_OK)
                    {
                        Logger.Error(" DUT{0}: PUF SetUserKey failed with error {1}.", _params.DutId, resultCode);
                        goto ErrorCall;
                    }
                }


                // Only ProvidedByUser writes an SB KEK, and that key has to be exactly 32 bytes.
                if (SbKeyOptions.ProvidedByUser == _secData.SbKeyOption)
                {
                    byte[] sbKekObj = null;
                    byte[] sbKek;
                    try
                    {
                        sbKekObj = _data.ptr.HsmCall.GetDataObject(SbKeyByUser.Handle);
                    }
                    catch(Exception e)
                    {
                        Logger.Error(" DUT{0}: HsmCall.GetDataObject failed when reading SBKek with exception message {1}", _params.DutId, e.Message);
                        resultCode = AlgoErrCode.ERROR_HSM_GETDATAOBJECT;
                        goto ErrorCall;
                    }

                    if (sbKekObj.Length != 32)
                    {
                        Logger.Error(" DUT{0}: Invalid SBKek length.", _params.DutId);
                        resultCode = AlgoErrCode.ERROR_PUF_SBKEK_LENGTH;
                        goto ErrorCall;
                    }

                    // sbKek refers to the same array as sbKekObj, so the reversal reorders the
                    // HSM-returned buffer in place before it is written to the SbKek slot.
                    sbKek = sbKekObj;
                    Array.Reverse(sbKek);
                    resultCode = NxpLpc55S6xHelper.SetUserKey(_params, _data, (uint)KeyTypes.SbKek, sbKek);
                    if (resultCode != AlgoErrCode.ERROR_OK)
                    {
                        Logger.Error(" DUT{0}: PUF SetUserKey failed with error {1}.", _params.DutId, resultCode);
                        goto ErrorCall;
                    }
                }

                // Only the slot and size NxpConstants.PufKeySize16 are sent; the device generates
                // the key itself.
                if (_secData.GenerateUdsKey)
                {
                    resultCode = NxpLpc55S6xHelper.SetIntrinsicKey(
                        _params, _data, (uint)KeyTypes.UdsKek, NxpConstants.PufKeySize16);
                    if (resultCode != AlgoErrCode.ERROR_OK)
                    {
                        Logger.Error(" DUT{0}: PUF SetIntrinsicKey failed with error {1}.", _params.DutId, resultCode);
                        goto ErrorCall;
                    }
                }

                // The two lists are parallel: flag i decides whether slot i is generated. With
                // only region 1 enabled, the loop makes a single SetIntrinsicKey call, for
                // Prince1Kek.
                var regionKeyEnablel = new List<bool>
                {
                    _secData.PrinceRegion0, _secData.PrinceRegion1, _secData.PrinceRegion2
                };

                var regionKeyIndexList = new List<uint>
                {
                    (uint)KeyTypes.Prince0Kek, (uint)KeyTypes.Prince1Kek,
                    (uint)KeyTypes.Prince2Kek
                };


                // Regions are handled in order 0, 1, 2, and the first failure leaves the loop, so
                // later regions are not generated.
                for (int i = 0; i < regionKeyEnablel.Count; i++)
                {
                    if (regionKeyEnablel[i])
                    {
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "Generate Prince Region {0} Key in device.",
                            i);

                        resultCode = NxpLpc55S6xHelper.SetIntrinsicKey(
                            _params, _data, regionKeyIndexList[i], NxpConstants.PufKeySize16);
                        if (resultCode != AlgoErrCode.ERROR_OK)
                        {
                            Logger.Error(" DUT{0}: PUF 'KeyProvisioning set_key' failed with error {1}.", _params.DutId,
                                resultCode);
                            goto ErrorCall;
                        }
                    }
                }

                // All slots set above are committed in one call. A failure here aborts before the
                // power cycle and the second ping.
                resultCode = NxpLpc55S6xHelper.StorePufKeys(_params, _data);
                if (resultCode != AlgoErrCode.ERROR_OK)
                {
                    Logger.Error(" DUT{0}: PUF WriteNonVolatile failed with error {1}.", _params.DutId, resultCode);
                    goto ErrorCall;
                }

                //Device shall perform power cycling after keys are provisioned
                NxpLPC55S69Helper.EnterISPMode(_api);

                //Ping target device
                errorValue = _data.Packetizer.Ping(3, 200);
                // The device has to answer again after re-entering ISP mode, or the run fails with
                // ERROR_PING_COMMAND.
                if (errorValue != 0)
                {
                    resultCode = AlgoErrCode.ERROR_PING_COMMAND;
                    goto ErrorCall;
                }
            }

            // This step runs whether or not any PUF key was provisioned above.
            if (_secData.UseSerialDataInCustomDef)
            {
                // Fetches the next serial record for this DUT through the chip data provider; a
                // null result is reported as ERROR_DATA_IS_NULL.
                _secData.SerialDataInCustomDef = _data.ptr.InvokeProvideChipData(_params.DutId, "CryptokiCall",
                    "GetNextSerialRecord", null);

                //Verify that Serial Data is present and fits into the Customer Defined field of CMPA.
                if (_secData.SerialDataInCustomDef == null)
                {
                    Logger.Error("DUT{0}: Null SerialData length for Customer Defined field in CMPA.", _params.DutId);
                    // No goto is needed here: both the null case and the bad-length case fall
                    // through to ErrorCall with a non-OK resultCode.
                    resultCode = AlgoErrCode.ERROR_DATA_IS_NULL;
                }
                else if (!(((SERIAL_DATA_BUFFER_LEN >= _secData.SerialDataInCustomDef.Length) &&
                           (_params.CmpaAddress + PUF_OFFSET_IN_CMPA <=
                            _secData.SerialDataStartAddress)) && ((_params.CmpaAddress + PUF_OFFSET_IN_CMPA +
                                                                   SERIAL_DATA_BUFFER_LEN) >=
                                                                  _secData.SerialDataStartAddress +
                                                                  _secData.SerialDataInCustomDef.Length)))
                {
                    // Reached when the data is longer than 224 bytes, starts before
                    // CmpaAddress+256, or ends after CmpaAddress+480. For example, 16 bytes
                    // starting at CmpaAddress+464 end exactly at +480 and pass, while a start at
                    // +470 ends at +486 and fails.
                    Logger.Error(
                        " DUT{0}: Invalid length or start address for Serial Data in Customer Defined field of CMPA.",
                        _params.DutId);
                    resultCode = AlgoErrCode.ERROR_INVALID_LENGTH;
                }
                else
                {
                    // Valid serial data is only logged here; it stays in
                    // _secData.SerialDataInCustomDef.
                    NxpLPC55S69Helper.WriteDebugBuffer("Serialized Data: ", _secData.SerialDataInCustomDef,
                        (ushort)(_secData.SerialDataInCustomDef.Length), 0, DebugLevel.Debug);
                }
            }

            // Single exit point for success and failure. Every earlier goto arrives here with a
            // non-OK resultCode.
            ErrorCall:
            if (AlgoErrCode.ERROR_OK != resultCode)
            {
                // A failure to make the module unusable is only logged; the exception still
                // reports the original resultCode.
                if (AlgoErrCode.ERROR_OK !=
                    NxpLpc55S6xHelper.PutModuleInUnusableState(_params, _data))
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _params.DutId);
                }

                throw new ViperException(ErrorCodes.ExecutionPartiallyCompleted,
                    string.Format("DUT{0}: PUF configuration failed with error {1}.", _params.DutId, resultCode));
            }

            // Reached only when every step has succeeded.
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT {0} - Leaving {1} ", _params.DutId,
                MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        /// <summary>
        /// Clears the KDF message fields that the selected UserKey option does not use. SP800-38B
        /// keeps its prefix and postfix, SP800-108 keeps its label, and Undefined, GeneratedInHSM
        /// and ProvidedByUser clear all three. The switch has no default, so any other value leaves
        /// the fields as they are. The fields are assigned directly, not through the Update methods
        /// that the property setters call.
        /// </summary>
        public void CleanUpUserKey()
        {
            switch (UserKey)
            {
                case UserKeyOptions.Undefined:
                case UserKeyOptions.GeneratedInHSM:
                    _secData.UserKeyMessgPrefix = new byte[0];
                    _secData.UserKeyMessgPostfix = new byte[0];
                    _secData.UserKeyMessgLabel = new byte[0];
                    break;
                case UserKeyOptions.ProvidedByUser:
                    _secData.UserKeyMessgPrefix = new byte[0];
                    _secData.UserKeyMessgPostfix = new byte[0];
                    _secData.UserKeyMessgLabel = new byte[0];
                    break;
                case UserKeyOptions.NistSp80038BKdf:
                    _secData.UserKeyMessgLabel = new byte[0];
                    break;
                case UserKeyOptions.NistSp800108Kdf:
                    _secData.UserKeyMessgPrefix = new byte[0];
                    _secData.UserKeyMessgPostfix = new byte[0];
                    break;
            }
        }

        /// <summary>
        /// Adds one DriverValidationError per problem found and returns true if any were added,
        /// false if the settings pass. No check stops the others, so every problem is reported in
        /// one call.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            // Each KDF message input has to be 1 to 256 bytes long: an empty array or 257 bytes is
            // rejected, while 256 passes.
            const int SP800_108_LABEL_MIN_LENGTH = 1;
            const int SP800_108_LABEL_MAX_LENGTH = 256;

            const int SP800_38B_PREFIX_MIN_LENGTH = 1;
            const int SP800_38B_PREFIX_MAX_LENGTH = 256;

            const int SP800_38B_POSTFIX_MIN_LENGTH = 1;
            const int SP800_38B_POSTFIX_MAX_LENGTH = 256;

            bool result = false;
            if (UserKeyOptions.NistSp800108Kdf == UserKey)
            {
                if (UserKeyMessgLabel == null ||
                    UserKeyMessgLabel.Length < SP800_108_LABEL_MIN_LENGTH ||
                    UserKeyMessgLabel.Length > SP800_108_LABEL_MAX_LENGTH)
                {
                    errors.Add(new DriverValidationError(ValidationLevels.Error,
                        "Invalid 'Message Label' length (NIST SP800-108)."));
                    result = true;
                }

                //Verify that Key Derivation Key for User Key Encryption Key is inserted
                if (UserKeyKdk108.EncryptedData == null ||
                    UserKeyKdk108.EncryptedData.Length == 0)
                {
                    // Only the presence of encrypted key data is checked here. The key length is
                    // checked in Run, once the HSM returns the key.
                    errors.Add(new DriverValidationError(ValidationLevels.Error,
                        "Invalid 'Key Derivation Key for User Key Encryption Key' length (NIST SP800-108)."));
                    result = true;
                }
            }

            if (UserKeyOptions.NistSp80038BKdf == UserKey)
            {
                if (UserKeyMessgPrefix == null ||
                    UserKeyMessgPrefix.Length < SP800_38B_PREFIX_MIN_LENGTH ||
                    UserKeyMessgPrefix.Length > SP800_38B_PREFIX_MAX_LENGTH)
                {
                    errors.Add(new DriverValidationError(ValidationLevels.Error,
                        "Invalid 'Message prefix data' length (NIST SP800-38B)."));
                    result = true;
                }

                if (UserKeyMessgPostfix == null ||
                    UserKeyMessgPostfix.Length < SP800_38B_POSTFIX_MIN_LENGTH ||
                    UserKeyMessgPostfix.Length > SP800_38B_POSTFIX_MAX_LENGTH)
                {
                    errors.Add(new DriverValidationError(ValidationLevels.Error,
                        "Invalid 'Message postfix data' length (NIST SP800-38B)."));
                    result = true;
                }

                //Verify that Key Derivation Key for User Key Encryption Key is inserted
                if (UserKeyKdk38B.EncryptedData == null ||
                    UserKeyKdk38B.EncryptedData.Length == 0)
                {
                    errors.Add(new DriverValidationError(ValidationLevels.Error,
                        "Invalid 'Key Derivation Key for User Key Encryption Key' length (NIST SP800-38B)."));
                    result = true;
                }
            }

            if (UserKeyOptions.ProvidedByUser == UserKey)
            {
                //Verify that User Key Encryption Key is inserted, if chosen
                if (UserKeyByUser.EncryptedData == null ||
                    UserKeyByUser.EncryptedData.Length == 0)
                {
                    errors.Add(new DriverValidationError(ValidationLevels.Error,
                        "Invalid 'User Key Encryption Key provided by user' length."));
                    result = true;
                }
            }

            // Clean-up runs after the User KEK checks, even when errors were added, so only the
            // fields of the selected option remain in _secData.
            CleanUpUserKey();

            if (SbKeyOptions.ProvidedByUser == SbKey)
            {
                //Verify that Secureboot Key Encryption Key is inserted
                if (SbKeyByUser.EncryptedData == null ||
                    SbKeyByUser.EncryptedData.Length == 0)
                {
                    errors.Add(new DriverValidationError(ValidationLevels.Error,
                        "Invalid 'Secureboot Key provided by user' length."));
                    result = true;
                }
            }


            if (FirmwareProtection)
            {
                // With FirmwareProtection on, all three region flags being false is an error.
                if (false == PrinceRegion0 &&
                    false == PrinceRegion1 &&
                    false == PrinceRegion2)
                {
                    string errorMsg =
                        "Invalid PRINCE Regions values. When 'Firmware Protection' is enabled at least one 'Generate PRINCE Region x Key' shall be enabled.";
                    errors.Add(new DriverValidationError(ValidationLevels.Error, errorMsg));
                    result = true;
                }
            }

            if (SbKeyOptions.Undefined == SbKey)
            {
                // An EncSignedImage image type, read straight from _secData, needs an SbKey
                // setting other than Undefined.
                if (ImageTypeOptions.EncSignedImage == _secData.ImageType)
                {
                    string errorMsg =
                        "Invalid 'SBKey' value. If Image type is 'Encrypted and Signed Image (SB2.1 format)', SBKey shall not be 'No configuration required'.";
                    errors.Add(new DriverValidationError(ValidationLevels.Error, errorMsg));
                    result = true;
                }
            }

            return result;
        }

        public bool Test(Collection<DriverValidationError> errors)
        {
            // Always returns false and adds nothing to errors.
            return false;
        }

        #region IOperation members not defined in any interface

        public string Put(string cmd)
        {
            // Returns null for any command.
            return null;
        }

        public string Get(string msg)
        {
            // Returns null for any message.
            return null;
        }

        public byte[] PutData(byte[] data)
        {
            // Returns a new empty array, whatever the input.
            return new byte[0];
        }

        public byte[] GetData(byte[] data)
        {
            // Returns a new empty array, whatever the input.
            return new byte[0];
        }

        /// <summary>
        /// Has no setter and no initializer, so it is always false.
        /// </summary>
        public bool RunSerial { get; }

        #endregion
    }

}
