namespace AlgoNxpLPC55S69.ISPProtocol
{
    // NOTE: Enum values must match EXACTLY between AlgoLpc55S6x and BootFirmware

    public enum PacketizerStatus : ushort
    {
        /// <summary>
        /// Packetizer failures sit in the 10500 range, kept apart from the memory (10200) and
        /// property (10300) groups.
        /// </summary>
        kStatus_NoPingResponse = 10500,
        kStatus_InvalidPacketType = 10501,
        kStatus_InvalidCRC = 10502,
        kStatus_NoCommandResponse = 10503,
    };
}
