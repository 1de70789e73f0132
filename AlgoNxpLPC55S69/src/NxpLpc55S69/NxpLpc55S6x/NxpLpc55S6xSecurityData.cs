/*
 * Holds one LPC55S6x programming job's security settings and per-device values as a mutable state
 * object. Because it derives from MarshalByRefObject, callers in another application domain reach
 * it by reference, not by copy. The constructor and Init set nearly the same defaults, but only
 * Init takes caller settings and creates the two key feature objects and empty byte arrays. Reset
 * then clears only per-device values, so one Init configuration can serve device after device.
 * Fixed slot counts are three symmetric key sources, five keypairs and keypair certificates, and
 * two user certificates; their data arrays start null.
 */
using DataIO.Viper.DriverInterface.Driver.SpecialFeature;
using System;
using System.Collections.Generic;

namespace NxpLpc55S69.NxpLpc55S6x
{
    /// <summary>
    /// One entry of the runtime lookup table kept in RuntimeTableList; fields are public and
    /// unchecked, and Length as a ushort caps an entry at 65535.
    /// </summary>
    public class LookupTableEntry
    {
        public uint    Addr;
        public ushort  Length;
        public byte    Index;
        public byte    Type;
        public byte[]  Data;
    }

    public class NxpLpc55S6xSecurityData : MarshalByRefObject
    {
        #region Properties

        /// <summary>
        /// Leaves UserKeyObject, SbKeyObject and the message byte arrays null, unlike Init, so
        /// reading their Length or members before Init throws a NullReferenceException.
        /// </summary>
        public NxpLpc55S6xSecurityData()
        {
            ImageType                 = ImageTypeOptions.PlainImage;
            FirmwareProtection        = false;
            GenCmpaSha256             = false;
            UserKeyOption             = UserKeyOptions.Undefined;
            UserKeyObject             = null;
            UserKeyMessgPrefix        = null;
            UserKeyMessgPostfix       = null;
            UserKeyMessgLabel         = null;
            UserKey                   = null;
            SbKeyOption               = SbKeyOptions.Undefined;
            SbKeyObject               = null;
            GenerateUdsKey            = false;
            PrinceRegion0             = false;
            PrinceRegion1             = false;
            PrinceRegion2             = false;
            DebugAccess               = DebugOptions.Default;
            UuidCheck                 = false;
            UseSerialDataInCustomDef  = false;
            SerialDataStartAddress    = 0;
            SerialDataInCustomDef     = null;
            LastByteWrittenInFlash    = 0;
            CfpaVersion               = 0;
            DeviceIsReset             = false;

            // Only the slot arrays are sized here (3 sources, 5 keypair flags, 5 cert flags, 2
            // user cert flags); their elements hold the type's default value, for example false
            // for every flag.
            SymmKeySrc                = new SymmKeySource[3];
            SymmKeyData                = null;

            IsKeypairEnabled          = new bool[5];
            KeypairSource             = null;
            KeypairType               = null;
            KeypairPublic             = null;
            KeypairRsaPublicModulus   = null;
            KeypairRsaPublicExponent  = null;

            IsKeypairCertEnabled      = new bool[5];
            KeypairCertData           = null;

            IsUserCertEnabled         = new bool[2];
            UserCertData              = null;

            IsRuntimeTblHashEnabled   = false;
            RuntimeTblHash            = null;

            IsRuntimeTableEnabled     = false;
            RuntimeTblStartAddr       = 0;
            RuntimeTableList          = null;
            RuntimeTblHashAddr        = 0;
        }

        public ImageTypeOptions ImageType { get; set; }
        public bool FirmwareProtection    { get; set; }

        public UserKeyOptions UserKeyOption    { get; set; }
        public byte[] UserKeyMessgPrefix   { get; set; }
        /// <summary>
        /// Copies into a fresh array, so later writes to the caller's array leave the stored prefix
        /// unchanged; a null newValue throws at newValue.Length.
        /// </summary>
        public void UserKeyMessgPrefixUpdate(byte[] newValue)
        {
            UserKeyMessgPrefix = new byte[newValue.Length];
            Buffer.BlockCopy(newValue, 0, UserKeyMessgPrefix, 0, newValue.Length);
        }

        public byte[] UserKeyMessgPostfix  { get; set; }
        /// <summary>
        /// Same copy-on-update as the prefix, for the postfix bytes.
        /// </summary>
        public void UserKeyMessgPostfixUpdate(byte[] newValue)
        {
            UserKeyMessgPostfix = new byte[newValue.Length];
            Buffer.BlockCopy(newValue, 0, UserKeyMessgPostfix, 0, newValue.Length);
        }

        public byte[] UserKeyMessgLabel    { get; set; }
        /// <summary>
        /// Same copy-on-update as the prefix, for the label bytes.
        /// </summary>
        public void UserKeyMessgLabelUpdate(byte[] newValue)
        {
            UserKeyMessgLabel = new byte[newValue.Length];
            Buffer.BlockCopy(newValue, 0, UserKeyMessgLabel, 0, newValue.Length);
        }

        public KeySpecialFeature UserKeyObject { get; set; }
        public byte[] UserKey { get; set; }

        public SbKeyOptions SbKeyOption { get; set; }
        public KeySpecialFeature SbKeyObject    { get; set; }

        public bool GenerateUdsKey         { get; set; }

