namespace AlgoNxpLPC55S69.ISPProtocol
{
    // NOTE: Enum values must match EXACTLY between AlgoLpc55S6x and BootFirmware
    public enum SerialPacketConstants : ushort
    {
        /// <summary>
        /// Incoming and outgoing buffers are the same size, so one packet of up to 512 bytes fits
        /// either way.
        /// </summary>
        kIncomingPacketBufferSize = 512,
        kOutgoingPacketBufferSize = 512,
    };
}
