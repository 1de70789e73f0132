using System;
using System.ComponentModel;
using System.Linq;

namespace NxpLpc55S69.NxpLpc55S6x
{
    /// <summary>
    /// Offsets are byte positions inside the CFPA or CMPA page, and every field is
    /// CONFIG_FIELD_LENGTH (4) bytes wide unless a length is given below.
    /// </summary>
    public static class NxpLpc55S6xConstants
    {
        /// <summary>
        /// Number of bytes for all CFPA/CMPA configuration fields
        /// </summary>
        public const int CONFIG_FIELD_LENGTH = 4;

        //// Customer Field programming page (CFPA) ////

        /// <summary>
        /// Header (“CFPA”) Identify that this page is formatted for CFPA usage
        /// </summary>
        public const int CFPA_HEADER_OFFSET = 0;
        /// <summary>
        /// Version number for full CFPA content, allows tracking changes.
        /// </summary>
        public const int CFPA_VERSION_OFFSET = 4;
        /// <summary>
        /// Last CFPA FW secure version used. This is updated by Secure FW during CP update.
        /// </summary>
        public const int CFPA_SECFWVER_OFFSET = 8;
        /// <summary>
        /// Last CFPA FW non-secure version used. This is updated by Non-Secure FW during CP update.
        /// </summary>
        public const int CFPA_NSECFWVER_OFFSET = 12;
        /// <summary>
        /// Customer Image Key revision. This is used in Secure boot.
        /// </summary>
        public const int CFPA_IMGKEYREV_OFFSET = 16;
        /// <summary>
        /// RoT Keys revocation setting (each bit disables one key usage)
        /// </summary>
        public const int CFPA_ROTKHREV_OFFSET = 24;
        /// <summary>
        /// Vendor usage
        /// </summary>
        public const int CFPA_VENDUSAGE_OFFSET = 28;
        /// <summary>
        /// DCFG CC SOCU Customer programmable non-secure debug key
        /// </summary>
        public const int CFPA_DCFGCCSOCUNSPIN_OFFSET = 32;
        /// <summary>
        /// DCFG CC SOCU Customer programmable non-secure default debug
        /// </summary>
        public const int CFPA_DCFGCCSOCUNSDFLT_OFFSET = 36;
        /// <summary>
        /// FA Mode confirmation
        /// </summary>
        public const int CFPA_ENFAMODE_OFFSET = 40;
        /// <summary>
        /// Factory progress trace (marks operation completed)
        /// </summary>
        public const int CFPA_PROGINPROG_OFFSET = 44;
        /// <summary>
        /// Encrypt decrypt an Flash IV code
        /// </summary>
        public const int CFPA_REGION0IVCODE_OFFSET = 48;
        /// <summary>
        /// Each IV code spans PRINCEREGIONXIVCODE_LENGTH (56) bytes, so region 1 starts at 48 + 56
        /// = 104 and region 2 at 104 + 56 = 160.
        /// </summary>
        public const int CFPA_REGION1IVCODE_OFFSET = 104;
        public const int CFPA_REGION2IVCODE_OFFSET = 160;

        //// Config area (no length in header because always same size) ////

        /// <summary>
        /// Configuration Area – offset
        /// </summary>
        public const int CFG_CUSTOMDEFINED_OFFSET = 256;

        /// <summary>
        /// Integrity is checked with SHA-256 (offset)
        /// </summary>
        public const int CFG_SHA256_OFFSET = 480;

        //// Customer Mode programming page (CMPA) ////

