/*
 * Gathers every status a bootloader command can report into one uint enum. The generic,
 * bootloader, memory-interface, property and packetizer entries take their values from their own
 * group's definitions, so a change there carries over here. The flash, application-CRC and
 * reliable-update entries are plain numbers. Casting a status word to CMD_STATUS gives a named
 * member when one matches; any other value still casts and prints as its number. CmdReadWrite
 * holds the byte that fills unused payload positions.
 */
namespace AlgoNxpLPC55S69.ISPProtocol
{
    /// <summary>
    /// Every status code a bootloader command can answer with, as one list; the groups come from
    /// the per-group status enums.
    /// </summary>
    public enum CMD_STATUS : uint
    {
        kStatus_Success = GenericStatus.kStatus_Success,
        kStatus_Fail = GenericStatus.kStatus_Fail,
        kStatus_ReadOnly = GenericStatus.kStatus_ReadOnly,
        kStatus_OutOfRange = GenericStatus.kStatus_OutOfRange,
        kStatus_InvalidArgument = GenericStatus.kStatus_InvalidArgument,
        kStatus_Timeout = GenericStatus.kStatus_Timeout,
        kStatus_NoTransferInProgress = GenericStatus.kStatus_NoTransferInProgress,

        /// <summary>
        /// Flash codes run from 100 to 141 with gaps: 107, 110 and 112 to 131 have no member, so
        /// such a status prints as a bare number.
        /// </summary>
        kStatus_FlashSizeError = 100,
        kStatus_FlashAlignmentError = 101,
        kStatus_FlashAddressError = 102,
        kStatus_FlashAccessError = 103,
        kStatus_FlashProtectionViolation = 104,
        kStatus_FlashCommandFailure = 105,
        kStatus_FlashUnknownProperty = 106,
        kStatus_FlashRegionExecuteOnly = 108,
        kStatus_FlashExecuteInRamFunctionNotReady = 109,
        kStatus_FlashCommandNotSupported = 111,
        kStatus_FlashOutOfDateCfpaPage = 132,
        kStatus_FlashBlankIfrPageData = 133,
        kStatus_FlashEncryptedRegionsEraseNotDoneAtOnce = 134,
        kStatus_FlashProgramVerificationNotAllowed = 135,
        kStatus_FlashHashCheckError = 136,
        kStatus_FlashSealedFfrRegion = 137,
        kStatus_FlashFfrRegionWriteBroken = 138,
        kStatus_FlashNmpaUpdateNotAllowed = 139,
        kStatus_FlashCmpaCfgDirectEraseNotAllowed = 140,
        kStatus_FlashBankIsLocked = 141,

        /// <summary>
        /// kStatus_CommandNotSupported takes its value from a member named
        /// kStatus_CommandUnsupported, so search under both names.
        /// </summary>
        kStatus_UnknownCommand = BlStatus.kStatus_UnknownCommand,
        kStatus_SecurityViolation = BlStatus.kStatus_SecurityViolation,
        kStatus_AbortDataPhase = BlStatus.kStatus_AbortDataPhase,
        kStatus_Ping = BlStatus.kStatus_Ping,
        kStatus_NoResponse = BlStatus.kStatus_NoResponse,
        kStatus_NoResponseExpected = BlStatus.kStatus_NoResponseExpected,
        kStatus_CommandNotSupported = BlStatus.kStatus_CommandUnsupported,

