using System;
using System.Threading;
using System.Diagnostics;
using DataIO.Logger;

namespace AlgoNxpLPC55S69.ISPProtocol
{
    /// <summary>
    /// Frames host-side traffic for the serial bootloader: each data or command packet is start
    /// byte, type, 16-bit little-endian length, CRC-16, then payload. Init must run before any send
    /// or read, since the serial context and version are created there.
    /// </summary>
    public class ISPPacketizer
    {
        protected StandardVersion m_version;
        protected ushort m_options;
        protected int m_startByteRetry;
        protected int m_nakNoRetry;
        protected bool m_isAbortEnabled;
        protected uint m_readCount;
        protected SerialData m_serialContext;
        protected int m_maxSerialPacketSize;
        public int DutId;

        private readonly AlgoPhy.IAlgoFpgaMB3 _api;
        private readonly AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69 _apiMB;

        private readonly PingResponse k_PingResponse = new PingResponse
                                                       {
                                                           version = new StandardVersion(),
                                                           options = 0,
                                                           crc16 = 0
                                                       };


        /// <summary>
        /// The retry counts and the maximum packet size are stored as given and not range-checked;
        /// a start-byte retry count of zero or less makes every header read fail at once.
        /// </summary>
        public ISPPacketizer(AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69 apiMB, int startByteRetry, int nakNoRetry, int maxSerialSize)
        {
            _api = null; // Use Mb instead
            _apiMB = apiMB;
            m_version = null;
            m_startByteRetry = startByteRetry;
            m_nakNoRetry = nakNoRetry;
            m_options = 0;
            m_isAbortEnabled = false;
            m_serialContext = null;
            m_maxSerialPacketSize = maxSerialSize;
            DutId = 0;
        }

        public void Init(int dutId)
        {
            DutId = dutId;
            m_version = new StandardVersion();
            m_serialContext = new SerialData();
        }

        public int MaxSerialPacketSize
        {
            get { return m_maxSerialPacketSize; }
            set { m_maxSerialPacketSize = value; }
        }