        /// <summary>
        /// ISP Settings and capabilities (boot source, FFR recover, PFR restore, etc) – offset
        /// </summary>
        public const int CMPA_BOOTCFG_OFFSET = 0;
        /// <summary>
        /// Initial configuration to be applied for SPI flash devices supporting BOOT_02. (offset)
        /// </summary>
        public const int CMPA_SPIFLASHCFG_OFFSET = 4;
        /// <summary>
        /// User defined VID/PID in USB descriptors (offset)
        /// </summary>
        public const int CMPA_USBID_OFFSET = 8;
        /// <summary>
        /// SDIO configuration register. Need to be programmed before device enter ISP mode if SDIO is used.
        /// </summary>
        public const int CMPA_SDIOCFG_OFFSET = 12;
        /// <summary>
        /// DCFG³ CC SOCU Customer programmable timeout-able debugging key
        /// </summary>
        public const int CMPA_DCFGCCSOCUPIN_OFFSET = 16;
        /// <summary>
        /// DCFG³ CC SOCU Customer programmable timeout-able debugging default
        /// </summary>
        public const int CMPA_DCFGCCSOCUDFLT_OFFSET = 20;
        /// <summary>
        /// DAP Vendor usage (UUID)
        /// </summary>
        public const int CMPA_DAPVENUSGFX_OFFSET = 24;
        /// <summary>
        /// CMPA secure boot configuration (secure_boot_7)
        /// </summary>
        public const int CMPA_SECBOOTCFG_OFFSET = 28;
        /// <summary>
        /// Base address of 32 bit words where Prince region 0 starts (termed design start address) (offset)
        /// </summary>
        public const int CMPA_PRINCEBADDR_OFFSET = 32;
        /// <summary>
        /// PRINCE Configuration region # 0 size
        /// </summary>
        public const int CMPA_PRINCESR0_OFFSET = 36;
        /// <summary>
        /// PRINCE Configuration region # 1 size
        /// </summary>
        public const int CMPA_PRINCESR1_OFFSET = 40;
        /// <summary>
        /// PRINCE Configuration region # 2 size
        /// </summary>
        public const int CMPA_PRINCESR2_OFFSET = 44;
        /// <summary>
        /// XTAL Settings Enable fields for 32KHz (offset)
        /// </summary>
        public const int CMPA_XTAL32KHZ_OFFSET = 48;
        /// <summary>
        /// XTAL Settings Enable fields for 16MHz (offset)
        /// </summary>
        public const int CMPA_XTAL16MHZ_OFFSET = 52;
        /// <summary>
        /// User defined Flash configuration (FLASH REMAP SIZE register0 in addtion to another control register)
        /// </summary>
        public const int CMPA_FLASHREMAPSZ_OFFSET = 56;
        /// <summary>
        /// User defined Flash configuration (FLASH REMAP OFFSET Register and another control register)
        /// </summary>
        public const int CMPA_FLASHREMAPOFS_OFFSET = 60;
        /// <summary>
        /// RoT Public Keys hash
        /// </summary>
        public const int CMPA_ROTKH_OFFSET = 80;

        //// Proper Values (no length in header because always same size) ////

        /// <summary>
        /// The blank config fields (16 bytes inc) are loaded with 0xff after FFR reload
        /// </summary>
        public const uint CONFIG_FIELD_DEFAULT_MASK = 0xFFFFFFFF;

        /// <summary>
        /// Indicates the expected length of the PrinceRegionXIVCode members in the CFPA
        /// </summary>
        public const int PRINCEREGIONXIVCODE_LENGTH = 56;

        /// <summary>
        /// Number of bytes in a SHA-256 hash
        /// </summary>
        public const int SHA256_LENGTH = 32;

        /// <summary>
        /// Length of the configuration space after the user-defined offset in CFG fields
        /// </summary>
        public const int CFG_CUSTOMDEFINED_LENGTH = 224;

        /// <summary>
        /// RoT Public Key numbers to revoke (0x11 -> keyhash0, 0x22 -> keyhash1, 0x33 -> keyhash2, 0x44 -> keyhash3)
        /// </summary>
        public const uint CFPA_ROTKHREVOKE_MASK = 0xFF;

        /// <summary>
        /// Vendor usage State. Undefined by SBLoader
        /// </summary>
        public const uint CFPA_VENDUSAGE_MASK = 0xFFFFFFFF;

        /// <summary>
        /// DCFG3 CC SOCU Customer programmable non-secure debug key
        /// </summary>
        public const uint CFPA_DCFGCCSOCUNSPIN_MASK = 0xFFFF82FF;

        /// <summary>
        /// DCFG3 CC SOCU Customer programmable non-secure default debug
        /// </summary>
        public const uint CFPA_DCFGCCSOCUNSDFLT_MASK = 0xFFFF02FF;

        /// <summary>
        /// FA Mode confirmation
        /// </summary>
        public const uint CFPA_ENFAMODE_MASK = 0xC33CA55A;

        /// <summary>
        /// Factory progress trace (marks operation completed)
        /// </summary>
        public const uint CFPA_PROGINPROG_MASK = 0x00000000;

        /// <summary>
        /// ISP Settings and capabilities (boot source, FFR recover, PFR restore, etc) – mask
        /// </summary>
        public const uint CMPA_BOOTCFG_MASK = 0xFF0001F0;

        /// <summary>
        /// Initial configuration to be applied for SPI flash devices supporting BOOT_02. – mask
        /// </summary>
        public const uint CMPA_SPIFLASHCFG_MASK = 0x0000001F;

        /// <summary>
        /// DCFG3 CC SOCU Customer programmable timeout-able debugging key
        /// </summary>
        public const uint CMPA_DCFGCCSOCUPIN_MASK = 0xFFFF83FF;

