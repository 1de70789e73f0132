namespace AlgoNxpLPC55S69.ISPProtocol
{
    /// <summary>
    /// Enums for the Status Groups and Codes.
    /// </summary>
    public enum BlStatusGroups : ushort
    {
        kStatusGroup_Bootloader = 100,
        kStatusGroup_SBLoader,
        kStatusGroup_MemoryInterface,
        kStatusGroup_PropertyStore,
        kStatusGroup_AppCrcCheck,
        kStatusGroup_Packetizer,
        kStatusGroup_ReliableUpdate,
        kStatusGroup_Authentication,
        kStatusGroup_RomApi
    }

    public enum BlStatus : ushort
    {
        /// <summary>
        /// Codes are group * 100 + index, so 10000 is group 100 (Bootloader); 10002 and up are its
        /// later entries.
        /// </summary>
        kStatus_UnknownCommand = 10000,
        kStatus_SecurityViolation,
        kStatus_AbortDataPhase = 10002,
        kStatus_Ping,
        kStatus_NoResponse,
        kStatus_NoResponseExpected,
        kStatus_CommandUnsupported
    }

    /// <summary>
    /// Enums for bootloader generic status.
    /// </summary>
    public enum GenericStatus : ushort
    {
        /// <summary>
        /// Zero must stay success; Ping and other code compare statuses with 0 directly.
        /// </summary>
        kStatus_Success = 0,
        kStatus_Fail, // = 1...
        kStatus_ReadOnly,
        kStatus_OutOfRange,
        kStatus_InvalidArgument,
        kStatus_Timeout,
        kStatus_NoTransferInProgress
    }

    /// <summary>
    /// Enums for Memory ID
    /// </summary>
    public enum BlMemoryID : ushort
    {
        kMemoryInternal           = 0,
        kMemoryQuadSpi0           = 1,
        kMemoryIFR0               = 4,
        kMemorySemcNor            = 8,
        kMemoryFlexSpiNor         = 9,
        kMemorySpifiNor           = 10,
        kMemoryFlashExecuteOnly   = 16,
        kMemorySemcNand           = 256,
        kMemorySpiNand            = 257,
        kMemorySpiNorEeprom       = 272,
        kMemoryI2cNorEeprom       = 273,
        kMemorySDCard             = 288,
        kMemoryMMCCard            = 289
    }

    public enum CmdKeyProvOps : ushort
    {
        kKeyProvisioning_Operation_Enroll = 0,
        kKeyProvisioning_Operation_SetUserKey,
        kKeyProvisioning_Operation_SetIntrinsicKey,
        kKeyProvisioning_Operation_WriteNonVolatile,
        kKeyProvisioning_Operation_ReadNonVolatile,
        kKeyProvisioning_Operation_WriteKeyStore,
        kKeyProvisioning_Operation_ReadKeyStore
    }

    /// <summary>
    /// Response tags are command tags with the high nibble 0xa0 set, e.g. ReadMemory 0x03 answered
    /// by 0xa3.
    /// </summary>
    public enum CmdTAGs : ushort
    {
        //! Responses
        kCommandTag_GenericResponse         = 0xa0,
        kCommandTag_ReadMemoryResponse      = 0xa3,
        kCommandTag_GetPropertyResponse     = 0xa7,
        kCommandTag_FlashReadOnceResponse   = 0xaf,
        kCommandTag_FlashReadResourceResponse = 0xb0,
        kCommandTag_GenerateKeyBlobResponse = 0xb3,
        kCommandTag_KeyProvisioningResponse = 0xb5,

        //! Commands
        kCommandTag_FlashEraseAll           = 0x01,
        kCommandTag_FlashEraseRegion        = 0x02,
        kCommandTag_ReadMemory              = 0x03,
        kCommandTag_WriteMemory             = 0x04,
        kCommandTag_FillMemory              = 0x05,
        kCommandTag_FlashSecurityDisable    = 0x06,
        kCommandTag_GetProperty             = 0x07,
        kCommandTag_ReceiveSbFile           = 0x08,
        kCommandTag_Execute                 = 0x09,
        kCommandTag_Call                    = 0x0a,
        kCommandTag_Reset                   = 0x0b,
        kCommandTag_SetProperty             = 0x0c,
        kCommandTag_FlashEraseAllUnsecure   = 0x0d,
        kCommandTag_FlashProgramOnce        = 0x0e,
        kCommandTag_FlashReadOnce           = 0x0f,
        kCommandTag_FlashReadResource       = 0x10,
        kCommandTag_ConfigureMemory         = 0x11,
        kCommandTag_ReliableUpdate          = 0x12,
        kCommandTag_GenerateKeyBlob         = 0x13,
        kCommandTag_KeyProvisioning         = 0x15,

        // Peripheral configure command.
        kCommandTag_ConfigureI2c            = 0xc1,
        kCommandTag_ConfigureSpi            = 0xc2,
        kCommandTag_ConfigureCan            = 0xc3,

        /// <summary>
        /// The range 0x01..0x15 includes the unused 0x14, and the configure tags at 0xc1 and up lie
        /// outside it.
        /// </summary>
        kFirstCommandTag                    = kCommandTag_FlashEraseAll,
        kLastCommandTag                     = kCommandTag_KeyProvisioning,

        //! Mask to determine the status of a command is made from this tag.
        kResponseCommandHighNibbleMask      = 0xa0
    }

    /// <summary>
    /// Constants related to command and framing packets.
    /// </summary>
    public static class ISPCmdPacketConstants
    {
        public const ushort kMinPacketBufferSize = 32;
        public const ushort kDefaultFramingPacketBufferSize = 1024;
        public const ushort kMinFramingPacketBufferSize = 32;

        //! The larger of the two buffers for packet sends.
        public const ushort kMaxHostPacketSize = 512;

        public const ushort kDefaultMaxPacketSize = 32;

        //! Maximum number of values in a command response.
        public const ushort kMaxPropertyReturnValues = 10;
        
        //! Maximum number of values in a program once response.
        public const ushort kMaxProgramOnceValues = 5;

        //! Count of different comands supported by bootloader.
        public const ushort kCommandTagCount = 12;				// must be updated when a command is either added or removed
    }
}
