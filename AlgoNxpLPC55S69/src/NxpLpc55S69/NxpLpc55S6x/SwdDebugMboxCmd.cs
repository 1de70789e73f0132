/*
 * Groups six fixed unsigned request values for SWD access-port register reads and writes, each
 * exposed as a static read-only constant property.
 */
namespace NxpLpc55S69.NxpLpc55S6x
{
    public class SwdDebugMboxCmd
    {
        public static uint SWD_AP_CSW_RD { get { return 0xE1u; } }
        public static uint SWD_AP_CSW_WR { get { return 0xC5u; } }
        public static uint SWD_AP_REQUEST_RD { get { return 0xF5u; } }
        public static uint SWD_AP_REQUEST_WR { get { return 0xD1u; } }
        public static uint SWD_AP_RETURN_RD { get { return 0xEDu; } }
        public static uint SWD_AP_IDR_RD { get { return 0xF9u; } }
    }
}
