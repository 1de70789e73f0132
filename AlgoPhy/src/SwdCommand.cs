/*
 * Holds the SWD request codes for reading and writing debug-port and access-port registers, and
 * the register bits those writes set.
 */
namespace AlgoSwd
{
    /// <summary>
    /// SWD request codes as the firmware takes them: the ADIv5 request byte, bit-reversed.
    /// </summary>
    public static class SwdCommand
    {
        public const uint SWD_DP_IDCODE_RD = 0xA5;
        public const uint SWD_DP_ABORT_WR = 0x81;
        public const uint SWD_DP_CTRLSTAT_WR = 0x95;
        public const uint SWD_DP_SELECT_WR = 0x8D;
        public const uint SWD_DP_RDBUFF_RD = 0xBD;
        public const uint SWD_AP_IDR_RD = 0xF9;
        public const uint SWD_AP_CSW_RD = 0xE1;
    }

    /// <summary>
    /// ADIv5 bit positions: ABORT bits 1, 2 and 4 clear the sticky compare, error and overrun
    /// flags, and CTRL/STAT bits 28 and 30 request debug and system power-up.
    /// </summary>
    public static class SwdRegisterBits
    {
        public const uint SWD_DP_ABORT_STKCMPCLR = 1u << 1;
        public const uint SWD_DP_ABORT_STKERRCLR = 1u << 2;
        public const uint SWD_DP_ABORT_ORUNERRCLR = 1u << 4;
        public const uint SWD_DP_CTRLSTAT_CDBGPWRUPREQ = 1u << 28;
        public const uint SWD_DP_CTRLSTAT_CSYSPWRUPREQ = 1u << 30;
    }
}
