namespace AlgoNxpLPC55S69.ISPProtocol
{
    // \brief Packet header format.
    public class FramingHeader
    {
        /// <summary>
        /// Filled in place by read_header; callers pass an existing instance.
        /// </summary>
        public byte startByte;   // !< Framing packet start byte.
        public byte packetType;  // !< Framing packet type.

        public FramingHeader()
        {
            startByte = 0;
            packetType = 0;
        }

    }

    //! Framing sync packet (either ACK, NAK, or ABORT).
    public class FramingSyncPacket
    {
        public FramingHeader header; // !< Common packet members.

        public FramingSyncPacket()
        {
            header = new FramingHeader();
        }
    }

    //! Framing data packet (either data or command).
    public class FramingDataPacket
    {
        public FramingHeader header; // !< Common packet members.
        public ushort length; // !< Length of packet in bytes
        public ushort crc16;  // !< Framing packet crc checksum.

        public FramingDataPacket()
        {
            header = new FramingHeader();
            length = 0;
            crc16 = 0; 
        }
    }

    //! Represents a collection of framing packet information.
    public class SerialFramingPacket
    {
        public FramingDataPacket dataPacket;
        /// <summary>
        /// Holds up to kMaxHostPacketSize bytes, the largest payload writePacket accepts.
        /// </summary>
        public byte[] data;

        public SerialFramingPacket()
        {
            dataPacket = new FramingDataPacket();
            data = new byte[ISPCmdPacketConstants.kMaxHostPacketSize]; // !< The actual serial framing packet buffer size.
        }
    }

    //! Serial framing packet receive and transmit buffers.
    public class SerialData
    {
        public byte[] data;
        public byte[] callbackBuffer;
        public uint readOffset;
        /// <summary>
        /// Copy of the last sent frame, used to retransmit on NAK.
        /// </summary>
        public SerialFramingPacket framingPacket;
        /// <summary>
        /// Set after every valid received packet and cleared when the ACK is sent.
        /// </summary>
        public bool isAckNeeded;
        /// <summary>
        /// Set after sending a sync; writePacket clears it and waits 1 ms before its frame.
        /// </summary>
        public bool isBackToBackWrite;
        public bool isAckAbortNeeded;

        public SerialData()
        {
            readOffset = 0;
            isAckNeeded = false;
            isBackToBackWrite = false;
            isAckAbortNeeded = false;
            data = new byte[ISPCmdPacketConstants.kMaxHostPacketSize];
            callbackBuffer = new byte[64];
            framingPacket = new SerialFramingPacket();
        }
    }

    // Ping response struct
    public class PingResponse
    {
        public StandardVersion version;
        public ushort options;
        public ushort crc16;
    }

}
