namespace AlgoNxpLPC55S69.ISPProtocol
{
    // \brief Framing packet types.
    public enum FramingPacketConstants : byte
    {
        /// <summary>
        /// Every framing packet begins with this byte; receivers skip bytes until they see it.
        /// </summary>
        kFramingPacketStartByte = 0x5a,			// !< 'Z' character.

        //! \brief Framing packet type values.
        kFramingPacketType_Ack = 0xa1,          // !< Ack framing packet.
        kFramingPacketType_Nak = 0xa2,			// !< Nak framing packet.
        kFramingPacketType_AckAbort = 0xa3,     // !< Abort framing packet.
        kFramingPacketType_Command = 0xa4,      // !< Command and Response framing packet.
        kFramingPacketType_Data = 0xa5,         // !< Data framing packet.
        kFramingPacketType_Ping = 0xa6,         // !< Ping framing packet.
        kFramingPacketType_PingResponse = 0xa7  // !< Ping response framing packet.
    }

    // \brief Constants for packet sizes.
    public static class IspProtocolConstants
    {
        public const int PingPacketSize = 2;        // !< \deprecated Ping packet size in bytes.
        public const int PingResponsePacketSize = 10; // !< \deprecated Ping response packet size.
        /// <summary>
        /// Start byte, type, 2-byte length, 2-byte CRC.
        /// </summary>
        public const int FramingPacketHeaderSize = 6;        // !< Size in bytes of framing packet.
        /// <summary>
        /// Header alone, as used for ACK, NAK and AckAbort.
        /// </summary>
        public const int SpecialFramingPacketSize = 2;
        public const int CommandPacketHeaderSize = 4;        // !< Size of command packet header.
        public const int CommandPacketMaxParams = 7;        // !< Maximum number of data parameters.
        public const int CommandParamSize = 4;        // !< Size of command data parameter.
        public const int MaxResponsePacketSize = 66; // !< Maximum response packet size?  Max of param size * 10 plus size of header * 2.
        public const int GenericResponsePacketSize = 18;       // !< Size of a generic response packet.
        public const int GetPropertyResponsePacketSize = 66; // !< Size of the largest response packet not counting commands programmed_once.
        public const int ReadMemoryResponsePacketSize = 18;       // !< Size of the command packet.
    }


    // \brief Flags that can be set in command and responses.
    public enum CmdPacketFlags : ushort
    {
        kCommandFlag_None = 0,                 // !< Command with no flags.
        kCommandFlag_HasDataPhase = 0x1,       // !< Command packet with data phase.
    }
}