        /// <summary>
        /// DCFG3 CC SOCU Customer programmable timeout-able debugging default
        /// </summary>
        public const uint CMPA_DCFGCCSOCUDFLT_MASK = 0xFFFF03FF;

        /// <summary>
        /// CMPA secure boot configuration (secure_boot_7) mask
        /// </summary>
        public const uint CMPA_SECBOOTCFG_MASK = 0xC0003FFF;

        /// <summary>
        /// Base address of 32 bit words where Prince region 0 starts (termed design start address) mask
        /// </summary>
        public const uint CMPA_PRINCEBADDR_MASK = 0x3F3F0FFF;

        /// <summary>
        /// DCFG CC SOCU Customer programmable non-secure debug key with auth debug
        /// </summary>
        public const uint CFPA_DCFGCCSOCUNSPIN_AUTHDBG = 0xFFFF0000;

        /// <summary>
        /// DCFG CC SOCU Customer programmable non-secure default debug key with auth debug
        /// </summary>
        public const uint CFPA_DCFGCCSOCUNSDFLT_AUTHDBG = 0xFFFF0000;

        /// <summary>
        /// DCFG CC SOCU Customer programmable debug key with auth debug
        /// </summary>
        public const uint CMPA_DCFGCCSOCUPIN_AUTHDBG = 0xFFFF0000;

        /// <summary>
        /// DCFG CC SOCU Customer programmable debug default key with auth debug
        /// </summary>
        public const uint CMPA_DCFGCCSOCUDFLT_AUTHDBG = 0xFFFF0000;

        /// <summary>
        /// DCFG CC SOCU Customer programmable non-secure debug key disable debug
        /// </summary>
        public const uint CFPA_DCFGCCSOCUNSPIN_DISDBG = 0xFD0002FF;

        /// <summary>
        /// DCFG CC SOCU Customer programmable non-secure default debug key disable debug
        /// </summary>
        public const uint CFPA_DCFGCCSOCUNSDFLT_DISDBG = 0xFFFF0000;

        /// <summary>
        /// DCFG CC SOCU Customer programmable debug key disable debug
        /// </summary>
        public const uint CMPA_DCFGCCSOCUPIN_DISDBG = 0xFC0003FF;

        /// <summary>
        /// DCFG CC SOCU Customer programmable non-secure default debug key disable debug
        /// </summary>
        public const uint CMPA_DCFGCCSOCUDFLT_DISDBG = 0xFFFF0000;

        /// <summary>
        /// Prince region size for 128KB Flash device
        /// </summary>
        public const uint PRINCE_REG0_SIZE_FLASH128KB = 0x00020000;

        /// <summary>
        /// Prince region size for 256KB Flash device
        /// </summary>
        public const uint PRINCE_REG0_SIZE_FLASH256KB = 0x00040000;

        /// <summary>
        /// Prince region size for 512KB Flash device
        /// </summary>
        public const uint PRINCE_REG0_SIZE_FLASH512KB = 0x00040000;

        /// <summary>
        /// Prince region size for 512KB Flash device
        /// </summary>
        public const uint PRINCE_REG1_SIZE_FLASH512KB = 0x00040000;

        /// <summary>
        /// Default start address for Prince region 0
        /// </summary>
        public const uint PRINCE0_DFLT_STARTADDRESS = 0x00000000;
        /// <summary>
        /// Region 1 starts where region 0 ends: 0x00000000 + 0x40000 = 0x40000.
        /// </summary>
        public const uint PRINCE1_DFLT_STARTADDRESS = 0x00040000;
        /// <summary>
        /// Region 2 starts at 0x40000 + 0x40000 = 0x80000.
        /// </summary>
        public const uint PRINCE2_DFLT_STARTADDRESS = 0x00080000;

        /// <summary>
        /// Maximum prince region length for 512KB Flash device
        /// </summary>
        public const uint PRINCE0_MAX_LENGTH = 0x00040000;
        /// <summary>
        /// 0x40000 bytes is 256 KB, that is 32 sub-regions of 0x2000 bytes.
        /// </summary>
        public const uint PRINCE1_MAX_LENGTH = 0x00040000;
        /// <summary>
        /// Region 2 is shorter: 0x1C000 bytes is 112 KB, or 14 sub-regions of 0x2000 bytes.
        /// </summary>
        public const uint PRINCE2_MAX_LENGTH = 0x0001C000;

        /// <summary>
        /// Size of the PRINCE Sub-Region. There are 32 of these in each PRINCE region.
        /// </summary>
        public const uint PRINCE_SUB_REGION_LENGTH = 0x00002000;

