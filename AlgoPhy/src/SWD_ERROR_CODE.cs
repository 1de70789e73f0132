/*
 * Result codes for SWD operations; SWD_OK is zero, so it is the enum's default value.
 */
namespace AlgoPhy
{
    public enum SWD_ERROR_CODE
    {
        SWD_OK,
        SWD_ACK_WAIT,
        SWD_ACK_FAULT,
        SWD_ACK_NONE,
        SWD_ACK_OTHER,
        SWD_PARITY,
        SWD_TIMEOUT
    }
}
