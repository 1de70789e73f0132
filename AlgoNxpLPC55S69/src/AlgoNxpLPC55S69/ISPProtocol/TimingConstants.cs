namespace AlgoNxpLPC55S69.ISPProtocol
{
    public enum TimingConstants : ushort
    {
        /// <summary>
        /// At most two reads are made while waiting for the start byte of a packet.
        /// </summary>
        kHostMaxStartByteReadCount = 2,
        kDefaultByteReadTimeoutMs = 1,
        kCallbackBufferSize = 64, // NOTE: PC side limit that may be different than device
    };
}