        /// <summary>
        /// The three register addresses are 4 bytes apart, one 32-bit word each.
        /// </summary>
        public const uint PRINCE_CONFIG_REG_VALUE = 0x50000000U;
        public const uint PRINCE_CONFIG_REG_ADDR = 0x20007000U;
        public const uint PRINCE_REGIONINFO1_REG_ADDR = 0x20007004U;
        public const uint PRINCE_REGIONINFO2_REG_ADDR = 0x20007008U;

        /// <summary>
        /// These lengths are also defined in AlgoConst; both sets must be kept equal.
        /// </summary>
        public const uint AES_256_LENGTH = 32;
        public const uint AES_192_LENGTH = 24;
        public const uint AES_128_LENGTH = 16;

        /// <summary>
        /// Same limit as AlgoConst.MAX_KDF_STRING_LEN (256).
        /// </summary>
        public const uint MAX_KDF_DEP_LENGTH = 256;
    }

    /// <summary>
    /// Tells which side of a buffer gets the padding bytes.
    /// </summary>
    public enum AppendOrPrepend
    {
        /// <summary>
        /// Description texts are shown to the user, and the numeric values may be stored in saved
        /// settings.
        /// </summary>
        [Description("Prepend bytes to the Left")]
        PrependLeft = 0,
        [Description("Append bytes to the Right")]
        AppendRight = 1
    }

    /// <summary>
    /// Each option picks which DCFG values are written, such as the _AUTHDBG or _DISDBG constants.
    /// </summary>
    public enum DebugOptions
    {
        [Description("Default Debugging")]
        Default = 0,
        [Description("Authenticated Debugging")]
        EnableAuthenticatedDebugging = 1,
        [Description("Disable Debugging")]
        DisableDebugging = 2,
        [Description("Debugging Always Enabled")]
        DebugAlwaysEnabled = 3
    }

    public enum ImageTypeOptions
    {
        [Description("Unsigned Image")]
        PlainImage = 0,
        [Description("Unsigned Image with CRC")]
        CrcImage = 1,
        [Description("RSA Signed Image")]
        SignedImage = 2,
        [Description("AES-256 encrypted and RSA Signed Image in SB2.1 format")]
        EncSignedImage = 3
    }

    /// <summary>
    /// 4 is the only value defined; the numbering must match whatever identifies the job.
    /// </summary>
    public enum JobSecureProcessLPC
    {
        /// <summary>
        /// Provision security related artifacts and verifies if process 
        /// was successful
        /// </summary>
        [Description("Security Provisioning and Verification ")]
        SecureProgrammingVerify = 4,
    }

    public enum KdfPrefixSrc
    {
        [Description("Key Index")]
        KeyIndex = 0,
        [Description("Arbitrary byte string")]
        ArbitraryByteString = 1
    }

    public enum KeypairSource
    {
        [Description("Generate in HSM, per Device")]
        GenerateInHsmPerDevice = 0
    }

    /// <summary>
    /// The values are positions in this list and are not the LookupEntryType codes; any mapping
    /// between the two has to be kept by hand.
    /// </summary>
    public enum KeypairType
    {
        [Description("ECC NIST P-192")]
        EccP192 = 0,
        [Description("ECC NIST P-224")]
        EccP224 = 1,
        [Description("ECC NIST P-256")]
        EccP256 = 2,
        [Description("ECC NIST P-384")]
        EccP384 = 3,
        [Description("ECC NIST P-521")]
        EccP521 = 4,
        [Description("ECC Brainpool-256")]
        EccBrainpool256 = 5,
        [Description("ECC Brainpool-384")]
        EccBrainpool384 = 6,
        [Description("ECC Brainpool-512")]
        EccBrainpool512 = 7,
        [Description("ECC Secp-192-k1")]
        EccSecp192k1 = 8,
        [Description("ECC Secp-224-k1")]
        EccSecp224k1 = 9,
        [Description("ECC Secp-256-k1")]
        EccSecp256k1 = 10,
        [Description("RSA 512")]
        Rsa512 = 11,
        [Description("RSA 1024")]
        Rsa1024 = 12,
        [Description("RSA 1152")]
        Rsa1152 = 13,
        [Description("RSA 2048")]
        Rsa2048 = 14,
        [Description("RSA 3072")]
        Rsa3072 = 15,
        [Description("RSA 4096")]
        Rsa4096 = 16
    }

