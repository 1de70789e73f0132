namespace AlgoNxpLPC55S69.ISPProtocol
{
    // NOTE: Enum values must match EXACTLY between AlgoLpc55S6x and BootFirmware
    public enum PacketType : ushort
    {
        /// <summary>
        /// Packet type sent on the wire; command packets start a transaction and data packets carry
        /// the payload that follows.
        /// </summary>
        kPacketType_Command = 0,
        kPacketType_Data = 1,
    };
}