        /// <summary>
        /// These names gain an underscore after kStatus (kStatusMemoryReadFailed becomes
        /// kStatus_MemoryReadFailed), while the values stay the group's own.
        /// </summary>
        kStatus_MemoryRangeInvalid = MemIfcStatus.kStatusMemoryRangeInvalid,
        kStatus_MemoryReadFailed = MemIfcStatus.kStatusMemoryReadFailed,
        kStatus_MemoryWriteFailed = MemIfcStatus.kStatusMemoryWriteFailed,
        kStatus_MemoryCumulativeWrite = MemIfcStatus.kStatusMemoryCumulativeWrite,
        kStatus_MemoryAppOverlapWithExecuteOnlyRegion = MemIfcStatus.kStatusMemoryAppOverlapWithExecuteOnlyRegion,
        kStatus_MemoryNotConfigured = MemIfcStatus.kStatusMemoryNotConfigured,
        kStatus_MemoryAlignmentError = MemIfcStatus.kStatusMemoryAlignmentError,
        kStatus_MemoryVerifyFailed = MemIfcStatus.kStatusMemoryVerifyFailed,
        kStatus_MemoryWriteProtected = MemIfcStatus.kStatusMemoryWriteProtected,
        kStatus_MemoryAddressError = MemIfcStatus.kStatusMemoryAddressError,
        kStatus_MemoryBlankCheckFailed = MemIfcStatus.kStatusMemoryBlankCheckFailed,
        kStatus_MemoryBlankPageReadDisallowed = MemIfcStatus.kStatusMemoryBlankPageReadDisallowed,
        kStatus_MemoryProtectedPageReadDisallowed = MemIfcStatus.kStatusMemoryProtectedPageReadDisallowed,
        kStatus_MemoryUnsupportedCommand = MemIfcStatus.kStatusMemoryUnsupportedCommand,

        kStatus_UnknownProperty = PropertyErrStatus.kStatus_UnknownProperty,
        kStatus_ReadOnlyProperty = PropertyErrStatus.kStatus_ReadOnlyProperty,
        kStatus_InvalidPropertyValue = PropertyErrStatus.kStatus_InvalidPropertyValue,

        /// <summary>
        /// Application CRC check results, numbered 10400 to 10404 in member order.
        /// </summary>
        kStatus_AppCrcCheckPassed = 10400,
        kStatus_AppCrcCheckFailed = 10401,
        kStatus_AppCrcCheckInactive = 10402,
        kStatus_AppCrcCheckInvalid = 10403,
        kStatus_AppCrcCheckOutOfRange = 10404,

        /// <summary>
        /// These names differ from their sources: kStatusRoot_NoResponse is the group's
        /// kStatus_NoPingResponse, and kStatusRoot_NoResponseExpected is its
        /// kStatus_NoCommandResponse. Both are separate members from kStatus_NoResponse and
        /// kStatus_NoResponseExpected above.
        /// </summary>
        kStatusRoot_NoResponse = PacketizerStatus.kStatus_NoPingResponse,
        kStatusRoot_InvalidPacketType = PacketizerStatus.kStatus_InvalidPacketType,
        kStatusRoot_InvalidCrc = PacketizerStatus.kStatus_InvalidCRC,
        kStatusRoot_NoResponseExpected = PacketizerStatus.kStatus_NoCommandResponse,

        /// <summary>
        /// Reliable-update results, numbered 10600 to 10609 in member order.
        /// </summary>
        kStatus_ReliableUpdateSuccess = 10600,
        kStatus_ReliableUpdateFail = 10601,
        kStatus_ReliableUpdateInacive = 10602,
        kStatus_ReliableUpdateBackupApplicationInvalid = 10603,
        kStatus_ReliableUpdateStillInMainApplication = 10604,
        kStatus_ReliableUpdateSwapSystemNotReady = 10605,
        kStatus_ReliableUpdateBackupBootloaderNotReady = 10606,
        kStatus_ReliableUpdateSwapIndicatorAddressInvalid = 10607,
        kStatus_ReliableUpdateSwapSystemNotAvailable = 10608,
        kStatus_ReliableUpdateSwapTest = 10609
    }

    /// <summary>
    /// Byte-sized, so kPayloadBytePadding casts straight to a payload byte.
    /// </summary>
    public enum CmdReadWrite : byte
    {
        //! Fill value of unused payload bytes.
        kPayloadBytePadding = 0x00
    }
}
