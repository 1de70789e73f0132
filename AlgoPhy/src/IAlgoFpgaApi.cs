namespace AlgoPhy
{
    /// <summary>
    /// The programmer head's pins, supplies and UART, as the algorithms drive them.
    /// </summary>
    public interface IAlgoFpgaApi
    {
        void SetPin(string pin, bool level);
        void VccPowerUp(float volts);
        void VioPowerUp(float volts);
        void VccPowerDown();
        void VioPowerDown();
        void UART_Setup(int baudRate, UART_DATA_FORMAT dataFormat);
    }
}
