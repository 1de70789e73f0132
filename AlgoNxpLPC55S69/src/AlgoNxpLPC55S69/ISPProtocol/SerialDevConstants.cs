namespace AlgoNxpLPC55S69.ISPProtocol
{
    // NOTE: Enum values must match EXACTLY between AlgoLpc55S6x and BootFirmware

    public enum SerialDevConstants
    {
        /// <summary>
        /// Ten reads at a delay of one millisecond each give about 10 ms before a read is given up.
        /// </summary>
        kReadRetries = 10,
        kReadDelayMilliseconds = 1,
    };
}