    /// <summary>
    /// Stored as one byte in the lookup table; private keys sit at 0x01 to 0x16 and public keys at
    /// 0x21 to 0x36, so the two differ by 0x20.
    /// </summary>
    public enum LookupEntryType : byte
    {
        Rfu00 = 0x00, // 0x00: RFU
        PrivateEccNistP192 = 0x01, // 0x01: Private ECC NIST P-192
        PrivateEccNistP224 = 0x02, // 0x02: Private ECC NIST P-224
        PrivateEccNistP256 = 0x03, // 0x03: Private ECC NIST P-256
        PrivateEccNistP384 = 0x04, // 0x04: Private ECC NIST P-384
        PrivateEccNistP521 = 0x05, // 0x05: Private ECC NIST P-521
        PrivateEccBrainpool160 = 0x06, // 0x06: Private ECC Brainpool 160
        PrivateEccBrainpool192 = 0x07, // 0x07: Private ECC Brainpool 192
        PrivateEccBrainpool224 = 0x08, // 0x08: Private ECC Brainpool 224
        PrivateEccBrainpool256 = 0x09, // 0x09: Private ECC Brainpool 256
        PrivateEccBrainpool320 = 0x0A, // 0x0A: Private ECC Brainpool 320
        PrivateEccBrainpool384 = 0x0B, // 0x0B: Private ECC Brainpool 384
        PrivateEccBrainpool512 = 0x0C, // 0x0C: Private ECC Brainpool 512
        PrivateEccSecp160k1 = 0x0D, // 0x0D: Private ECC Secp 160k1
        PrivateEccSecp192k1 = 0x0E, // 0x0E: Private ECC Secp 192k1
        PrivateEccSecp224k1 = 0x0F, // 0x0F: Private ECC Secp 224k1
        PrivateEccSecp256k1 = 0x10, // 0x10: Private ECC Secp 256k1
        PrivateRsa512 = 0x11, // 0x11: Private RSA 512-bit
        PrivateRsa1024 = 0x12, // 0x12: Private RSA 1024-bit
        PrivateRsa1152 = 0x13, // 0x13: Private RSA 1152-bit
        PrivateRsa2048 = 0x14, // 0x14: Private RSA 2048-bit
        PrivateRsa3072 = 0x15, // 0x15: Private RSA 3072-bit
        PrivateRsa4096 = 0x16, // 0x16: Private RSA 4096-bit
        PublicEccNistP192 = 0x21, // 0x21: Public ECC NIST P-192
        PublicEccNistP224 = 0x22, // 0x22: Public ECC NIST P-224
        PublicEccNistP256 = 0x23, // 0x23: Public ECC NIST P-256
        PublicEccNistP384 = 0x24, // 0x24: Public ECC NIST P-384
        PublicEccNistP521 = 0x25, // 0x25: Public ECC NIST P-521
        PublicEccBrainpool160 = 0x26, // 0x26: Public ECC Brainpool 160
        PublicEccBrainpool192 = 0x27, // 0x27: Public ECC Brainpool 192
        PublicEccBrainpool224 = 0x28, // 0x28: Public ECC Brainpool 224
        PublicEccBrainpool256 = 0x29, // 0x29: Public ECC Brainpool 256
        PublicEccBrainpool320 = 0x2A, // 0x2A: Public ECC Brainpool 320
        PublicEccBrainpool384 = 0x2B, // 0x2B: Public ECC Brainpool 384
        PublicEccBrainpool512 = 0x2C, // 0x2C: Public ECC Brainpool 512
        PublicEccSecp160k1 = 0x2D, // 0x2D: Public ECC Secp 160k1
        PublicEccSecp192k1 = 0x2E, // 0x2E: Public ECC Secp 192k1
        PublicEccSecp224k1 = 0x2F, // 0x2F: Public ECC Secp 224k1
        PublicEccSecp256k1 = 0x30, // 0x30: Public ECC Secp 256k1
        PublicRsa512 = 0x31, // 0x31: Public RSA 512-bit
        PublicRsa1024 = 0x32, // 0x32: Public RSA 1024-bit
        PublicRsa1152 = 0x33, // 0x33: Public RSA 1152-bit
        PublicRsa2048 = 0x34, // 0x34: Public RSA 2048-bit
        PublicRsa3072 = 0x35, // 0x35: Public RSA 3072-bit
        PublicRsa4096 = 0x36, // 0x36: Public RSA 4096-bit
        /// <summary>
        /// Symmetric keys start at 0x40 and certificates at 0x80.
        /// </summary>
        Aes128ProvidedByUser = 0x40, // 0x40: AES 128-bit, Provided by User
        Aes192ProvidedByUser = 0x41, // 0x41: AES 192-bit, Provided by User
        Aes256ProvidedByUser = 0x42, // 0x42: AES 256-bit, Provided by User
        Aes128NistSp80038B = 0x43, // 0x43: AES CMAC 128-bit, NIST SP 800-38B
        Aes128NistSp800108 = 0x44, // 0x44: AES CMAC 128-bit, NIST SP 800-108
        X509Certificate = 0x80, // 0x80: Standard X.509 Certificate
        UserCertificate = 0x90, // 0x90: User's Custom X.509 Certificate
        RfuFF = 0xFF, // 0xFF: RFU
    }