        /// <summary>
        /// Sets the back-to-back flag before writing, so the next writePacket sleeps 1 ms before
        /// its frame goes out.
        /// </summary>
        protected int serial_packet_send_sync(byte framingPacketType)
        {
            m_serialContext.isBackToBackWrite = true;
            byte[] bytes = { (byte)FramingPacketConstants.kFramingPacketStartByte, framingPacketType };
            int status = Write(bytes, 2);
            if (status != (int)GenericStatus.kStatus_Success)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, "Error: cannot send sync packet 0x{0:x}, status = 0x{1:x}", framingPacketType, status);
                Logger.Error("DUT{0} - Error: cannot send sync packet 0x{1:x}, status = 0x{2:x}",
                             DutId, framingPacketType, status);
            }
            return status;
        }

        /// <summary>
        /// Send an ACK to the device.
        /// </summary>
        public void sync()
        {
            serial_packet_send_sync((byte)FramingPacketConstants.kFramingPacketType_Ack);
        }


        /// <summary>
        /// At most one sync goes out per call: a pending ACK wins over a pending AckAbort, and the
        /// AckAbort stays pending until a later call.
        /// </summary>
        protected int send_deferred_ack()
        {
            int status = (int)GenericStatus.kStatus_Success;
            if (m_serialContext.isAckNeeded)
            {
                m_serialContext.isAckNeeded = false;
                status = serial_packet_send_sync((byte)FramingPacketConstants.kFramingPacketType_Ack);
            }
            else if (m_serialContext.isAckAbortNeeded)
            {
                m_serialContext.isAckAbortNeeded = false;
                status = serial_packet_send_sync((byte)FramingPacketConstants.kFramingPacketType_AckAbort);
            }

            return status;
        }


        /// <summary>
        /// Flushes the ACK owed for the last received packet; call this after the final readPacket,
        /// or the device never gets that acknowledgement.
        /// </summary>
        public void finalize()
        {
            send_deferred_ack();
        }

        /// <summary>
        /// Packs the version little-endian with bugfix in the lowest byte and name in the highest,
        /// so major 2, minor 1, bugfix 0, name 'P' gives 0x50020100.
        /// </summary>
        public uint getVersion()
        {
            byte[] arr = new byte[4];
            arr[0] = m_version.bugfix;
            arr[1] = m_version.minor;
            arr[2] = m_version.major;
            arr[3] = m_version.name;
            return BitConverter.ToUInt32(arr, 0);
        }

        // get/set methods
        public int GetMaxSBRetry { get { return m_startByteRetry; } set { m_startByteRetry = value; } }

        public int GetMaxNakRetry { get { return m_nakNoRetry; } set { m_nakNoRetry = value; } }

        public ushort getOptions()
        {
            return m_options;
        }


        /// <summary>
        /// Read a packet from the serial bytestream and decode it.
        /// After reading this function will return the data buffer that
        /// now contains the packet's DATA information.
        /// </summary>
        /// <param name="packet"> </param>
        /// <param name="packetLength"> The user variable passed in as this reference will
        ///                          be filled in with the length of the data. </param>
        /// <param name="packetType"> Type of packet to be read (either data or command). </param>
        public int readPacket(out byte[] packet, ref uint packetLength, PacketType packetType)
        {

            // The buffer is allocated before argument checking, so callers get a non-null array
            // even when an error status is returned.
            packet = new byte[MaxSerialPacketSize];

            // packetLength is used only as a non-zero gate on input; its value is not a size limit
            // and is overwritten with the received length.
            if (packetLength == 0)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, "Error: invalid packet.");
                Logger.Error("DUT{0} - Error: invalid packet.", DutId);
                return (int) GenericStatus.kStatus_InvalidArgument;
            }

            packetLength = 0;

            // reset the back to back flag
            m_serialContext.isBackToBackWrite = false;

            // After reading a packet we check if we need to send an ACK to the device.
            int status = send_deferred_ack();
            // Any owed ACK for the previous packet must go out before reading the next one, or the
            // device would still be waiting and never send.
            if (status != (int)GenericStatus.kStatus_Success)
            {
                return status;
            }

            // Do framing packet protocol reading stuff.
            // loop until we find a matching crc
            // look for framing packet (ACK and NAK should only be expected after a data or command)
            FramingDataPacket framingPacket = new FramingDataPacket();
            bool isValidCrc;
            // Retries without limit while the CRC fails, sending a NAK each time so the device
            // resends; only a read failure or timeout leaves the loop.
            do
            {
                NxpLPC55S69Helper.Initialize(m_serialContext.data, 0);
                isValidCrc = true;
                status = read_data_packet(ref framingPacket, ref m_serialContext.data, packetType);
                if (status != (int)GenericStatus.kStatus_Success)
                {
                    packetLength = 0;
                    return status;
                }

                // calculate crc and compare
                ushort calculatedCrc16 = calculate_framing_crc16(framingPacket, m_serialContext.data);
                if (framingPacket.crc16 != calculatedCrc16)
                {
                    NxpLPC55S69Helper.WriteDebugLine(
                        DebugLevel.Error, string.Format("Error: invalid crc 0x{0:x}, expected 0x{1:x}", framingPacket.crc16, calculatedCrc16));
                    Logger.Error(
                       "DUT{0} - Error: invalid crc 0x{1:x}, expected 0x{2:x}",
                       DutId, framingPacket.crc16, calculatedCrc16);
                    isValidCrc = false;
                }

                // send Nak if crc is invalid
                if (isValidCrc == false)
                {
                    // send Nak
                    serial_packet_send_sync((byte)FramingPacketConstants.kFramingPacketType_Nak);
                }
            }  while (isValidCrc == false);

            // Mark that we need to send an ACK
            m_serialContext.isAckNeeded = true;

            // Copy data into packet buffer
            System.Buffer.BlockCopy(m_serialContext.data, 0, packet, 0, framingPacket.length);

            // Get length
            packetLength = framingPacket.length;

            return status;
        }

        /// <summary>
        /// Read from bytestream until valid framing packet start byte is
        /// matched or until some number of retries is matched.
        /// Here we read the packet intro.
        /// </summary>
        /// <param name="packet"> this is empty and will be filled in here during the call. </param>
        /// <param name="data"> </param>
        /// <param name="packetType"> The packet type. Either command or data. </param>
        public int read_data_packet(ref FramingDataPacket packet, ref byte[] data, PacketType packetType)
        {
            // Reads in wire order: header, length, CRC, then payload; each step consumes bytes, so
            // the order cannot change.
            int status = read_header(packet.header);
            if (status != (int)GenericStatus.kStatus_Success)
            {
                return status;
            }

            // A ping from the device is not answered here and ends the read with an error.
            if (packet.header.packetType == (byte)FramingPacketConstants.kFramingPacketType_Ping)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, "Error: Received Ping command.");
                Logger.Error("DUT{0} - Error: Received Ping command.", DutId);
                return (int) BlStatus.kStatus_CommandUnsupported;
            }

            // Check that we got the correct packet type.
            byte expectedPacketType = (byte)FramingPacketConstants.kFramingPacketType_Command;

            // Any packet type other than Command expects a Data frame.
            if (packetType != PacketType.kPacketType_Command)
            {
                expectedPacketType = (byte)FramingPacketConstants.kFramingPacketType_Data;
            }

            if (packet.header.packetType != expectedPacketType)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning,
                                      string.Format("Error: read_data_packet found unexpected packet type 0x{0:x}",
                                                    packet.header.packetType));
                Logger.Error("DUT{0} - Error: read_data_packet found unexpected packet type 0x{1:x}",
                             DutId, packet.header.packetType);
                return (int) GenericStatus.kStatus_Fail;
            }

            // keep reading the packet
            status = read_length(ref packet);
            if (status != (int)GenericStatus.kStatus_Success)
            {
                return status;
            }

            // Check command/data packet size against our receive buffer.
            if (packet.length > MaxSerialPacketSize)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error,
                                      string.Format("Error: Data packet size({0}) is bigger than max supported size({1})",
                                                    packet.length, MaxSerialPacketSize));
                Logger.Error("DUT{0} - Error: Data packet size({1}) is bigger than max supported size({2})",
                   DutId, packet.length, MaxSerialPacketSize);
                return (int) GenericStatus.kStatus_Fail;
            }

            // keep reading the packet
            status = read_crc16(ref packet);
            if (status != (int) GenericStatus.kStatus_Success)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, "Error: Reading CRC.");
                Logger.Error("DUT{0} - Error: Reading CRC.", DutId);
                return status;
            }

            // finally read the packet data.
            if (packet.length > 0)
            {
                // A zero-length packet carries no payload, so no read is made and status stays
                // from the CRC read.
                status = Read(ref data, packet.length);
            }

            return status;
        }

        /// <summary>
        /// Send a ping response to the device.
        /// </summary>
        public int serial_send_ping_response()
        {
            int status = (int)BlStatus.kStatus_Ping;

            // If we need to send a deferred ACK, and we haven't waited too long and hence host timed out,
            // then don't send the ping response.
            if ((!m_serialContext.isAckNeeded || !m_serialContext.isBackToBackWrite) || !m_serialContext.isAckAbortNeeded)
            {
                byte[] bytes = { (byte)FramingPacketConstants.kFramingPacketStartByte, (byte)FramingPacketConstants.kFramingPacketType_PingResponse };
                status = Write(bytes, 2);
                if (status != (int)GenericStatus.kStatus_Success)
                {
                    return (int)GenericStatus.kStatus_Fail;
                }

                // The ping response is always built from the fixed all-zero k_PingResponse, so
                // version, options and CRC fields go out as zeros.
                byte[] PingResponseBytes = new byte[8];
                PingResponseBytes = BuildArray(k_PingResponse);
                status = Write(PingResponseBytes, PingResponseBytes.Length);
                if (status != (int)GenericStatus.kStatus_Success)
                {
                    return (int)GenericStatus.kStatus_Fail;
                }
            }
            return status;
        }

        /// <summary>
        /// Read the length portion of the FramingPacket data.
        /// </summary>
        /// <param name="packet"> </param>
        public int read_length(ref FramingDataPacket packet)
        {
            // Length is little-endian on the wire; BitConverter matches that only on little-endian
            // hosts.
            byte[] buffer = new byte[2];
            int status = Read(ref buffer, 2);// 16-bit
            packet.length = BitConverter.ToUInt16(buffer, 0);
            return status;
        }

        /// <summary>
        /// Read the crc16 portion of the FramingPacket data.
        /// </summary>
        /// <param name="packet"> </param>
        public int read_crc16(ref FramingDataPacket packet)
        {
            byte[] buffer = new byte[2];
            int status = Read(ref buffer, 2);// 16-bit
            packet.crc16 = BitConverter.ToUInt16(buffer, 0);
            return status;
        }

        //! \brief Frame and write a packet over the serial connection.
        public int writePacket(byte[] packet, int byteCount, PacketType packetType)
        {
            // byteCount cannot be greater than input buffer size
            if ( packet == null || byteCount > ISPCmdPacketConstants.kMaxHostPacketSize || byteCount > packet.Length)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, String.Format("Error: Invalid packet or packet size {0}", byteCount));
                Logger.Error("DUT{0} - Error: Invalid packet or packet size {1}", DutId, byteCount);
                return (int) GenericStatus.kStatus_InvalidArgument;
            }

            // We got an unexpected packet, must send back-to-back
            // First send deferred ACK pkt
            // This function will do nothing if there is no pkt needed to be ACKed.
            int status = send_deferred_ack();
            if (status != (int)GenericStatus.kStatus_Success)
            {
                return status;
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Critical, "Back to back write.");

            // Reset back to back Ack flag since we're no longer back-to-back
            if (m_serialContext.isBackToBackWrite)
            {
                m_serialContext.isBackToBackWrite = false;
                System.Threading.Thread.Sleep(1); // USB needs a delay to space out Ack and follow up packets
            }

            // Make sure to send the whole packet instead of rounding down to fram-sized chunks.
            // The reason is we don't want to send full-sized frames and a small-sized at the end, because it will cause problems
            // in KHCI USB peripheral where Out-Token is NYET'ed when on the device out buffer fewer bytes are read than in the host transfer.
            // So we make sure to tell the SB/boot-loader the actual number of bytes in the transfer.

            // Allocate enough space for the header packet and data.
            byte[] buffer = new byte[IspProtocolConstants.FramingPacketHeaderSize + byteCount];

            // Build and send the header packet

            // send the start byte and packet type"
            buffer[0] = (byte)FramingPacketConstants.kFramingPacketStartByte;
            buffer[1] = packetType == PacketType.kPacketType_Command
                                  ? (byte)FramingPacketConstants.kFramingPacketType_Command
                                  : (byte)FramingPacketConstants.kFramingPacketType_Data;

            // Add length
            buffer[2] = (byte)(byteCount & 0xff);
            buffer[3] = (byte)((byteCount >> 8) & 0xff);

            // Calculate crc
            // reset crc
            ushort crc16 = calculate_array_crc16(buffer, 4);
            crc16 = update_array_crc16(crc16, packet, (uint) byteCount);

            // Add crc to framing packet
            buffer[4] = (byte)(crc16 & 0xff);
            buffer[5] = (byte)((crc16 >> 8) & 0xff);

            // Copy data into write buffer.
            System.Buffer.BlockCopy(packet, 0, buffer, 6, byteCount);

            // Save framing packet in context to be able to send again on NAK.
            m_serialContext.framingPacket.dataPacket.header.startByte = buffer[0];
            m_serialContext.framingPacket.dataPacket.header.packetType = buffer[1];
            m_serialContext.framingPacket.dataPacket.length = (ushort)byteCount;
            m_serialContext.framingPacket.dataPacket.crc16 = crc16;

            // The saved copy lets wait_for_ack_packet rebuild the exact frame on NAK without the
            // caller's buffer.
            System.Buffer.BlockCopy(packet, 0, m_serialContext.framingPacket.data, 0, byteCount);

            // Write framing packet
            status = Write(buffer, buffer.Length);
            if (status != (int)GenericStatus.kStatus_Success)
            {
                return status;
            }

            // now wait for the ack
            return wait_for_ack_packet();
        }

        /// <summary>
        /// Read from serial port until a valid ack is read and matched.
        /// </summary>
        public int wait_for_ack_packet()
        {
            // Status codes local to this packetizer group (105xx); they are not members of the
            // shared status enums.
            const int kStatus_InvalidPacketType = 10501;
            const int kStatus_NoCommandResponse = 10503;

            FramingSyncPacket syncPacket = new FramingSyncPacket();
            int status = kStatus_NoCommandResponse;

            // The NAK count includes the first send, so a retry setting of 3 allows two
            // retransmissions; zero or one means the first NAK fails at once.
            int retryCount = m_nakNoRetry;
            do
            {
                status = read_header(syncPacket.header);
                // read header with packet type
                if (status != (int)GenericStatus.kStatus_Success)
                {
                    break;
                }

                // make sure we got an ack
                if (syncPacket.header.packetType != (byte)FramingPacketConstants.kFramingPacketType_Ack &&
                    syncPacket.header.packetType != (byte)FramingPacketConstants.kFramingPacketType_Nak &&
                    syncPacket.header.packetType != (byte)FramingPacketConstants.kFramingPacketType_AckAbort)
                {

                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error,
                                          "Error: Unexpected sync byte 0x{0:x} received, expected Ack, AckAbort or Nak",
                                          syncPacket.header.packetType);
                    Logger.Error("DUT{0} - Error: Unexpected sync byte 0x{1:x} received, expected Ack, AckAbort or Nak",
                            DutId, syncPacket.header.packetType);
                    status = kStatus_InvalidPacketType;
                    break;
                }

                // AckAbort ends the wait and reports the data phase as aborted to the caller.
                if (syncPacket.header.packetType == (byte)FramingPacketConstants.kFramingPacketType_AckAbort)
                {
                    status = (int) BlStatus.kStatus_AbortDataPhase;
                    break;
                }
                else if (syncPacket.header.packetType == (byte)FramingPacketConstants.kFramingPacketType_Nak)
                {
                    // We got a Nak for the sent packet. Retransmit the packet.
                    retryCount--;
                    if (retryCount > 0)
                    {
                        // retransmit the packet
                        byte[] framingPacket = new byte[IspProtocolConstants.FramingPacketHeaderSize + m_serialContext.framingPacket.dataPacket.length];
                        // Rebuilds header plus saved payload from the serial context; the
                        // preallocated array is replaced by this call.
                        framingPacket = BuildArray(m_serialContext.framingPacket);

                        status = Write(framingPacket, framingPacket.Length);
                        if (status != (int)GenericStatus.kStatus_Success)
                        {
                            break;
                        }
                    }
                    else
                    {
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, "NAK received {0} times", m_nakNoRetry - retryCount);
                        Logger.Error("DUT{0} - NAK received {1} times", DutId, m_nakNoRetry - retryCount);
                        status = (int) GenericStatus.kStatus_Fail;
                        break;
                    }
                }
            }
            while (syncPacket.header.packetType == (byte)FramingPacketConstants.kFramingPacketType_Nak);

            return status;
        }

        /// <summary>
        /// Read from bytestream until valid framing packet start byte is
        /// matched or until some number of retries is matched.
        /// Here we read the packet intro.
        /// </summary>
        /// <param name="header"> this is empty and will be filled in here during the call. </param>
        public int read_start_byte(FramingHeader header)
        {
            byte[] byteBuffer = new byte[1];
            int status = (int)GenericStatus.kStatus_Timeout;

            int retries = 0;
            // Each attempt reads one byte and sleeps 1 ms if it is not the start byte, so noise
            // before the frame is skipped up to GetMaxSBRetry bytes.
            while (retries < GetMaxSBRetry)
            {
                status = Read(ref byteBuffer, 1);
                // The byte is examined even if the read failed, so a stale buffer value could be
                // taken as the start byte.
                header.startByte = byteBuffer[0];

                // Get the first byte of the packet.
                if (header.startByte == (byte)FramingPacketConstants.kFramingPacketStartByte)
                {
                    status = (int) GenericStatus.kStatus_Success;
                    break;
                }

                // A byte that is not the start byte does not count as a successful read.
                status = (int)GenericStatus.kStatus_Timeout;
                System.Threading.Thread.Sleep(1);
                retries++;
            }

            if (status != (int)GenericStatus.kStatus_Success)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error,
                                      String.Format("Error: Read Start Byte timeout after {0} retries", retries));
                Logger.Error("DUT{0} - Error: Read Start Byte timeout after {1} retries", DutId, retries);
            }
            return status;
        }



        /// <summary>
        /// Busy-waits on a Stopwatch rather than sleeping, keeping the thread running for the whole
        /// delay.
        /// </summary>
        public void host_delay(uint milliseconds)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            while (stopwatch.ElapsedMilliseconds < milliseconds)
            {
                // do nothing
            }
            stopwatch.Stop();
        }


        public int read_header(FramingHeader header)
        {
            byte[] byteBuffer = new byte[1];

            // get the first packet byte
            int status = read_start_byte(header);
            if (status != (int) GenericStatus.kStatus_Success)
            {
                return status;
            }

            //atempt to read the packet type
            status = Read(ref byteBuffer, 1);
            // Packet type is stored before the status check, so on failure the header holds
            // whatever the buffer contained.
            header.packetType = byteBuffer[0];

            if (status != (int) GenericStatus.kStatus_Success)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, "Error read_header() - {0}", status);
            }

            return status;
        }

        private ushort calculate_framing_crc16(FramingDataPacket packet, byte[] data)
        {
            ushort crc16;
            ISPCrc16 crcObj = new ISPCrc16();
            byte[] buffer = new byte[6];
            // Only the first four bytes of the rebuilt header enter the CRC, matching how
            // writePacket computes it.
            buffer = BuildArray(packet);

            crcObj.Crc16Update(buffer, 4);
            crcObj.Crc16Update(data, packet.length);

            crcObj.Crc16Finalize(out crc16);

            return crc16;
        }

        public ushort calculate_array_crc16(byte[] data, uint length)
        {
            ushort crc16;
            ISPCrc16 crcObj = new ISPCrc16();
            crcObj.Crc16Update(data, length);
            crcObj.Crc16Finalize(out crc16);

            return crc16;
        }

        /// <summary>
        /// Seeds the CRC state with a previous result to continue it over more data; this relies on
        /// the finalize step leaving the running value unchanged.
        /// </summary>
        public ushort update_array_crc16(ushort initialCrc, byte[] data, uint length)
        {
            ushort crc16;
            ISPCrc16 crcObj = new ISPCrc16();
            crcObj.Crc16Data.currentCrc = initialCrc;
            crcObj.Crc16Update(data, length);
            crcObj.Crc16Finalize(out crc16);

            return crc16;
        }


        /// <summary>
        /// Ping the device and wait until it responds with a valid ping response or until a user defined
        /// retry count is exceeded.
        /// </summary>
        public int Ping(int retries, uint delay)
        {
            // Per attempt, the first response byte is awaited for at most 500 ms, discarding bytes
            // that are not the start byte.
            const ushort MAX_WAIT_MS = 500; // Maximum time in milliseconds to read the first packet (Reset packet)
            const int kStatus_NoPingResponse = 10500;
            const int kStatus_InvalidPacketType = 10501;
            const int kStatus_InvalidCRC = 10502;

            // Ping response layout, 10 bytes: start, type, 4-byte version, 2-byte options, 2-byte
            // CRC over the first eight bytes.
            int status = kStatus_NoPingResponse;

            byte[] buffer = {(byte)FramingPacketConstants.kFramingPacketStartByte, (byte)FramingPacketConstants.kFramingPacketType_Ping};
            byte[] pingbuffer = {0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff};
            byte[] p = new byte[9];
            int retriesLeft = retries;

            // send a ping command, and try to read response.
            do
            {
                // Clear ping response buffer to 0xff for detection in a ping error connection scenario (see below)
                NxpLPC55S69Helper.Initialize(pingbuffer, 0xff);

                status = Write(buffer, buffer.Length);
                if (status == (int)GenericStatus.kStatus_Success)
                {
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();

                    // Read first byte of ping response
                    // Some error scenarios might result in an unresponsive UART connection:
                    // - boot loader does not run
                    // - the target is reset but target lags with respect to the host causing garbled data to be sent from target to host at the start of the transfer
                    while (stopwatch.ElapsedMilliseconds < MAX_WAIT_MS)
                    {
                        status = Read(ref pingbuffer, 1);
                        // Zero is GenericStatus.kStatus_Success.
                        if (status == 0)
                        {
                            if (pingbuffer[0] == (byte)FramingPacketConstants.kFramingPacketStartByte)
                            {
                                break;
                            }
                            else
                            {
                                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, "Ping Read Start Byte failed (received 0x{0:x})", pingbuffer[0]);
                                Thread.Sleep(1);
                            }
                        }

                    }

                    stopwatch.Stop();

                    // If UART stream is responsive, continue reading the ping response.
                    if (pingbuffer[0] == (byte)FramingPacketConstants.kFramingPacketStartByte)
                    {
                        // Read rest of ping response
                        status = Read(ref p, pingbuffer.Length - 1);
                        if (status == 0)
                        {
                            System.Buffer.BlockCopy(p, 0, pingbuffer, 1, pingbuffer.Length - 1);
                            // If ping response received, then we're done
                            break;
                        }
                    }
           
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, "Ping Read failed (received status 0x{0:x}).", status);
                    status = (int)GenericStatus.kStatus_Timeout;
                }
                else
                {
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, "Ping Write failed.");
                }


                // wait between doing ping/ping response
                System.Threading.Thread.Sleep((int) delay);
            } while (retriesLeft-- > 0);

            // if there is a defined ping response handle the response
            if (status == (int)GenericStatus.kStatus_Success && pingbuffer[0] == (byte)FramingPacketConstants.kFramingPacketStartByte)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info,
                                      string.Format("Ping responded in {0} attempt(s)",
                                                    ((retries - retriesLeft) + 1)));

                if (pingbuffer[1] == (byte)FramingPacketConstants.kFramingPacketType_PingResponse)
                {
                    ushort calCrc16;
                    ISPCrc16 crcObj = new ISPCrc16();
                    crcObj.Crc16Update(pingbuffer, (uint) (pingbuffer.Length - 2));
                    crcObj.Crc16Finalize(out calCrc16);
                    // The received CRC is the last two bytes, little-endian.
                    ushort packetCrc16 = BitConverter.ToUInt16(pingbuffer, pingbuffer.Length - 2);

                    // validate crc
                    if (packetCrc16 != calCrc16)
                    {
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error,
                                              string.Format("Error: ping crc16 failed, received 0x{0:x}, expected 0x{1:x}",
                                                            packetCrc16, calCrc16));
                        Logger.Error("DUT{0} - Error: ping crc16 failed, received 0x{1:x}, expected 0x{2:x}",
                           DutId, packetCrc16, calCrc16);

                        status = kStatus_InvalidCRC;
                    }
                    else
                    {
                        uint version;
                        // Version is bytes 2 to 5 and options bytes 6 and 7, both little-endian.
                        version = BitConverter.ToUInt32(pingbuffer, 2);
                        // fill in the package version
                        m_version.SetVersion(version);
                        m_options = BitConverter.ToUInt16(pingbuffer, 6);
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug,
                                              string.Format("Framing protocol version = 0x{0:x8}, options = 0x{1:x4}",
                                                            getVersion(), m_options));
                        status = (int) GenericStatus.kStatus_Success;
                    }
                }
                else
                {
                    status = kStatus_InvalidPacketType;
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, "Error: Invalid packet type.");
                    Logger.Error("DUT{0} - Error: Invalid packet type.", DutId);
                }
            }

            return status;
        }


        //Build a Framing Packet into a byte array
        public byte[] BuildArray(FramingDataPacket packet)
        {
            // Serializes the six-byte header in wire order with length and CRC little-endian.
            byte[] buffer = new byte[IspProtocolConstants.FramingPacketHeaderSize];
            buffer[0] = packet.header.startByte;
            buffer[1] = packet.header.packetType;
            buffer[2] = (byte)(packet.length & 0xff);
            buffer[3] = (byte)((packet.length >> 8) & 0xff);
            buffer[4] = (byte)(packet.crc16 & 0xff);
            buffer[5] = (byte)((packet.crc16 >> 8) & 0xff);

            return buffer;
        }
        public byte[] BuildArray(FramingSyncPacket packet)
        {
            byte[] buffer = new byte[IspProtocolConstants.SpecialFramingPacketSize];
            
            buffer[0] = packet.header.startByte;
            buffer[1] = packet.header.packetType;

            return buffer;
        }
        public byte[] BuildArray(PingResponse packet)
        {
            byte[] buffer = new byte[8];
            
            buffer[0] = packet.version.bugfix;
            buffer[1] = packet.version.minor;
            buffer[2] = packet.version.major;
            buffer[3] = packet.version.name;
            buffer[4] = (byte) (packet.options & 0xff);
            buffer[5] = (byte) (packet.options >> 8);
            buffer[6] = (byte)(packet.crc16 & 0xff);
            buffer[7] = (byte)(packet.crc16 >> 8);

            return buffer;
        }
        /// <summary>
        /// Header plus only dataPacket.length bytes of the payload buffer, the exact frame that was
        /// sent.
        /// </summary>
        public byte[] BuildArray(SerialFramingPacket packet)
        {
            byte[] buffer = new byte[packet.dataPacket.length + 6];
            Array.Copy(BuildArray(packet.dataPacket), buffer, 6);
            Array.Copy(packet.data, 0, buffer, 6, packet.dataPacket.length);

            return buffer;
        }

        /// <summary>
        /// Always reports success; write errors from the UART are not detected here.
        /// </summary>
        public int Write(byte[] bytes, int bytesCount)
        {
            _apiMB.MBUartWrite(bytes, bytesCount);


            return (int) GenericStatus.kStatus_Success;
        }

        public int Read(ref byte[] bytes, int requestedBytes)
        {
            int bytesRead = 0;
            bytesRead = _apiMB.MBUartRead(ref bytes, requestedBytes);
            // A short read counts as failure; the bytes that did arrive remain in the buffer.
            if (bytesRead < requestedBytes)
            {
                return (int) GenericStatus.kStatus_Fail;
            }
            return (int) GenericStatus.kStatus_Success;
        }

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }
}
