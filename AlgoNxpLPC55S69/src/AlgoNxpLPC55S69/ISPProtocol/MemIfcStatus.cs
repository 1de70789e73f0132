/*
 * Gives the memory-interface error statuses as ushort codes from 10200 to 10214, which must equal
 * the firmware's own values, so no existing number may change.
 */
namespace AlgoNxpLPC55S69.ISPProtocol
{
    // NOTE: Enum values must match EXACTLY between AlgoLpc55S6x and BootFirmware

    public enum MemIfcStatus : ushort
    {
        /// <summary>
        /// Each code is the group base 10200 plus a running index, with no gaps between 10200 and
        /// 10214.
        /// </summary>
        kStatusMemoryRangeInvalid = 10200,
        kStatusMemoryReadFailed = 10201,
        kStatusMemoryWriteFailed = 10202,
        kStatusMemoryCumulativeWrite = 10203,

        kStatusMemoryAppOverlapWithExecuteOnlyRegion = 10204,
        kStatusMemoryNotConfigured = 10205,
        kStatusMemoryAlignmentError = 10206,
        kStatusMemoryVerifyFailed = 10207,
        kStatusMemoryWriteProtected = 10208,

        kStatusMemoryAddressError = 10209,
        kStatusMemoryBlankCheckFailed = 10210,
        kStatusMemoryBlankPageReadDisallowed = 10211,
        kStatusMemoryProtectedPageReadDisallowed = 10212,
        kStatusMemoryFfrSpecRegionWriteBroken = 10213,

        kStatusMemoryUnsupportedCommand = 10214,
    };
}
