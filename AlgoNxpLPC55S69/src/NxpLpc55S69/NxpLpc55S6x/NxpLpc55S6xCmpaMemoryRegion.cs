/*
 * Models the 512-byte CMPA page as editable fields, each an ImageSpecialFeature at a fixed byte
 * offset from the CMPA base address in the parameters. The constructor lays out every field with
 * zero-based defaults, and some 32-bit registers also get a mask of the bits they may use.
 * Validate then checks each field on its own: reserved bits, and the rule that the upper and lower
 * halves of the two debug-policy registers are inverses. It also cross-checks fields against the
 * security data object given to the constructor: firmware protection, image type, debug access and
 * the generate-digest flag. The GenerateCmpaSha256 property reads and writes straight through to
 * that same object.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverInterface.Driver.SpecialFeature;
using AlgoBase;
using AlgoNxpLPC55S69;

namespace NxpLpc55S69.NxpLpc55S6x
{
  /// <summary>
  /// CMPA Region class, defines the CMPA memory properties.
  /// </summary>
  [Serializable]
  public class NxpLpc55S6xCmpaMemoryRegion : MemoryRegionV4, IRegionValidation
  {
    #region Private Members
    NxpLPC55S69Helper.NxpLPC55S69Parameters _params;
    /// <summary>
    /// Security options from the constructor. Validate compares the CMPA fields against them, and
    /// GenerateCmpaSha256 stores its value here instead of in the region.
    /// </summary>
    NxpLpc55S6xSecurityData _secData;
    #endregion

    #region Public Properties
    /// <summary>
    /// Offset 0 of the page. Its mask 0xFF0001F0 lists the bits Validate allows to be set; any
    /// other set bit counts as a reserved-bit error.
    /// </summary>
    [Configurable("Boot CFG", ConfigurationAccess.ReadWriteAccess, "Boot configuration. Define boot speed, default ISP mode, boot failure indication using GPIO port pin. 32-bit register, byte order is Little-Endian (MSB at offset 0x3 and LSB at offset 0x0).", "CMPA", ConfigurationPresentation.HexValue)]
    public NxpLpc55S6xHelper.ImageSpecialFeatureConfig BootCfg
    {
      get;
      set;
    }

    /// <summary>
    /// Offset 4, mask 0x0000001F, so only the low five bits may be set.
    /// </summary>
    [Configurable("SPI Flash CFG", ConfigurationAccess.ReadWriteAccess, "32-bit register, byte order is Little-Endian (MSB at offset 0x7 and LSB at offset 0x4).", "CMPA", ConfigurationPresentation.HexValue)]
    public NxpLpc55S6xHelper.ImageSpecialFeatureConfig SpiFlashCfg
    {
      get;
      set;
    }

    [Configurable("USB ID", ConfigurationAccess.ReadWriteAccess, "Define USB Product ID and USB Vendor ID. 32-bit register, byte order is Little-Endian (MSB at offset 0xB and LSB at offset 0x8).", "CMPA", ConfigurationPresentation.HexValue)]
    public ImageSpecialFeature UsbId
    {
      get;
      set;
    }

    [Configurable("SDIO CFG", ConfigurationAccess.ReadWriteAccess, "Define SDIO CFG. 32-bit register, byte order is Little-Endian (MSB at offset 0xF and LSB at offset 0xC).", "CMPA", ConfigurationPresentation.HexValue)]
    public ImageSpecialFeature SdioCfg
    {
      get;
      set;
    }

    /// <summary>
    /// Offset 16, masked with 0xFFFF83FF. Validate also requires a nonzero value to hold the
    /// bitwise inverse of its low 16 bits in its high 16 bits.
    /// </summary>
    [Configurable("DCFG CC SOCU PIN", ConfigurationAccess.ReadWriteAccess, "Security Policy for Debug access control. 32-bit register, byte order is Little-Endian (MSB at offset 0x13 and LSB at offset 0x10).", "CMPA", ConfigurationPresentation.HexValue)]
    public NxpLpc55S6xHelper.ImageSpecialFeatureConfig DcfgCcSocuPin
    {
      get;
      set;
    }

    /// <summary>
    /// Offset 20, with the same inverse-halves rule as DcfgCcSocuPin but the mask 0xFFFF03FF.
    /// </summary>
    [Configurable("DCFG CC SOCU DFLT", ConfigurationAccess.ReadWriteAccess, "Security Policy for Debug access control. 32-bit register, byte order is Little-Endian (MSB at offset 0x17 and LSB at offset 0x14).", "CMPA", ConfigurationPresentation.HexValue)]
    public NxpLpc55S6xHelper.ImageSpecialFeatureConfig DcfgCcSocuDflt
    {
      get;
      set;
    }

    [Configurable("DAP Vendor Usage Fixed", ConfigurationAccess.ReadWriteAccess, "Recommended to use this field to identify department or model number. 32-bit register, byte order is Little-Endian (MSB at offset 0x1B and LSB at offset 0x18).", "CMPA", ConfigurationPresentation.HexValue)]
    public ImageSpecialFeature DapVenUsgFixed
    {
      get;
      set;
    }

    /// <summary>
    /// Offset 28. Validate treats secure boot as enabled when either of the top two bits (mask
    /// 0xC0000000) is set, and that result drives the image type and ROTKH checks.
    /// </summary>
    [Configurable("Secure Boot CFG", ConfigurationAccess.ReadWriteAccess, "Secure Boot configuration flags. 32-bit register, byte order is Little-Endian (MSB at offset 0x1F and LSB at offset 0x1C).", "CMPA", ConfigurationPresentation.HexValue)]
    public NxpLpc55S6xHelper.ImageSpecialFeatureConfig SecureBootCfg
    {
      get;
      set;
    }

    /// <summary>
    /// Offset 32. With firmware protection on, Validate additionally requires bits 11:0 to be zero,
    /// on top of the mask 0x3F3F0FFF.
    /// </summary>
    [Configurable("Prince Base ADDR", ConfigurationAccess.ReadWriteAccess, "PRINCE configuration and region base addresses. 32-bit register, byte order is Little-Endian (MSB at offset 0x23 and LSB at offset 0x20).", "CMPA", ConfigurationPresentation.HexValue)]
    public NxpLpc55S6xHelper.ImageSpecialFeatureConfig PrinceBaseAddr
    {
      get;
      set;
    }

    [Configurable("Prince SR 0", ConfigurationAccess.ReadWriteAccess, "Prince Region 0, sub-region enable. 32-bit register, byte order is Little-Endian (MSB at offset 0x27 and LSB at offset 0x24).", "CMPA", ConfigurationPresentation.HexValue)]
    public ImageSpecialFeature PrinceSr0
    {
      get;
      set;
    }

    [Configurable("Prince SR 1", ConfigurationAccess.ReadWriteAccess, "Prince Region 1, sub-region enable. 32-bit register, byte order is Little-Endian (MSB at offset 0x2B and LSB at offset 0x28).", "CMPA", ConfigurationPresentation.HexValue)]
    public ImageSpecialFeature PrinceSr1
    {
      get;
      set;
    }

    [Configurable("Prince SR 2", ConfigurationAccess.ReadWriteAccess, "Prince Region 2, sub-region enable. 32-bit register, byte order is Little-Endian (MSB at offset 0x2F and LSB at offset 0x2C).", "CMPA", ConfigurationPresentation.HexValue)]
    public ImageSpecialFeature PrinceSr2
    {
      get;
      set;
    }

    [Configurable("XTAL 32KHz CapaBank Trim", ConfigurationAccess.ReadWriteAccess, "32 KHz External Oscillator configuration. 32-bit register, byte order is Little-Endian (MSB at offset 0x33 and LSB at offset 0x30).", "CMPA", ConfigurationPresentation.HexValue)]
    public ImageSpecialFeature Xtal32Khz
    {
      get;
      set;
    }

    [Configurable("XTAL 16MHz CapaBank Trim", ConfigurationAccess.ReadWriteAccess, "16 MHz External Oscillator configuration. 32-bit register, byte order is Little-Endian (MSB at offset 0x37 and LSB at offset 0x34).", "CMPA", ConfigurationPresentation.HexValue)]
    public ImageSpecialFeature Xtal16Mhz
    {
      get;
      set;
    }

    [Configurable("Flash Remap Size", ConfigurationAccess.ReadWriteAccess, "32-bit register, byte order is Little-Endian (MSB at offset 0x3B and LSB at offset 0x38).", "CMPA", ConfigurationPresentation.HexValue)]
    public ImageSpecialFeature FlashRemapSz
    {
      get;
      set;
    }

    [Configurable("Flash Remap Offset", ConfigurationAccess.ReadWriteAccess, "32-bit register, byte order is Little-Endian (MSB at offset 0x3F and LSB at offset 0x3C).", "CMPA", ConfigurationPresentation.HexValue)]
    public ImageSpecialFeature FlashRemapOfs
    {
      get;
      set;
    }

    /// <summary>
    /// Thirty-two bytes at offset 80 (0x50). Validate rejects an all-zero value whenever secure
    /// boot is enabled.
    /// </summary>
    [Configurable("ROTKH", ConfigurationAccess.ReadWriteAccess, "Root Key Table Hash. SHA-256 hash of SHA-256 hashes of up to 4 root public keys. Byte order starts from byte ROTKH[31] (at offset 0x50) to byte ROTKH[0] (at offset 0x6F).", "CMPA", ConfigurationPresentation.ByteArrayValue)]
    public ImageSpecialFeature Rotkh
    {
      get;
      set;
    }

    [Configurable("Customer defined 224B", ConfigurationAccess.ReadWriteAccess, "Customer defined area (224 Bytes). Byte order starts from offset 0x100 to offset 0x1DF.", "CMPA", ConfigurationPresentation.ByteArrayValue)]
    public ImageSpecialFeature CustomDefined
    {
      get;
      set;
    }

    /// <summary>
    /// Thirty-two bytes at offset 480, the last bytes of the page. When GenerateCmpaSha256 is set,
    /// Validate requires all of them to be zero.
    /// </summary>
    [Configurable("SHA-256 Digest", ConfigurationAccess.ReadWriteAccess, "SHA-256 hash over CMPA page. Byte order starts from offset 0x1E0 to offset 0x1FF.", "CMPA", ConfigurationPresentation.ByteArrayValue)]
    public ImageSpecialFeature Sha256
    {
      get;
      set;
    }

    /// <summary>
    /// No backing field of its own: get and set go through _secData, so the value Validate sees is
    /// whatever that object holds.
    /// </summary>
    [Configurable("Generate SHA-256 Digest", ConfigurationAccess.ReadWriteAccess, "Generate SHA-256 Digest over CMPA page (excluding last 32 bytes corresponding to SHA-256 Digest). When this option is selected (checked), 'SHA-256 Digest' field shall be set to default value - that is all bytes must be 0x00.", ConfigurationPresentation.Checkbox)]
    public bool GenerateCmpaSha256
    {
      get
      {
        return _secData.GenCmpaSha256;
      }

      set
      {
        _secData.GenCmpaSha256 = value;
      }
    }
    #endregion

    #region Constructor

    /// <summary>
    /// The fields placed below run from offset 0 up to 480 + 32 = 512, which matches the 512 passed
    /// to the base. _secData is assigned only at the end, and nothing before that point reads
    /// GenerateCmpaSha256.
    /// </summary>
    public NxpLpc55S6xCmpaMemoryRegion(string name, long memoryMapOffset, IDictionary<string, string> regionFeature, NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLpc55S6xSecurityData secData) :
      base(name, 1L, 512L, 0x00000000L, 0x00, 512L, false, memoryMapOffset, regionFeature)
    {
      // The sixteen 32-bit registers sit at offsets 0 to 60 in steps of 4. The
      // ImageSpecialFeatureConfig ones carry the mask that Validate uses for its reserved-bit
      // test, while the plain ImageSpecialFeature ones have no bit check.
      BootCfg = new NxpLpc55S6xHelper.ImageSpecialFeatureConfig((uint)0x00000000, param.CmpaAddress + 0, 4, 0xFF0001F0U);
      SpiFlashCfg = new NxpLpc55S6xHelper.ImageSpecialFeatureConfig((uint)0x00000000, param.CmpaAddress + 4, 4, 0x0000001FU);
      UsbId = new ImageSpecialFeature((uint)0x00000000, param.CmpaAddress + 8, 4); //USB_ID
      SdioCfg = new ImageSpecialFeature((uint)0x00000000, param.CmpaAddress + 12, 4); //SDIO_CFG
      DcfgCcSocuPin = new NxpLpc55S6xHelper.ImageSpecialFeatureConfig((uint)0x00000000, param.CmpaAddress + 16, 4, 0xFFFF83FFU); //DCFG_CC_SOCU_PIN
      DcfgCcSocuDflt = new NxpLpc55S6xHelper.ImageSpecialFeatureConfig((uint)0x00000000, param.CmpaAddress + 20, 4, 0xFFFF03FFU); //DCFG_CC_SOCU_DFLT
      DapVenUsgFixed = new ImageSpecialFeature((uint)0x00000000, param.CmpaAddress + 24, 4); //DAP_VENDOR_USAGE
      SecureBootCfg = new NxpLpc55S6xHelper.ImageSpecialFeatureConfig((uint)0x00000000, param.CmpaAddress + 28, 4, 0xC0003FFFU);
      PrinceBaseAddr = new NxpLpc55S6xHelper.ImageSpecialFeatureConfig((uint)0x00000000, param.CmpaAddress + 32, 4, 0x3F3F0FFFU); //PRINCE_BASE_ADDR
      PrinceSr0 = new ImageSpecialFeature((uint)0x00000000, param.CmpaAddress + 36, 4); //PRINCE_SR0
      PrinceSr1 = new ImageSpecialFeature((uint)0x00000000, param.CmpaAddress + 40, 4); //PRINCE_SR1
      PrinceSr2 = new ImageSpecialFeature((uint)0x00000000, param.CmpaAddress + 44, 4); //PRINCE_SR2
      Xtal32Khz = new ImageSpecialFeature((uint)0x00000000, param.CmpaAddress + 48, 4); //XTAL32K_CAPABANK_TRIM
      Xtal16Mhz = new ImageSpecialFeature((uint)0x00000000, param.CmpaAddress + 52, 4); //XTAL16M_CAPABANK_TRIM
      FlashRemapSz = new ImageSpecialFeature((uint)0x00000000, param.CmpaAddress + 56, 4); //FLASH_REMAP_SIZE
      FlashRemapOfs = new ImageSpecialFeature((uint)0x00000000, param.CmpaAddress + 60, 4); //FLASH_REMAP_OFFSET

      // ROTKH starts at offset 80, so offsets 64 to 79 get no field here.
      var rotkh = new byte[32];
      rotkh = NxpLPC55S69Helper.Initialize(rotkh, 0);
      Rotkh = new ImageSpecialFeature(rotkh, param.CmpaAddress + 80, 32); //ROTKH

      // The customer area fills offsets 256 to 479, ending exactly where the digest begins.
      // Offsets 112 to 255 get no field.
      var custom224B = new byte[224];
      custom224B = NxpLPC55S69Helper.Initialize(custom224B, 0);
      CustomDefined = new ImageSpecialFeature(custom224B, param.CmpaAddress + 256, 224); //128BIT_EXT_RESERVED

      // The digest takes its initial bytes from the rotkh array built above, at offset 480.
      Sha256 = new ImageSpecialFeature(rotkh, param.CmpaAddress + 480, 32); //CMPA_SHA256

      _secData = secData;
      _params = param;
    }
    #endregion

    #region PublicMethods
    /// <summary>
    /// Runs every check in turn and never stops early, adding one error with code 32 to errors for
    /// each failure. It returns true when at least one error was added, so true means the region is
    /// invalid. The errors collection must be non-null because the method adds to it directly.
    /// </summary>
    public bool Validate(ref Collection<DriverValidationError> errors)
    {
      var hasValidationErrors = false;

      // Reserved-bit test: masking must leave the value unchanged. For example, 0x00000200 AND
      // 0xFF0001F0 gives 0, which differs from 0x200, so bit 9 is reported as reserved.
      if ((((uint)BootCfg.Value & BootCfg.MaskValue) != (uint)BootCfg.Value))
      {
        var msg = string.Format("Invalid 'BOOT_CFG' Register value 0x{0:X8}. Reserved bits shall be set to '0'.", (uint)BootCfg.Value);
        errors.Add(new DriverValidationError(32, msg));
        hasValidationErrors = true;
      }

      if ((((uint)SpiFlashCfg.Value & SpiFlashCfg.MaskValue) != (uint)SpiFlashCfg.Value))
      {
        var msg = string.Format("Invalid 'SPI_FLASH_CFG' Register value 0x{0:X8}. Reserved bits shall be set to '0'.", (uint)SpiFlashCfg.Value);
        errors.Add(new DriverValidationError(32, msg));
        hasValidationErrors = true;
      }

      if ((((uint)DcfgCcSocuPin.Value & DcfgCcSocuPin.MaskValue) != (uint)DcfgCcSocuPin.Value))
      {
        var msg = string.Format("Invalid 'DCFG_CC_SOCU_PIN' Register value 0x{0:X8}. Reserved bits shall be set to '0'.", (uint)DcfgCcSocuPin.Value);
        errors.Add(new DriverValidationError(32, msg));
        hasValidationErrors = true;
      }

      // Zero is exempt; otherwise the high half must equal the ushort complement of the low half.
      // 0xFFFE0001 passes, because ~0x0001 is 0xFFFE, but 0x00010001 fails. This test is separate
      // from the mask test above, so one value can cause both errors.
      if (((uint)DcfgCcSocuPin.Value != 0x00000000) && (((((uint)DcfgCcSocuPin.Value & 0xFFFF0000) >> 16) & 0x0000FFFF) != (ushort)~((uint)DcfgCcSocuPin.Value & 0x0000FFFF)))
      {
        var msg = string.Format("Invalid 'DCFG_CC_SOCU_PIN' Register value 0x{0:X8}. Most significant 16 bits shall be inverse value of least significant 16 bits.", (uint)DcfgCcSocuPin.Value);
        errors.Add(new DriverValidationError(32, msg));
        hasValidationErrors = true;
      }

      if ((((uint)DcfgCcSocuDflt.Value & DcfgCcSocuDflt.MaskValue) != (uint)DcfgCcSocuDflt.Value))
      {
        var msg = string.Format("Invalid 'DCFG_CC_SOCU_DFLT' Register value 0x{0:X8}. Reserved bits shall be set to '0'.", (uint)DcfgCcSocuDflt.Value);
        errors.Add(new DriverValidationError(32, msg));
        hasValidationErrors = true;
      }

      if (((uint)DcfgCcSocuDflt.Value != 0x00000000) && ((((((uint)DcfgCcSocuDflt.Value & 0xFFFF0000) >> 16) & 0x0000FFFF) != (ushort)~((uint)DcfgCcSocuDflt.Value & 0x0000FFFF))))
      {
        var msg = string.Format("Invalid 'DCFG_CC_SOCU_DFLT' Register value 0x{0:X8}. Most significant 16 bits shall be inverse value of least significant 16 bits.", (uint)DcfgCcSocuDflt.Value);
        errors.Add(new DriverValidationError(32, msg));
        hasValidationErrors = true;
      }

      if ((((uint)SecureBootCfg.Value & SecureBootCfg.MaskValue) != (uint)SecureBootCfg.Value))
      {
        var msg = string.Format("Invalid 'SECURE_BOOT_CFG' Register value 0x{0:X8}. Reserved bits shall be set to '0'.", (uint)SecureBootCfg.Value);
        errors.Add(new DriverValidationError(32, msg));
        hasValidationErrors = true;
      }

      if ((((uint)PrinceBaseAddr.Value & PrinceBaseAddr.MaskValue) != (uint)PrinceBaseAddr.Value))
      {
        var msg = string.Format("Invalid 'PRINCE_BASE_ADDR' Register value 0x{0:X8}. Reserved bits shall be set to '0'.", (uint)PrinceBaseAddr.Value);
        errors.Add(new DriverValidationError(32, msg));
        hasValidationErrors = true;
      }

      #region CMPA PRINCE registers vs Firmware Protection
      // Firmware protection requires the PRINCE registers to stay at defaults: base address bits
      // 11:0 cleared and all three sub-region registers zero. Each failing register adds its own
      // error.
      if (_secData.FirmwareProtection)
      {
        // Clearing the low 12 bits must leave the value unchanged. For example, 0x00000001 fails,
        // while 0x01000000 passes this test.
        if ((((uint)PrinceBaseAddr.Value & 0xFFFFF000) != (uint)PrinceBaseAddr.Value))
        {
          var msg = string.Format("Conflicting values for 'Prince Base ADDR' register (0x{0:X8}) and 'Firmware Protection on Chip'. If 'Firmware Protection on Chip' is selected (box checked), bits [11:0] in 'Prince Base ADDR' register shall be set to default value (0x000).", (uint)PrinceBaseAddr.Value);
          errors.Add(new DriverValidationError(32, msg));
          hasValidationErrors = true;
        }

        if ((uint)PrinceSr0.Value != 0x00000000)
        {
          var msg = string.Format("Conflicting values for 'Prince SR 0' register (0x{0:X8}) and 'Firmware Protection on Chip'. If 'Firmware Protection on Chip' is selected (box checked), 'Prince SR 0' register shall be set to default value (0x00000000).", (uint)PrinceSr0.Value);
          errors.Add(new DriverValidationError(32, msg));
          hasValidationErrors = true;
        }

        if ((uint)PrinceSr1.Value != 0x00000000)
        {
          var msg = string.Format("Conflicting values for 'Prince SR 1' register (0x{0:X8}) and 'Firmware Protection on Chip'. If 'Firmware Protection on Chip' is selected (box checked), 'Prince SR 1' register shall be set to default value (0x00000000).", (uint)PrinceSr1.Value);
          errors.Add(new DriverValidationError(32, msg));
          hasValidationErrors = true;
        }

        if ((uint)PrinceSr2.Value != 0x00000000)
        {
          var msg = string.Format("Conflicting values for 'Prince SR 2' register (0x{0:X8}) and 'Firmware Protection on Chip'. If 'Firmware Protection on Chip' is selected (box checked), 'Prince SR 2' register shall be set to default value (0x00000000).", (uint)PrinceSr2.Value);
          errors.Add(new DriverValidationError(32, msg));
          hasValidationErrors = true;
        }
      }
      #endregion

      #region CMPA Secure Boot vs image type
      // Either top bit counts, so 0x40000000, 0x80000000 and 0xC0000000 all mean enabled.
      var isSecBootEnabled = ((uint)SecureBootCfg.Value & 0xC0000000U) != 0x0U;
      // Plain and CRC images conflict with secure boot enabled, and signed or encrypted-signed
      // images conflict with it disabled. Any other image type passes this check.
      if ((((ImageTypeOptions.PlainImage == _secData.ImageType) || (ImageTypeOptions.CrcImage == _secData.ImageType)) && isSecBootEnabled) ||
          ((ImageTypeOptions.SignedImage == _secData.ImageType || ImageTypeOptions.EncSignedImage == _secData.ImageType) && !isSecBootEnabled))
      {
        var msg = string.Format("Conflicting values for 'Image type' selection ({0}) and 'Secure Boot CFG' register (0x{1:X8}) in CMPA.", _secData.ImageType.ToString(), (uint)SecureBootCfg.Value);
        errors.Add(new DriverValidationError(32, msg));
        hasValidationErrors = true;
      }
      #endregion

      #region CMPA Secure Boot vs ROTKH
      if (isSecBootEnabled)
      {
        var isRotkhNonZero = false;
        // Value must hold a byte array of at least 32 bytes; the cast and the indexing depend on
        // it.
        var rotkhArr = (byte[])Rotkh.Value;

        // Stops at the first nonzero byte. An error is added only if all 32 bytes are zero.
        for (int i = 0; i < 8 * 4; i++)
        {
          if (0x00U != rotkhArr[i])
          {
            isRotkhNonZero = true;
            break;
          }
        }

        if (!isRotkhNonZero)
        {
          var msg = string.Format("Invalid value for 'ROTKH' field (all bytes set to 0x00) when 'Secure Boot CFG' register is set to 0x{0:X8}.", (uint)SecureBootCfg.Value);
          errors.Add(new DriverValidationError(32, msg));
          hasValidationErrors = true;
        }
      }
      #endregion

      #region CMPA DCFG_CC_SOCU_PIN & DCFG_CC_SOCU_DFLT vs Debug Access
      // Only these two debug options require both debug-policy registers to be zero. With any
      // other option, only the mask and inverse-halves checks apply to them.
      if ((DebugOptions.EnableAuthenticatedDebugging == _secData.DebugAccess) ||
          (DebugOptions.DisableDebugging == _secData.DebugAccess))
      {
        if ((uint)DcfgCcSocuPin.Value != 0x00000000)
        {
          var msg = string.Format("Conflicting values for 'DCFG_CC_SOCU_PIN' register (0x{0:X8}) and 'Debug Access' option ({1}).If '{1}' option is selected, 'DCFG_CC_SOCU_PIN' shall be set to default value (0x00000000).",  (uint)DcfgCcSocuPin.Value, _secData.DebugAccess.ToString());
          errors.Add(new DriverValidationError(32, msg));
          hasValidationErrors = true;
        }

        if ((uint)DcfgCcSocuDflt.Value != 0x00000000)
        {
          var msg = string.Format("Conflicting values for 'DCFG_CC_SOCU_DFLT' register (0x{0:X8}) and 'Debug Access' option ({1}).When '{1}' option is selected, 'DCFG_CC_SOCU_DFLT' shall be set to default value (0x00000000).", (uint)DcfgCcSocuDflt.Value, _secData.DebugAccess.ToString());
          errors.Add(new DriverValidationError(32, msg));
          hasValidationErrors = true;
        }
      }
      #endregion

      #region CMPA Generate SHA-256 Digest vs SHA-256 Digest field
      if (GenerateCmpaSha256)
      {
        var shaArr = (byte[])Sha256.Value;

        // Breaks at the first nonzero byte, so a nonzero digest gives at most one error however
        // many bytes are set.
        for (int i = 0; i < 8 * 4; i++)
        {
          if (0x00U != shaArr[i])
          {
            var msg = string.Format("If 'Generate SHA-256 Digest' is selected (box checked) for CMPA, 'SHA-256 Digest' field shall be set to default value (that is, all bytes set to 0x00).");
            errors.Add(new DriverValidationError(32, msg));
            hasValidationErrors = true;
            break;
          }
        }
      }
      #endregion

      // True means errors were found, not that validation succeeded.
      return hasValidationErrors;
    }
    #endregion

  }
}
