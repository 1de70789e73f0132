/*
 * Fixed memory-map and size constants for the LPC55S69 target: flash and RAM bounds, three PRINCE
 * regions, the protected-flash pages placed right after user flash, and identifier lengths.
 */
namespace AlgoNxpLPC55S69
{
    /// <summary>
    /// Some global constants
    /// </summary>
    public static class NxpLPC55S69Const
    {
        public const uint MCUFLASH_SIZE = 632U * 1024U;
        public const uint MCUFLASH_SIZE_128KB = 128U * 1024U;
        public const uint MCUFLASH_SIZE_256KB = 256U * 1024U;
        public const uint MCUFLASH_SIZE_512KB = 512U * 1024U;
        public const uint MCUFLASH_SIZE_640KB = 632U * 1024U;
        public const uint WORD_SIZE = 4U;
        /// <summary>
        /// 632 KiB divided by 4-byte words gives 161792 words.
        /// </summary>
        public const uint MCUFLASH_WORDS_NO = (MCUFLASH_SIZE / WORD_SIZE);
        public const uint MCUFLASH_OFFSET = 0U;
        public const int MCUFLASH_PAGESIZE = 512;
        public const int MCUFLASH_PAGENO = 0x4EF;  
        public const uint MCURAM_OFFSET = 0x20000000U;
        public const uint MCURAM_SIZE = 256U * 1024U * 1024U;

        /// <summary>
        /// The three regions are contiguous, each starting where the previous one ends: 0 to 256
        /// KiB, 256 to 512 KiB, then 512 to 640 KiB, each a multiple of the 8 KiB block size.
        /// </summary>
        public const uint PRINCEREGIONS_NO = 3U;
        public const uint PRINCEREG0_ADDRESS = 0U;
        public const uint PRINCEREG0_SIZE = 256U * 1024U;
        public const uint PRINCEREG1_ADDRESS = 256U * 1024U;
        public const uint PRINCEREG1_SIZE = 256U * 1024U;
        public const uint PRINCEREG2_ADDRESS = 512U * 1024U;
        public const uint PRINCEREG2_SIZE = 128U * 1024U;
        public const uint PRINCEBLOCK_SIZE = 8U * 1024U;

        /// <summary>
        /// These pages chain from the end of the 632 KiB user flash, 512 bytes each: scratch at
        /// 0x9E000, ping at 0x9E200, pong at 0x9E400 and CMPA at 0x9E600. A 1536-byte key store
        /// follows at 0x9E800 and ends at 0x9EE00. Changing the scratch address shifts every later
        /// address.
        /// </summary>
        public const uint CFPA_SCRATCH_PAGE_ADDRESS = 632U*1024U;
        public const uint CFPA_PAGE_SIZE = 512U;
        public const uint CFPA_PING_PAGE_ADDRESS = CFPA_SCRATCH_PAGE_ADDRESS + 512U;
        public const uint CFPA_PONG_PAGE_ADDRESS = CFPA_PING_PAGE_ADDRESS + 512U;
        public const uint CMPA_PAGE_ADDRESS = CFPA_PONG_PAGE_ADDRESS + 512U;
        public const uint CMPA_PAGE_SIZE = 512U;
        public const uint KEYSTORE_ADDRESS = CMPA_PAGE_ADDRESS + CMPA_PAGE_SIZE;
        public const uint KEYSTORE_SIZE = 3 * 512U;

        public const int SERIAL_PACKET_SUPPORTED_SIZE = 512;

        public const uint DEVICE_LIFECYCLE_DEV = 0x5AA55AA5;
        public const uint DEVICE_LIFECYCLE_DEP = 0xC33CC33C;

        public const int UUID_LENGTH = 16;
        public const int SYSID_LENGTH = 4;
        public const int BL_VER_LENGTH = 4;
        public const int PROTOCOL_VER_LENGTH = 4;
        public const int MBAPP_VERSION_SIZE = 64;
        public const int MBAPP_VERSION_ADDR = 0x30;
    }
}