    /// <summary>
    /// Values are not in order and have gaps; each one is a fixed key type number and must not be
    /// renumbered.
    /// </summary>
    public enum KeyTypes
    {
        SbKek = 3,
        UserKek = 11,
        Prince0Kek = 7,
        Prince1Kek = 8,
        Prince2Kek = 9,
        UdsKek = 12,
    }

    public enum RsaComponent
    {
        PublicModulus = 0,
        PublicExponent = 1,
        PrivateExponent = 2,
        Coefficient = 3,
        Exponent1 = 4,
        Exponent2 = 5,
        Prime1 = 6,
        Prime2 = 7,
    }

    /// <summary>
    /// Each value is the key length in bytes, that is the bit size divided by 8; SInvalid (0) means
    /// no size.
    /// </summary>
    public enum RsaSize : ushort
    {
        SInvalid = 0,
        S512 = 512 / 8,  //  64 bytes
        S1024 = 1024 / 8, // 128 bytes
        S1152 = 1152 / 8, // 144 bytes
        S2048 = 2048 / 8, // 256 bytes
        S3072 = 3072 / 8, // 384 bytes
        S4096 = 4096 / 8  // 512 bytes
    }

    public enum SbKeyOptions
    {
        [Description("No configuration required")]
        Undefined = 0,
        [Description("Provided by user")]
        ProvidedByUser = 1
    }

    public enum SignatureType
    {
        [Description("SHA-256 ECDSA")]
        Ecc256 = 0,
        [Description("SHA-256 RSA")]
        Sha256Rsa = 1,
        [Description("SHA-1 RSA")]
        Sha1Rsa = 2
    }

    public enum SymmKeySource
    {
        [Description("Not configured")]
        NotConfigured = 0,
        [Description("Provided by user")]
        ProvidedByUser = 1,
        [Description("NIST SP800-38B KDF")]
        KdfNistSp80038B = 2,
        [Description("NIST SP800-108 KDF")]
        KdfNistSp800108 = 3
    }

    public enum UserKeyOptions
    {
        [Description("No configuration required")]
        Undefined = 0,
        [Description("Provided by user")]
        ProvidedByUser = 1,
        /// <summary>
        /// The numbering skips 2 and 4, so values are not contiguous; stored values depend on these
        /// numbers.
        /// </summary>
        [Description("Generated in HSM")]
        GeneratedInHSM = 3,
        [Description("NIST SP800-38B KDF")]
        NistSp80038BKdf = 5,
        [Description("NIST SP800-108 KDF")]
        NistSp800108Kdf = 6
    }

    public enum YesNo
    {
        [Description("NO")]
        No = 0,
        [Description("YES")]
        Yes = 1
    }

    /// <summary>
    /// Lengths in bytes and table counts used when building and checking key material.
    /// </summary>
    public static class AlgoConst
    {
        /// <summary>
        /// Length of AT-256-bit key in bytes
        /// </summary>
        public const uint AES_256_LENGTH = 32;

        /// <summary>
        /// Length of AT-192-bit key in bytes
        /// </summary>
        public const uint AES_192_LENGTH = 24;

        /// <summary>
        /// Length of AT-128-bit key in bytes
        /// </summary>
        public const uint AES_128_LENGTH = 16;

        /// <summary>
        /// SHA-256 hash length in bytes
        /// </summary>
        public const uint RUNTIME_TABLE_HASH_LEN = 32;

        /// <summary>
        /// Maximum number of symmetric keys
        /// </summary>
        public const uint NUMBER_OF_SYMM_KEYS = 3;

        /// <summary>
        /// Maximum number of key pairs
        /// </summary>
        public const uint NUMBER_OF_KEYPAIRS = 5;

        /// <summary>
        /// Maximum number of user certificate
        /// </summary>
        public const uint NUMBER_OF_USERCERT = 2;

        /// <summary>
        /// KEY_ID for Symmetrical Key Lookup Table index 0
        /// </summary>
        public const uint SYMM_KEY_INDEX_0 = 0;

        /// <summary>
        /// KEY_ID for Symmetrical Key Lookup Table index 1
        /// </summary>
        public const uint SYMM_KEY_INDEX_1 = 1;

        /// <summary>
        /// KEY_ID for Symmetrical Key Lookup Table index 2
        /// </summary>
        public const uint SYMM_KEY_INDEX_2 = 2;

        /// <summary>
        /// LAST_KEY_INDEX indicator
        /// </summary>
        public const uint LOOKUP_TBL_TOTAL_LEN = 141;

