/*
 * Builds a runtime table of wrapped keys and certificates and writes it to the top of device
 * flash. The input is a large set of configurable properties. Run pings the device, loads the user
 * key into the HSM and copies the settings into the shared security data with InitRuntimeTable. It
 * then appends lookup entries for symmetric keys, HSM-generated keypairs, signed keypair
 * certificates and user certificates to _secData.RuntimeTableList, in that order. Each entry takes
 * its flash address from the list as it stands, so the append order fixes the layout. Validate
 * checks the same settings beforehand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataIO.Logger;
using System.Security.Cryptography;
using DataIO.Viper.DriverInterface.Driver;
using SpecialFeature = DataIO.Viper.DriverInterface.Driver.SpecialFeature;
using AlgoNxpLPC55S69;
using ViperExceptions;
using AlgoFoundation;

namespace NxpLpc55S69.NxpLpc55S6x
{
    #region TypedefStructEnumClass
    /// <summary>
    /// Each instance works on one device. _params carries the DUT id, flash size and CMPA/CFPA base
    /// addresses. The per-device results go into the NxpLpc55S6xSecurityData given to the
    /// constructor: the entry list, public keys, certificate bytes, table start address and hash.
    /// The numbered configurable properties are gathered into index-based arrays by
    /// InitRuntimeTable, so the provisioning methods can loop over slots by index.
    /// </summary>
    [Serializable]
    public class NxpLpc55S6xRuntimeTable : IRun, IOperation
    {
        #region Constants
        /// <summary>
        /// These are fixed enum values used by the configurable attributes and the validation
        /// errors.
        /// </summary>
        private const ConfigurationAccess ConfigAccess = (ConfigurationAccess)1;
        private const ConfigurationPresentation GroupPresentation = (ConfigurationPresentation)21;
        private const ConfigurationPresentation SecurityObjectPresentation = (ConfigurationPresentation)20;
        private const ConfigurationPresentation ByteStringPresentation = (ConfigurationPresentation)11;
        private const ConfigurationPresentation HexAddressPresentation = (ConfigurationPresentation)17;
        private const Condition IsEqual = Condition.Equal;

        /// <summary>
        /// These two owner values are the only ones passed to the KeySpecialFeature and
        /// CertificateTemplateSpecialFeature objects that the constructor creates. The user AES
        /// keys, the certificate templates and the user certificates use the first. The derivation
        /// keys and all certificate signing keys use the second.
        /// </summary>
        private const SpecialFeature.SecurityDataUser DevelopmentUser = (SpecialFeature.SecurityDataUser)1;
        private const SpecialFeature.SecurityDataUser ProofOfPlayUser = (SpecialFeature.SecurityDataUser)2;

        /// <summary>
        /// Every length and buffer dump in this class uses this level. That includes the wrapped
        /// keys and the full runtime table image. The entry and exit lines in Run use
        /// DebugLevel.Info instead.
        /// </summary>
        private const DebugLevel DebugBufferLevel = DebugLevel.All;
        /// <summary>
        /// Every DriverValidationError that Validate adds carries this same code, so only the
        /// message text tells the errors apart.
        /// </summary>
        private const int InvalidConfigurationValue = 32;
        /// <summary>
        /// Passed to Packetizer.Ping together with 200 at the start of Run. Any nonzero reply ends
        /// Run with ERROR_PING_COMMAND before the HSM or flash is touched.
        /// </summary>
        private const byte SystemDataOperation = 3;

        /// <summary>
        /// 141 bytes is room for 20 lookup records of 7 bytes each plus a one-byte count.
        /// </summary>
        private const int RuntimeLookupEntrySize = 141;
        /// <summary>
        /// The table image is padded at its low end with 0xFF until its length is a multiple of
        /// this size. The image is then programmed and read back as one block.
        /// </summary>
        private const int FlashPageSize = 512;
        private const uint CustomerFieldOffset = 256;
        /// <summary>
        /// The customer field is 224 bytes, starting 256 bytes into CMPA or CFPA scratch. The
        /// 32-byte hash has to fit inside it.
        /// </summary>
        private const uint CustomerFieldSize = 224;
        /// <summary>
        /// This is the SHA-256 digest length. IsValidRuntimeTableHashAddress subtracts it from the
        /// field end so that the whole digest fits inside the customer field.
        /// </summary>
        private const uint RuntimeTblHashSize = 32;
        #endregion

        #region Fields
        private readonly AlgoPhy.IAlgoFpgaMB3 _api;
        /// <summary>
        /// These are per-device parameters. DutId tags every log line, McuFlashSize anchors all
        /// table addresses, and CfpaScratchAddress and CmpaAddress bound the hash address check.
        /// </summary>
        private AlgoNxpLPC55S69.NxpLPC55S69Helper.NxpLPC55S69Parameters _params;
        /// <summary>
        /// _data.ptr provides the HSM calls and InvokeProvideChipData. _data also supplies
        /// UniqueDeviceId, which is used in key derivation and certificate serials, and the
        /// Packetizer used for the ping in Run.
        /// </summary>
        private AlgoNxpLPC55S69.NxpLPC55S69Data _data;
        /// <summary>
        /// This object is shared state. The class reads UserKey and UserKeyOption from it and
        /// writes the slot arrays, the entry list, the table start address and the hash into it.
        /// </summary>
        private NxpLpc55S6xSecurityData _secData;
        /// <summary>
        /// Holds the page-aligned image built by the last ProvisionRuntimeTableAndComputeHash. The
        /// flash read-back is compared against it byte for byte.
        /// </summary>
        private byte[] _runtimeTableBuff;
        /// <summary>
        /// Raw bytes of the SP800-38B derivation key. They are read only when a slot uses that
        /// source, and are then checked for an AES length.
        /// </summary>
        private byte[] _kdk38B;
        /// <summary>
        /// Raw bytes of the SP800-108 derivation key. They are passed directly to the SP800-108
        /// helper, and ReadSymmKeysProperties requires them to be exactly AES_128_LENGTH.
        /// </summary>
        private byte[] _kdk108;
        /// <summary>
        /// Set by GetUserkekHandle and passed to every EncryptKeyForRuntimeTable call. Run calls
        /// GetUserkekHandle first and stops if it fails, so no wrapping happens without a handle.
        /// </summary>
        private string _userkekHandle;
        /// <summary>
        /// One flag per keypair slot, built in InitRuntimeTable. True makes GetCertSerialNumber
        /// build the serial from UniqueDeviceId, and false makes it fetch a serial record through
        /// InvokeProvideChipData.
        /// </summary>
        private bool[] _useUniqueDeviceId;
        /// <summary>
        /// The constructor sizes this array, but InitRuntimeTable replaces it with the five
        /// Cert#SignatureType values at the start of each Run. It selects the signing key,
        /// algorithm name, mechanism and OID per certificate.
        /// </summary>
        private SignatureType[] _certSignatureType;
        /// <summary>
        /// Filled from CertificateTemplate1..5 by InitRuntimeTable. ProvisionKeypairCert passes
        /// each Value as the template bytes for UpdateCertificate.
        /// </summary>
        private SpecialFeature.CertificateTemplateSpecialFeature[] _certTemplate;
        /// <summary>
        /// Holds one HSM signing-key handle per certificate slot, chosen in InitRuntimeTable from
        /// the key that matches the slot's signature type. ProvisionKeypairCert signs each
        /// certificate with it.
        /// </summary>
        private string[] _certSigningKeyHandle;

        /// <summary>
        /// Backing store for the three original-key slot flags. Index 0..2 is slot #1..#3. The same
        /// index is used in _symmKey38BEnabled, _symmKey108Enabled, SymmKeySrc and SymmKeyData, and
        /// a slot is meant to have at most one of the three flags set.
        /// </summary>
        private bool[] _symmKeyOrigEnabled = new bool[3];
        /// <summary>
        /// Slot flags for SP800-38B derivation. They back the SymmKey#Nist38BEnabled properties.
        /// </summary>
        private bool[] _symmKey38BEnabled = new bool[3];
        /// <summary>
        /// Slot flags for SP800-108 derivation. They back the SymmKey#Nist108Enabled properties.
        /// </summary>
        private bool[] _symmKey108Enabled = new bool[3];
        #endregion

        #region Configurables

        /// <summary>
        /// Master switch. When false, Validate returns false at once, and Run only copies false
        /// into _secData.IsRuntimeTableEnabled and returns without pinging, touching the HSM or
        /// writing flash.
        /// </summary>
        [SecurityConfigurable("Provision Runtime Table in Flash", ConfigAccess, "Provision the Runtime Table in Flash ?")]
        public bool RuntimeTableEnabled { get; set; }

        /// <summary>
        /// Group properties typed object, like this one, hold no data that this class reads. Only
        /// their attributes place them in the configuration tree.
        /// </summary>
        [SecurityConfigurable("Symmetric Keys", ConfigAccess, "Configure Symmetric Keys", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash", IsEqual, true)]
        public object SymmetricKeys { get; set; }

        /// <summary>
        /// Gates the whole symmetric key step. When false, ProvisionSymmetricKeys adds nothing, and
        /// Validate skips every symmetric check and does not count the slots toward a non-empty
        /// table.
        /// </summary>
        [SecurityConfigurable("Configure Symmetric Keys", ConfigAccess, "Configure Symmetric Keys ?\nConfigure up to 3 symmetric keys. The type of symmetric key can be:\n- Symmetric key without diversification, the original key provided by user (AES-128, AES-192 or AES-256).\n- Symmetric key with diversification NIST SP800-38B. Key Derivation Key size can be AES-128, AES-192 or AES-256. Diversified key size is always AES-128.\n- Symmetric key with diversification NIST SP800-108. Key Derivation Key size must be AES-128. Diversified key size is always AES-128.", Group = "Provision Runtime Table in Flash/Symmetric Keys")]
        public bool SymmetricKeysEnabled { get; set; }

        [SecurityConfigurable("Symmetric Keys without diversification", ConfigAccess, "Set Parameters related to Symmetric Keys without diversification", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys", IsEqual, true)]
        public object SymmetricKeysWithoutDiversification { get; set; }

        /// <summary>
        /// The slot properties read and write _symmKeyOrigEnabled directly. ReadSymmKey, Validate
        /// and IsSymmKeySlotMultipleConfigured therefore see exactly what was configured here.
        /// </summary>
        [SecurityConfigurable("Configure Symmetric Key #1", ConfigAccess, "Provision Symmetric Key Slot #1?", Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric Keys without diversification")]
        public bool SymmKey1Enabled
        {
            get { return _symmKeyOrigEnabled[0]; }
            set { _symmKeyOrigEnabled[0] = value; }
        }

        [SecurityConfigurable("Configure Symmetric Key #2", ConfigAccess, "Provision Symmetric Key Slot #2?", Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric Keys without diversification")]
        public bool SymmKey2Enabled
        {
            get { return _symmKeyOrigEnabled[1]; }
            set { _symmKeyOrigEnabled[1] = value; }
        }

        [SecurityConfigurable("Configure Symmetric Key #3", ConfigAccess, "Provision Symmetric Key Slot #3?", Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric Keys without diversification")]
        public bool SymmKey3Enabled
        {
            get { return _symmKeyOrigEnabled[2]; }
            set { _symmKeyOrigEnabled[2] = value; }
        }

        /// <summary>
        /// The constructor assigns a KeySpecialFeature to this property. Validate checks its
        /// EncryptedData for emptiness, and ReadSymmKey reads the actual key bytes through its
        /// Handle.
        /// </summary>
        [SecurityConfigurable("AES Key #1", ConfigAccess, "Symmetric Key #1 (AES-128, AES-192 or AES-256)", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric Keys without diversification/Configure Symmetric Key #1")]
        [DependentConfigurable("Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric Keys without diversification/Configure Symmetric Key #1", IsEqual, true)]
        public SpecialFeature.KeySpecialFeature AesKey1 { get; set; }

        [SecurityConfigurable("AES Key #2", ConfigAccess, "Symmetric Key #2 (AES-128, AES-192 or AES-256)", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric Keys without diversification/Configure Symmetric Key #2")]
        [DependentConfigurable("Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric Keys without diversification/Configure Symmetric Key #2", IsEqual, true)]
        public SpecialFeature.KeySpecialFeature AesKey2 { get; set; }

        [SecurityConfigurable("AES Key #3", ConfigAccess, "Symmetric Key #3 (AES-128, AES-192 or AES-256)", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric Keys without diversification/Configure Symmetric Key #3")]
        [DependentConfigurable("Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric Keys without diversification/Configure Symmetric Key #3", IsEqual, true)]
        public SpecialFeature.KeySpecialFeature AesKey3 { get; set; }

        [SecurityConfigurable("Symmetric key diversification NIST SP800-38B", ConfigAccess, "Set Parameters related to key diversification NIST SP800-38B", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys", IsEqual, true)]
        public object NistSp80038B { get; set; }

        /// <summary>
        /// The SP800-38B slot flags live in _symmKey38BEnabled. ReadSymmKeysProperties turns each
        /// set flag into SymmKeySource.KdfNistSp80038B for that slot.
        /// </summary>
        [SecurityConfigurable("Configure Symmetric Key #1 by NIST SP800-38B", ConfigAccess, "Provision Symmetric Key Slot #1?", Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric key diversification NIST SP800-38B")]
        public bool SymmKey1Nist38BEnabled
        {
            get { return _symmKey38BEnabled[0]; }
            set { _symmKey38BEnabled[0] = value; }
        }

        [SecurityConfigurable("Configure Symmetric Key #2 by NIST SP800-38B", ConfigAccess, "Provision Symmetric Key Slot #2?", Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric key diversification NIST SP800-38B")]
        public bool SymmKey2Nist38BEnabled
        {
            get { return _symmKey38BEnabled[1]; }
            set { _symmKey38BEnabled[1] = value; }
        }

        [SecurityConfigurable("Configure Symmetric Key #3 by NIST SP800-38B", ConfigAccess, "Provision Symmetric Key Slot #3?", Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric key diversification NIST SP800-38B")]
        public bool SymmKey3Nist38BEnabled
        {
            get { return _symmKey38BEnabled[2]; }
            set { _symmKey38BEnabled[2] = value; }
        }

        /// <summary>
        /// Decides how SymmKeyDerivation forms the prefix. KeyIndex replaces Kdf38BPrefix with one
        /// byte holding the slot number. ArbitraryByteString uses Kdf38BPrefix as configured, and
        /// Validate allows that choice for at most one SP800-38B slot.
        /// </summary>
        [SecurityConfigurable("Message prefix source", ConfigAccess, "Provide the source for NIST SP800-38B message prefix.\nChoose <Key Index> to configure <Message Prefix> as one byte containing the key number (0x01 for <Symmetrick Key #1>, 0x02 for <Symmetric Key #2> and 0x03 for <Symmetric Key #3>.Choose <Arbitrary byte string> to congigure <Message Prefix> as an arbitrary byte string. You must use this option for maximum one symmetric key.", Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric key diversification NIST SP800-38B")]
        public KdfPrefixSrc Kdf38BPrefixSrc { get; set; }

        /// <summary>
        /// Used only when the prefix source is ArbitraryByteString. In that case Validate requires
        /// 1 to 256 bytes.
        /// </summary>
        [SecurityConfigurable("Message prefix", ConfigAccess, "An arbitrary byte string for NIST SP800-38B message prefix", ByteStringPresentation, Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric key diversification NIST SP800-38B")]
        [DependentConfigurable("Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric key diversification NIST SP800-38B/Message prefix source", IsEqual, KdfPrefixSrc.ArbitraryByteString)]
        public byte[] Kdf38BPrefix { get; set; }

        /// <summary>
        /// Whenever any SP800-38B slot is on, Validate requires this value, and it must be 1 to 256
        /// bytes. It is passed unchanged for every derived slot.
        /// </summary>
        [SecurityConfigurable("Message postfix", ConfigAccess, "An arbitrary byte string for NIST SP800-38B message postfix", ByteStringPresentation, Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric key diversification NIST SP800-38B")]
        public byte[] Kdf38BPostfix { get; set; }

        /// <summary>
        /// Its Handle goes to the SP800-38B helper for the derivation itself. Its bytes are read
        /// only to check that they are 16, 24 or 32 bytes long.
        /// </summary>
        [SecurityConfigurable("NIST SP800-38B Key Derivation Key", ConfigAccess, "Key Derivation Key (Master Key).\nMessage M is composed as following: Prefix + UUID(16 bytes) + Postfix\nPrefix: User can choose between KeyIndex or Static Data.\nStatic Data: an arbitrary byte string from the user interface\nKey Index: one byte representing the symmetric key number to be diversified. It always starts with 0x01. There are up to 3 symmetric keys provisioned in Runtime Table and their key indexes are {0x01, 0x02, 0x03}\nUUID: The 16 byte chip unique ID \nPostfix: An arbitrary byte string from the user interface", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric key diversification NIST SP800-38B")]
        public SpecialFeature.KeySpecialFeature Kdk38B { get; set; }

        [SecurityConfigurable("Symmetric key diversification NIST SP800-108", ConfigAccess, "Set Parameters related to key diversification NIST SP800-108", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys", IsEqual, true)]
        public object NistSp800108 { get; set; }

        /// <summary>
        /// The SP800-108 slot flags live in _symmKey108Enabled. A set flag becomes
        /// SymmKeySource.KdfNistSp800108, which ReadSymmKeysProperties applies last for the slot.
        /// </summary>
        [SecurityConfigurable("Configure Symmetric Key #1 by NIST SP800-108", ConfigAccess, "Provision Symmetric Key Slot #1?", Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric key diversification NIST SP800-108")]
        public bool SymmKey1Nist108Enabled
        {
            get { return _symmKey108Enabled[0]; }
            set { _symmKey108Enabled[0] = value; }
        }

        [SecurityConfigurable("Configure Symmetric Key #2 by NIST SP800-108", ConfigAccess, "Provision Symmetric Key Slot #2?", Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric key diversification NIST SP800-108")]
        public bool SymmKey2Nist108Enabled
        {
            get { return _symmKey108Enabled[1]; }
            set { _symmKey108Enabled[1] = value; }
        }

        [SecurityConfigurable("Configure Symmetric Key #3 by NIST SP800-108", ConfigAccess, "Provision Symmetric Key Slot #3?", Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric key diversification NIST SP800-108")]
        public bool SymmKey3Nist108Enabled
        {
            get { return _symmKey108Enabled[2]; }
            set { _symmKey108Enabled[2] = value; }
        }

        /// <summary>
        /// Whenever any SP800-108 slot is on, Validate requires 1 to 256 bytes. SymmKeyDerivation
        /// passes the label unchanged for every derived slot.
        /// </summary>
        [SecurityConfigurable("Message label", ConfigAccess, "An arbitrary byte string ", ByteStringPresentation, Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric key diversification NIST SP800-108")]
        public byte[] Kdf108Label { get; set; }

        /// <summary>
        /// Unlike the SP800-38B key, its raw bytes are read out and must be exactly AES_128_LENGTH.
        /// They are then handed to the SP800-108 helper together with the DUT id.
        /// </summary>
        [SecurityConfigurable("NIST SP800-108 Key Derivation Key", ConfigAccess, "Key Derivation Key (Master Key)\nMessage M is composed as following: Counter(4 bytes) + Label + 0x00 + UUID(16 bytes) + KeyIndex(1 byte) + Length(4 bytes)\nCounter: The 32 bit (4 byte) value 0x00000001\nLabel: An arbitrary byte string from the user interface\n0x00: A required byte of 0x00 between Label and UUID \nUUID: The 16 byte chip unique ID\nKeyIndex: One byte representing the symmetric key number to be diversified. It always starts with 0x01. There are up to 3 symmetric keys provisioned in Runtime Table and their key indices are {0x01, 0x02, 0x03}\nLength: The 32 bit (4 byte) value 0x00000100 (256)\nThe Label is the only input from the UI. The UUID is read from the chip, the KeyIndex is implied by the usage, and the remaining values are fixed by this implementation.", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Symmetric Keys/Configure Symmetric Keys/Symmetric key diversification NIST SP800-108")]
        public SpecialFeature.KeySpecialFeature Kdk108 { get; set; }

        [SecurityConfigurable("Keypairs and Certificates", ConfigAccess, "Set Parameters related to Keypairs and Certificates", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash", IsEqual, true)]
        public object KeypairsCertificates { get; set; }

        /// <summary>
        /// GetCertSerialNumber uses this to place the 1-based keypair number in a serial shorter
        /// than CERT_SERIAL_SIZE. It has no effect on a 20-byte serial read from the serial record
        /// source.
        /// </summary>
        [SecurityConfigurable("Positive certificate serial numbers", ConfigAccess, "Ensures that all certificates contains positive serial number. Choose 'Prepend bytes to the Left' to add to the left: Key Pair number. Choose 'Append bytes to the Right' to add to the right: Key Pair number. Serial number length from csv file has to be equal to 18 OR equal to 20.  If serial number length from csv file is equal to 20 then bytes are not appended or prepended.", Group = "Provision Runtime Table in Flash/Keypairs and Certificates")]
        public AppendOrPrepend AppendPrepend { get; set; }

        /// <summary>
        /// Copied into _secData.IsKeypairEnabled. A keypair's certificate is provisioned only when
        /// this flag and ProvisionCertificate1 are both set, and any enabled keypair or user
        /// certificate makes Validate treat the table as non-empty.
        /// </summary>
        [SecurityConfigurable("Configure Key Pair #1", ConfigAccess, "Provision Key Pair Slot #1?", Group = "Provision Runtime Table in Flash/Keypairs and Certificates")]
        public bool Keypair1Enabled { get; set; }

        [SecurityConfigurable("Configure Key Pair #2", ConfigAccess, "Provision Key Pair Slot #2?", Group = "Provision Runtime Table in Flash/Keypairs and Certificates")]
        public bool Keypair2Enabled { get; set; }

        [SecurityConfigurable("Configure Key Pair #3", ConfigAccess, "Provision Key Pair Slot #3?", Group = "Provision Runtime Table in Flash/Keypairs and Certificates")]
        public bool Keypair3Enabled { get; set; }

        [SecurityConfigurable("Configure Key Pair #4", ConfigAccess, "Provision Key Pair Slot #4?", Group = "Provision Runtime Table in Flash/Keypairs and Certificates")]
        public bool Keypair4Enabled { get; set; }

        [SecurityConfigurable("Configure Key Pair #5", ConfigAccess, "Provision Key Pair Slot #5?", Group = "Provision Runtime Table in Flash/Keypairs and Certificates")]
        public bool Keypair5Enabled { get; set; }

        // Key Pair #1
        [SecurityConfigurable("Key Pair #1", ConfigAccess, "Set Parameters related to the Key Pair #1", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1", IsEqual, true)]
        public object Keypair1 { get; set; }

        /// <summary>
        /// ProvisionKeypairs uses this to choose the ECC or RSA generation path. GetKeypairType
        /// uses it to choose the private and public entry type codes, and VerifyCertPubKey uses it
        /// to choose the comparison.
        /// </summary>
        [SecurityConfigurable("Key Pair #1 Type", ConfigAccess, "Provide the type of Key Pair #1", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1/Key Pair #1")]
        public KeypairType Keypair1Type { get; set; }

        /// <summary>
        /// Only KeypairSource.GenerateInHsmPerDevice makes ProvisionKeypairs generate a keypair and
        /// add its two entries.
        /// </summary>
        [SecurityConfigurable("Key Pair #1 Source", ConfigAccess, "Provide the source of Key Pair #1", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1/Key Pair #1")]
        public KeypairSource Keypair1Source { get; set; }

        /// <summary>
        /// Combined with Keypair1Enabled into _secData.IsKeypairCertEnabled[0] by InitRuntimeTable,
        /// and checked in Validate under the same condition.
        /// </summary>
        [SecurityConfigurable("Provision Certificate for Key Pair #1", ConfigAccess, "Provision Certificate associated with Key Pair #1?", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1/Key Pair #1")]
        public YesNo ProvisionCertificate1 { get; set; }

        [SecurityConfigurable("Certificate #1", ConfigAccess, "Set Parameters related to the Certificate associated to Key Pair #1", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1/Key Pair #1/Provision Certificate for Key Pair #1", IsEqual, YesNo.Yes)]
        public object Certificate1 { get; set; }

        /// <summary>
        /// The template bytes are read as Value cast to byte[] and passed to UpdateCertificate.
        /// When the certificate is on, Validate requires Value to be non-null.
        /// </summary>
        [SecurityConfigurable("Key Pair #1 Certificate Template", ConfigAccess, "The X.509 certificate template that will be used to generate the certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1/Key Pair #1/Provision Certificate for Key Pair #1/Certificate #1")]
        public SpecialFeature.CertificateTemplateSpecialFeature CertificateTemplate1 { get; set; }

        /// <summary>
        /// The constructor defaults this to Yes. No makes GetCertSerialNumber fetch an external
        /// serial of 18 or 20 bytes instead of using the device unique ID.
        /// </summary>
        [SecurityConfigurable("Unique Device ID as Key Pair #1 Certificate ID?", ConfigAccess, "Use Unique Device ID as Key Pair #1 Certificate ID ?", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1/Key Pair #1/Provision Certificate for Key Pair #1/Certificate #1")]
        public YesNo UniqueDeviceId1 { get; set; }

        /// <summary>
        /// Selects which of the three signing key properties below supplies the HSM handle. It also
        /// selects the algorithm name, signing mechanism and signature OID used for this
        /// certificate.
        /// </summary>
        [SecurityConfigurable("Key Pair #1 Certificate Signature Key Type", ConfigAccess, "The type of the key used for Key Pair #1 Cerificate Signature", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1/Key Pair #1/Provision Certificate for Key Pair #1/Certificate #1")]
        public SignatureType Cert1SignatureType { get; set; }

        /// <summary>
        /// Only the signing key that matches Cert1SignatureType is used. InitRuntimeTable reads its
        /// Handle, and Validate checks its EncryptedData for null.
        /// </summary>
        [SecurityConfigurable("SHA256ECDSA Signing Key of Key Pair #1 Certificate", ConfigAccess, "Signing Key of Key Pair #1 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1/Key Pair #1/Provision Certificate for Key Pair #1/Certificate #1")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1/Key Pair #1/Provision Certificate for Key Pair #1/Certificate #1/Key Pair #1 Certificate Signature Key Type", IsEqual, SignatureType.Ecc256)]
        public SpecialFeature.KeySpecialFeature Cert1EccSigningKey { get; set; }

        [SecurityConfigurable("SHA256RSA Signing Key of Key Pair #1 Certificate", ConfigAccess, "SHA256RSA Signing Key of Key Pair #1 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1/Key Pair #1/Provision Certificate for Key Pair #1/Certificate #1")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1/Key Pair #1/Provision Certificate for Key Pair #1/Certificate #1/Key Pair #1 Certificate Signature Key Type", IsEqual, SignatureType.Sha256Rsa)]
        public SpecialFeature.KeySpecialFeature Cert1Sha256RsaSigningKey { get; set; }

        [SecurityConfigurable("SHA1RSA Signing Key of Key Pair #1 Certificate", ConfigAccess, "SHA1RSA Signing Key of Key Pair #1 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1/Key Pair #1/Provision Certificate for Key Pair #1/Certificate #1")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #1/Key Pair #1/Provision Certificate for Key Pair #1/Certificate #1/Key Pair #1 Certificate Signature Key Type", IsEqual, SignatureType.Sha1Rsa)]
        public SpecialFeature.KeySpecialFeature Cert1Sha1RsaSigningKey { get; set; }

        // Key Pair #2
        [SecurityConfigurable("Key Pair #2", ConfigAccess, "Set Parameters related to the Key Pair #2", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2", IsEqual, true)]
        public object Keypair2 { get; set; }

        /// <summary>
        /// Key Pair #2 to #5 follow the same pattern as Key Pair #1. Their values sit at index 1 to
        /// 4 in every array that InitRuntimeTable builds.
        /// </summary>
        [SecurityConfigurable("Key Pair #2 Type", ConfigAccess, "Provide the type of Key Pair #2", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2/Key Pair #2")]
        public KeypairType Keypair2Type { get; set; }

        [SecurityConfigurable("Key Pair #2 Source", ConfigAccess, "Provide the source of Key Pair #2", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2/Key Pair #2")]
        public KeypairSource Keypair2Source { get; set; }

        [SecurityConfigurable("Provision Certificate for Key Pair #2", ConfigAccess, "Provision Certificate associated with Key Pair #2", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2/Key Pair #2")]
        public YesNo ProvisionCertificate2 { get; set; }

        [SecurityConfigurable("Certificate #2", ConfigAccess, "Set Parameters related to the Certificate associated to Key Pair #2", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2/Key Pair #2/Provision Certificate for Key Pair #2", IsEqual, YesNo.Yes)]
        public object Certificate2 { get; set; }

        [SecurityConfigurable("Key Pair #2 Certificate Template", ConfigAccess, "The X.509 certificate template that will be used to generate the certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2/Key Pair #2/Provision Certificate for Key Pair #2/Certificate #2")]
        public SpecialFeature.CertificateTemplateSpecialFeature CertificateTemplate2 { get; set; }

        [SecurityConfigurable("Unique Device ID as Key Pair #2 Certificate ID?", ConfigAccess, "Use Unique Device ID as Key Pair #2 Certificate ID?", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2/Key Pair #2/Provision Certificate for Key Pair #2/Certificate #2")]
        public YesNo UniqueDeviceId2 { get; set; }

        [SecurityConfigurable("Key Pair #2 Certificate Signature Key Type", ConfigAccess, "The type of the key used for Key Pair #2 Cerificate Signature", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2/Key Pair #2/Provision Certificate for Key Pair #2/Certificate #2")]
        public SignatureType Cert2SignatureType { get; set; }

        [SecurityConfigurable("SHA256ECDSA Signing Key of Key Pair #2 Certificate", ConfigAccess, "Signing Key of Key Pair #2 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2/Key Pair #2/Provision Certificate for Key Pair #2/Certificate #2")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2/Key Pair #2/Provision Certificate for Key Pair #2/Certificate #2/Key Pair #2 Certificate Signature Key Type", IsEqual, SignatureType.Ecc256)]
        public SpecialFeature.KeySpecialFeature Cert2EccSigningKey { get; set; }

        [SecurityConfigurable("SHA256RSA Signing Key of Key Pair #2 Certificate", ConfigAccess, "SHA256RSA Signing Key of Key Pair #2 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2/Key Pair #2/Provision Certificate for Key Pair #2/Certificate #2")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2/Key Pair #2/Provision Certificate for Key Pair #2/Certificate #2/Key Pair #2 Certificate Signature Key Type", IsEqual, SignatureType.Sha256Rsa)]
        public SpecialFeature.KeySpecialFeature Cert2Sha256RsaSigningKey { get; set; }

        [SecurityConfigurable("SHA1RSA Signing Key of Key Pair #2 Certificate", ConfigAccess, "SHA1RSA Signing Key of Key Pair #2 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2/Key Pair #2/Provision Certificate for Key Pair #2/Certificate #2")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #2/Key Pair #2/Provision Certificate for Key Pair #2/Certificate #2/Key Pair #2 Certificate Signature Key Type", IsEqual, SignatureType.Sha1Rsa)]
        public SpecialFeature.KeySpecialFeature Cert2Sha1RsaSigningKey { get; set; }

        // Key Pair #3
        [SecurityConfigurable("Key Pair #3", ConfigAccess, "Set Parameters related to the Key Pair #3", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3", IsEqual, true)]
        public object Keypair3 { get; set; }

        /// <summary>
        /// The Key Pair #3 settings map to index 2 of the keypair and certificate arrays, and to
        /// entry index 3 in the runtime table.
        /// </summary>
        [SecurityConfigurable("Key Pair #3 Type", ConfigAccess, "Provide the type of Key Pair #3", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3/Key Pair #3")]
        public KeypairType Keypair3Type { get; set; }

        [SecurityConfigurable("Key Pair #3 Source", ConfigAccess, "Provide the source of Key Pair #3", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3/Key Pair #3")]
        public KeypairSource Keypair3Source { get; set; }

        [SecurityConfigurable("Provision Certificate for Key Pair #3", ConfigAccess, "Provision Certificate associated with Key Pair #3", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3/Key Pair #3")]
        public YesNo ProvisionCertificate3 { get; set; }

        [SecurityConfigurable("Certificate #3", ConfigAccess, "Set Parameters related to the Certificate associated to Key Pair #3", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3/Key Pair #3/Provision Certificate for Key Pair #3", IsEqual, YesNo.Yes)]
        public object Certificate3 { get; set; }

        [SecurityConfigurable("Key Pair #3 Certificate Template", ConfigAccess, "The X.509 certificate template that will be used to generate the certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3/Key Pair #3/Provision Certificate for Key Pair #3/Certificate #3")]
        public SpecialFeature.CertificateTemplateSpecialFeature CertificateTemplate3 { get; set; }

        [SecurityConfigurable("Unique Device ID as Key Pair #3 Certificate ID?", ConfigAccess, "Use Unique Device ID as Key Pair #3 Certificate ID?", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3/Key Pair #3/Provision Certificate for Key Pair #3/Certificate #3")]
        public YesNo UniqueDeviceId3 { get; set; }

        [SecurityConfigurable("Key Pair #3 Certificate Signature Key Type", ConfigAccess, "The type of the key used for Key Pair #3 Cerificate Signature", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3/Key Pair #3/Provision Certificate for Key Pair #3/Certificate #3")]
        public SignatureType Cert3SignatureType { get; set; }

        [SecurityConfigurable("SHA256ECDSA Signing Key of Key Pair #3 Certificate", ConfigAccess, "Signing Key of Key Pair #3 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3/Key Pair #3/Provision Certificate for Key Pair #3/Certificate #3")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3/Key Pair #3/Provision Certificate for Key Pair #3/Certificate #3/Key Pair #3 Certificate Signature Key Type", IsEqual, SignatureType.Ecc256)]
        public SpecialFeature.KeySpecialFeature Cert3EccSigningKey { get; set; }

        [SecurityConfigurable("SHA256RSA Signing Key of Key Pair #3 Certificate", ConfigAccess, "SHA256RSA Signing Key of Key Pair #3 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3/Key Pair #3/Provision Certificate for Key Pair #3/Certificate #3")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3/Key Pair #3/Provision Certificate for Key Pair #3/Certificate #3/Key Pair #3 Certificate Signature Key Type", IsEqual, SignatureType.Sha256Rsa)]
        public SpecialFeature.KeySpecialFeature Cert3Sha256RsaSigningKey { get; set; }

        [SecurityConfigurable("SHA1RSA Signing Key of Key Pair #3 Certificate", ConfigAccess, "SHA1RSA Signing Key of Key Pair #3 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3/Key Pair #3/Provision Certificate for Key Pair #3/Certificate #3")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #3/Key Pair #3/Provision Certificate for Key Pair #3/Certificate #3/Key Pair #3 Certificate Signature Key Type", IsEqual, SignatureType.Sha1Rsa)]
        public SpecialFeature.KeySpecialFeature Cert3Sha1RsaSigningKey { get; set; }

        // Key Pair #4
        [SecurityConfigurable("Key Pair #4", ConfigAccess, "Set Parameters related to the Key Pair #4", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4", IsEqual, true)]
        public object Keypair4 { get; set; }

        /// <summary>
        /// The Key Pair #4 settings map to index 3 of the keypair and certificate arrays, and to
        /// entry index 4 in the runtime table.
        /// </summary>
        [SecurityConfigurable("Key Pair #4 Type", ConfigAccess, "Provide the type of Key Pair #4", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4/Key Pair #4")]
        public KeypairType Keypair4Type { get; set; }

        [SecurityConfigurable("Key Pair #4 Source", ConfigAccess, "Provide the source of Key Pair #4", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4/Key Pair #4")]
        public KeypairSource Keypair4Source { get; set; }

        [SecurityConfigurable("Provision Certificate for Key Pair #4", ConfigAccess, "Provision Certificate associated with Key Pair #4", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4/Key Pair #4")]
        public YesNo ProvisionCertificate4 { get; set; }

        [SecurityConfigurable("Certificate #4", ConfigAccess, "Set Parameters related to the Certificate associated to Key Pair #4", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4/Key Pair #4/Provision Certificate for Key Pair #4", IsEqual, YesNo.Yes)]
        public object Certificate4 { get; set; }

        [SecurityConfigurable("Key Pair #4 Certificate Template", ConfigAccess, "The X.509 certificate template that will be used to generate the certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4/Key Pair #4/Provision Certificate for Key Pair #4/Certificate #4")]
        public SpecialFeature.CertificateTemplateSpecialFeature CertificateTemplate4 { get; set; }

        [SecurityConfigurable("Unique Device ID as Key Pair #4 Certificate ID?", ConfigAccess, "Use Unique Device ID as Key Pair #4 Certificate ID?", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4/Key Pair #4/Provision Certificate for Key Pair #4/Certificate #4")]
        public YesNo UniqueDeviceId4 { get; set; }

        [SecurityConfigurable("Key Pair #4 Certificate Signature Key Type", ConfigAccess, "The type of the key used for Key Pair #4 Cerificate Signature", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4/Key Pair #4/Provision Certificate for Key Pair #4/Certificate #4")]
        public SignatureType Cert4SignatureType { get; set; }

        [SecurityConfigurable("SHA256ECDSA Signing Key of Key Pair #4 Certificate", ConfigAccess, "Signing Key of Key Pair #4 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4/Key Pair #4/Provision Certificate for Key Pair #4/Certificate #4")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4/Key Pair #4/Provision Certificate for Key Pair #4/Certificate #4/Key Pair #4 Certificate Signature Key Type", IsEqual, SignatureType.Ecc256)]
        public SpecialFeature.KeySpecialFeature Cert4EccSigningKey { get; set; }

        [SecurityConfigurable("SHA256RSA Signing Key of Key Pair #4 Certificate", ConfigAccess, "SHA256RSA Signing Key of Key Pair #4 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4/Key Pair #4/Provision Certificate for Key Pair #4/Certificate #4")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4/Key Pair #4/Provision Certificate for Key Pair #4/Certificate #4/Key Pair #4 Certificate Signature Key Type", IsEqual, SignatureType.Sha256Rsa)]
        public SpecialFeature.KeySpecialFeature Cert4Sha256RsaSigningKey { get; set; }

        [SecurityConfigurable("SHA1RSA Signing Key of Key Pair #4 Certificate", ConfigAccess, "SHA1RSA Signing Key of Key Pair #4 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4/Key Pair #4/Provision Certificate for Key Pair #4/Certificate #4")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #4/Key Pair #4/Provision Certificate for Key Pair #4/Certificate #4/Key Pair #4 Certificate Signature Key Type", IsEqual, SignatureType.Sha1Rsa)]
        public SpecialFeature.KeySpecialFeature Cert4Sha1RsaSigningKey { get; set; }

        // Key Pair #5
        [SecurityConfigurable("Key Pair #5", ConfigAccess, "Set Parameters related to the Key Pair #5", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5", IsEqual, true)]
        public object Keypair5 { get; set; }

        /// <summary>
        /// The Key Pair #5 settings map to index 4 of the keypair and certificate arrays, and to
        /// entry index 5 in the runtime table.
        /// </summary>
        [SecurityConfigurable("Key Pair #5 Type", ConfigAccess, "Provide the type of Key Pair #5", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5/Key Pair #5")]
        public KeypairType Keypair5Type { get; set; }

        [SecurityConfigurable("Key Pair #5 Source", ConfigAccess, "Provide the source of Key Pair #5", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5/Key Pair #5")]
        public KeypairSource Keypair5Source { get; set; }

        [SecurityConfigurable("Provision Certificate for Key Pair #5", ConfigAccess, "Provision Certificate associated with Key Pair #5", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5/Key Pair #5")]
        public YesNo ProvisionCertificate5 { get; set; }

        [SecurityConfigurable("Certificate #5", ConfigAccess, "Set Parameters related to the Certificate associated to Key Pair #5", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5/Key Pair #5/Provision Certificate for Key Pair #5", IsEqual, YesNo.Yes)]
        public object Certificate5 { get; set; }

        [SecurityConfigurable("Key Pair #5 Certificate Template", ConfigAccess, "The X.509 certificate template that will be used to generate the certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5/Key Pair #5/Provision Certificate for Key Pair #5/Certificate #5")]
        public SpecialFeature.CertificateTemplateSpecialFeature CertificateTemplate5 { get; set; }

        [SecurityConfigurable("Unique Device ID as Key Pair #5 Certificate ID?", ConfigAccess, "Use Unique Device ID as Key Pair #5 Certificate ID?", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5/Key Pair #5/Provision Certificate for Key Pair #5/Certificate #5")]
        public YesNo UniqueDeviceId5 { get; set; }

        [SecurityConfigurable("Key Pair #5 Certificate Signature Key Type", ConfigAccess, "The type of the key used for Key Pair #5 Cerificate Signature", Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5/Key Pair #5/Provision Certificate for Key Pair #5/Certificate #5")]
        public SignatureType Cert5SignatureType { get; set; }

        [SecurityConfigurable("SHA256ECDSA Signing Key of Key Pair #5 Certificate", ConfigAccess, "Signing Key of Key Pair #5 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5/Key Pair #5/Provision Certificate for Key Pair #5/Certificate #5")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5/Key Pair #5/Provision Certificate for Key Pair #5/Certificate #5/Key Pair #5 Certificate Signature Key Type", IsEqual, SignatureType.Ecc256)]
        public SpecialFeature.KeySpecialFeature Cert5EccSigningKey { get; set; }

        [SecurityConfigurable("SHA256RSA Signing Key of Key Pair #5 Certificate", ConfigAccess, "SHA256RSA Signing Key of Key Pair #5 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5/Key Pair #5/Provision Certificate for Key Pair #5/Certificate #5")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5/Key Pair #5/Provision Certificate for Key Pair #5/Certificate #5/Key Pair #5 Certificate Signature Key Type", IsEqual, SignatureType.Sha256Rsa)]
        public SpecialFeature.KeySpecialFeature Cert5Sha256RsaSigningKey { get; set; }

        [SecurityConfigurable("SHA1RSA Signing Key of Key Pair #5 Certificate", ConfigAccess, "SHA1RSA Signing Key of Key Pair #5 Certificate", SecurityObjectPresentation, Group = "Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5/Key Pair #5/Provision Certificate for Key Pair #5/Certificate #5")]
        [DependentConfigurable("Provision Runtime Table in Flash/Keypairs and Certificates/Configure Key Pair #5/Key Pair #5/Provision Certificate for Key Pair #5/Certificate #5/Key Pair #5 Certificate Signature Key Type", IsEqual, SignatureType.Sha1Rsa)]
        public SpecialFeature.KeySpecialFeature Cert5Sha1RsaSigningKey { get; set; }

        // User certificates
        [SecurityConfigurable("User Certificates", ConfigAccess, "Set Parameters related to User Certificates", GroupPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash", IsEqual, true)]
        public object UserCertificates { get; set; }

        /// <summary>
        /// When set, ProvisionUserCert adds one UserCertificate entry with index 1, and Validate
        /// requires UserCertificate1.Value to be non-null.
        /// </summary>
        [SecurityConfigurable("Provision User Certificate #1", ConfigAccess, "Provision User Certificate #1 ?", Group = "Provision Runtime Table in Flash/User Certificates")]
        public bool UserCertificate1Enabled { get; set; }

        /// <summary>
        /// The constructor creates this with the development user. Its Value is taken as byte[] and
        /// written to the table unchanged.
        /// </summary>
        [SecurityConfigurable("User Certificate #1", ConfigAccess, "Binary data for User Certificate #1", SecurityObjectPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/User Certificates/Provision User Certificate #1", IsEqual, true)]
        public SpecialFeature.CertificateTemplateSpecialFeature UserCertificate1 { get; set; }

        /// <summary>
        /// When set, ProvisionUserCert adds one UserCertificate entry with index 2, after user
        /// certificate #1 if that one is also enabled.
        /// </summary>
        [SecurityConfigurable("Provision User Certificate #2", ConfigAccess, "Provision User Certificate #2 ?", Group = "Provision Runtime Table in Flash/User Certificates")]
        public bool UserCertificate2Enabled { get; set; }

        [SecurityConfigurable("User Certificate #2", ConfigAccess, "Binary data for User Certificate #2", SecurityObjectPresentation)]
        [DependentConfigurable("Provision Runtime Table in Flash/User Certificates/Provision User Certificate #2", IsEqual, true)]
        public SpecialFeature.CertificateTemplateSpecialFeature UserCertificate2 { get; set; }

        // Runtime table hash
        [SecurityConfigurable("Provision Hash for Runtime Table into CMPA or CFPA", ConfigAccess, "Provision Hash for Runtime Table into CMPA/CFPA ?", Group = "Provision Runtime Table in Flash")]
        [DependentConfigurable("Provision Runtime Table in Flash", IsEqual, true)]
        public bool EnableRuntimeTblHash { get; set; }

        /// <summary>
        /// Copied into _secData.RuntimeTblHashAddr by InitRuntimeTable. It is checked only when
        /// EnableRuntimeTblHash is set, and then it must leave room for the 32-byte digest inside
        /// the customer field of the CFPA scratch or the CMPA.
        /// </summary>
        [SecurityConfigurable("Hash address in CMPA or CFPA", ConfigAccess, "The address where provisioning hash is stored. Must be within Customer Defined field from CFPA or CMPA.", HexAddressPresentation, Group = "Provision Runtime Table in Flash/Provision Hash for Runtime Table into CMPA or CFPA")]
        [DependentConfigurable("Provision Runtime Table in Flash/Provision Hash for Runtime Table into CMPA or CFPA", IsEqual, true)]
        public uint RuntimeTblHashAddr { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// The constructor only stores references and fills in defaults. It makes no device or HSM
        /// call. Every key, template and certificate property gets its own SpecialFeature object,
        /// so Validate and Run can read EncryptedData, Handle and Value without a null check on the
        /// property, as long as nothing replaces them.
        /// </summary>
        public NxpLpc55S6xRuntimeTable(AlgoPhy.IAlgoFpgaMB3 api, AlgoNxpLPC55S69.NxpLPC55S69Helper.NxpLPC55S69Parameters param, AlgoNxpLPC55S69.NxpLPC55S69Data data, NxpLpc55S6xSecurityData secData)
        {
            _api = api;    
            _params = param;
            _data = data;
            _secData = secData;

            // The operation starts enabled. Nothing in this class reads Enabled again.
            Enabled = true;

            // Both raw derivation-key buffers stay null until ReadSymmKeysProperties reads them,
            // and it does so only when at least one slot uses that derivation.
            _kdk38B = null;
            _kdk108 = null;

            // These three arrays are placeholders. InitRuntimeTable replaces all of them from the
            // current properties at the start of every Run.
            _certSignatureType = new SignatureType[AlgoConst.NUMBER_OF_KEYPAIRS];
            _certTemplate = new SpecialFeature.CertificateTemplateSpecialFeature[AlgoConst.NUMBER_OF_KEYPAIRS];
            _certSigningKeyHandle = new string[AlgoConst.NUMBER_OF_KEYPAIRS];

            #region SetSpecialFeatures

            // The AES user keys are marked for the development user. The key derivation keys below
            // are extractable and belong to the proof-of-play user.
            SpecialFeature.KeySpecialFeature aesKey1 = new SpecialFeature.KeySpecialFeature(DevelopmentUser, true);
            aesKey1.UseCaseTemplateKey = "AES_KEY_TEMPLATE";
            this.AesKey1 = aesKey1;

            SpecialFeature.KeySpecialFeature aesKey2 = new SpecialFeature.KeySpecialFeature(DevelopmentUser, true);
            aesKey2.UseCaseTemplateKey = "AES_KEY_TEMPLATE";
            this.AesKey2 = aesKey2;

            SpecialFeature.KeySpecialFeature aesKey3 = new SpecialFeature.KeySpecialFeature(DevelopmentUser, true);
            aesKey3.UseCaseTemplateKey = "AES_KEY_TEMPLATE";
            this.AesKey3 = aesKey3;

            SpecialFeature.KeySpecialFeature kdk38B = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            kdk38B.UseCaseTemplateKey = "AES_KEY_TEMPLATE_EXTRACTABLE";
            this.Kdk38B = kdk38B;

            SpecialFeature.KeySpecialFeature kdk108 = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            kdk108.UseCaseTemplateKey = "AES_KEY_TEMPLATE_EXTRACTABLE";
            this.Kdk108 = kdk108;

            // The certificate templates are created with false as the second argument, whereas
            // every key object passes true.
            this.CertificateTemplate1 = new SpecialFeature.CertificateTemplateSpecialFeature(DevelopmentUser, false);
            this.CertificateTemplate2 = new SpecialFeature.CertificateTemplateSpecialFeature(DevelopmentUser, false);
            this.CertificateTemplate3 = new SpecialFeature.CertificateTemplateSpecialFeature(DevelopmentUser, false);
            this.CertificateTemplate4 = new SpecialFeature.CertificateTemplateSpecialFeature(DevelopmentUser, false);
            this.CertificateTemplate5 = new SpecialFeature.CertificateTemplateSpecialFeature(DevelopmentUser, false);

            // Certificates use the unique device ID as their serial by default.
            UniqueDeviceId1 = YesNo.Yes;
            UniqueDeviceId2 = YesNo.Yes;
            UniqueDeviceId3 = YesNo.Yes;
            UniqueDeviceId4 = YesNo.Yes;
            UniqueDeviceId5 = YesNo.Yes;

            // Each certificate slot gets an ECC, a SHA-256 RSA and a SHA-1 RSA signing key object
            // even though only one is used. InitRuntimeTable reads the Handle of whichever object
            // the signature type selects.
            SpecialFeature.KeySpecialFeature cert1EccSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert1EccSigningKey.UseCaseTemplateKey = "ECC_PRIVATE_SIGNING_KEY_TEMPLATE";
            this.Cert1EccSigningKey = cert1EccSigningKey;

            SpecialFeature.KeySpecialFeature cert2EccSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert2EccSigningKey.UseCaseTemplateKey = "ECC_PRIVATE_SIGNING_KEY_TEMPLATE";
            this.Cert2EccSigningKey = cert2EccSigningKey;

            SpecialFeature.KeySpecialFeature cert3EccSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert3EccSigningKey.UseCaseTemplateKey = "ECC_PRIVATE_SIGNING_KEY_TEMPLATE";
            this.Cert3EccSigningKey = cert3EccSigningKey;

            SpecialFeature.KeySpecialFeature cert4EccSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert4EccSigningKey.UseCaseTemplateKey = "ECC_PRIVATE_SIGNING_KEY_TEMPLATE";
            this.Cert4EccSigningKey = cert4EccSigningKey;

            SpecialFeature.KeySpecialFeature cert5EccSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert5EccSigningKey.UseCaseTemplateKey = "ECC_PRIVATE_SIGNING_KEY_TEMPLATE";
            this.Cert5EccSigningKey = cert5EccSigningKey;

            SpecialFeature.KeySpecialFeature cert1Sha256RsaSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert1Sha256RsaSigningKey.UseCaseTemplateKey = "RSA_PRIVATE_KEY_TEMPLATE";
            this.Cert1Sha256RsaSigningKey = cert1Sha256RsaSigningKey;

            SpecialFeature.KeySpecialFeature cert2Sha256RsaSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert2Sha256RsaSigningKey.UseCaseTemplateKey = "RSA_PRIVATE_KEY_TEMPLATE";
            this.Cert2Sha256RsaSigningKey = cert2Sha256RsaSigningKey;

            SpecialFeature.KeySpecialFeature cert3Sha256RsaSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert3Sha256RsaSigningKey.UseCaseTemplateKey = "RSA_PRIVATE_KEY_TEMPLATE";
            this.Cert3Sha256RsaSigningKey = cert3Sha256RsaSigningKey;

            SpecialFeature.KeySpecialFeature cert4Sha256RsaSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert4Sha256RsaSigningKey.UseCaseTemplateKey = "RSA_PRIVATE_KEY_TEMPLATE";
            this.Cert4Sha256RsaSigningKey = cert4Sha256RsaSigningKey;

            SpecialFeature.KeySpecialFeature cert5Sha256RsaSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert5Sha256RsaSigningKey.UseCaseTemplateKey = "RSA_PRIVATE_KEY_TEMPLATE";
            this.Cert5Sha256RsaSigningKey = cert5Sha256RsaSigningKey;

            SpecialFeature.KeySpecialFeature cert1Sha1RsaSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert1Sha1RsaSigningKey.UseCaseTemplateKey = "RSA_PRIVATE_KEY_TEMPLATE";
            this.Cert1Sha1RsaSigningKey = cert1Sha1RsaSigningKey;

            SpecialFeature.KeySpecialFeature cert2Sha1RsaSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert2Sha1RsaSigningKey.UseCaseTemplateKey = "RSA_PRIVATE_KEY_TEMPLATE";
            this.Cert2Sha1RsaSigningKey = cert2Sha1RsaSigningKey;

            SpecialFeature.KeySpecialFeature cert3Sha1RsaSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert3Sha1RsaSigningKey.UseCaseTemplateKey = "RSA_PRIVATE_KEY_TEMPLATE";
            this.Cert3Sha1RsaSigningKey = cert3Sha1RsaSigningKey;

            SpecialFeature.KeySpecialFeature cert4Sha1RsaSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert4Sha1RsaSigningKey.UseCaseTemplateKey = "RSA_PRIVATE_KEY_TEMPLATE";
            this.Cert4Sha1RsaSigningKey = cert4Sha1RsaSigningKey;

            SpecialFeature.KeySpecialFeature cert5Sha1RsaSigningKey = new SpecialFeature.KeySpecialFeature(ProofOfPlayUser, true);
            cert5Sha1RsaSigningKey.UseCaseTemplateKey = "RSA_PRIVATE_KEY_TEMPLATE";
            this.Cert5Sha1RsaSigningKey = cert5Sha1RsaSigningKey;

            // The user certificates are created like the keypair certificate templates, with the
            // development user and false.
            this.UserCertificate1 = new SpecialFeature.CertificateTemplateSpecialFeature(DevelopmentUser, false);
            this.UserCertificate2 = new SpecialFeature.CertificateTemplateSpecialFeature(DevelopmentUser, false);

            #endregion

        }
        #endregion

        #region GetUserKeyHandle

        /// <summary>
        /// Gets the USERKEK handle
        /// </summary>
        /// <returns>Returns the error code</returns>
        public AlgoErrCode GetUserkekHandle()
        {
            // The single catch below turns any HSM exception into one error code, and the method
            // reports success only after the read-back matches.
            try
            {
                // The user key is loaded into the HSM as an extractable AES object. It is then
                // read back and compared, so a mismatch is caught before anything is wrapped with
                // this handle.
                _userkekHandle = _data.ptr.HsmCall.CreateObjectFromBinary("AES_KEY_TEMPLATE_EXTRACTABLE", _secData.UserKey);

                // The read-back compares the HSM copy with _secData.UserKey byte for byte. An
                // empty UserKey matches only an empty read-back.
                byte[] userKekInHsm = _data.ptr.HsmCall.GetDataObject(_userkekHandle);
                if(!(userKekInHsm.SequenceEqual(_secData.UserKey)))
                {
                    // On a mismatch the handle has already been stored in _userkekHandle, but Run
                    // stops on any non-OK result, so no encryption uses it.
                    return AlgoErrCode.ERROR_USERKEK_INVALID;
                }
            }
            catch (Exception e)
            {
                // Both a create failure and a read-back failure land here, under the same error
                // code.
                Logger.Error(" DUT{0}: HsmCall.CreateObjectFromBinary failed with error {1}", _params.DutId, e.Message);
                return AlgoErrCode.ERROR_HSM_INVOKEPROVIDECHIPDATA;
            }

            // On success _userkekHandle is ready for EncryptSymmKeys, GenerateRsaKeypairInHsm and
            // GenerateEccKeypairInHsm.
            return AlgoErrCode.ERROR_OK;
        }
        #endregion

        #region Symmetric Key 

        /// <summary>
        /// Gets and validates the size of an AES key (valid sizes are 128, 192 or 256 bits)
        /// </summary>
        /// <param name="key">Special feature that contains the key object</param>
        /// <param name="keyIndex">Key index</param>
        /// <returns>Returns true if the key is read and the key size is valid.</returns>        
        private bool ReadSymmKey(SpecialFeature.KeySpecialFeature key, uint keyIndex)
        {
            // keyIndex is 0-based and indexes both _symmKeyOrigEnabled and _secData.SymmKeyData.
            // It must be below 3, and SymmKeyData must already be allocated by InitRuntimeTable.
            if (_symmKeyOrigEnabled[keyIndex])
            {
                try
                {
                    // Only enabled original-key slots are read. For a disabled slot, this returns
                    // true without touching SymmKeyData.
                    _secData.SymmKeyData[keyIndex] = _data.ptr.HsmCall.GetDataObject(key.Handle);
                }
                catch (Exception e)
                {
                    // The log shows the 1-based slot number, so keyIndex 0 appears as AES key #1.
                    Logger.Error(" DUT{0}: HsmCall.GetDataObject failed when reading AES key #{1} with exception message {2}", _params.DutId, keyIndex + 1, e.Message);
                    return false;
                }

                // The key must be exactly one of the three AES sizes. A null result counts as
                // invalid.
                if ((_secData.SymmKeyData[keyIndex] == null) ||
                    ((AlgoConst.AES_128_LENGTH != _secData.SymmKeyData[keyIndex].Length) &&
                     (AlgoConst.AES_192_LENGTH != _secData.SymmKeyData[keyIndex].Length) &&
                     (AlgoConst.AES_256_LENGTH != _secData.SymmKeyData[keyIndex].Length)))
                {
                    // Example: a 20-byte object fails here because it matches none of the three
                    // AES lengths. The caller then returns the size error for that slot.
                    return false;
                }

                NxpLPC55S69Helper.WriteDebugLine(DebugBufferLevel, "AesKey #{0} length: {1}", keyIndex + 1, _secData.SymmKeyData[keyIndex].Length);
            }

            // True either when the slot is disabled or when the key was read and has a valid
            // length.
            return true;
        }

        /// <summary>
        /// Reads all symmetric keys (user's input) and checks them for constrains.
        /// </summary>
        /// <returns>Returns the error code</returns>
        public AlgoErrCode ReadSymmKeysProperties()
        {
            // Check that symmetric key slots are not configured multiple times
            if (IsSymmKeySlotMultipleConfigured(0) || IsSymmKeySlotMultipleConfigured(1) || IsSymmKeySlotMultipleConfigured(2))
            {
                // The conflict check runs before any HSM read, so a slot with two or more sources
                // fails without reading any key.
                return AlgoErrCode.ERROR_SYMMKEY_MULTIPLECONFIG;
            }

            // Set the sym keys source
            for (int i = 0; i < 3; i++)
            {
                // Each slot is reset to NotConfigured, so any slot with no flag set is skipped by
                // derivation and encryption.
                _secData.SymmKeySrc[i] = SymmKeySource.NotConfigured;

                // The three checks run in order, so a later source would overwrite an earlier one.
                // The conflict check above has already rejected any slot with more than one flag.
                if (_symmKeyOrigEnabled[i])
                {
                    _secData.SymmKeySrc[i] = SymmKeySource.ProvidedByUser;
                }

                // A derived slot gets no SymmKeyData here. SymmKeyDerivation fills it later.
                if (_symmKey38BEnabled[i])
                {
                    _secData.SymmKeySrc[i] = SymmKeySource.KdfNistSp80038B;
                }

                if (_symmKey108Enabled[i])
                {
                    _secData.SymmKeySrc[i] = SymmKeySource.KdfNistSp800108;
                }
            }

            // Check invalid size for AES key 1
            if (!ReadSymmKey(this.AesKey1, 0))
            {
                // Each slot maps to its own error code: index 0 gives KEY1, index 1 gives KEY2 and
                // index 2 gives KEY3. The checks stop at the first slot that fails.
                return AlgoErrCode.ERROR_INVALID_SYMM_KEY1_SIZE;
            }
                
            // Check invalid size for AES key 2
            if (!ReadSymmKey(this.AesKey2, 1))
            {
                return AlgoErrCode.ERROR_INVALID_SYMM_KEY2_SIZE;
            }

            // Check invalid size for AES key 3
            if (!ReadSymmKey(this.AesKey3, 2))
            {
                return AlgoErrCode.ERROR_INVALID_SYMM_KEY3_SIZE;
            }

            // Check invalid size for Key Derivation Key NIST SP800-38B
            if (SymmKey1Nist38BEnabled || SymmKey2Nist38BEnabled || SymmKey3Nist38BEnabled)
            {
                // Read the Key Derivation Key NIST SP800-38B
                try
                {
                    // The key is read only when at least one slot uses SP800-38B, so an unset key
                    // object is never read otherwise.
                    _kdk38B = _data.ptr.HsmCall.GetDataObject(Kdk38B.Handle);
                }
                catch (Exception e)
                {
                    Logger.Error(" DUT{0}: HsmCall.GetDataObject failed when reading KDK38B with exception message {1}", _params.DutId, e.Message);
                    return AlgoErrCode.ERROR_HSM_GETDATAOBJECT;
                }

                // Any of the three AES lengths is accepted for the SP800-38B key. The SP800-108
                // key below must be exactly AES_128_LENGTH.
                if ((_kdk38B == null) ||
                    ((AlgoConst.AES_128_LENGTH != _kdk38B.Length) &&
                     (AlgoConst.AES_192_LENGTH != _kdk38B.Length) &&
                     (AlgoConst.AES_256_LENGTH != _kdk38B.Length)))
                {
                    // A null or wrongly sized SP800-38B key returns the same code as an invalid
                    // SP800-108 key.
                    return AlgoErrCode.ERROR_INVALID_KDK_SIZE;
                }

                NxpLPC55S69Helper.WriteDebugLine(DebugBufferLevel, "Kdk38B length: {0}", _kdk38B.Length);
            }

            // Check invalid size for Key Derivation Key  NIST SP800-108
            if (SymmKey1Nist108Enabled || SymmKey2Nist108Enabled || SymmKey3Nist108Enabled)
            {
                // Read the Key Derivation Key NIST SP800-108
                try
                {
                    // For SP800-108 the raw key bytes are read out and passed on. SP800-38B is
                    // given only the HSM handle.
                    _kdk108 = _data.ptr.HsmCall.GetDataObject(Kdk108.Handle);
                }
                catch (Exception e)
                {
                    Logger.Error(" DUT{0}: HsmCall.GetDataObject failed when reading KDK108 with exception message {1}", _params.DutId, e.Message);
                    return AlgoErrCode.ERROR_HSM_GETDATAOBJECT;
                }

                // Example: a 32-byte AES-256 key fails here, although the same key would pass as
                // an SP800-38B key.
                if ((_kdk108 == null) || (AlgoConst.AES_128_LENGTH != _kdk108.Length))
                {
                    return AlgoErrCode.ERROR_INVALID_KDK_SIZE;
                }

                NxpLPC55S69Helper.WriteDebugLine(DebugBufferLevel, "Kdk108 length: {0}", _kdk108.Length);
            }

            // On success SymmKeySrc holds a source for every slot, user-key slots hold checked key
            // bytes, and any derivation key that is needed has been read and checked.
            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Derives the symmetric keys
        /// </summary>
        /// <returns>Returns the error code</returns>
        public AlgoErrCode SymmKeyDerivation()
        {
            // This step depends on ReadSymmKeysProperties having set SymmKeySrc and, for
            // SP800-108, having read and checked _kdk108. Skipping that step would leave the
            // source array and the key bytes unset.
            AlgoErrCode algoErrCode = AlgoErrCode.ERROR_OK;

            // Perform key derivation for each symmetric key:
            // Is key sourced by NIST SP800-38B ?  If so, perform key derivation
            // Is key sourced by NIST SP800-108 ?  If so, perform key derivation
            for (byte keyIndex = 0; keyIndex < AlgoConst.NUMBER_OF_SYMM_KEYS; keyIndex++)
            {
                // Slots with any other source leave diversifiedKey unused and keep the data read
                // earlier. algoErrCode stays ERROR_OK for them, because any earlier failure has
                // already returned.
                byte[] diversifiedKey = null;

                // NotConfigured and ProvidedByUser slots match no case here, so their SymmKeyData
                // stays as it was.
                switch(_secData.SymmKeySrc[keyIndex])
                {
                    //  Check if the key is sourced by KDF with NIST SP800-38B
                    case SymmKeySource.KdfNistSp80038B:
                        // With the prefix source set to KeyIndex, the configured prefix is
                        // replaced by one byte holding the 1-based slot number: 0x01, 0x02 or
                        // 0x03.
                        byte[] prefix = Kdf38BPrefix;

                        // If user wants to ProvisionKeyIndex use it to set the prefix
                        if (Kdf38BPrefixSrc == KdfPrefixSrc.KeyIndex)
                        {
                            // Kdf38BPrefix itself is never changed. A new one-byte array is made
                            // for each slot, so slot index 2 gets the prefix {0x03}.
                            prefix = new byte[1] { (byte)(keyIndex + 1) };
                        }

                        // The derivation key is given as an HSM handle, and the device's
                        // UniqueDeviceId is passed in as well. The result is stored below before
                        // algoErrCode is checked, so a failed slot may leave its output in
                        // SymmKeyData.
                        algoErrCode = NxpLpc55S6xHelper.KdfNistSp80038B(_data, Kdk38B.Handle, prefix,
                                                                        _data.UniqueDeviceId, Kdf38BPostfix, out diversifiedKey);

                        NxpLPC55S69Helper.WriteDebugLine(DebugBufferLevel, "diversifiedKey KdfNistSp80038B by HSM length: {0}", diversifiedKey?.Length);
                        // Save the diversified key
                        _secData.SymmKeyData[keyIndex] = diversifiedKey;

                        break;

                    //  Check if the key is sourced by KDF with with NIST SP800-108
                    case SymmKeySource.KdfNistSp800108:
                        // This call passes the raw _kdk108 bytes, the DUT id and the 1-based slot
                        // number as a byte. Slot index 0 therefore derives with key index 1.
                        algoErrCode = NxpLpc55S6xHelper.KdfNistSp800108(_data, _params.DutId, _kdk108,
                                                                        Kdf108Label, _data.UniqueDeviceId, (byte)(keyIndex + 1), out diversifiedKey);

                        NxpLPC55S69Helper.WriteDebugLine(DebugBufferLevel, "diversifiedKey KdfNistSp800108 by HSM length: {0}", diversifiedKey?.Length);
                        // Save the diversified key
                        _secData.SymmKeyData[keyIndex] = diversifiedKey;

                        break;
                }

                // The first failing slot stops the loop, and later slots are not derived.
                if (AlgoErrCode.ERROR_OK != algoErrCode)
                {
                    return algoErrCode;
                }
            }

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Returns the runtime key type according to the symmetric key source and size.
        /// </summary>
        /// <param name="keyIndex">Index of the key</param>
        /// <returns>Returns the runtime key type</returns>
        private LookupEntryType GetSymmKeyType(byte keyIndex)
        {
            // Builds the type byte for a symmetric key entry from its source and, for user keys,
            // its length. Example: a 24-byte user key gives Aes192ProvidedByUser, while every
            // derived key gives an AES-128 type.
            switch (_secData.SymmKeySrc[keyIndex])
            {
                // For user keys the type follows the length of the plain key bytes read by
                // ReadSymmKey, not the length of the wrapped data.
                case SymmKeySource.ProvidedByUser:
                    {
                        // A user key of any other size falls through to RfuFF. ReadSymmKey has
                        // already rejected such sizes.
                        int symmKeySize = _secData.SymmKeyData[keyIndex].Length;

                        if (AlgoConst.AES_128_LENGTH == symmKeySize) return LookupEntryType.Aes128ProvidedByUser;
                        if (AlgoConst.AES_192_LENGTH == symmKeySize) return LookupEntryType.Aes192ProvidedByUser;
                        if (AlgoConst.AES_256_LENGTH == symmKeySize) return LookupEntryType.Aes256ProvidedByUser;
                    }
                    break;

                case SymmKeySource.KdfNistSp80038B:
                    return LookupEntryType.Aes128NistSp80038B;

                case SymmKeySource.KdfNistSp800108:
                    return LookupEntryType.Aes128NistSp800108;

                // NotConfigured and any other source give RfuFF. EncryptSymmKeys skips
                // NotConfigured slots, so that case never reaches the table.
                default:
                    return LookupEntryType.RfuFF;
            }

            // This line is reached only when a user key length matched none of the three checks
            // above.
            return LookupEntryType.RfuFF;
        }

        /// <summary>
        /// Encrypt the symmetric keys(original key or diversified key) to be stored in runtime table. 
        /// </summary>
        /// <returns>Returns the error code</returns>
        public AlgoErrCode EncryptSymmKeys()
        {
            // Slots are taken in order 0..2, so symmetric entries are the first in the list and
            // appear in slot order, each with its 1-based index.
            for (byte symmKeyIndex = 0; symmKeyIndex < AlgoConst.NUMBER_OF_SYMM_KEYS; symmKeyIndex++)
            {
                // Every configured slot must have non-null SymmKeyData by this point, either from
                // ReadSymmKey or from derivation.
                if (SymmKeySource.NotConfigured == _secData.SymmKeySrc[symmKeyIndex])
                    continue;

                NxpLPC55S69Helper.WriteDebugLine(DebugBufferLevel, "Symm key to be encrypted length: {0}", _secData.SymmKeyData[symmKeyIndex].Length);

                // Encrypt key with USERKEK
                byte[] encrSymmKey;
                // Only the wrapped bytes go into the table. The plain or derived key stays in
                // _secData.SymmKeyData.
                AlgoErrCode algoErrCode = NxpLpc55S6xHelper.EncryptKeyForRuntimeTable(_data, _params.DutId, _userkekHandle, _secData.SymmKeyData[symmKeyIndex], out encrSymmKey);
                if (AlgoErrCode.ERROR_OK != algoErrCode)
                {
                    Logger.Error(" DUT{0}: Symmetric key #{1} encryption failed with error {2}", _params.DutId, symmKeyIndex + 1, algoErrCode);
                    return algoErrCode;
                }

                NxpLPC55S69Helper.WriteDebugBuffer("Encrypted Symm Key: ", encrSymmKey, (ushort)encrSymmKey.Length, 0, DebugBufferLevel);

                // Create the runtime table entry
                var lt = new LookupTableEntry();
                // The length is stored as a ushort and written as 2 bytes in the lookup record, so
                // wrapped data over 65535 bytes would be truncated.
                lt.Length = (ushort)encrSymmKey.Length;
                lt.Index = (byte)(symmKeyIndex + 1);
                // The type is chosen from the plain key length. An AES-256 user key is therefore
                // tagged Aes256ProvidedByUser, whatever length the wrapped form has.
                lt.Type = (byte)GetSymmKeyType(symmKeyIndex);
                lt.Data = encrSymmKey;
                // The address is taken before the entry is added, which matches how
                // GetLookupEntryAddr counts only entries already in the list.
                lt.Addr = GetLookupEntryAddr() - lt.Length;

                // Add lookup table entry in lookup table
                _secData.RuntimeTableList.Add(lt);
            }

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Provision symmetric keys in Runtime Table.
        /// </summary>
        /// <returns>Returns the error code</returns>
        public AlgoErrCode ProvisionSymmetricKeys()
        {
            // With SymmetricKeysEnabled false this returns ERROR_OK and adds no entries. Otherwise
            // the three steps must run in this order: read and check, derive, then wrap and
            // append.
            AlgoErrCode algoErrCode = AlgoErrCode.ERROR_OK;
            if (SymmetricKeysEnabled)
            {
                // Read & verify symmetric keys compliance
                algoErrCode = ReadSymmKeysProperties();
                if (AlgoErrCode.ERROR_OK != algoErrCode)
                {
                    Logger.Error(" DUT{0}: Reading symmetric keys properties failed with error {1}.", _params.DutId, algoErrCode);
                    return algoErrCode;
                }

                // Derive the symmetric keys 
                algoErrCode = SymmKeyDerivation();
                if (AlgoErrCode.ERROR_OK != algoErrCode)
                {
                    Logger.Error(" DUT{0}: Symmetric keys derivation failed with error {1}.", _params.DutId, algoErrCode);
                    return algoErrCode;
                }

                // Encrypt the symmetric keys
                algoErrCode = EncryptSymmKeys();
                if (AlgoErrCode.ERROR_OK != algoErrCode)
                {
                    Logger.Error(" DUT{0}: Symmetric keys encryption failed with error {1}.", _params.DutId, algoErrCode);
                    return algoErrCode;
                }
            }

            return algoErrCode;
        }
        
        #endregion

        #region Asymetric keypair pair and certificates
             
        /// <summary>
        /// Returns the keypair type for the runtime table.
        /// </summary>
        /// <param name="keyIndex">Index of the key</param>
        /// <param name="isPrivate">Flag indicating if the key type is private</param>
        /// <returns>Returns the keypair type</returns>
        private LookupEntryType GetKeypairType(byte keyIndex, bool isPrivate)
        {
            // Maps each supported keypair type to its private or public entry type. An unknown
            // type gives RfuFF rather than an error.
            LookupEntryType type;

            switch (_secData.KeypairType[keyIndex])
            {
                case KeypairType.EccP192:
                    type = isPrivate ? LookupEntryType.PrivateEccNistP192 : LookupEntryType.PublicEccNistP192;
                    break;

                case KeypairType.EccP224:
                    type = isPrivate ? LookupEntryType.PrivateEccNistP224 : LookupEntryType.PublicEccNistP224;
                    break;

                case KeypairType.EccP256:
                    type = isPrivate ? LookupEntryType.PrivateEccNistP256 : LookupEntryType.PublicEccNistP256;
                    break;

                case KeypairType.EccP384:
                    type = isPrivate ? LookupEntryType.PrivateEccNistP384 : LookupEntryType.PublicEccNistP384;
                    break;

                case KeypairType.EccP521:
                    type = isPrivate ? LookupEntryType.PrivateEccNistP521 : LookupEntryType.PublicEccNistP521;
                    break;

                case KeypairType.EccBrainpool256:
                    type = isPrivate ? LookupEntryType.PrivateEccBrainpool256 : LookupEntryType.PublicEccBrainpool256;
                    break;

                case KeypairType.EccBrainpool384:
                    type = isPrivate ? LookupEntryType.PrivateEccBrainpool384 : LookupEntryType.PublicEccBrainpool384;
                    break;

                case KeypairType.EccBrainpool512:
                    type = isPrivate ? LookupEntryType.PrivateEccBrainpool512 : LookupEntryType.PublicEccBrainpool512;
                    break;

                case KeypairType.EccSecp192k1:
                    type = isPrivate ? LookupEntryType.PrivateEccSecp192k1 : LookupEntryType.PublicEccSecp192k1;
                    break;

                case KeypairType.EccSecp224k1:
                    type = isPrivate ? LookupEntryType.PrivateEccSecp224k1 : LookupEntryType.PublicEccSecp224k1;
                    break;

                case KeypairType.EccSecp256k1:
                    type = isPrivate ? LookupEntryType.PrivateEccSecp256k1 : LookupEntryType.PublicEccSecp256k1;
                    break;

                case KeypairType.Rsa512:
                    type = isPrivate ? LookupEntryType.PrivateRsa512 : LookupEntryType.PublicRsa512;
                    break;

                case KeypairType.Rsa1024:
                    type = isPrivate ? LookupEntryType.PrivateRsa1024 : LookupEntryType.PublicRsa1024;
                    break;

                case KeypairType.Rsa1152:
                    type = isPrivate ? LookupEntryType.PrivateRsa1152 : LookupEntryType.PublicRsa1152;
                    break;

                case KeypairType.Rsa2048:
                    type = isPrivate ? LookupEntryType.PrivateRsa2048 : LookupEntryType.PublicRsa2048;
                    break;

                case KeypairType.Rsa3072:
                    type = isPrivate ? LookupEntryType.PrivateRsa3072 : LookupEntryType.PublicRsa3072;
                    break;

                case KeypairType.Rsa4096:
                    type = isPrivate ? LookupEntryType.PrivateRsa4096 : LookupEntryType.PublicRsa4096;
                    break;
                
                // This case is not reached from ProvisionKeypairs, which rejects unknown types
                // before generating anything.
                default:
                    type = LookupEntryType.RfuFF;
                    break;
            }

            return type;
        }

        /// <summary>
        /// Retrieves HSM specific templates (PKCS#11 specific objects) for the given ECC key pair type.
        /// </summary>
        /// <param name="keyPairIndex">Index of the ECC key pair the templates refer to</param>
        /// <param name="publicTemplate">Template for the public key of the ECC key pair type given</param>
        /// <param name="privateTemplate">Template for the private key of the ECC key pair type given</param>
        /// <returns>Returns the error code</returns>
        private AlgoErrCode GetKeypairTemplates(int keyPairIndex, out string publicTemplate, out string privateTemplate)
        {
            // Only ECC types are covered here. An RSA type falls to the default case and returns
            // ERROR_KEYPAIR_GET_TEMPLATE, so the RSA path uses GetRsaPublicTemplate instead.
            AlgoErrCode algoErrCode = AlgoErrCode.ERROR_OK;

            // Both outputs start as empty strings, so they are assigned on every path, including
            // the error path.
            publicTemplate = privateTemplate = "";

            switch (_secData.KeypairType[keyPairIndex])
            {
                case KeypairType.EccP192:
                    publicTemplate = "ECDSA_PUBLIC_KEY_192_TEMPLATE";
                    privateTemplate = "ECDSA_PRIVATE_KEY_192_TEMPLATE";
                    break;

                case KeypairType.EccP224:
                    publicTemplate = "ECDSA_PUBLIC_KEY_224_TEMPLATE";
                    privateTemplate = "ECDSA_PRIVATE_KEY_224_TEMPLATE";
                    break;

                case KeypairType.EccP256:
                    publicTemplate = "ECDSA_PUBLIC_KEY_256_TEMPLATE";
                    privateTemplate = "ECDSA_PRIVATE_KEY_256_TEMPLATE";
                    break;

                case KeypairType.EccP384:
                    publicTemplate = "ECDSA_PUBLIC_KEY_384_TEMPLATE";
                    privateTemplate = "ECDSA_PRIVATE_KEY_384_TEMPLATE";
                    break;

                case KeypairType.EccP521:
                    publicTemplate = "ECDSA_PUBLIC_KEY_521_TEMPLATE";
                    privateTemplate = "ECDSA_PRIVATE_KEY_521_TEMPLATE";
                    break;

                case KeypairType.EccBrainpool256:
                    publicTemplate = "ECDSA_PUBLIC_KEY_BRAINPOOL_P256_R1_TEMPLATE";
                    privateTemplate = "ECDSA_PRIVATE_KEY_BRAINPOOL_P256_R1_TEMPLATE";
                    break;

                case KeypairType.EccBrainpool384:
                    publicTemplate = "ECDSA_PUBLIC_KEY_BRAINPOOL_P384_R1_TEMPLATE";
                    privateTemplate = "ECDSA_PRIVATE_KEY_BRAINPOOL_P384_R1_TEMPLATE";
                    break;

                case KeypairType.EccBrainpool512:
                    publicTemplate = "ECDSA_PUBLIC_KEY_BRAINPOOL_P512_R1_TEMPLATE";
                    privateTemplate = "ECDSA_PRIVATE_KEY_BRAINPOOL_P512_R1_TEMPLATE";
                    break;

                case KeypairType.EccSecp192k1:
                    publicTemplate = "ECDSA_PUBLIC_KEY_SEC_P192_K1_TEMPLATE";
                    privateTemplate = "ECDSA_PRIVATE_KEY_SEC_P192_K1_TEMPLATE";
                    break;

                case KeypairType.EccSecp224k1:
                    publicTemplate = "ECDSA_PUBLIC_KEY_SEC_P224_K1_TEMPLATE";
                    privateTemplate = "ECDSA_PRIVATE_KEY_SEC_P224_K1_TEMPLATE";
                    break;

                case KeypairType.EccSecp256k1:
                    publicTemplate = "ECDSA_PUBLIC_KEY_SEC_P256_K1_TEMPLATE";
                    privateTemplate = "ECDSA_PRIVATE_KEY_SEC_P256_K1_TEMPLATE";
                    break;

                default:
                    algoErrCode = AlgoErrCode.ERROR_KEYPAIR_GET_TEMPLATE;
                    break;
            }

            return algoErrCode;
        }

        /// <summary>
        /// Retrieves the HSM specific public key template (PKCS#11 specific object) for the given RSA key pair type.
        /// </summary>
        /// <param name="type">Indicates what type of RSA key pair the template refers to</param>
        /// <param name="publicTemplate">Template for the public key of the RSA key pair type given</param>
        /// <returns>Returns the error code</returns>
        private AlgoErrCode GetRsaPublicTemplate(KeypairType type, out string publicTemplate)
        {
            // Only the public template depends on the modulus size. The private template name is
            // the same for every RSA size.
            switch (type)
            {
                case KeypairType.Rsa512:
                    publicTemplate = "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_512";
                    break;
                case KeypairType.Rsa1024:
                    publicTemplate = "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_1024";
                    break;
                case KeypairType.Rsa1152:
                    publicTemplate = "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_1152";
                    break;
                case KeypairType.Rsa2048:
                    publicTemplate = "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_2048";
                    break;
                case KeypairType.Rsa3072:
                    publicTemplate = "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_3072";
                    break;
                case KeypairType.Rsa4096:
                    publicTemplate = "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_4096";
                    break;
                default:
                    publicTemplate = "";
                    return AlgoErrCode.ERROR_KEYPAIR_GET_TEMPLATE;
            }

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Generates an RSA key pair inside HSM 
        /// </summary>
        /// <param name="dutId">DutID for debug purposes</param>        
        /// <param name="keyPairIndex">Index of the key pair to be generated in HSM</param> 
        /// <returns>Returns the error code</returns>
        public AlgoErrCode GenerateRsaKeypairInHsm(int dutId, int keyPairIndex)
        {
            // lookupIndex is the 1-based keypair number used in logs and as the entry index, so
            // keyPairIndex 0 produces entries with index 1.
            int lookupIndex = keyPairIndex + 1;

            // Get the public and private RSA templates for the HSM corresponding to the keyPairType
            string publicTemplate;
            // An unsupported type fails before the HSM is called, so nothing is generated for it.
            AlgoErrCode algoErrCode = GetRsaPublicTemplate(_secData.KeypairType[keyPairIndex], out publicTemplate);
            if (AlgoErrCode.ERROR_OK != algoErrCode)
            {
                Logger.Error(" DUT{0}: Unimplemented RSA type {1}.", _params.DutId, _secData.KeypairType[keyPairIndex]);
                return algoErrCode;
            }

            // Invoke HSM to generate the RSA key pair in HSM
            string[] handles;
            try
            {
                // Handle 0 is the public key and handle 1 is the private key. The code below
                // relies on that order.
                handles = _data.ptr.HsmCall.GenerateKeyPair("CKM_RSA_PKCS_KEY_PAIR_GEN", publicTemplate, "RSA_GENERATE_PRIVATE_KEY_TEMPLATE");
            }
            catch(Exception e)
            {
                Logger.Error(" DUT{0}: Generating RSA keypair in HSM failed with exception message {1}", _params.DutId, e.Message);
                return AlgoErrCode.ERROR_HSM_GENERATEKEYPAIR;
            }

            // These debug lines read handles[0] and handles[1], so they rely on GenerateKeyPair
            // returning at least two handles.
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.All, " DUT{0} GenerateRsaKeypairInHsm:  Public Key#{1} - handle: {2} ", _params.DutId, lookupIndex, handles[0]);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.All, " DUT{0} GenerateRsaKeypairInHsm:  Private Key#{1} - handle: {2} ", _params.DutId, lookupIndex, handles[1]);

            // Read the HSM generated keypair with handles
            byte[] publicRsaKeyDer = null;
            byte[] privateRsaKeyDer = null;
            byte[] privateRsaKey = null;
            try
            {
                // Both DER objects are read before the private key is decoded. The public DER goes
                // into the table unchanged, and the private DER is wrapped below.
                publicRsaKeyDer = _data.ptr.HsmCall.GetDataObject(handles[0]); // PC 
                privateRsaKeyDer = _data.ptr.HsmCall.GetDataObject(handles[1]); // PC 
                // The private key DER is decoded outside the HSM. The result is an XML-serialized
                // object[] whose element 0 is the modulus and element 1 is the public exponent.
                privateRsaKey = _data.ptr.InvokeProvideChipData(_params.DutId, "decode-asymmetric-key", "rsa-private", privateRsaKeyDer); // TPS
            }
            catch(Exception e)
            {
                Logger.Error(" DUT{0}: Reading and decoding RSA keypair failed with exception message {1}", _params.DutId, e.Message);
                return AlgoErrCode.ERROR_HSM_GETDATAOBJECT;
            }

            // Check if read operations went ok
            if ((null == publicRsaKeyDer) || (null == privateRsaKeyDer) || (null == privateRsaKey))
            {
                // If any of the three reads returns null, the method fails with one code before
                // anything is stored in _secData.
                return AlgoErrCode.ERROR_KEYPAIR_NULL;
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugBufferLevel, " DUT{0} GenerateRsaKeypairInHsm:  Private Key#{1} Der - Length: {2} ", _params.DutId, lookupIndex, privateRsaKeyDer?.Length);
            NxpLPC55S69Helper.WriteDebugLine(DebugBufferLevel, " DUT{0} GenerateRsaKeypairInHsm:  Public Key#{1} Der - Length: {2} ", _params.DutId, lookupIndex, publicRsaKeyDer?.Length);

            NxpLPC55S69Helper.WriteDebugBuffer(String.Format(" DUT{0} publicRsaKeyDer #{1}:  ", _params.DutId, lookupIndex), publicRsaKeyDer, DebugBufferLevel);
            NxpLPC55S69Helper.WriteDebugLine(DebugBufferLevel, " DUT{0} privateRsaKey #{1} - Length: {2} ", _params.DutId, lookupIndex, privateRsaKey.Length);

            // The privateRsaKey is a serialized object with Modulus and Exponent. Deserialization may be necessary for computing the public RSA key
            byte[] rsaModulus = null;
            byte[] rsaPublicExponent = null;
            // If the deserialized object is not an object[], both components stay null, and the
            // check below fails with ERROR_INVALID_RSA_COMPONENT_SIZE.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(object[]));
            using (System.IO.MemoryStream mem = new System.IO.MemoryStream(privateRsaKey))
            {
                var serializedObjects = serializer.Deserialize(mem) as object[];
                if (serializedObjects != null)
                {
                    rsaModulus = (byte[])serializedObjects[0];
                    rsaPublicExponent = (byte[])serializedObjects[1];

                    NxpLPC55S69Helper.WriteDebugBuffer(String.Format(" DUT{0} Modulus #{1}: ", _params.DutId, lookupIndex), rsaModulus, DebugBufferLevel);
                    NxpLPC55S69Helper.WriteDebugBuffer(String.Format(" DUT{0} PublicExponent #{1}: ", _params.DutId, lookupIndex), rsaPublicExponent, DebugBufferLevel);
                }
            }
            if ((null == rsaModulus) || (null == rsaPublicExponent))
            {
                Logger.Error(" DUT{0}: RSA Modulus/PublicExponent #{1} couldn't be retrieved from HSM generated privateRsaKey.", _params.DutId, lookupIndex);
                return AlgoErrCode.ERROR_INVALID_RSA_COMPONENT_SIZE;
            }

            // This local holds the expected size of whichever component is being checked: first
            // the modulus, then the exponent.
            int publicExponentByteSize;
            // Check RSA modulus size
            publicExponentByteSize = NxpLpc55S6xHelper.RsaComponentSize(_secData.KeypairType[keyPairIndex], RsaComponent.PublicModulus);
            // AdjustKeyComponentSize takes the component by ref and may resize it to the size
            // expected for this RSA type. A false result rejects the keypair.
            if (!NxpLpc55S6xHelper.AdjustKeyComponentSize(ref rsaModulus, publicExponentByteSize))
            {
                // The log shows the length and bytes of the component as left by
                // AdjustKeyComponentSize, next to the expected size.
                Logger.Error(" DUT{0}: HSM generation of RSA keypair #{1} failed. Modulus Size={2} bytes instead of {3} bytes. Modulus={4}", _params.DutId, lookupIndex, rsaModulus?.Length, publicExponentByteSize, NxpLPC55S69Helper.ConvertByteToString(rsaModulus));
                return AlgoErrCode.ERROR_INVALID_PUBKEY_SIZE;
            }
            // Check RSA public exponent size
            publicExponentByteSize = NxpLpc55S6xHelper.RsaComponentSize(_secData.KeypairType[keyPairIndex], RsaComponent.PublicExponent);
            if (!NxpLpc55S6xHelper.AdjustKeyComponentSize(ref rsaPublicExponent, publicExponentByteSize))
            {
                Logger.Error(" DUT{0}: HSM generation of RSA keypair #{1} failed. PublicExponent Size={2} bytes instead of {3} bytes. PublicExponent={4}", _params.DutId, lookupIndex, rsaPublicExponent?.Length, publicExponentByteSize, NxpLPC55S69Helper.ConvertByteToString(rsaPublicExponent));
                return AlgoErrCode.ERROR_INVALID_PUBKEY_SIZE;
            }

            // Save the generated public key in secData that will be used to validate the public key from certificate
            _secData.KeypairPublic[keyPairIndex] = new byte[rsaModulus.Length];
            // KeypairPublic and KeypairRsaPublicModulus each get their own copy of the adjusted
            // modulus. UpdateCertificate is given KeypairPublic, and VerifyCertPubKey compares the
            // certificate against the modulus and exponent copies.
            Array.Copy(rsaModulus, _secData.KeypairPublic[keyPairIndex], rsaModulus.Length);

            _secData.KeypairRsaPublicModulus[keyPairIndex] = new byte[rsaModulus.Length];
            Array.Copy(rsaModulus, _secData.KeypairRsaPublicModulus[keyPairIndex], rsaModulus.Length);

            _secData.KeypairRsaPublicExponent[keyPairIndex] = new byte[rsaPublicExponent.Length];
            Array.Copy(rsaPublicExponent, _secData.KeypairRsaPublicExponent[keyPairIndex], rsaPublicExponent.Length);

            //  Encrypt and save the wrapped key
            byte[] encrKeyPairPrivKey;
            // The private key DER, not the decoded form, is wrapped with the user key and stored
            // in the table.
            AlgoErrCode algoErr = NxpLpc55S6xHelper.EncryptKeyForRuntimeTable(_data, _params.DutId, _userkekHandle, privateRsaKeyDer, out encrKeyPairPrivKey);
            // A wrapping failure returns after the public components have been stored but before
            // any entry for this keypair is added.
            if (AlgoErrCode.ERROR_OK != algoErr)
            {
                Logger.Error(" DUT{0}: RSA private key #{1} encryption failed with error {2}", _params.DutId, lookupIndex, algoErr);
                return algoErr;
            }

            NxpLPC55S69Helper.WriteDebugBuffer(String.Format(" DUT{0} Wrapped RSA private key #{1}: ", _params.DutId, lookupIndex), encrKeyPairPrivKey, DebugBufferLevel);

            // The private key entry is added before the public one. Both share the same index, and
            // each takes its address from the list as it stands at that moment.
            LookupTableEntry lt;

            // Setup RSA private key lookup table entry
            lt = new LookupTableEntry();
            lt.Length = (ushort)encrKeyPairPrivKey.Length;
            lt.Index = (byte)lookupIndex;
            lt.Type = (byte)GetKeypairType((byte)keyPairIndex, true);
            lt.Data = encrKeyPairPrivKey;
            lt.Addr = GetLookupEntryAddr() - lt.Length;

            // Add private key lookup table entry in lookup table
            _secData.RuntimeTableList.Add(lt);

            // Setup RSA pub key lookup table entry
            lt = new LookupTableEntry();
            // The public entry stores the HSM's public DER unwrapped, so its entry length is the
            // DER length.
            lt.Length = (ushort)publicRsaKeyDer.Length;
            lt.Index = (byte)lookupIndex;
            lt.Type = (byte)GetKeypairType((byte)keyPairIndex, false);
            lt.Data = publicRsaKeyDer;
            lt.Addr = GetLookupEntryAddr() - lt.Length;

            // Add public key  lookup table entry in lookup table
            _secData.RuntimeTableList.Add(lt);

            // algoErrCode still holds the OK result of the template lookup at this point. Wrapping
            // errors used a separate variable and have already returned.
            return algoErrCode;
        }

        /// <summary>
        /// Generates an ECC key pair Puk and Prk inside HSM 
        /// </summary>
        /// <param name="dutId">DutID for debug purposes</param>        
        /// <param name="keyPairIndex">Index of the key pair to be generated in HSM</param> 
        /// <returns>Returns the error code</returns>
        public AlgoErrCode GenerateEccKeypairInHsm(int dutId, int keyPairIndex)
        {
            // The steps mirror the RSA path: templates, generation, reading and checking the
            // public key, reading and wrapping the private key, then a private entry followed by a
            // public entry.
            int lookupIndex = keyPairIndex + 1;

            // Get the public and private templates for the HSM corresponding to the keyPairType
            string publicTemplate, privateTemplate;
            // The key type gives both templates. A non-ECC type returns ERROR_KEYPAIR_GET_TEMPLATE
            // before the HSM is called.
            AlgoErrCode algoErrCode = GetKeypairTemplates(keyPairIndex, out publicTemplate, out privateTemplate);
            if (AlgoErrCode.ERROR_OK != algoErrCode)
            {
                Logger.Error(" DUT{0}: Unimplemented ECC keypair type {1}.", _params.DutId, _secData.KeypairType[keyPairIndex]);
                return algoErrCode;
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.All, " DUT{0}GetKeypairTemplates:  publicTemplate={1} privateTemplate={2} ", _params.DutId, publicTemplate, privateTemplate);

            // Invoke HSM to generate the ECC key pair in HSM
            string[] handles;
            try
            {
                // The mechanism is fixed, and the curve is chosen only by the two templates.
                handles = _data.ptr.HsmCall.GenerateKeyPair("CKM_ECDSA_KEY_PAIR_GEN", publicTemplate, privateTemplate);
            }
            catch (Exception e)
            {
                Logger.Error(" DUT{0}: Generating ECC keypair in HSM failed with exception message {1}", _params.DutId, e.Message);
                return AlgoErrCode.ERROR_HSM_GENERATEKEYPAIR;
            }
            
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.All, " DUT{0} GenerateEccKeypairInHsm:  Public  Key#{1} - handle: {2} ", _params.DutId, lookupIndex, handles[0]);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.All, " DUT{0} GenerateEccKeypairInHsm:  Private Key#{1} - handle: {2} ", _params.DutId, lookupIndex, handles[1]);

            // Read the HSM generated keypair with handles
            byte[] pubKeyPairInHsmByteArray;
            try
            {
                // The DER read here becomes the public table entry. The decoded form is stored
                // separately for the certificate and its check.
                pubKeyPairInHsmByteArray = _data.ptr.HsmCall.GetDataObject(handles[0]);
                // KeypairPublic gets the decoded public point. The table, however, stores the DER
                // read from the HSM.
                _secData.KeypairPublic[keyPairIndex] = _data.ptr.InvokeProvideChipData(_params.DutId, "decode-asymmetric-key", "ec-public", pubKeyPairInHsmByteArray);
            }
            catch (Exception e)
            {
                Logger.Error(" DUT{0}: HsmCall.GetDataObject failed when reading ECC keypair public key with exception message {1}", _params.DutId, e.Message);
                return AlgoErrCode.ERROR_HSM_GETDATAOBJECT;
            }

            // Check if the pubKeypairInHsmByteArray and the public key have been read successfully
            if ((null == pubKeyPairInHsmByteArray) || (null == _secData.KeypairPublic[keyPairIndex]))
            {
                // Both the DER and the decoded point must be present. Either one missing fails
                // with one code before the private key is read.
                return AlgoErrCode.ERROR_KEYPAIR_PUBLIC_NULL;
            }

            // Check if the read public key is valid(i.e.: compliant with the key type)
            if (_secData.KeypairPublic[keyPairIndex].Length != NxpLpc55S6xHelper.PublicKeySize(_secData.KeypairType[keyPairIndex]))
            {
                // Example: if the decoded point length differs from PublicKeySize for the
                // configured type, generation is rejected here and no entry is added.
                return AlgoErrCode.ERROR_KEYPAIR_PUBLIC_INVALIDSIZE;
            }
            NxpLPC55S69Helper.WriteDebugBuffer(String.Format("DUT{0} Public Key DER #{1} ", _params.DutId, lookupIndex), pubKeyPairInHsmByteArray, DebugBufferLevel);
            NxpLPC55S69Helper.WriteDebugBuffer(String.Format("DUT{0} Public Key#{1} ", _params.DutId, lookupIndex), _secData.KeypairPublic[keyPairIndex], DebugBufferLevel);
            NxpLPC55S69Helper.WriteDebugLine(DebugBufferLevel, " DUT{0} WriteHsmGeneratedKeypairEcc:  Public Key#{1} Der - Length: {2} ", _params.DutId, lookupIndex, pubKeyPairInHsmByteArray?.Length);

            // Get the associated private key DER
            byte[] privPairInHsmByteArray;
            try
            {
                privPairInHsmByteArray = _data.ptr.HsmCall.GetDataObject(handles[1]);
            }
            catch (Exception e)
            {
                Logger.Error(" DUT{0}: HsmCall.GetDataObject failed when reading ECC keypair private key with exception message {1}", _params.DutId, e.Message);
                return AlgoErrCode.ERROR_HSM_GETDATAOBJECT;
            }
            // A null private DER is rejected before wrapping, so no partial entry pair is written.
            if (null == privPairInHsmByteArray)
            {
                return AlgoErrCode.ERROR_KEYPAIR_PRIVATE_NULL;
            }
            NxpLPC55S69Helper.WriteDebugLine(DebugBufferLevel, " DUT{0} WriteHsmGeneratedKeypairEcc:  Private Key#{1} Der - Length: {2} ", _params.DutId, lookupIndex, privPairInHsmByteArray?.Length);

            //  Encrypt and save the wrapped key
            byte[] encrKeyPairPrivKey;
            // Only the wrapped private DER goes into the table. The plain private DER is not
            // stored in _secData.
            algoErrCode = NxpLpc55S6xHelper.EncryptKeyForRuntimeTable(_data, _params.DutId, _userkekHandle, privPairInHsmByteArray, out encrKeyPairPrivKey);
            if (AlgoErrCode.ERROR_OK != algoErrCode)
            {
                Logger.Error(" DUT{0}: Private key #{1} encryption failed with error {2}", _params.DutId, lookupIndex, algoErrCode);
                return algoErrCode;
            }
            NxpLPC55S69Helper.WriteDebugBuffer(String.Format("Encrypted private keypair#{0}: ", lookupIndex), encrKeyPairPrivKey, (ushort)encrKeyPairPrivKey.Length, 0, DebugBufferLevel);

            LookupTableEntry lt;

            // Setup private key lookup table entry
            lt = new LookupTableEntry();
            // The private entry is added first, so its address is the higher of the two, just
            // below any earlier entries.
            lt.Length = (ushort)encrKeyPairPrivKey.Length;
            lt.Index = (byte)lookupIndex;
            lt.Type = (byte)GetKeypairType((byte)keyPairIndex, true);
            lt.Data = encrKeyPairPrivKey;
            lt.Addr = GetLookupEntryAddr() - lt.Length;

            // Add private key lookup table entry in lookup table
            _secData.RuntimeTableList.Add(lt);

            // Setup public key lookup table entry
            lt = new LookupTableEntry();
            // The public entry takes its address after the private one is in the list. Its address
            // is therefore the private entry's address minus the public DER length.
            lt.Length = (ushort)pubKeyPairInHsmByteArray.Length;
            lt.Index = (byte)lookupIndex;
            lt.Type = (byte)GetKeypairType((byte)keyPairIndex, false);
            lt.Data = pubKeyPairInHsmByteArray;
            lt.Addr = GetLookupEntryAddr() - lt.Length;

            // Add public key lookup table entry in lookup table
            _secData.RuntimeTableList.Add(lt);

            // On success two entries share this keypair's index and differ only in type, length,
            // data and address.
            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Provision keypairs (public and private key) in Runtime Table.
        /// </summary>
        /// <returns>Returns the error code</returns>
        public AlgoErrCode ProvisionKeypairs()
        {
            // Slots are taken in index order, so keypair entries follow the symmetric ones and
            // keypair 1 comes before keypair 2. Each generated keypair adds a private entry and
            // then a public entry.
            AlgoErrCode algoErrCode = AlgoErrCode.ERROR_OK;

            for (byte keyPairIndex = 0; keyPairIndex < AlgoConst.NUMBER_OF_KEYPAIRS; keyPairIndex++)
            {
                // Disabled slots and slots with another source are skipped. They leave
                // KeypairPublic null, and they add no entries at this step.
                if (true == _secData.IsKeypairEnabled[keyPairIndex])
                {
                    // Only keypairs generated in the HSM per device produce table entries here.
                    // Enabled slots with another source add nothing at this step.
                    if (_secData.KeypairSource[keyPairIndex] == KeypairSource.GenerateInHsmPerDevice)
                    {
                        switch (_secData.KeypairType[keyPairIndex])
                        {
                            case KeypairType.EccP192:
                            case KeypairType.EccP224:
                            case KeypairType.EccP256:
                            case KeypairType.EccP384:
                            case KeypairType.EccP521:
                            case KeypairType.EccBrainpool256:
                            case KeypairType.EccBrainpool384:
                            case KeypairType.EccBrainpool512:
                            case KeypairType.EccSecp192k1:
                            case KeypairType.EccSecp224k1:
                            case KeypairType.EccSecp256k1:
                                algoErrCode = GenerateEccKeypairInHsm(_params.DutId, keyPairIndex);
                                break;

                            case KeypairType.Rsa512:
                            case KeypairType.Rsa1024:
                            case KeypairType.Rsa1152:
                            case KeypairType.Rsa2048:
                            case KeypairType.Rsa3072:
                            case KeypairType.Rsa4096:
                                algoErrCode = GenerateRsaKeypairInHsm(_params.DutId, keyPairIndex);
                                break;

                            default:
                                // A type outside both lists ends the loop with
                                // ERROR_INVALID_KEYPAIR_TYPE and generates nothing for that slot.
                                algoErrCode = AlgoErrCode.ERROR_INVALID_KEYPAIR_TYPE;
                                break;
                        }

                        // The first failure stops the loop. Entries already added for earlier
                        // slots stay in the list, but Run then stops before anything is written.
                        if (AlgoErrCode.ERROR_OK != algoErrCode)
                        {
                            return algoErrCode;
                        }
                    }
                }
            }

            // If no slot generated a keypair, this is still the initial ERROR_OK.
            return algoErrCode;
        }
       
        /// <summary>
        /// Computes serial number for the keypair certificate.
        /// </summary>
        /// <param name="certIndex">Index of the certificate for which serial number is computed</param>
        /// <param name="certSerialNumber">Computed serial number</param>
        /// <returns>Returns the error code</returns>
        private AlgoErrCode GetCertSerialNumber(int certIndex, out byte[] certSerialNumber)
        {
            // certIndex is 0-based. lookupIndex, one higher, is the keypair number placed in the
            // serial and shown in logs.
            var lookupIndex = certIndex + 1;

            // Initialize the certificate serial number with device unique id in case of using unique device id
            certSerialNumber = new byte[_data.UniqueDeviceId.Length];
            // The copy is made first, so the UUID path needs no further call. On the other path
            // the result of InvokeProvideChipData replaces the reference.
            Array.Copy(_data.UniqueDeviceId, 0, certSerialNumber, 0, certSerialNumber.Length);

            // Read certificate serial number from csv file in case of using proof of play
            if (!_useUniqueDeviceId[lookupIndex - 1])
            { 
                // Read serial number from csv file and verify its size
                try
                {
                    // The two strings and the null argument are passed as they stand. The returned
                    // bytes become the serial when this slot does not use the unique device ID.
                    certSerialNumber = _data.ptr.InvokeProvideChipData(_params.DutId, "CryptokiCall", "GetNextSerialRecord", null);
                }
                catch (Exception e)
                {
                    Logger.Error(" DUT{0}: Failed reading serial number from csv file with exception message {1}", _params.DutId, e.Message);
                    return AlgoErrCode.ERROR_HSM_INVOKEPROVIDECHIPDATA;
                }
                // Only serial numbers of 18 or 20 bytes are accepted. A 20-byte serial is used
                // unchanged.
                if (certSerialNumber == null || certSerialNumber.Length < 18 || certSerialNumber.Length > 20 || certSerialNumber.Length == 19)
                {
                    // When no serial came back, the log shows -1 as the length.
                    Logger.Error("DUT{0}: Invalid serial number for certificate #{1}: {2}", _params.DutId, lookupIndex, (certSerialNumber == null) ? -1 : certSerialNumber.Length);
                    return AlgoErrCode.ERROR_INVALID_SERIAL_NUMBER;
                }

                NxpLPC55S69Helper.WriteDebugBuffer(String.Format(" DUT{0} Certificate #{1} Serial Number: ", _params.DutId, lookupIndex), certSerialNumber, DebugBufferLevel);

                if (20 == certSerialNumber.Length)
                {
                    return AlgoErrCode.ERROR_OK;
                }
            }
            else
            {
                // verify size for unique device id
                if (NxpLPC55S69Const.UUID_LENGTH != _data.UniqueDeviceId.Length)
                {
                    // A UUID of unexpected length is rejected here, before the serial is padded.
                    Logger.Error("DUT{0}: Invalid device unique id length {1}. ", _params.DutId, _data.UniqueDeviceId.Length);
                    return AlgoErrCode.ERROR_INVALID_SERIAL_NUMBER;
                }
            }

            // Compute the certificate serial number: Concatenate KeyPairID (1 byte) + serial number or UUID to create the 20 byte serial number
            var serNumber = NxpLPC55S69Helper.Initialize(new byte[AlgoConst.CERT_SERIAL_SIZE], 0);

            // With CERT_SERIAL_SIZE at 20 and an 18-byte serial, AppendRight copies the serial to
            // bytes 0..17, leaves byte 18 at zero and puts the keypair number in byte 19.
            // PrependLeft puts the number in byte 0, leaves byte 1 at zero and copies the serial
            // to bytes 2..19.
            if (AppendOrPrepend.AppendRight == AppendPrepend)
            {
                Array.Copy(certSerialNumber, 0, serNumber, 0, certSerialNumber.Length);
                serNumber[AlgoConst.CERT_SERIAL_SIZE - 1] = (byte)lookupIndex;
            }
            else if (AppendOrPrepend.PrependLeft == AppendPrepend)
            {
                serNumber[0] = (byte)lookupIndex;
                Array.Copy(certSerialNumber, 0, serNumber, AlgoConst.CERT_SERIAL_SIZE - (certSerialNumber.Length), certSerialNumber.Length);
            }

            // The caller receives the padded serial, not the source bytes.
            certSerialNumber = serNumber;

            NxpLPC55S69Helper.WriteDebugBuffer(String.Format(" DUT{0} Certificate #{1} Positive Serial Number: ", _params.DutId, lookupIndex), serNumber, DebugBufferLevel);

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Gets the certificate signature algorithm for a given certificate index.
        /// </summary>
        /// <param name="certIndex">Index of the certificate for witch the algorithm is get</param>
        /// <returns>Returns the signature algorithm name</returns>
        private string GetCertSignatureAlgo(int certIndex)
        {
            // Unknown signature types fall back to the ECDSA SHA-256 choice. This method and the
            // two below share that fallback, so the algorithm name, mechanism and OID always
            // agree.
            switch (_certSignatureType[certIndex])
            {
                case SignatureType.Ecc256:
                    return "SHA256ECDSA";
                case SignatureType.Sha256Rsa:
                    return "SHA256RSA";
                case SignatureType.Sha1Rsa:
                    return "SHA1RSA";
                default:
                    return "SHA256ECDSA";
            }
        }

        /// <summary>
        /// Gets the certificate signature mechanism for a given certificate index (needed by HSM call)
        /// </summary>
        /// <param name="certIndex">Certificate index</param>
        /// <returns>Returns the signature mechanism name</returns>
        private string SignatureMechanism(int certIndex)
        {
            // This is the mechanism string handed to HsmCall.Sign together with the slot's signing
            // key handle.
            switch (_certSignatureType[certIndex])
            {
                case SignatureType.Ecc256:
                    return "CKM_ECDSA_SHA256";
                case SignatureType.Sha256Rsa:
                    return "CKM_SHA256_RSA_PKCS";
                case SignatureType.Sha1Rsa:
                    return "CKM_SHA1_RSA_PKCS";
                default:
                    return "CKM_ECDSA_SHA256";
            }            
        }

        /// <summary>
        /// Gets the certificate signature type (OID) for a given certificate index (needed by HSM call)
        /// </summary>
        /// <param name="certIndex">Certificate index</param>
        /// <returns>Returns the signature OID</returns>
        private string SignatureTypeString(int certIndex)
        {
            // Each OID pairs with the same signature type as in the two methods above.
            // MergeCertificateSignature receives it together with the signature.
            switch (_certSignatureType[certIndex])
            {
                case SignatureType.Ecc256:
                    return "1.2.840.10045.4.3.2";
                case SignatureType.Sha256Rsa:
                    return "1.2.840.113549.1.1.11";
                case SignatureType.Sha1Rsa:
                    return "1.2.840.113549.1.1.5";
                default:
                    return "1.2.840.10045.4.3.2";
            }
        }

        /// <summary>
        /// Gets the size (in bytes) for a given RSA key pair type.
        /// </summary>
        /// <param name="type">RSA key pair type</param>        
        /// <returns>Returns the RSA key size for a given key type</returns>
        private int GetRsaByteSize(KeypairType type)
        {
            // Returns the modulus length in bytes. For example, Rsa2048 gives 2048/8 = 256 and
            // Rsa1152 gives 144. Non-RSA types give 0.
            switch (type)
            {
                case KeypairType.Rsa512:
                    return 512 / 8;
                case KeypairType.Rsa1024:
                    return 1024 / 8;
                case KeypairType.Rsa1152:
                    return 1152 / 8;
                case KeypairType.Rsa2048:
                    return 2048 / 8;
                case KeypairType.Rsa3072:
                    return 3072 / 8;
                case KeypairType.Rsa4096:
                    return 4096 / 8;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns the modulus offset in the RSA public key.
        /// </summary>
        /// <param name="rsaSize">The size of the RSA key</param>
        /// <returns>Returns the  modulus offset in the RSA public key.</returns>
        private int ModulusOffsetInPublicKey(RsaSize rsaSize)
        {
            switch (rsaSize)
            {
                case RsaSize.S512:
                    return 5;
                case RsaSize.S1024:
                case RsaSize.S1152:
                    return 7;
                case RsaSize.S2048:
                case RsaSize.S3072:
                case RsaSize.S4096:
                    return 9;
            }

            // Any value outside the listed cases also gets 7.
            return 7;
        }

        /// <summary>
        /// Verifies if the public key from certificate matches the key pair's public key generated in the HSM.
        /// </summary>
        /// <param name="certIndex">Index of the certificate to be verified</param>
        /// <param name="certPubKey">Public key from final Cert[i]</param>
        /// <param name="secData">The securit data structure</param>
        /// <returns>Returns ERROR_OK if the public key from certificate matches the key pair's public key generated in the HSM</returns>
        private AlgoErrCode VerifyCertPubKey(int certIndex, byte[] certPubKey, NxpLpc55S6xSecurityData secData)
        {
            // The certificate key is compared with what generation stored for the same slot. For
            // ECC it is compared whole with KeypairPublic. For RSA the modulus and exponent are
            // cut out of the DER and compared one by one.
            switch (secData.KeypairType[certIndex])
            {
                // ECC types 
                case KeypairType.EccP192:
                case KeypairType.EccP224:
                case KeypairType.EccP256:
                case KeypairType.EccP384:
                case KeypairType.EccP521:
                case KeypairType.EccBrainpool256:
                case KeypairType.EccBrainpool384:
                case KeypairType.EccBrainpool512:
                case KeypairType.EccSecp192k1:
                case KeypairType.EccSecp224k1:
                case KeypairType.EccSecp256k1:
                    // The debug line already evaluates the same SequenceEqual, so its areEqual
                    // value matches the result of the check below.
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, " DUT{0}: Verifying ECC Cert#{1} Saved PubKey: {2} certPubKey: {3} areEqual={4}", _params.DutId, (certIndex + 1), NxpLPC55S69Helper.ConvertByteToString(secData.KeypairPublic[certIndex]), NxpLPC55S69Helper.ConvertByteToString(certPubKey), certPubKey.SequenceEqual(secData.KeypairPublic[certIndex]));
                    if (!certPubKey.SequenceEqual(secData.KeypairPublic[certIndex]))
                    {
                        Logger.Error(" DUT{0} VerifyKeypairCertificate failed matching the certificate#{1} ECC public key", _params.DutId, certIndex + 1);
                        return AlgoErrCode.ERROR_PUBLIC_KEY_MISMATCH;
                    }

                    break;

                // RSA ignore first entries of the public key DER bytes
                case KeypairType.Rsa512:
                case KeypairType.Rsa1024:
                case KeypairType.Rsa1152:
                case KeypairType.Rsa2048:
                case KeypairType.Rsa3072:
                case KeypairType.Rsa4096:
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.All, " DUT{0}: Verifying certPubKey#{1} RSA type ", _params.DutId, (certIndex + 1));

                    // keySize is in bytes, such as 256 for Rsa2048. It sets both the modulus slice
                    // length and where the exponent starts.
                    var keySize = GetRsaByteSize(secData.KeypairType[certIndex]);
                    // Offsets are the DER header lengths before the modulus of a SEQUENCE {
                    // INTEGER modulus, INTEGER exponent }. For 512 bits the header is 30 48 02 41
                    // 00, so 5 bytes. For 1024 and 1152 bits the one-byte long-form lengths give
                    // 7. From 2048 bits the two-byte lengths give 9. Each header includes the
                    // leading 0x00 that keeps the modulus positive.
                    var modulusOffset = ModulusOffsetInPublicKey((RsaSize)keySize);
                    // Example for Rsa2048 with a 3-byte exponent: certPubKey is 9 + 256 + 2 + 3 =
                    // 270 bytes, so the exponent array is 270 - 256 - 9 - 2 = 3 bytes. The modulus
                    // is copied from offset 9, and the exponent from offset 9 + 256 + 2 = 267.
                    var extractedModulus = new byte[keySize];
                    // The 2 skipped bytes after the modulus are the INTEGER tag and the short
                    // length of the exponent. Everything after them to the end of the key is the
                    // exponent.
                    var extractedExponent = new byte[certPubKey.Length - keySize - modulusOffset - 2];
                    // Extract modulus from certPubKey
                    Array.Copy(certPubKey, modulusOffset, extractedModulus, 0, extractedModulus.Length);
                    // Extract public exponent from certPubKey
                    Array.Copy(certPubKey, modulusOffset + keySize + 2, extractedExponent, 0, extractedExponent.Length);

                    NxpLPC55S69Helper.WriteDebugBuffer(String.Format(" DUT{0}: extractedModulus:  ", _params.DutId), extractedModulus, DebugBufferLevel);
                    NxpLPC55S69Helper.WriteDebugBuffer(String.Format(" DUT{0}: extractedExponent:  ", _params.DutId), extractedExponent, DebugBufferLevel);

                    // Compare modulus from certPubKey with the one generated in HSM (RSA-CRT)
                    if (!secData.KeypairRsaPublicModulus[certIndex].SequenceEqual(extractedModulus))
                    {
                        // A modulus mismatch returns before the exponent is compared.
                        Logger.Error(" DUT{0}: Failed matching the certificate#{1} RSA Public Modulus", _params.DutId, certIndex + 1);
                        return AlgoErrCode.ERROR_PUBLIC_KEY_MISMATCH;
                    }
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.All, " DUT{0}: Public Modulus matched for Cert#{1} ", _params.DutId, (certIndex + 1));

                    // Compare exponent from certPubKey with the one generated in HSM (RSA-CRT)
                    if (!secData.KeypairRsaPublicExponent[certIndex].SequenceEqual(extractedExponent))
                    {
                        Logger.Error(" DUT{0}: Failed matching the certificate#{1} RSA Public Exponent", _params.DutId, certIndex + 1);
                        return AlgoErrCode.ERROR_PUBLIC_KEY_MISMATCH;
                    }
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.All, " DUT{0}: Public Exponent matched for Cert#{1} ", _params.DutId, (certIndex + 1));
                    break;
            }

            // Reached after a successful comparison, and also for any type not listed above.
            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Provisions the keypair certificates(computes serial number, calls HSM for certificates signing, verifies the signature of the certificates) provided by user
        /// </summary>
        /// <returns>Returns the error code</returns>
        public AlgoErrCode ProvisionKeypairCert()
        {
            for (byte keyPairIndex = 0; keyPairIndex < AlgoConst.NUMBER_OF_KEYPAIRS; keyPairIndex++)
            {
                // A certificate is produced only for a slot where both the keypair and its
                // certificate are enabled (see InitRuntimeTable). The keypair must be generated
                // first, because the certificate embeds KeypairPublic.
                if (true == _secData.IsKeypairCertEnabled[keyPairIndex])
                {
                    byte[] certSerialNumber;
                    // The serial is built outside the try block, so its failures keep their own
                    // error codes instead of becoming ERROR_HSMCALL_GENERAL.
                    AlgoErrCode algoErrCode = GetCertSerialNumber(keyPairIndex, out certSerialNumber);
                    if (algoErrCode != AlgoErrCode.ERROR_OK)
                    {
                        Logger.Error(" DUT{0}: Reading certificate serial number failed with error {1} ", _params.DutId, algoErrCode);
                        return algoErrCode;
                    }

                    // Every exception inside, from the HSM calls or from parsing the certificate,
                    // maps to ERROR_HSMCALL_GENERAL for this slot.
                    try
                    {
                        // Call HSM to update certificate with the data on the template provided by user on UI
                        var encodedCert = _data.ptr.HsmCall.UpdateCertificate(_certTemplate[keyPairIndex].Value as byte[],
                                                              null,
                                                              null,
                                                              _secData.KeypairPublic[keyPairIndex],
                                                              "",
                                                              certSerialNumber,
                                                              "",
                                                              "",
                                                              "",
                                                              GetCertSignatureAlgo(keyPairIndex));
                        // A null or empty encoded certificate counts as a failure, in addition to
                        // any exception.
                        if ((encodedCert == null) || (encodedCert.Length == 0))
                        {
                            Logger.Error(" DUT{0}: Updating keypair certificate #{1} failed. ", _params.DutId, keyPairIndex + 1);
                            return AlgoErrCode.ERROR_HSMCALL_UPDATECERTIFICATE;
                        }

                        // Sign the encoded certificate
                        var certSignature = _data.ptr.HsmCall.Sign(SignatureMechanism(keyPairIndex),
                                                                   _certSigningKeyHandle[keyPairIndex],
                                                                   encodedCert);
                        // The handle comes from the signing key that InitRuntimeTable picked for
                        // this slot's signature type. The mechanism string follows the same type.
                        if ((certSignature == null) || (certSignature.Length == 0))
                        {
                            Logger.Error(" DUT{0}: Signing keypair certificate #{1} failed. ", _params.DutId, keyPairIndex + 1);
                            return AlgoErrCode.ERROR_HSMCALL_SIGN;
                        }

                        // Merge signed certificate
                        _secData.KeypairCertData[keyPairIndex] = _data.ptr.HsmCall.MergeCertificateSignature(encodedCert, 
                                                                                                             certSignature, 
                                                                                                             SignatureTypeString(keyPairIndex));
                        // The merged certificate is stored in _secData before it is checked, so
                        // even a certificate that later fails verification stays in
                        // KeypairCertData.
                        if ((_secData.KeypairCertData[keyPairIndex] == null) || (_secData.KeypairCertData[keyPairIndex].Length == 0))
                        {
                            Logger.Error(" DUT{0}: Merging keypair certificate #{1} failed", _params.DutId, keyPairIndex + 1);
                            return AlgoErrCode.ERROR_HSMCALL_MERGE_CERTIFICATE_SIGNATURE;
                        }

                        // Get the public key from final Cert[i]
                        var x509Cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(_secData.KeypairCertData[keyPairIndex]);

                        // X509Certificate2.GetPublicKey returns the subject public key bytes. For
                        // RSA these are the DER sequence of modulus and exponent, and for ECC the
                        // encoded point, which is why VerifyCertPubKey handles the two families
                        // differently.
                        var certPubKey = x509Cert.GetPublicKey();
                        NxpLPC55S69Helper.WriteDebugLine(DebugBufferLevel, " DUT{0}: certPubKey Length: {1} certPubKey={2} ", _params.DutId, certPubKey?.Length, NxpLPC55S69Helper.ConvertByteToString(certPubKey));

                        // Verify keypair certificate's public key
                        algoErrCode = VerifyCertPubKey(keyPairIndex, certPubKey, _secData);
                        if (algoErrCode != AlgoErrCode.ERROR_OK)
                        {
                            Logger.Error(" DUT{0}: Validating public key of certificate #{1} failed with error {2} ", _params.DutId, keyPairIndex + 1, algoErrCode);
                            return algoErrCode;
                        }

                        // Setup runtime table entries for keypair certificate data
                        var lt = new LookupTableEntry();
                        // The entry holds the full signed certificate. Its index is the 1-based
                        // keypair number, so a keypair and its certificate share an index and
                        // differ by type.
                        lt.Length = (ushort)_secData.KeypairCertData[keyPairIndex].Length;
                        lt.Index = (byte)(keyPairIndex + 1);
                        lt.Type = (byte)LookupEntryType.X509Certificate;
                        lt.Data = _secData.KeypairCertData[keyPairIndex];
                        lt.Addr = GetLookupEntryAddr() - lt.Length;

                        // Add lookup table entry in lookup table
                        _secData.RuntimeTableList.Add(lt);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(" DUT{0}: Provisioning keypair certificate #{1} failed with exception message {2}", _params.DutId, keyPairIndex + 1, ex.Message);
                        return AlgoErrCode.ERROR_HSMCALL_GENERAL;
                    }
                }
            }

            return AlgoErrCode.ERROR_OK;
        }

        #endregion

        #region User certificates
        /// <summary>
        /// Provisions user certificates
        /// </summary>
        /// <returns>Returns the error code</returns>
        public AlgoErrCode ProvisionUserCert()
        {
            //Check if UserCert1 is enabled by user
            if (UserCertificate1Enabled)
            {
                // Only a null Value is rejected here, the same check Validate makes.
                if (null == UserCertificate1.Value)
                {
                    Logger.Error(" DUT{0}: Failed reading User Certificate #1 due to NULL value.", _params.DutId);
                    return AlgoErrCode.ERROR_USERCERT1_NULL;
                }

                // The user certificate bytes are stored exactly as configured, with no parsing.
                // Their indices are fixed at 1 and 2.
                _secData.UserCertData[0] = UserCertificate1.Value as byte[];
                NxpLPC55S69Helper.WriteDebugBuffer(String.Format("DUT{0} User Certificate #1 : ", _params.DutId), _secData.UserCertData[0], DebugBufferLevel);

                // Setup runtime table entries for user certificate #1 data 
                var lt1 = new LookupTableEntry();
                lt1.Length = (ushort)_secData.UserCertData[0].Length;
                // User certificate indices are fixed at 1 and 2, whatever other entries exist.
                // Their type keeps them apart from keypair certificates with the same index.
                lt1.Index = 1;
                lt1.Type = (byte)LookupEntryType.UserCertificate;
                lt1.Data = _secData.UserCertData[0];
                lt1.Addr = GetLookupEntryAddr() - lt1.Length;

                // Add lookup table entry in lookup table
                _secData.RuntimeTableList.Add(lt1);
            }

            //Check if UserCert2 is enabled by user
            if (UserCertificate2Enabled)
            {
                // Certificate #1 may already be in the list when this check fails. Run stops on
                // the error either way.
                if (null == UserCertificate2.Value)
                {
                    Logger.Error(" DUT{0}: Failed reading User Certificate #2 due to NULL value.", _params.DutId);
                    return AlgoErrCode.ERROR_USERCERT2_NULL;
                }

                _secData.UserCertData[1] = UserCertificate2.Value as byte[];
                NxpLPC55S69Helper.WriteDebugBuffer(String.Format("DUT{0} User Certificate #2 : ", _params.DutId), _secData.UserCertData[1], DebugBufferLevel);

                // Setup runtime table entries for user certificate #2 data 
                var lt2 = new LookupTableEntry();
                lt2.Length = (ushort)_secData.UserCertData[1].Length;
                lt2.Index = 2;
                lt2.Type = (byte)LookupEntryType.UserCertificate;
                lt2.Data = _secData.UserCertData[1];
                lt2.Addr = GetLookupEntryAddr() - lt2.Length;

                // Add lookup table entry in lookup table
                _secData.RuntimeTableList.Add(lt2);
            }

            // Returns OK also when neither user certificate is enabled.
            return AlgoErrCode.ERROR_OK;
        }
        #endregion
        #region Provision Runtime Table

        /// <summary>
        /// Gets the address of the runtime lookup table entry
        /// </summary>
        /// <returns>Returns the address of the next lookup table entry</returns>
        private uint GetLookupEntryAddr()
        {
            // Next entry address is the flash size minus the lookup block (141 bytes) minus the
            // data of every entry already in the list, so an entry must take its address before it
            // is added. For example, with a flash size of 1000 and entries of 40 and then 30
            // bytes, the first gets 1000-141-40 = 819 and the second 1000-141-40-30 = 789.
            uint rtLookupEntryStart = (uint)_params.McuFlashSize - RuntimeLookupEntrySize;
            // Each Length is a ushort, so each entry takes at most 65535 bytes.
            for (int i = 0; i < _secData.RuntimeTableList.Count; i++)
            {
                rtLookupEntryStart -= _secData.RuntimeTableList[i].Length;
            }

            return rtLookupEntryStart;
        }

        /// <summary>
        /// Provision the runtime table into flash and computes its hash for a later use in CMPA or CFPA hash
        /// </summary>
        /// <returns>Returns the error code</returns>
        private AlgoErrCode ProvisionRuntimeTableAndComputeHash()
        {
            // The hash flag is copied before anything else, so it reaches _secData even if this
            // method then fails.
            _secData.IsRuntimeTblHashEnabled = EnableRuntimeTblHash;

            // Check if the runtime table list is not empty
            if (_secData.RuntimeTableList.Count == 0)
            {
                // An empty list would leave nothing to write or hash, so it is refused.
                return AlgoErrCode.ERROR_EMPTY_RUNTIME_TABLE;
            }

            // Get the runtime lookup table entry data in a single buffer
            byte[] runtimeLookupEntry = NxpLPC55S69Helper.Initialize(new byte[RuntimeLookupEntrySize], 0xFF);
            // The lookup block holds 7-byte records filled from its top down: the first at offset
            // 133, the next at 126, and so on. The last byte holds the record count. 141 = 20*7 +
            // 1, so exactly 20 records fit, and the 20th lands at offset 0.
            uint lookupEntryBuffIdx = RuntimeLookupEntrySize - 8;
            // The count is a single byte. The most the list can hold is 3 symmetric keys, 5
            // private and 5 public keypair keys, 5 certificates and 2 user certificates, which is
            // 20.
            runtimeLookupEntry[runtimeLookupEntry.Length - 1] = (byte)_secData.RuntimeTableList.Count;

            // Example with two entries: the count byte at offset 140 is 2, the first record fills
            // offsets 133..139 and the second fills 126..132. Offsets 0..125 stay 0xFF.
            for (int elemIndex = 0; elemIndex < _secData.RuntimeTableList.Count; elemIndex++)
            {
                // Set data in Runtime Entry of respective key
                runtimeLookupEntry[lookupEntryBuffIdx] = _secData.RuntimeTableList[elemIndex].Type;
                runtimeLookupEntry[lookupEntryBuffIdx + 1] = _secData.RuntimeTableList[elemIndex].Index;
                ushort keyLen = _secData.RuntimeTableList[elemIndex].Length;
                // Each record holds the type, the index, the length as 2 big-endian bytes, and the
                // address as 3 big-endian bytes. Only the low 24 bits of the address are stored.
                runtimeLookupEntry[lookupEntryBuffIdx + 2] = (byte)(keyLen >> 8);
                // Example: a length of 0x0130 is stored as the bytes 01 30.
                runtimeLookupEntry[lookupEntryBuffIdx + 3] = (byte)keyLen;
                uint keyAddr = _secData.RuntimeTableList[elemIndex].Addr;
                runtimeLookupEntry[lookupEntryBuffIdx + 4] = (byte)(keyAddr >> 16);
                runtimeLookupEntry[lookupEntryBuffIdx + 5] = (byte)(keyAddr >> 8);
                // Example: address 0x09F8C0 is stored as 09 F8 C0. Any bits above 24 are dropped.
                runtimeLookupEntry[lookupEntryBuffIdx + 6] = (byte)(keyAddr);

                // Moves down one 7-byte record for the next entry.
                lookupEntryBuffIdx -= 7;
            }

            // Compute Start the Address of the Runtime Table on Flash
            int totalSize = RuntimeLookupEntrySize;
            // totalSize is the lookup block plus every entry's data. The entries sit directly
            // below the block, so the table spans from McuFlashSize - totalSize to the end of
            // flash.
            for (int index = (_secData.RuntimeTableList.Count - 1); index >= 0; index--)
            {
                totalSize += (_secData.RuntimeTableList[index].Length);
            }
            // The table start is the first data byte after the padding. The hash and this address
            // both refer to it.
            _secData.RuntimeTblStartAddr = (uint)_params.McuFlashSize - (uint)totalSize;

            // Compute the offset of the runtime table inside the page aligned buffer
            int pageOffset = FlashPageSize - totalSize % FlashPageSize;
            // Example: entries of 48, 96 and 1200 bytes give totalSize 141 + 1344 = 1485. Since
            // 1485 % 512 = 461, pageOffset is 51 and the aligned length is 1536, three pages with
            // 51 bytes of 0xFF at the start.
            int dataOffset = pageOffset;

            // Compute the aligned runtime table length
            int alignedRuntimeTblLen = totalSize + pageOffset;

            // This start lies on a page boundary only when McuFlashSize is itself a multiple of
            // FlashPageSize.
            var alignedRuntimeTblStartAddr = (uint)(_params.McuFlashSize - alignedRuntimeTblLen); 

            // Write debug data
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.All, "RuntimeTblStartAddr : 0x{0:X}", _secData.RuntimeTblStartAddr);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.All, "pageOffset : 0x{0:X}", pageOffset);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.All, "alignedRuntimeTblLen : 0x{0:X}", alignedRuntimeTblLen);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.All, "alignedRuntimeTblStartAddr: 0x{0:X}", alignedRuntimeTblStartAddr);

            // Encode runtime table buffer data
            _runtimeTableBuff = NxpLPC55S69Helper.Initialize(new byte[alignedRuntimeTblLen], 0xFF);
            // Data is copied from the last-added entry to the first, so each entry's bytes land at
            // the address GetLookupEntryAddr gave it. The lookup block ends exactly at the end of
            // flash.
            for (int index = (_secData.RuntimeTableList.Count - 1); index >= 0; index--)
            {
                // Each copy uses the entry's Length, so Data must hold at least that many bytes.
                // Copying the list from last to first places the first entry highest, just below
                // the lookup block.
                Array.Copy(_secData.RuntimeTableList[index].Data, 0, _runtimeTableBuff, dataOffset, _secData.RuntimeTableList[index].Length);
                dataOffset += _secData.RuntimeTableList[index].Length;
            }
            // After the loop dataOffset equals pageOffset + totalSize - 141, so the lookup block
            // fills the last 141 bytes of the buffer.
            Array.Copy(runtimeLookupEntry, 0, _runtimeTableBuff, dataOffset, runtimeLookupEntry.Length);
            NxpLPC55S69Helper.WriteDebugBuffer(String.Format(" DUT{0}: Runtime table buffer: ", _params.DutId), _runtimeTableBuff, DebugBufferLevel);

            // Compute Runtime table hash
            _secData.RuntimeTblHash = new SHA256Managed().ComputeHash(_runtimeTableBuff, pageOffset, totalSize);
            // The digest covers the buffer from pageOffset for totalSize bytes, that is, from
            // RuntimeTblStartAddr to the end of flash. The 0xFF padding is left out.
            NxpLPC55S69Helper.WriteDebugBuffer(String.Format(" DUT{0}: Runtime table Hash: ", _params.DutId), _secData.RuntimeTblHash, DebugBufferLevel);
            
            // Check if the Runtime Table is not overlapping the memory content written so far (e.g., the 
            // memory space reserved for low memory mapped flash, etc.)
            if (_secData.LastByteWrittenInFlash >= alignedRuntimeTblStartAddr)
            {
                // The check uses the aligned start, so padding counts as overlap too. It runs
                // after the image and hash are built but before anything is programmed.
                Logger.Error(" DUT{0}: Runtime Table address overlap with memory region content.", _params.DutId);
                return AlgoErrCode.ERROR_RUNTIMETABLE_OVERLAP;
            }

            // Write the Runtime Table in Flash
            AlgoErrCode algoErrCode = NxpLpc55S6xHelper.ProgramFlashNonDma(_data, alignedRuntimeTblStartAddr, _runtimeTableBuff);
            // The whole aligned buffer is programmed in one call, starting at the page-aligned
            // address.
            if (AlgoErrCode.ERROR_OK != algoErrCode)
            {
                Logger.Error(" DUT{0}: Programming runtime table in flash failed with error {1}.", _params.DutId, algoErrCode);
                return algoErrCode;
            }

            // Read back the Runtime Table from the flash in order to verify
            byte[] runtimeTblFromFlash = null;
            // The read-back covers the whole aligned buffer, padding included, and must match byte
            // for byte.
            algoErrCode = NxpLpc55S6xHelper.ReadFlashNonDma(_data, alignedRuntimeTblStartAddr, (uint)alignedRuntimeTblLen, ref runtimeTblFromFlash);
            if (AlgoErrCode.ERROR_OK != algoErrCode)
            {
                Logger.Error(" DUT{0}: Reading runtime table from flash failed with error {1}.", _params.DutId, algoErrCode);
                return algoErrCode;
            }

            // Check if the read Runtime Table is matching the one that has been written
            if (!runtimeTblFromFlash.SequenceEqual(_runtimeTableBuff))
            {
                // A mismatch anywhere, including in the padding, fails this step after flash has
                // already been programmed.
                Logger.Error(" DUT{0}: Runtime table validation failed.", _params.DutId);
                return AlgoErrCode.ERROR_VALIDATE_RUNTIMETBL;
            }

            return AlgoErrCode.ERROR_OK;
        }
        #endregion       
        /// <summary>
        /// Rebuilds every per-run array in _secData and the certificate arrays in this object from
        /// the current property values. It also replaces RuntimeTableList with an empty list, so a
        /// second Run starts with no entries from the first.
        /// </summary>
        private void InitRuntimeTable()
        {
            // SymmKeySrc and SymmKeyData are allocated here but filled only by
            // ReadSymmKeysProperties, which runs only when SymmetricKeysEnabled is set.
            _secData.SymmKeySrc = new SymmKeySource[AlgoConst.NUMBER_OF_SYMM_KEYS];
            _secData.SymmKeyData = new byte[AlgoConst.NUMBER_OF_SYMM_KEYS][];

            // Every array below lists the slots in order 1..5, so index i always refers to Key
            // Pair #(i+1).
            _secData.IsKeypairEnabled = new[] { Keypair1Enabled, Keypair2Enabled, Keypair3Enabled, Keypair4Enabled, Keypair5Enabled };
            _secData.KeypairSource = new[] { Keypair1Source, Keypair2Source, Keypair3Source, Keypair4Source, Keypair5Source };
            _secData.KeypairType = new[] { Keypair1Type, Keypair2Type, Keypair3Type, Keypair4Type, Keypair5Type };
            // These three stay null per slot until a keypair is generated there.
            // ProvisionKeypairCert and VerifyCertPubKey read them for slots with certificates
            // enabled.
            _secData.KeypairPublic = new byte[AlgoConst.NUMBER_OF_KEYPAIRS][];
            _secData.KeypairRsaPublicModulus = new byte[AlgoConst.NUMBER_OF_KEYPAIRS][];
            _secData.KeypairRsaPublicExponent = new byte[AlgoConst.NUMBER_OF_KEYPAIRS][];
            // A certificate counts only when its keypair is enabled too. This is the same
            // condition Validate applies.
            _secData.IsKeypairCertEnabled = new[] { Keypair1Enabled && (YesNo.Yes == ProvisionCertificate1), Keypair2Enabled && (YesNo.Yes == ProvisionCertificate2),
                                                    Keypair3Enabled && (YesNo.Yes == ProvisionCertificate3), Keypair4Enabled && (YesNo.Yes == ProvisionCertificate4),
                                                    Keypair5Enabled && (YesNo.Yes == ProvisionCertificate5)};
            _useUniqueDeviceId = new[] { (YesNo.Yes == UniqueDeviceId1), (YesNo.Yes == UniqueDeviceId2), (YesNo.Yes == UniqueDeviceId3),
                                         (YesNo.Yes == UniqueDeviceId4), (YesNo.Yes == UniqueDeviceId5) };
            _certSignatureType = new[] { Cert1SignatureType, Cert2SignatureType, Cert3SignatureType, Cert4SignatureType, Cert5SignatureType };
            _certTemplate = new[] { CertificateTemplate1, CertificateTemplate2, CertificateTemplate3, CertificateTemplate4, CertificateTemplate5 };
            // A slot whose signature type matches none of the three cases keeps a null handle.
            _certSigningKeyHandle = new string[5];

            // The following arrays are used to check what signature key is used by template
            var EccSigningKeysTemplate = new[] { Cert1EccSigningKey, Cert2EccSigningKey, Cert3EccSigningKey, Cert4EccSigningKey, Cert5EccSigningKey };
            // These arrays exist only inside this method, to pick one handle per slot in the loop
            // below.
            var Sha1RsaSigningKeysTemplate = new[] { Cert1Sha1RsaSigningKey, Cert2Sha1RsaSigningKey, Cert3Sha1RsaSigningKey, Cert4Sha1RsaSigningKey, Cert5Sha1RsaSigningKey };
            var Sha256RsaSigningKeysTemplate = new[] { Cert1Sha256RsaSigningKey, Cert2Sha256RsaSigningKey, Cert3Sha256RsaSigningKey, Cert4Sha256RsaSigningKey, Cert5Sha256RsaSigningKey };

            // A signing handle is taken only from the key that matches the selected signature
            // type. Any other type leaves the handle null.
            for (int i = 0; i < AlgoConst.NUMBER_OF_KEYPAIRS; i++)
            {
                switch (_certSignatureType[i])
                {
                    case SignatureType.Ecc256:
                        _certSigningKeyHandle[i] = EccSigningKeysTemplate[i].Handle;
                        break;
                    case SignatureType.Sha256Rsa:
                        _certSigningKeyHandle[i] = Sha256RsaSigningKeysTemplate[i].Handle;
                        break;
                    case SignatureType.Sha1Rsa:
                        _certSigningKeyHandle[i] = Sha1RsaSigningKeysTemplate[i].Handle;
                        break;
                }
            }

            _secData.KeypairCertData = new byte[AlgoConst.NUMBER_OF_KEYPAIRS][];
            // ProvisionUserCert reads UserCertificate1Enabled and UserCertificate2Enabled
            // directly, not this copy.
            _secData.IsUserCertEnabled = new[] { UserCertificate1Enabled, UserCertificate2Enabled };
            _secData.UserCertData = new byte[AlgoConst.NUMBER_OF_USERCERT][];

            // Cleared here. ProvisionRuntimeTableAndComputeHash sets it from EnableRuntimeTblHash
            // when the table is written.
            _secData.IsRuntimeTblHashEnabled = false;
            _secData.RuntimeTblStartAddr = 0;
            _secData.RuntimeTableList = new List<LookupTableEntry>();
            // The hash address is copied for later use even when the hash is disabled.
            // IsRuntimeTblHashEnabled is set only when the table is written.
            _secData.RuntimeTblHashAddr = RuntimeTblHashAddr;
        }


        #region Validate&Test

        /// <summary>
        /// Every check that fails adds its own error and the checks go on, so all problems are
        /// reported in one pass.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            bool hasErrors = false;
            // Starts true and becomes false as soon as any slot, keypair or user certificate is
            // found enabled.
            bool all_runtime_table_config_empty = true;

            // Returning false means no errors, so with the table disabled nothing else is checked.
            if (!RuntimeTableEnabled)
                return false; 
            
            // --------------------------------------------------------------------------
            //                    SubGroup: Symmetric Keys
            // --------------------------------------------------------------------------
            if (SymmetricKeysEnabled)
            {
                // -----------  Check that symmetric key slots are not configured multiple times.
                if (IsSymmKeySlotMultipleConfigured(0))
                {
                    // ReadSymmKeysProperties repeats this conflict check before any HSM read, so
                    // the rule holds even if Validate was not run.
                    errors.Add(new DriverValidationError(InvalidConfigurationValue, "Symmetric key #1 is configured multiple times."));
                    hasErrors = true;
                }

                if (IsSymmKeySlotMultipleConfigured(1))
                {
                    errors.Add(new DriverValidationError(InvalidConfigurationValue, "Symmetric key #2 is configured multiple times."));
                    hasErrors = true;
                }

                if (IsSymmKeySlotMultipleConfigured(2))
                {
                    errors.Add(new DriverValidationError(InvalidConfigurationValue, "Symmetric key #3 is configured multiple times."));
                    hasErrors = true;
                }

                // -----------  Check empty AES keys (used in AES key provisioning case)
                if (_symmKeyOrigEnabled[0] && (this.AesKey1.EncryptedData == null || this.AesKey1.EncryptedData.Length == 0))
                {
                    // Here the user key is checked only for empty or missing EncryptedData. Its
                    // AES length is checked later by ReadSymmKey, after the bytes are read through
                    // the handle.
                    errors.Add(new DriverValidationError(InvalidConfigurationValue, "Invalid size for AES Key #1."));
                    hasErrors = true;
                }

                if (_symmKeyOrigEnabled[1] && (this.AesKey2.EncryptedData == null || this.AesKey2.EncryptedData.Length == 0))
                {
                    errors.Add(new DriverValidationError(InvalidConfigurationValue, "Invalid size for AES Key #2."));
                    hasErrors = true;
                }

                if (_symmKeyOrigEnabled[2] && (this.AesKey3.EncryptedData == null || this.AesKey3.EncryptedData.Length == 0))
                {
                    errors.Add(new DriverValidationError(InvalidConfigurationValue, "Invalid size for AES Key #3."));
                    hasErrors = true;
                }

                // -----------  Check empty keys (used for diversification using KDF)
                if (SymmKey1Nist38BEnabled || SymmKey2Nist38BEnabled || SymmKey3Nist38BEnabled)
                {
                    // Check that user did not provide ArbitraryByteString as message prefix and for more then one symmetric key 
                    int numberOfSymmKey38BEnabled = 0;
                    // Counts the SP800-38B slots that are on, so the prefix rule below can tell
                    // one slot from several.
                    if (SymmKey1Nist38BEnabled)
                        numberOfSymmKey38BEnabled++;
                    if (SymmKey2Nist38BEnabled)
                        numberOfSymmKey38BEnabled++;
                    if (SymmKey3Nist38BEnabled)
                        numberOfSymmKey38BEnabled++;
                    // An arbitrary prefix may serve at most one 38B slot. With KeyIndex, each slot
                    // gets a different one-byte prefix.
                    if (numberOfSymmKey38BEnabled>1 && KdfPrefixSrc.ArbitraryByteString == Kdf38BPrefixSrc)
                    {
                        errors.Add(new DriverValidationError(InvalidConfigurationValue, "When <Arbitrary byte string> is selected as <Prefix>, maximum one symmetric key can be configured by NIST 800-38B. Please select <Key Index> option to configure more than one symmetric key by NIST 800-38B."));
                        hasErrors = true;
                    }

                    // The key object's EncryptedData must be present whenever any SP800-38B slot
                    // is on. Its length is checked only at run time.
                    if (this.Kdk38B.EncryptedData == null || this.Kdk38B.EncryptedData.Length == 0)
                    {
                        errors.Add(new DriverValidationError(InvalidConfigurationValue, "Invalid size for Key Derivation Key (NIST SP800-38B)."));
                        hasErrors = true;
                    }

                    // The prefix length limits apply only with ArbitraryByteString. With KeyIndex
                    // the configured prefix is not used.
                    if (KdfPrefixSrc.ArbitraryByteString == Kdf38BPrefixSrc && (Kdf38BPrefix == null || Kdf38BPrefix.Length == 0 || Kdf38BPrefix.Length > 256))
                    {
                        errors.Add(new DriverValidationError(InvalidConfigurationValue, "Invalid <Message prefix> length (NIST SP800-38B). Maximum length is 256."));
                        hasErrors = true;
                    }

                    if (Kdf38BPostfix == null || Kdf38BPostfix.Length == 0 || Kdf38BPostfix.Length > 256)
                    {
                        errors.Add(new DriverValidationError(InvalidConfigurationValue, "Invalid <Message postfix> length (NIST SP800-38B). Maximum length is 256."));
                        hasErrors = true;
                    }
                }

                if (SymmKey1Nist108Enabled || SymmKey2Nist108Enabled || SymmKey3Nist108Enabled)
                {
                    // The SP800-108 key gets only this emptiness check here.
                    // ReadSymmKeysProperties later demands exactly AES_128_LENGTH.
                    if (this.Kdk108.EncryptedData == null || this.Kdk108.EncryptedData.Length == 0)
                    {
                        errors.Add(new DriverValidationError(InvalidConfigurationValue, "Invalid size for Key Derivation Key (NIST SP800-108)."));
                        hasErrors = true;
                    }

                    if (Kdf108Label == null || Kdf108Label.Length == 0 || Kdf108Label.Length > 256)
                    {
                        errors.Add(new DriverValidationError(InvalidConfigurationValue, "Invalid <Message Label> length (NIST SP800-108). Maximum length is 256."));
                        hasErrors = true;
                    }
                }
            }

            // --------------------------------------------------------------------------
            //                    SubGroup: Keypairs and Certificates
            // --------------------------------------------------------------------------

            // --------------------------------------------------------------------------
            //                    SubGroup: Certificate #1
            // --------------------------------------------------------------------------
            if (Keypair1Enabled && (YesNo.Yes == ProvisionCertificate1)) 
            {
                // Only the signing key that matches the chosen signature type must be present.
                if (CertificateTemplate1.Value == null ||
                    (SignatureType.Ecc256 == Cert1SignatureType && this.Cert1EccSigningKey.EncryptedData == null) ||
                    (SignatureType.Sha256Rsa == Cert1SignatureType && this.Cert1Sha256RsaSigningKey.EncryptedData == null) ||
                    (SignatureType.Sha1Rsa == Cert1SignatureType && this.Cert1Sha1RsaSigningKey.EncryptedData == null))
                {
                    // The template must be present whatever the signature type. Only the signing
                    // key that matches the type is checked, and only for null, not for empty.
                    errors.Add(new DriverValidationError(InvalidConfigurationValue, "Empty <Certificate #1> and/or <Signing Key of Key Pair #1 Certificate>."));
                    hasErrors = true;
                }
            }
            
            // --------------------------------------------------------------------------
            //                    SubGroup: Certificate #2
            // --------------------------------------------------------------------------
            if (Keypair2Enabled && (YesNo.Yes == ProvisionCertificate2)) 
            {
                // Key Pairs #2 to #5 use the same rule with their own template, signature type and
                // signing keys.
                if (CertificateTemplate2.Value == null ||
                    (SignatureType.Ecc256 == Cert2SignatureType && this.Cert2EccSigningKey.EncryptedData == null) ||
                    (SignatureType.Sha256Rsa == Cert2SignatureType && this.Cert2Sha256RsaSigningKey.EncryptedData == null) ||
                    (SignatureType.Sha1Rsa == Cert2SignatureType && this.Cert2Sha1RsaSigningKey.EncryptedData == null))
                {
                    errors.Add(new DriverValidationError(InvalidConfigurationValue, "Empty <Certificate #2> and/or <Signing Key of Key Pair #2 Certificate>."));
                    hasErrors = true;
                }
            }
            
            // --------------------------------------------------------------------------
            //                    SubGroup: Certificate #3
            // --------------------------------------------------------------------------
            if (Keypair3Enabled && (YesNo.Yes == ProvisionCertificate3)) 
            {
                if (CertificateTemplate3.Value == null ||
                    (SignatureType.Ecc256 == Cert3SignatureType && this.Cert3EccSigningKey.EncryptedData == null) ||
                    (SignatureType.Sha256Rsa == Cert3SignatureType && this.Cert3Sha256RsaSigningKey.EncryptedData == null) ||
                    (SignatureType.Sha1Rsa == Cert3SignatureType && this.Cert3Sha1RsaSigningKey.EncryptedData == null))
                {
                    errors.Add(new DriverValidationError(InvalidConfigurationValue, "Empty <Certificate #3> and/or <Signing Key of Key Pair #3 Certificate>."));
                    hasErrors = true;
                }
            }
            
            // --------------------------------------------------------------------------
            //                    SubGroup: Certificate #4
            // --------------------------------------------------------------------------
            if (Keypair4Enabled && (YesNo.Yes == ProvisionCertificate4)) 
            {
                if (CertificateTemplate4.Value == null ||
                    (SignatureType.Ecc256 == Cert4SignatureType && this.Cert4EccSigningKey.EncryptedData == null) ||
                    (SignatureType.Sha256Rsa == Cert4SignatureType && this.Cert4Sha256RsaSigningKey.EncryptedData == null) ||
                    (SignatureType.Sha1Rsa == Cert4SignatureType && this.Cert4Sha1RsaSigningKey.EncryptedData == null))
                {
                    errors.Add(new DriverValidationError(InvalidConfigurationValue, "Empty <Certificate #4> and/or <Signing Key of Key Pair #4 Certificate>."));
                    hasErrors = true;
                }
            }
            
            // --------------------------------------------------------------------------
            //                    SubGroup: Certificate #5
            // --------------------------------------------------------------------------
            if (Keypair5Enabled && (YesNo.Yes == ProvisionCertificate5)) 
            {
                if (CertificateTemplate5.Value == null ||
                    (SignatureType.Ecc256 == Cert5SignatureType && this.Cert5EccSigningKey.EncryptedData == null) ||
                    (SignatureType.Sha256Rsa == Cert5SignatureType && this.Cert5Sha256RsaSigningKey.EncryptedData == null) ||
                    (SignatureType.Sha1Rsa == Cert5SignatureType && this.Cert5Sha1RsaSigningKey.EncryptedData == null))
                {
                    errors.Add(new DriverValidationError(InvalidConfigurationValue, "Empty <Certificate #5> and/or <Signing Key of Key Pair #5 Certificate>."));
                    hasErrors = true;
                }
            }
            
            // --------------------------------------------------------------------------
            //                    SubGroup: User Certificates
            // --------------------------------------------------------------------------

            // --------------------------------------------------------------------------
            //                    SubGroup: User Certificate #1
            // --------------------------------------------------------------------------            
            if (UserCertificate1Enabled && (UserCertificate1.Value == null))  
            {
                // The user certificate checks depend only on RuntimeTableEnabled and their own
                // flags, matching ProvisionUserCert.
                errors.Add(new DriverValidationError(InvalidConfigurationValue, "Empty <User Certificate #1>."));
                hasErrors = true;
            }
            
            // --------------------------------------------------------------------------
            //                    SubGroup: User Certificate #2
            // --------------------------------------------------------------------------
            if (UserCertificate2Enabled && (UserCertificate2.Value == null))
            {
                errors.Add(new DriverValidationError(InvalidConfigurationValue, "Empty <User Certificate #2>."));
                hasErrors = true;
            }

            // --------------------------------------------------------------------------
            //                   Check if runtime table is empty
            // --------------------------------------------------------------------------
            for (UInt32 index = 0; index < AlgoConst.NUMBER_OF_SYMM_KEYS; index++)
            {
                // The table must receive at least one key or certificate. Otherwise the write step
                // would fail on an empty list.
                if (SymmetricKeysEnabled && (_symmKeyOrigEnabled[index] || _symmKey108Enabled[index] || _symmKey38BEnabled[index]))
                {
                    // Symmetric slots count only while SymmetricKeysEnabled is on, because
                    // ProvisionSymmetricKeys adds nothing otherwise.
                    all_runtime_table_config_empty = false;
                }
            }

            if (Keypair1Enabled || Keypair2Enabled || Keypair3Enabled || Keypair4Enabled || Keypair5Enabled || UserCertificate1Enabled || UserCertificate2Enabled)
            {
                all_runtime_table_config_empty = false;
            }

            // Example: with the table enabled, symmetric keys off, all five keypairs off and both
            // user certificates off, this error is the one reported.
            if (all_runtime_table_config_empty)
            {
                errors.Add(new DriverValidationError(InvalidConfigurationValue,
                    "When the Runtime Table is provisioned, at least one key or certificate must be provisioned."));
                hasErrors = true;
            }

            // UserKeyOption comes from the shared security data, not from this object. Every
            // wrapped entry is encrypted under the user key handle.
            if (_secData.UserKeyOption == UserKeyOptions.Undefined)
            {
                errors.Add(new DriverValidationError(InvalidConfigurationValue,
                    "When the Runtime Table is provisioned, the <User Key Encryption Key> of the <Configure PUF based Credentials> group must be configured."));
                hasErrors = true;
            }

            // Check if address to be used for computing and provisioning runtime table hash is valid
            if(!IsValidRuntimeTableHashAddress())
            {
                // With the hash disabled, IsValidRuntimeTableHashAddress always returns true, so
                // this error can only come from an enabled hash.
                errors.Add(new DriverValidationError(InvalidConfigurationValue,
                    "Invalid value of <Hash address in CMPA or CFPA>."));
                hasErrors = true;
            }

            // A true result means at least one error was added.
            return hasErrors;
        }

        /// <summary>
        /// This operation has no test step and always reports no errors.
        /// </summary>
        public bool Test(Collection<DriverValidationError> errors)
        {
            // Nothing to test here
            return false;
        }

        #endregion
        /// <summary>
        /// A slot may use only one source: the original key, SP800-38B or SP800-108.
        /// </summary>
        private bool IsSymmKeySlotMultipleConfigured(uint index) { return (_symmKeyOrigEnabled[index] && _symmKey38BEnabled[index]) || (_symmKeyOrigEnabled[index] && _symmKey108Enabled[index]) || (_symmKey38BEnabled[index] && _symmKey108Enabled[index]); }

        /// <summary>
        /// Example with region base B: the valid range is B+256 to B+448 inclusive. A digest at
        /// B+448 ends at B+479, the last byte of the 224-byte customer field. Either region, CFPA
        /// scratch or CMPA, is accepted.
        /// </summary>
        private bool IsValidRuntimeTableHashAddress()
        {
            bool isValidRuntimeTblHashAddr = true;

            // With the hash disabled, any address counts as valid.
            if (EnableRuntimeTblHash)
            {
                // With the hash enabled, the address is invalid unless it falls in one of the two
                // ranges below.
                isValidRuntimeTblHashAddr = false; // Set to default false;
                // Test if address belongs to Customer Defined field in CMPA or CFPA
                if ((RuntimeTblHashAddr >= _params.CfpaScratchAddress + CustomerFieldOffset) && (RuntimeTblHashAddr <= _params.CfpaScratchAddress + CustomerFieldOffset + CustomerFieldSize - RuntimeTblHashSize) ||
                    (RuntimeTblHashAddr >= _params.CmpaAddress + CustomerFieldOffset) && (RuntimeTblHashAddr <= _params.CmpaAddress + CustomerFieldOffset + CustomerFieldSize - RuntimeTblHashSize))
                {
                    isValidRuntimeTblHashAddr = true;
                }
            }

            return isValidRuntimeTblHashAddr;
        }

        #region StandardInterface

        public bool Optional
        {
            get { return false; }
        }

        /// <summary>
        /// Set true by the constructor. Run does not read it.
        /// </summary>
        bool _enabled;
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Provision Runtime Table"; }
        }

        /// <summary>
        /// True because Run programs flash on the device.
        /// </summary>
        public bool ModifiesDevice
        {
            get { return true; }
        }

        /// <summary>
        /// Steps run in a fixed order, and each starts only if the previous one returned ERROR_OK.
        /// Symmetric keys, keypairs, keypair certificates and user certificates are appended in
        /// that order, which sets both the record order and the flash addresses.
        /// </summary>
        public void Run()
        {
            AlgoErrCode algoErrCode = AlgoErrCode.ERROR_OK;

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info," DUT{0} - Entering {1} ", _params.DutId, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
            // Copied before any other step, so the shared flag reflects the setting even when Run
            // later throws.
            _secData.IsRuntimeTableEnabled = RuntimeTableEnabled;

            // When the table is disabled algoErrCode stays ERROR_OK, and Run returns normally with
            // nothing written.
            if (RuntimeTableEnabled)
            {
                // The ping must succeed before any HSM or flash work starts.
                if (_data.Packetizer.Ping(SystemDataOperation, 200) != 0)
                {
                    // A failed ping skips every later step and goes straight to the common failure
                    // path below.
                    algoErrCode = AlgoErrCode.ERROR_PING_COMMAND;
                }
                else
                {
                    // Get userkek handle
                    algoErrCode = GetUserkekHandle();
                    if (AlgoErrCode.ERROR_OK != algoErrCode)
                    {
                        // Each failure in this chain is only logged where it happens. The common
                        // block after the chain handles the device state and throws.
                        Logger.Error(" DUT{0}: Get USERKEK handle failed with error {1}.", _params.DutId, algoErrCode);
                    }
                    else
                    {
                        // InitRuntimeTable must run before any provisioning step. It creates the
                        // entry list and the per-slot arrays that every later step indexes.
                        InitRuntimeTable();

                        // Provision symmetric keys
                        algoErrCode = ProvisionSymmetricKeys();
                        if (AlgoErrCode.ERROR_OK != algoErrCode)
                        {
                            Logger.Error(" DUT{0}: Provisioning Symmetric Keys failed with error {1}.", _params.DutId, algoErrCode);
                        }
                        else
                        {
                            // Provision keypairs in HSM
                            algoErrCode = ProvisionKeypairs();
                            // A keypair failure stops the chain before certificates, so no
                            // certificate is made without its keypair.
                            if (AlgoErrCode.ERROR_OK != algoErrCode)
                            {
                                Logger.Error(" DUT{0}: Provisioning keypairs failed with error {1}.", _params.DutId, algoErrCode);
                            }
                            //Provision keypair's certs in HSM
                            else
                            {
                                // Certificates are made after all keypairs because each one embeds
                                // and is checked against the public key generated for its slot.
                                algoErrCode = ProvisionKeypairCert();
                                if (AlgoErrCode.ERROR_OK != algoErrCode)
                                {
                                    Logger.Error(" DUT{0}: Provisioning Certificates failed with error {1}.", _params.DutId, algoErrCode);
                                }
                                else
                                {
                                    // Provision user certs 
                                    algoErrCode = ProvisionUserCert();
                                    // User certificates come last among the entries, so they sit
                                    // lowest in flash, just above the padding.
                                    if (AlgoErrCode.ERROR_OK != algoErrCode)
                                    {
                                        Logger.Error(" DUT{0}: Provisioning User Certificates failed with error {1}.", _params.DutId, algoErrCode);
                                    }
                                    else
                                    {

                                        // Provision the Runtime Table in Flash and compute its Hash for later use in CMPA or CFPA
                                        algoErrCode = ProvisionRuntimeTableAndComputeHash();
                                        if (AlgoErrCode.ERROR_OK != algoErrCode)
                                        {
                                            Logger.Error(" DUT{0}: Provisioning runtime table in flash failed with error {1}.", _params.DutId, algoErrCode);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Any failure, including a failed ping, puts the module in its unusable state and then
            // throws. A caller therefore never sees a partial success.
            if (algoErrCode != AlgoErrCode.ERROR_OK)
            {
                // The result of PutModuleInUnusableState changes only the log. The exception below
                // is thrown either way.
                if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.PutModuleInUnusableState(_params, _data))
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _params.DutId);
                }

                // The exception message carries the DUT id and the AlgoErrCode that ended the run.
                throw new ViperException(ErrorCodes.Failed, String.Format("DUT{0}: Provisioning runtime table failed with error {1}.", _params.DutId, algoErrCode));
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT{0} - Leaving {1} ", _params.DutId, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        /// <summary>
        /// Reported as false.
        /// </summary>
        public bool RunSerial
        {
            get { return false; }
        }

        /// <summary>
        /// Static, so all instances share it. Every message carries the DUT id to tell devices
        /// apart.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// The text and data commands of the interface do nothing here. Put and Get return null,
        /// and PutData and GetData return an empty array.
        /// </summary>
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

        #endregion
    }
    #endregion
}
