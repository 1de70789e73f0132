/*
 * Names the property tags exchanged with the boot firmware as ushort values that must equal the
 * firmware's own numbers exactly.
 */
namespace AlgoNxpLPC55S69.ISPProtocol
{
    // NOTE: Enum values must match EXACTLY between AlgoLpc55S6x and BootFirmware
    public enum PropertyTag : ushort
    {
        kPropertyTag_ListProperties = 0,
        kPropertyTag_BootloaderVersion = 1,
        kPropertyTag_AvailablePeripherals = 2,
        kPropertyTag_FlashStartAddress = 3,
        kPropertyTag_FlashSizeInBytes = 4,
        kPropertyTag_FlashSectorSize = 5,
        kPropertyTag_FlashBlockCount = 6,
        kPropertyTag_AvailableCommands = 7,
        kPropertyTag_CheckStatus = 8,
        /// <summary>
        /// The run from 0 to 29 has no gaps because tags 9 and 13 are listed as reserved, keeping
        /// every later tag on its fixed number.
        /// </summary>
        kPropertyTag_Reserved9 = 9,
        kPropertyTag_VerifyWrites = 10,
        kPropertyTag_MaxPacketSize = 11,
        kPropertyTag_ReservedRegions = 12,
        kPropertyTag_Reserved13 = 13,
        kPropertyTag_RAMStartAddress = 14,
        kPropertyTag_RAMSizeInBytes = 15,
        kPropertyTag_SystemDeviceId = 16,
        kPropertyTag_SecurityState = 17,
        kPropertyTag_UniqueDeviceId = 18,
        kPropertyTag_FacSupport = 19,
        kPropertyTag_FlashAccessSegmentSize = 20,
        kPropertyTag_FlashAccessSegmentCount = 21,
        kPropertyTag_FlashReadMargin = 22,
        kPropertyTag_QspiInitStatus = 23,
        kPropertyTag_TargetVersion = 24,
        kPropertyTag_ExternalMemoryAttributes = 25,
        kPropertyTag_ReliableUpdateStatus = 26,
        kPropertyTag_FlashPageSize = 27,
        kPropertyTag_IrqNotifierPin = 28,
        kPropertyTag_FfrKeystoreUpdateOpt = 29,
        /// <summary>
        /// 0xFF, that is 255, lies far outside the run 0 to 29 and marks a tag as invalid rather
        /// than naming a property.
        /// </summary>
        kPropertyTag_InvalidProperty = 0xFF,
    };
}