        public bool PrinceRegion0          { get; set; }
        public bool PrinceRegion1          { get; set; }
        public bool PrinceRegion2          { get; set; }

        public DebugOptions DebugAccess    { get; set; }

        public bool UuidCheck              { get; set; }

        public bool UseSerialDataInCustomDef { get; set; }
        public uint SerialDataStartAddress   { get; set; }
        public byte[] SerialDataInCustomDef  { get; set; }

        public bool GenCmpaSha256    { get; set; }

        public uint CfpaVersion      { get; set; }

        public uint LastByteWrittenInFlash  { get; set; }

        public bool DeviceIsReset    { get; set; }

        /// <summary>
        /// Public fields, not properties, so callers can set single slots directly; indexes must
        /// stay within the lengths set in the constructor or Init.
        /// </summary>
        public SymmKeySource[]   SymmKeySrc;
        /// <summary>
        /// Jagged array left null by both the constructor and Init, so it must be assigned before
        /// any slot is read; each row can differ in length.
        /// </summary>
        public byte[][]          SymmKeyData;

        public bool[]            IsKeypairEnabled;
        public KeypairSource[]   KeypairSource;
        public KeypairType[]     KeypairType;
        /// <summary>
        /// Like the other keypair arrays below, this starts null while IsKeypairEnabled already has
        /// five flags, so a true flag does not imply data exists.
        /// </summary>
        public byte[][]          KeypairPublic;

        public byte[][]          KeypairRsaPublicModulus;
        public byte[][]          KeypairRsaPublicExponent;

        public bool[]    IsKeypairCertEnabled;
        public byte[][]  KeypairCertData;

        public bool[]    IsUserCertEnabled;
        public byte[][]  UserCertData;

        public bool      IsRuntimeTblHashEnabled;
        public byte[]    RuntimeTblHash;

        public bool      IsRuntimeTableEnabled;
        public uint      RuntimeTblStartAddr;
        public List<LookupTableEntry>   RuntimeTableList      { get; set; }
        public uint      RuntimeTblHashAddr;
        #endregion

        #region Methods

        /// <summary>
        /// Resets every setting to the constructor defaults except the five passed in, and replaces
        /// all slot arrays with new ones, dropping any key, certificate or table data held before.
        /// </summary>
        public void Init(ImageTypeOptions imageType, DebugOptions debugControl,
                         bool uuidCheck, bool useSerialData, uint serialDataStartAddress)
        {
            ImageType                 = imageType;
            FirmwareProtection        = false;
            GenCmpaSha256             = false;
            UserKeyOption             = UserKeyOptions.Undefined;
            // Created fresh on each Init with SecurityDataUser.User; the template string differs
            // from the Sb key's, so the two objects are not interchangeable.
            UserKeyObject             = new KeySpecialFeature(SecurityDataUser.User, true)
            {
                UseCaseTemplateKey    = "AES_KEY_TEMPLATE_EXTRACTABLE"
            };
            // Empty arrays rather than null, so code can read Length or copy from these right
            // after Init without a null check.
            UserKeyMessgPrefix        = new byte[0];
            UserKeyMessgPostfix       = new byte[0];
            UserKeyMessgLabel         = new byte[0];
            UserKey                   = new byte[0];
            SbKeyOption               = SbKeyOptions.Undefined;
            SbKeyObject               = new KeySpecialFeature(SecurityDataUser.Sb, true)
            {
                UseCaseTemplateKey    = "AES_KEY_TEMPLATE"
            };
            GenerateUdsKey            = false;
            PrinceRegion0             = false;
            PrinceRegion1             = false;
            PrinceRegion2             = false;
            DebugAccess               = debugControl;
            UuidCheck                 = uuidCheck;
            UseSerialDataInCustomDef  = useSerialData;
            SerialDataStartAddress    = serialDataStartAddress;
            // Serial data is cleared even when useSerialData is true; only its start address is
            // kept.
            SerialDataInCustomDef     = null;
            LastByteWrittenInFlash    = 0;
            CfpaVersion               = 0;
            DeviceIsReset             = false;

            SymmKeySrc                = new SymmKeySource[3];
            SymmKeyData               = null;

            IsKeypairEnabled          = new bool[5];
            KeypairSource             = null;
            KeypairType               = null;
            KeypairPublic             = null;
            KeypairRsaPublicModulus   = null;
            KeypairRsaPublicExponent  = null;

            IsKeypairCertEnabled      = new bool[5];
            KeypairCertData           = null;

            IsUserCertEnabled         = new bool[2];
            UserCertData              = null;

            IsRuntimeTblHashEnabled   = false;
            RuntimeTblHash            = null;

            IsRuntimeTableEnabled     = false;
            RuntimeTblStartAddr       = 0;
            RuntimeTableList          = null;
            RuntimeTblHashAddr        = 0;
        }

        /// <summary>
        /// Clears only the per-device results, such as the generated user key, last written flash
        /// byte and CFPA version. Keys, options and slot arrays from Init stay as they are, so
        /// Reset goes between devices and Init only when the configuration changes.
        /// </summary>
        public void Reset()
        {
            SerialDataInCustomDef     = null;
            // Set to an empty array, not null, matching Init, so Length checks after Reset read
            // zero instead of throwing.
            UserKey                   = new byte[0];
            LastByteWrittenInFlash    = 0;
            CfpaVersion               = 0;
            DeviceIsReset             = false;
        }
        #endregion

    }
}
