namespace AlgoPhy
{
    /// <summary>
    /// A head whose FPGA runs MicroBlaze firmware: the firmware's mailbox memory, the read DMA
    /// channel and the pin functions it takes over.
    /// </summary>
    public interface IAlgoFpgaMB3 : IAlgoFpgaApi
    {
        void MBWriteMemory(uint value, uint address);
        uint MBReadMemory(uint address);
        void StartReadDmaTransfer(byte[] data, int length);
        void SetPinFunction(string pin, Pin_Function function);
    }
}