        /// <summary>
        /// Length of each key in Runtime Table
        /// </summary>
        public const uint LOOKUP_TBL_ENTRY_LEN = 7;

        /// <summary>
        /// Length of KDF dependencies or KDF required to be exported by HSM
        /// </summary>
        public const uint MAX_KDF_STRING_LEN = 256;

        /// <summary>
        /// Start Address of Customer defined region in CFPA
        /// </summary>
        public const uint CFPA_CUSTOMERDEFINED_STARTADDR = 646912;

        /// <summary>
        /// End Address of Customer defined region in CFPA
        /// </summary>
        public const uint CFPA_CUSTOMERDEFINED_ENDADDR = 647136;

        /// <summary>
        /// Start Address of Customer defined region in CMPA
        /// </summary>
        public const uint CMPA_CUSTOMERDEFINED_STARTADDR = 648448;

        /// <summary>
        /// End Address of Customer defined region in CMPA
        /// </summary>
        public const uint CMPA_CUSTOMERDEFINED_ENDADDR = 648672;

        /// <summary>
        /// check serial number length
        /// </summary>
        public const byte CERT_SERIAL_SIZE = 20;
    }

    /// <summary>
    /// ERROR_OK is 1, not 0, so a zero or default value does not count as success.
    /// </summary>
    public enum AlgoErrCode : ushort
    {
        ERROR_OK = 1,
        ERROR_UNKNOWN = 2,
        ERROR_INVALID_SYMM_KEY1_SIZE = 3,
        ERROR_INVALID_SYMM_KEY2_SIZE = 4,
        ERROR_INVALID_SYMM_KEY3_SIZE = 5,
        ERROR_INVALID_KDK_SIZE = 6,
        ERROR_PING_COMMAND = 7,
        ERROR_HSM_GETDATAOBJECT = 8,
        ERROR_HSM_SIGN = 9,
        ERROR_HSM_INVOKEPROVIDECHIPDATA = 10,
        ERROR_SP80038B_INVALID_KEY = 11,
        ERROR_SP800108_INVALID_KEY = 12,
        ERROR_ENCRYPTEDKEY_NULL = 13,
        ERROR_PROG_FLASH_ERR1 = 14,
        ERROR_PROG_FLASH_ERR2 = 15,
        ERROR_PROG_FLASH_ERR3 = 16,
        ERROR_INVALID_KDF = 17,
        ERROR_KEYPAIR_GET_TEMPLATE = 18,
        ERROR_KEYPAIR_PUBLIC_NULL = 19,
        ERROR_KEYPAIR_PRIVATE_NULL = 20,
        ERROR_INVALID_KEYPAIR_TYPE = 21,
        ERROR_HSM_GENERATEKEYPAIR = 22,
        ERROR_HSMCALL_DECRYPT = 23,
        ERROR_HSMCALL_ENCRYPT = 24,
        ERROR_DECRYPTEDKEY_NULL = 25,
        ERROR_VALIDATE_ENCRYPTEDKEY = 26,
        ERROR_USERCERT1_NULL = 27,
        ERROR_USERCERT2_NULL = 28,
        ERROR_SYMMKEY_MULTIPLECONFIG = 29,
        ERROR_SP80038B_INVALIDKEYSIZE = 30,
        ERROR_USERKEK_INVALID = 31,
        ERROR_READ_FLASH_ERR1 = 32,
        ERROR_READ_FLASH_ERR2 = 33,
        ERROR_READ_FLASH_ERR3 = 34,
        ERROR_VALIDATE_RUNTIMETBL = 35,
        ERROR_EMPTY_RUNTIME_TABLE = 36,
        ERROR_INVALID_SERIAL_NUMBER = 37,
        ERROR_HSMCALL_UPDATECERTIFICATE = 38,
        ERROR_HSMCALL_SIGN = 39,
        ERROR_HSMCALL_MERGE_CERTIFICATE_SIGNATURE = 40,
        ERROR_HSMCALL_GENERAL = 41,
        ERROR_KEYPAIR_PUBLIC_INVALIDSIZE = 42,
        ERROR_INVALID_RSA_COMPONENT_SIZE = 43,
        ERROR_INVALID_PUBKEY_SIZE = 44,
        ERROR_KEYPAIR_NULL = 45,
        ERROR_ERASE_ALL_FLASH_ERR1 = 46,
        ERROR_ERASE_ALL_FLASH_ERR2 = 47,
        ERROR_ERASE_ALL_FLASH_ERR3 = 48,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR1 = 49,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR2 = 50,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR3 = 51,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR4 = 52,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR5 = 53,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR6 = 54,
        ERROR_ERASE_FLASH_REGION_ERR1 = 55,
        ERROR_ERASE_FLASH_REGION_ERR2 = 56,
        ERROR_ERASE_FLASH_REGION_ERR3 = 57,
        ERROR_READ_IDCODE = 58,
        ERROR_CLEAR_STICKY_BITS = 59,
        ERROR_SWD_POWERUP = 60,
        ERROR_READ_MAILBOX_IDR = 61,
        ERROR_SELECT_DM_AP = 62,
        ERROR_RESYNC_REQ = 63,
        ERROR_POLLING_CSW = 64,
        ERROR_SWD_COMM = 65,
        ERROR_INVALID_RESPONSE_LEN = 66,
        ERROR_INVALID_RESPONSE_STATUS = 67,
        ERROR_START_DM_AP = 68,
        ERROR_EXIT_DM_AP = 69,
        ERROR_SET_FA_MODE = 70,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR7 = 71,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR8 = 72,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR9 = 73,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR10 = 74,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR11 = 75,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR12 = 76,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR13 = 77,
        ERROR_PUTMODULEINUNUSABLESTATE_ERR14 = 78,
        ERROR_PUBLIC_KEY_MISMATCH = 79,
        ERROR_HSMCALL_VERIFY = 80,
        ERROR_RUNTIMETABLE_OVERLAP = 81,

