/*
 * Sends a command whose payload flows from host to target. SendTo sends the command packet and
 * checks the target's first generic response. If the target accepts, it sends the payload in one
 * of two ways. Without DMA, the payload goes out in serial-sized packets through the Packetizer,
 * followed by a final generic response. With DMA, one block-write request goes to the UART design
 * object and no final response is parsed. Subclasses must assign Packetizer, fill Data, ByteCount
 * and StartAddress, and build CmdPacket in their Init before SendTo runs; they also supply
 * ProcessResponse with their own command tag.
 */
using System;
using System.Diagnostics;

namespace AlgoNxpLPC55S69.ISPProtocol
{
    public abstract class IspOutDataPhaseCommands : ISPCommands
    {
        protected byte[] Data;
        protected uint StartAddress;
        protected uint ByteCount;
        /// <summary>
        /// Used only on the DMA path, so it may be null when useDma is false.
        /// </summary>
        protected AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69 AlgoUartDesignNxpLpc55S69;
        /// <summary>
        /// Chooses between packetized and DMA transfer of the payload, and so whether a final
        /// response is read after the data phase.
        /// </summary>
        protected bool useDma;

        protected abstract bool ProcessResponse(GenericResponsePacket packet);

        public byte[] GetData()
        {
            return Data;
        }

        public uint GetByteCount()
        {
            return ByteCount;
        }

        /// <summary>
        /// Packetizer starts null here, so each subclass must assign it after this base constructor
        /// runs.
        /// </summary>
        protected IspOutDataPhaseCommands(AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69 MBUartDesign, bool Dma) : base("Not allowed")
        {
            CmdPacket = null;
            Packetizer = null;
            m_responseValues = null;
            m_responseDetails = "";
            Data = null;
            StartAddress = 0;
            ByteCount = 0;
            AlgoUartDesignNxpLpc55S69 = MBUartDesign;
            useDma = Dma;
        }

        public override bool SendTo()
        {
            var status = false;
            var resp = new byte[IspProtocolConstants.GenericResponsePacketSize];

            var val = CmdPacket.sendCommandGetResponse(ref resp);
            if (val == 0)
            {
                var packet = new GenericResponsePacket();
                if (GenerateGenRespPacket(ref packet, resp))
                {
                    // The data phase starts only after the first response reports that the target
                    // accepted the command.
                    if (ProcessResponse(packet))
                    {
                        /* Remove command tags */
                        m_responseValues.RemoveAt(0);
                        // Each RemoveAt throws ArgumentOutOfRangeException if the list holds fewer
                        // than two values, so ProcessResponse must have stored them.
                        m_responseValues.RemoveAt(0);

                        // Host sends data bytes;
                        var MAX_SERIAL_PACKET_SIZE = Packetizer.MaxSerialPacketSize;
                        NxpLPC55S69Helper.Initialize(resp, 0xFF);
                        var ret = 1;

                        // send data packets
                        if (useDma == true)
                            ret = SendDmaDataPackets(ref resp, Data, (int)ByteCount, MAX_SERIAL_PACKET_SIZE, true);
                        else
                            ret = SendDataPackets(ref resp, Data, (int)ByteCount, MAX_SERIAL_PACKET_SIZE, true);
                        // Both send helpers return 0 on success; 4 means zero count or packet
                        // size, and 1 means a failed final read or DMA call.
                        if (ret == 0)
                        {
                            // In DMA mode no final generic response is parsed, so success rests on
                            // the DMA call alone.
                            if (useDma == false)
                            {
                                if (GenerateGenRespPacket(ref packet, resp))
                                {
                                    ProcessResponse(packet);
                                    status = true;
                                }
                            }
                            else
                                status = true;
                        }
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Splits count bytes into chunks of at most packetSize and writes them in order. For
        /// example, count 1000 with packetSize 512 sends 512 bytes, then 488. The loop stops at the
        /// first failed write.
        /// </summary>
        public int SendDataPackets(ref byte[] response, byte[] data, int count, int packetSize, bool hasResponse)
        {
            int status = (int)GenericStatus.kStatus_Success;

            if (packetSize == 0 || count == 0)
            {
                status = 4;
            }
            else
            {
                var dataOffset = 0;
                while (dataOffset < count)
                {
                    // Clamp to remaining number of bytes if less than serial mtu size.
                    var curentByteToFill = NxpLPC55S69Helper.GetMin((count - dataOffset), packetSize);

                    // Prepare the data
                    var fullPacket = new byte[curentByteToFill];
                    Buffer.BlockCopy(data, dataOffset, fullPacket, 0, curentByteToFill);

                    // Debug-only check that a chunk stays at most ushort.MaxValue - 8, that is
                    // 65527 bytes.
                    Debug.Assert(curentByteToFill <= (ushort.MaxValue - 8), "dataPhase curentByteToFill exceeds max serial packet");

                    // Send to UART
                    int writeStatus = Packetizer.writePacket(fullPacket, curentByteToFill, PacketType.kPacketType_Data);

                    // Check the return status
                    if (writeStatus != (int)GenericStatus.kStatus_Success)
                    {
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, $"Error : Data phase write aborted by status 0x{writeStatus}");
                        ISPCommands.Logger.Error("DUT{0} - Error : Data phase write aborted by status 0x{1}", this.Packetizer.DutId, writeStatus);

                        if (writeStatus == 10002)
                        {
                            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, $"Error : Possible JUMP or RESET command received.");
                        }
                        status = writeStatus;
                        break;
                    }

                    dataOffset += curentByteToFill;
                }

                // Read the final response, if target sends it
                if (hasResponse)
                {
                    var responseByteCount = (uint)IspProtocolConstants.GenericResponsePacketSize;
                    var responseBytesRead = responseByteCount;
                    // The out argument replaces the caller's response buffer. On entry
                    // responseBytesRead is the expected size; on return it is the count actually
                    // read.
                    var readStatus = Packetizer.readPacket(out response, ref responseBytesRead, PacketType.kPacketType_Command);
                    if (readStatus != (int)GenericStatus.kStatus_Success)
                    {
                        // The length mismatch is logged only when the read itself failed.
                        if (responseBytesRead != responseByteCount)
                        {
                            ISPCommands.Logger.Error("DUT{0} - Error : Final Generic response length received {1}, expected {2}", this.Packetizer.DutId, responseBytesRead, responseByteCount);
                        }
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, $"Error : Final Generic response not received.");
                        ISPCommands.Logger.Error("DUT{0} - Error : Final Generic response not received.", this.Packetizer.DutId);
                        status = 1;
                    }
                    else
                    {
                        status = readStatus;
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Copies nothing itself; it asks the UART design object to run the whole block write from
        /// StartAddress with the given packet size and retry limits.
        /// </summary>
        public int SendDmaDataPackets(ref byte[] response, byte[] data, int count, int packetSize, bool hasResponse)
        {
            int status = (int)GenericStatus.kStatus_Success;
            if (packetSize == 0 || count == 0)
            {
                status = 4;
            }
            else
            {
                // AlgoUartDesignNxpLpc55S69 must be non-null here, otherwise this call throws
                // NullReferenceException.
                AlgoPhy.MbApiResponse response1 = this.AlgoUartDesignNxpLpc55S69.UART_StartWriteBlockDma(this.StartAddress, (uint)count, (uint)packetSize, (uint)Packetizer.GetMaxSBRetry, (uint)Packetizer.GetMaxNakRetry);
                if (response1.Fail)
                {
                    status = 1;

                    return status;
                }
            }

            return status;
        }
    }
}
