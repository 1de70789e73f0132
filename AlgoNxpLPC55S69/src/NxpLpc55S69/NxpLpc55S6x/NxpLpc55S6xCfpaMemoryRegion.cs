/*
 * Describes a 512-byte CFPA page as a set of read-only configurable fields and checks their values
 * before use. The constructor binds every field to an offset from the scratch address in the
 * utility parameters: 32-bit words from offset 0 to 0x2F, three 56-byte IV blocks, a 224-byte
 * customer area and a 32-byte digest that ends exactly at byte 512. Validate then tests the field
 * values against per-field masks, an inverted-halves rule, and the debug-access and
 * firmware-protection options held in the shared security data. Each broken rule adds one message
 * to the caller's collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using AlgoBase;
using AlgoNxpLPC55S69;

using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverInterface.Driver.SpecialFeature;

namespace NxpLpc55S69.NxpLpc55S6x
{
    /// <summary>
    /// CFPA memory region
    /// </summary>
    [Serializable]
    public class NxpLpc55S6xCfpaMemoryRegion : MemoryRegionV4, IRegionValidation
    {
        #region Private Variables

        /// <summary>
        /// NxpLpc55S6x security data
        /// </summary>
        private NxpLpc55S6xSecurityData _secData = null;

        /// <summary>
        /// Utility parameters
        /// </summary>
        private NxpLPC55S69Helper.NxpLPC55S69Parameters _params = null;

        #endregion

        #region ConfigurationParameters for CFPA Page registers

        /// <summary>
        /// Header Configuration
        /// </summary>
        [ConfigurableAttribute("Header", ConfigurationAccess.ReadOnly, "Header of CFPA. 32-bit register. Byte order is Little-Endian (MSB at offset 0x3 and LSB at offset 0x0).", "CFPA", ConfigurationPresentation.Number)]
        public ImageSpecialFeature Header { get; set; }

        /// <summary>
        /// Version Configuration
        /// </summary>
        [ConfigurableAttribute("Version", ConfigurationAccess.ReadOnly, "Version of CFPA. 32-bit register. Byte order is Little-Endian (MSB at offset 0x7 and LSB at offset 0x4).", "CFPA", ConfigurationPresentation.Number)]
        public ImageSpecialFeature Version { get; set; }

        /// <summary>
        /// Secure FwVersion Configuration
        /// </summary>
        [ConfigurableAttribute("Secure FW Version", ConfigurationAccess.ReadOnly, "Secure firmware version (Monotonic counter). 32-bit register. Byte order is Little-Endian (MSB at offset 0xB and LSB at offset 0x8).", "CFPA", ConfigurationPresentation.Number)]
        public ImageSpecialFeature SecureFwVersion { get; set; }

        /// <summary>
        /// Non Secure FwVersion Configuration
        /// </summary>
        [ConfigurableAttribute("Non Secure FW Version", ConfigurationAccess.ReadOnly, "Non Secure firmware version (Monotonic counter). 32-bit register. Byte order is Little-Endian (MSB at offset 0xF and LSB at offset 0xC).", "CFPA", ConfigurationPresentation.Number)]
        public ImageSpecialFeature NonSecureFwVersion { get; set; }

        /// <summary>
        /// Image Key Revoke Configuration
        /// </summary>
        [ConfigurableAttribute("Image Key Revoke", ConfigurationAccess.ReadOnly, "Image key revocation ID (Monotonic counter). 32-bit register. Byte order is Little-Endian (MSB at offset 0x13 and LSB at offset 0x10).", "CFPA", ConfigurationPresentation.Number)]
        public ImageSpecialFeature ImageKeyRevoke { get; set; }

        /// <summary>
        /// Rotkh revoke Configuration
        /// </summary>
        [ConfigurableAttribute("ROTKH Revoke", ConfigurationAccess.ReadOnly, "Used for revocation of individual Root keys. 32-bit register. Byte order is Little-Endian (MSB at offset 0x1B and LSB at offset 0x18).", "CFPA", ConfigurationPresentation.Number)]
        public NxpLpc55S6xHelper.ImageSpecialFeatureConfig RotkhRevoke { get; set; }

        /// <summary>
        /// VendorUsage Configuration
        /// </summary>
        [ConfigurableAttribute("Vendor Usage", ConfigurationAccess.ReadOnly,
            "Whenever a new version of CFPA page is written this field can have the same or a higher value (Monotonic counter). 32-bit register. Byte order is Little-Endian (MSB at offset 0x1F and LSB at offset 0x1C).", 
            "CFPA", ConfigurationPresentation.Number)]
        public NxpLpc55S6xHelper.ImageSpecialFeatureConfig VendorUsage { get; set; }

        /// <summary>
        /// DCFG CC SOCU NS PIN Configuration
        /// </summary>
        [ConfigurableAttribute("DCFG CC SOCU NS PIN", ConfigurationAccess.ReadOnly, "Non-Security Policy for Debug access control. 32-bit register. Byte order is Little-Endian (MSB at offset 0x23 and LSB at offset 0x20).", "CFPA", ConfigurationPresentation.Number)]
        public NxpLpc55S6xHelper.ImageSpecialFeatureConfig DcfgCcSocuNsPin { get; set; }

        /// <summary>
        /// DCFG CC SOCU NS Flt Configuration
        /// </summary>
        [ConfigurableAttribute("DCFG CC SOCU NS DFLT", ConfigurationAccess.ReadOnly, "Non-Security Policy for Debug access control. 32-bit register. Byte order is Little-Endian (MSB at offset 0x27 and LSB at offset 0x24).", "CFPA", ConfigurationPresentation.Number)]
        public NxpLpc55S6xHelper.ImageSpecialFeatureConfig DcfgCcSocuNsDflt { get; set; }

        /// <summary>
        /// Enable FA model Configuration
        /// </summary>
        [ConfigurableAttribute("Enable FA Mode", ConfigurationAccess.ReadOnly, "Sets the device in 'Returned' state. 32-bit register. Byte order is Little-Endian (MSB at offset 0x2B and LSB at offset 0x28).", "CFPA", ConfigurationPresentation.Number)]
        public NxpLpc55S6xHelper.ImageSpecialFeatureConfig EnableFaMode { get; set; }

        /// <summary>
        /// CMPA Prog In Progress Configuration
        /// </summary>
        [ConfigurableAttribute("CMPA Prog In Progress", ConfigurationAccess.ReadOnly, 
            "CMPA Programming ongoing (used by ROM bootloader). 32-bit register. Shall be set to 0x00000000 value.", 
            "CFPA", ConfigurationPresentation.Number)]
        public NxpLpc55S6xHelper.ImageSpecialFeatureConfig ProgInProgress { get; set; }

        /// <summary>
        /// Region 0 IV Code
        /// </summary>
        [ConfigurableAttribute("Prince Region 0 IV code", ConfigurationAccess.ReadOnly, "Initial vector value for PRINCE region 0 in PUF Key Code format (56 bytes). Byte order starts at offset 0x30 to offset 0x67. It is generated and used only by bootloader. This value shall not be modified by user.", "CFPA", ConfigurationPresentation.ASCII)]
        public ImageSpecialFeature Region0IVCode { get; set; }

        /// <summary>
        /// Region 1 IV Code
        /// </summary>
        [ConfigurableAttribute("Prince Region 1 IV code", ConfigurationAccess.ReadOnly, "Initial vector value for PRINCE region 1 in PUF Key Code format (56 bytes). Byte order starts at offset 0x68 to offset 0x9F. It is generated and used only by bootloader. This value shall not be modified by user.", "CFPA", ConfigurationPresentation.ASCII)]
        public ImageSpecialFeature Region1IVCode { get; set; }

        /// <summary>
        /// Region 2 IV code
        /// </summary>
        [ConfigurableAttribute("Prince Region 2 IV code", ConfigurationAccess.ReadOnly, "Initial vector value for PRINCE region 2 in PUF Key Code format (56 bytes). Byte order starts at offset 0xA0 to offset 0xD7. It is generated and used only by bootloader. This value shall not be modified by user.", "CFPA", ConfigurationPresentation.ASCII)]
        public ImageSpecialFeature Region2IVCode { get; set; }

        /// <summary>
        /// Custom defined 
        /// </summary>
        [ConfigurableAttribute("Customer defined 224B", ConfigurationAccess.ReadOnly, "Customer defined area (224 bytes). Byte order starts at offset 0x100 to offset 0x1DF.", "CFPA", ConfigurationPresentation.ASCII)]
        public ImageSpecialFeature CustomDefined { get; set; }

        /// <summary>
        /// SHA-256 hash
        /// </summary>
        [ConfigurableAttribute("SHA-256 Digest", ConfigurationAccess.ReadOnly, "SHA-256 hash over CFPA page. Byte order starts at offset 0x1E0 to offset 0x1FF.", "CFPA", ConfigurationPresentation.ASCII)]
        public ImageSpecialFeature Sha256 { get; set; }

        #endregion

        #region Constructor

        /// <param name="name">Memory region name</param>
        /// <param name="memoryMapOffset">Offset</param>
        /// <param name="regionFeature">Feature</param>
        /// <param name="param">Utility parameters</param>
        /// <param name="secData">Security data </param>
        public NxpLpc55S6xCfpaMemoryRegion(string name, 
            long memoryMapOffset, 
            IDictionary<string, string> regionFeature,
            NxpLPC55S69Helper.NxpLPC55S69Parameters param,
            NxpLpc55S6xSecurityData secData)
              : base(name,
              1,
              512,
              0,
              0,
              512,
              false,
              memoryMapOffset,
              regionFeature)
        {
            _params = param;
            // The security data is read later by Validate to decide whether the debug-policy and
            // IV-code rules apply.
            _secData = secData;
            // Offsets step by 4 from the scratch address, but offset 20 (0x14) is skipped, so the
            // word between ImageKeyRevoke and RotkhRevoke has no field.
            Header = new ImageSpecialFeature(0u, param.CfpaScratchAddress, 4);
            Version = new ImageSpecialFeature(0u, param.CfpaScratchAddress + 4, 4);
            SecureFwVersion = new ImageSpecialFeature(0u, param.CfpaScratchAddress + 8, 4);
            NonSecureFwVersion = new ImageSpecialFeature(0u, param.CfpaScratchAddress + 12, 4);
            ImageKeyRevoke = new ImageSpecialFeature(0u, param.CfpaScratchAddress + 16, 4);
            // The last argument of each config field is the allowed-bit mask that Validate
            // compares through MaskValue. With 0xFF, a value of 0x100 fails. With 0xFFFFFFFF for
            // VendorUsage, no value fails the mask test. With 0 for ProgInProgress, any nonzero
            // value fails.
            RotkhRevoke = new NxpLpc55S6xHelper.ImageSpecialFeatureConfig(0u, param.CfpaScratchAddress + 24, 4, 0xFFu);
            VendorUsage = new NxpLpc55S6xHelper.ImageSpecialFeatureConfig(0u, param.CfpaScratchAddress + 28, 4, 0xFFFFFFFFu);
            DcfgCcSocuNsPin = new NxpLpc55S6xHelper.ImageSpecialFeatureConfig(0u, param.CfpaScratchAddress + 32, 4, 0xFFFF82FFu);
            DcfgCcSocuNsDflt = new NxpLpc55S6xHelper.ImageSpecialFeatureConfig(0u, param.CfpaScratchAddress + 36, 4, 0xFFFF02FFu);
            EnableFaMode = new NxpLpc55S6xHelper.ImageSpecialFeatureConfig(0u, param.CfpaScratchAddress + 40, 4, 0xC33CA55Au);
            ProgInProgress = new NxpLpc55S6xHelper.ImageSpecialFeatureConfig(0u, param.CfpaScratchAddress + 44, 4, 0u);

            // The three IV blocks sit back to back at offsets 48, 104 and 160, 56 bytes each, and
            // end at 216 (0xD8); bytes 216 to 255 carry no field.
            byte[] bytes = NxpLPC55S69Helper.Initialize(new byte[56], 0);
            Region0IVCode = new ImageSpecialFeature(bytes, param.CfpaScratchAddress + 48, 56);
            Region1IVCode = new ImageSpecialFeature(bytes, param.CfpaScratchAddress + 104, 56);
            Region2IVCode = new ImageSpecialFeature(bytes, param.CfpaScratchAddress + 160, 56);

            // The customer area runs for 224 bytes, from 256 (0x100) to 479 (0x1DF).
            byte[] CustomData = NxpLPC55S69Helper.Initialize(new byte[224], 0);
            CustomDefined = new ImageSpecialFeature(CustomData, param.CfpaScratchAddress + 256, 224);

            byte[] DigestData = NxpLPC55S69Helper.Initialize(new byte[32], 0);
            // The digest occupies bytes 480 to 511, so the field layout ends at 512, the same
            // figure passed to the base constructor.
            Sha256 = new ImageSpecialFeature(DigestData, param.CfpaScratchAddress + 480, 32);
        }
        #endregion

        #region IRegionValidation

        /// <param name="errors"></param>
        public bool Validate(ref Collection<DriverValidationError> errors)
        {
            // Starts false and becomes true once any rule adds an error, so a true result means
            // errors were found. Later checks still run after a failure, so one call reports every
            // problem.
            bool ret = false;
            // Mask test: a value equals mask AND value only when no bit outside the mask is set,
            // so any 1 bit outside the allowed set adds an error. Zero always passes every mask
            // test in this method.
            if (!((uint)RotkhRevoke.Value == (RotkhRevoke.MaskValue & (uint)RotkhRevoke.Value)))
            {
                String message = String.Format("Invalid 'ROTKH_REVOKE' Register value 0x{0:X8}. Reserved bits shall be set to '0'.",
                             (uint)RotkhRevoke.Value);
                errors.Add(new DriverValidationError(DriverErrorCategory.Configuration, message));
                ret = true;
            }

            if (!((uint)VendorUsage.Value == (VendorUsage.MaskValue & (uint)VendorUsage.Value)))
            {
                String message = String.Format("Invalid 'VENDOR_USAGE' Register value 0x{0:X8}. Reserved bits shall be set to '0'.",
                             (uint)VendorUsage.Value);
                errors.Add(new DriverValidationError(DriverErrorCategory.Configuration, message));
                ret = true;
            }

            // A zero value is exempt from the inverted-halves rule. Otherwise the upper 16 bits
            // must equal the bitwise NOT of the lower 16 bits: 0xFFFE0001 passes because ~0x0001
            // is 0xFFFE, while 0x00010001 fails.
            if (0 != (uint)VendorUsage.Value)
            {
                // The ushort casts keep only 16 bits of the complement. The full uint complement
                // would also have its upper 16 bits set, so it could never equal the shifted upper
                // half.
                if (!(((ushort)(((uint)VendorUsage.Value >> 16) & 0xFFFF)) == (ushort)~((uint)VendorUsage.Value & 0xFFFF)))
                {
                    String message = String.Format("Invalid 'VENDOR_USAGE' Register value 0x{0:X8}. Most significant 16 bits shall be inverse value of least significant 16 bits.",
                                 (uint)VendorUsage.Value);
                    errors.Add(new DriverValidationError(DriverErrorCategory.Configuration, message));
                    ret = true;
                }
            }

            // The mask passed for this field is 0xFFFF82FF, so bit 8 (0x100) is not allowed; for
            // example 0xFEFF0100 fails here.
            if (!((uint)DcfgCcSocuNsPin.Value == (DcfgCcSocuNsPin.MaskValue & (uint)DcfgCcSocuNsPin.Value)))
            {
                String message = String.Format("Invalid 'DCFG_CC_SOCU_NS_PIN' Register value 0x{0:X8}. Reserved bits shall be set to '0'.",
                             (uint)DcfgCcSocuNsPin.Value);
                errors.Add(new DriverValidationError(DriverErrorCategory.Configuration, message));
                ret = true;
            }

            // This is the same inverted-halves rule as for VendorUsage. A value that breaks both
            // this rule and the mask test gets two separate messages.
            if (0 != (uint)DcfgCcSocuNsPin.Value)
            {
                if (!(((ushort)(((uint)DcfgCcSocuNsPin.Value >> 16) & 0xFFFF)) == (ushort)~((uint)DcfgCcSocuNsPin.Value & 0xFFFF)))
                {
                    String message = String.Format("Invalid 'DCFG_CC_SOCU_NS_PIN' Register value 0x{0:X8}. Most significant 16 bits shall be inverse value of least significant 16 bits.",
                                 (uint)DcfgCcSocuNsPin.Value);
                    errors.Add(new DriverValidationError(DriverErrorCategory.Configuration, message));
                    ret = true;
                }
            }

            // This mask is 0xFFFF02FF, which differs from the PIN register's mask only in bit 15.
            // A low half containing 0x8000 fails here but would pass the PIN mask.
            if (!((uint)DcfgCcSocuNsDflt.Value == (DcfgCcSocuNsDflt.MaskValue & (uint)DcfgCcSocuNsDflt.Value)))
            {
                String message = String.Format("Invalid 'DCFG_CC_SOCU_NS_DFLT' Register value 0x{0:X8}. Reserved bits shall be set to '0'.",
                             (uint)DcfgCcSocuNsDflt.Value);
                errors.Add(new DriverValidationError(DriverErrorCategory.Configuration, message));
                ret = true;
            }

            if (0 != (uint)DcfgCcSocuNsDflt.Value)
            {
                if (!(((ushort)(((uint)DcfgCcSocuNsDflt.Value >> 16) & 0xFFFF)) == (ushort)~((uint)DcfgCcSocuNsDflt.Value & 0xFFFF)))
                {
                    String message1 = String.Format("Invalid 'DCFG_CC_SOCU_NS_DFLT' Register value 0x{0:X8}. Most significant 16 bits shall be inverse value of least significant 16 bits.",
                                 (uint)DcfgCcSocuNsDflt.Value);
                    errors.Add(new DriverValidationError(DriverErrorCategory.Configuration, message1));
                    ret = true;
                }
            }

            // When the security data selects authenticated or disabled debugging, both
            // debug-policy words must stay zero. A nonzero value is reported as a conflict even if
            // it passed the mask and inverted-halves checks above.
            if ((DebugOptions.EnableAuthenticatedDebugging == _secData.DebugAccess) || (DebugOptions.DisableDebugging == _secData.DebugAccess))
            {
                if (0 != ((uint)DcfgCcSocuNsPin.Value))
                {
                    String message = String.Format("Conflicting values for 'DCFG_CC_SOCU_NS_PIN' register (0x{0:X8}) and 'Debug Access' option ({1}).If '{1}' option is selected, 'DCFG_CC_SOCU_NS_PIN' shall be set to default value (0x00000000).",
                        (uint)DcfgCcSocuNsPin.Value, _secData.DebugAccess.ToString());
                    errors.Add(new DriverValidationError(DriverErrorCategory.Configuration, message));
                    ret = true;
                }

                if (0 != ((uint)DcfgCcSocuNsDflt.Value))
                {
                    String message = String.Format("Conflicting values for 'DCFG_CC_SOCU_NS_DFLT' register (0x{0:X8}) and 'Debug Access' option ({1}).If '{1}' option is selected, 'DCFG_CC_SOCU_NS_DFLT' shall be set to default value (0x00000000).",
                        (uint)DcfgCcSocuNsDflt.Value, _secData.DebugAccess.ToString());
                    errors.Add(new DriverValidationError(DriverErrorCategory.Configuration, message));
                    ret = true;
                }
            }

            // Only bits outside this field's mask cause a failure; there is no inverted-halves
            // check for this register.
            if (!((uint)EnableFaMode.Value == (EnableFaMode.MaskValue & (uint)EnableFaMode.Value)))
            {
                String message = String.Format("Invalid 'ENABLE_FA_MODE' Register value 0x{0:X8}. Reserved bits shall be set to '0'.",
                             (uint)EnableFaMode.Value);
                errors.Add(new DriverValidationError(DriverErrorCategory.Configuration, message));
                ret = true;
            }

            // The mask for this field is 0, so any nonzero value fails, which enforces the
            // required 0x00000000.
            if (!((uint)ProgInProgress.Value == (ProgInProgress.MaskValue & (uint)ProgInProgress.Value)))
            {
                String message = String.Format("Invalid 'CMPA_PROG_IN_PROGRESS' Register value 0x{0:X8}. Reserved bits shall be set to '0'.",
                             (uint)ProgInProgress.Value);
                errors.Add(new DriverValidationError(DriverErrorCategory.Configuration, message));
                ret = true;
            }

            // The IV blocks are checked only when firmware protection is selected; in that case
            // every byte of each block must be zero.
            if (_secData.FirmwareProtection == true)
            {
                List<ImageSpecialFeature> imageSpecialFeatureListIvCode = new List<ImageSpecialFeature>()
                {
                    Region0IVCode,
                    Region1IVCode,
                    Region2IVCode
                };

                // i serves both as the list index and as the region number in the message, because
                // the list is built in the order Region0, Region1, Region2.
                for(int i = 0; i < imageSpecialFeatureListIvCode.Count; i++)
                {
                    // Value must hold a byte array of at least 56 bytes; otherwise the cast or the
                    // indexing below throws instead of adding an error.
                    byte[] IvCodeData = (byte[])(imageSpecialFeatureListIvCode[i].Value);
                    for (int j = 0; j < 56; j++)
                    {
                        if (0 != IvCodeData[j])
                        {
                            errors.Add(new DriverValidationError(DriverErrorCategory.Configuration,
                                String.Format("If 'Firmware Protection on Chip' is selected (box checked), 'Prince Region {0} IV Code' must be set to default value (all bytes set to 0x00).", 
                                i)));
                            ret = true;
                            // break leaves only the byte loop, so each region adds at most one
                            // message while the remaining regions are still checked.
                            break;
                        }
                    }
                }
            }

            // True means at least one DriverValidationError was added to errors; false means none
            // of the rules above fired.
            return ret;
        }

        #endregion
    }
}
