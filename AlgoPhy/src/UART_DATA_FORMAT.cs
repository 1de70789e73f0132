/*
 * UART format codes: UART_8N2 adds bit 0x4 to UART_8N1, and even parity adds bit 0x10 to odd
 * parity.
 */
namespace AlgoPhy
{
    public enum UART_DATA_FORMAT
    {
        UART_8N1 = 0x3,
        UART_8N2 = 0x7,
        UART_EVEN_PARITY = 0x18,
        UART_ODD_PARITY = 0x8
    }
}