        //Start of Puf Error Codes
        ERROR_PUF_COMMAND_PARAMS = 0x100, /* 1, Error Occurred during PUF execute command params */
        ERROR_PUF_COMMAND_EXEC = 0x101, /* 2, Error occurred during PUF command execution */
        ERROR_PUF_COMMAND_RESPONSE = 0x102, /* 3, Error occurred during PUF command response */
        ERROR_PUF_COMMAND_STATUS = 0x103, /* 4, Error occurred during command status */
        ERROR_PUF_USERKEK_LENGTH = 0x110, /* 17, PUF Command Error: Userkek length Different  */
        ERROR_HSM_GETRANDOM = 0x111, /* 18, PUF: Error During HSM Call, HSM: Get Random */
        ERROR_PUF_SBKEK_LENGTH = 0x114, /* 21, PUF Command Error: Sbkek length Different  */
        //End of Puf Error Codes

        //Start of Mboxmgr Error Codes
        ERROR_COMMAND_PARAMS = 0x120, /* 1, Error Occurred during Mboxmgr execute command params */
        ERROR_COMMAND_EXEC = 0x121, /* 2, Error occurred during Mboxmgr command execution */
        ERROR_COMMAND_RESPONSE = 0x122, /* 3, Error occurred during Mboxmgr command response */
        ERROR_COMMAND_STATUS = 0x123, /* 4, Error occurred during command status */
        ERROR_INVALID_LENGTH = 0x124, /* 5, Returned data length is different from expected length, validation purpose only */
        ERROR_DATA_IS_NULL = 0x125, /* 6,  Client passed Data is NULL */
        ERROR_FIELD_NOT_EMPTY = 0x126, /* 7,  Field is not empty */
        ERROR_INVALID_INDEX = 0x127, /* 8,  Error occurred during Invalid Index */
        ERROR_VERIFY_FAILED = 0x128, /* 9,  Verification Process Failed */
        ERROR_PROGRAM_FAILED = 0x129, /* 10, Program Process Failed */
        ERROR_BLANK_CHECK_FAILED = 0x12A, /* 11, Blank check Failed */
        ERROR_PRINCE_CONFIG_PARAMS1 = 0x12B, /* 12, Error occurred, Prince StartAddress & Length is not set */
        ERROR_PRINCE_CONFIG_PARAMS2 = 0x12C, /* 13, Error occurred, Prince Code name is not set */
        ERROR_PRINCE_CONFIG = 0x12D, /* 14, Error occurred, Prince Configuration */
        ERROR_PRINCE0_CONFIG = 0x12E, /* 15, Error occurrd, Prince 0 Configuration */
        ERROR_PRINCE1_CONFIG = 0x12F, /* 16, Error occurrd, Prince 1 Configuration */
        ERROR_PRINCE2_CONFIG = 0x130, /* 17, Error occurrd, Prince 2 Configuration */
        //End of Mboxmgr Error Codes

    }

    /// <summary>
    /// Command numbers sent to the debug mailbox; the gaps at 2 and 8 to 15 are not defined here.
    /// </summary>
    public enum AlgoNxpDebugMboxCmd : uint
    {
        START_DM_AP = 1,
        BULK_ERASE = 3,
        EXIT_DM_AP = 4,
        ENTER_ISP_MODE = 5,
        SET_FA_MODE = 6,
        START_DEBUG_SESSION = 7,
        DEBUG_AUTH_START = 16,
        DEBUG_AUTH_RESPONSE = 17,
    }
}
