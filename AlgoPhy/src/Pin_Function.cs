/*
 * Names the UART receive and transmit functions a head pin can take.
 */
namespace AlgoPhy
{
    public enum Pin_Function
    {
        APP_UART_RX,
        APP_UART_TX
    }
}
