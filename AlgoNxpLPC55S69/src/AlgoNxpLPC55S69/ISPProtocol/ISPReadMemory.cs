using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AlgoNxpLPC55S69.ISPProtocol
{
    public abstract class IspInDataPhaseCommands : ISPCommands
    {
        protected byte[] InData;
        protected uint InByteCount;
        public abstract override bool SendTo();

        protected abstract bool ProcessResponse(GenericResponsePacket packet);

        protected IspInDataPhaseCommands() : base("Not allowed")
        {
            CmdPacket = null;
            Packetizer = null;
            m_responseValues = null;
            m_responseDetails = "";
            InData = null;
            InByteCount = 0;
        }

        // This function receives the specific amount of data packet(s)
        public int ReceiveDataPackets(ref byte[] resp, ref uint byteCount)
        {
            int status = 0;
            int len = (int)byteCount;
            byte[] packet;
            uint dataSize;
            if (byteCount != 0)
            {
                uint dataOffset = 0;
                while (len > 0)
                {
                    // The number of characters that needs to be received is lesser of
                    // the serial mtu and the length that was sent by host.
                    dataSize = (uint)NxpLPC55S69Helper.GetMin(Packetizer.MaxSerialPacketSize, len);

                    // Note that the packet buffer can have length greater than the
                    // amount read. If host sends lesser bytes, then the rest of the
                    // packet buffer will not be filled.
                    status = CmdPacket.Packetizer.readPacket(out packet, ref dataSize, PacketType.kPacketType_Data);
                    if (status != (int)GenericStatus.kStatus_Success)
                    {
                        ISPCommands.Logger.Error("DUT{0} - Read data packet error. Sending ACK.", Packetizer.DutId);
                        CmdPacket.Packetizer.finalize();

                        // unexpected behavior, abort immediately.
                        CmdPacket.Packetizer.sync();
                        return 1;
                    }

                    if (dataSize == 0)
                    {
                        // No more request from target; exit loop
                        break;
                    }

                    Buffer.BlockCopy(packet, 0, InData, (int)dataOffset, (int)dataSize);

                    // We need to increase dataOffset by recved number of bytes
                    len -= (int)dataSize;
                    dataOffset += dataSize;

                    // no need to send last ACK here bootloader will send CMD resp with ACK
                    if (!(len > 0))
                    {
                        CmdPacket.Packetizer.finalize();
                    }
                }

                // Update the number of bytes left to receive
                byteCount = (uint)len;
            }

            // receiving final response
            dataSize = 1024;
            int readPacket = CmdPacket.Packetizer.readPacket(out packet, ref dataSize, PacketType.kPacketType_Command);
            if (readPacket != (int)GenericStatus.kStatus_Success)
            {
                status = 1;
            }

            Buffer.BlockCopy(packet, 0, resp, 0, (int)dataSize);
            return status;
        }
    }

    public class ISPReadMemory : IspInDataPhaseCommands
    {
        protected uint StartAddress;
        protected uint ByteCount;

        protected uint MemoryIdOrIndex;

        public ISPReadMemory(ISPPacketizer packetizer)
        {
            m_name = "ReadMemory";
            CmdPacket = null;
            Packetizer = packetizer;
            m_responseValues = null;
            m_responseDetails = "";
            StartAddress = 0;
            ByteCount = 0;
            InData = null;
            MemoryIdOrIndex = 0;
        }

        public bool Init(uint startAddress, uint byteCount, uint memoryId = 0)
        {
            var status = false;

            if (ValidateMemoryId(memoryId))
            {

                m_responseValues = new List<uint>();
                StartAddress = startAddress;
                ByteCount = byteCount;
                InData = new byte[ByteCount];
                NxpLPC55S69Helper.Initialize(InData, 0xFF);
                MemoryIdOrIndex = memoryId;
                CmdPacket = new ISPCmdPacket((byte)CmdTAGs.kCommandTag_ReadMemory, 0, StartAddress, ByteCount, MemoryIdOrIndex);
                CmdPacket.Packetizer = Packetizer;
                status = true;

            }

            return status;
        }

        public override bool SendTo()
        {
            var status = false;

            var resp = new byte[IspProtocolConstants.GenericResponsePacketSize];

            var val = CmdPacket.sendCommandGetResponse(ref resp);
            if (val == 0)
            {
                // Now process the read memory response to find number of bytes coming
                var packet = new ReadMemoryResponsePacket
                {
                    commandPacket =
                    {
                        commandTag = resp[0],
                        flags = resp[1],
                        reserved = resp[2],
                        parameterCount = resp[3]
                    },
                    status = BitConverter.ToUInt32(resp, 4),
                    dataByteCount = BitConverter.ToUInt32(resp, 8)
                };
                if (ProcessMemResponse(packet))
                {
                    var ret = 1;
                    NxpLPC55S69Helper.Initialize(resp, 0xFF);
                    var byteCount = ByteCount;
                    ret = ReceiveDataPackets(ref resp, ref byteCount);
                    if (ret == 0)
                    {
                        var genRespPacket = new GenericResponsePacket();
                        if (GenerateGenRespPacket(ref genRespPacket, resp))
                        {
                            ProcessResponse(genRespPacket);
                            status = true;
                        }
                    }
                }
            }

            return status;
        }

        protected override bool ProcessResponse(GenericResponsePacket packet)
        {
            return ProcessResponse(packet, CmdTAGs.kCommandTag_ReadMemory);
        }

        public bool ProcessMemResponse(ReadMemoryResponsePacket packet)
        {
            var status = true;
            if (packet.commandPacket.commandTag != (byte)CmdTAGs.kCommandTag_ReadMemoryResponse)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error,
                    $"Error: expected kCommandTag_ReadMemoryResponse (0x{(byte)CmdTAGs.kCommandTag_ReadMemoryResponse:x}), received 0x{packet.commandPacket.commandTag:x}");
                ISPCommands.Logger.Error("DUT{0} - Error: expected kCommandTag_ReadMemoryResponse (0x{1:x}), received 0x{2:x}", this.Packetizer.DutId, (byte)CmdTAGs.kCommandTag_ReadMemoryResponse, packet.commandPacket.commandTag);
                status = false;
            }

            if (packet.status != (uint)GenericStatus.kStatus_Success)
            {
                if (m_responseValues.Any())
                {
                    m_responseValues.RemoveAt(m_responseValues.Count - 1);
                }

                status = false;
            }

            return status;
        }

        public bool Execute(uint startAddress, uint byteCount, uint memoryId = 0)
        {
#if DEBUG
            var sw = Stopwatch.StartNew();
#endif
            var status = false;

            // A null Packetizer is an indicator of something is very wrong.
            if (Packetizer == null)
            {
                return status;
            }

            if (!Init(startAddress, byteCount, memoryId))
            {
                return status;
            }

            if (SendTo())
            {
                Packetizer.finalize();
                status = true;

            }
#if DEBUG
            sw.Stop();
            Trace.WriteLine($"Function : {nameof(ISPReadMemory)}.{nameof(Execute)} \t Execution Time : { String.Format( "{0:0.000}", sw.Elapsed.TotalMilliseconds)} ms");
#endif
            return status;
        }

        public uint GetByteCount()
        {
            return ByteCount;
        }

        public byte[] GetInData()
        {
            return InData;
        }
    }


    public class ReadMemory : ISPReadMemory
    {
        protected AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69 mBUartDesign;

        public ReadMemory(ISPPacketizer packetizer, AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69 mbUartDesign = null) : base(packetizer)
        {
            this.mBUartDesign = mbUartDesign;
        }

        public new bool Execute(uint startAddress, uint byteCount, uint memoryId = 0)
        {
#if DEBUG
            var sw = Stopwatch.StartNew();
#endif
            var status = false;

            // A null Packetizer is an indicator of something is very wrong.
            if (Packetizer == null)
            {
                return status;
            }

            if (!Init(startAddress, byteCount, memoryId))
            {
                return status;
            }

            if (SendTo())
            {
                status = true;

            }
#if DEBUG
            sw.Stop();
            Trace.WriteLine($"Function : {nameof(ISPReadMemory)}.{nameof(Execute)} \t Execution Time : { String.Format( "{0:0.000}", sw.Elapsed.TotalMilliseconds)} ms");
#endif
            return status;
        }

        public override bool SendTo()
        {
            var status = false;

            var resp = new byte[IspProtocolConstants.GenericResponsePacketSize];

            var val = CmdPacket.sendCommandGetResponse(ref resp);
            if (val == 0)
            {
                // Now process the read memory response to find number of bytes coming
                var packet = new ReadMemoryResponsePacket
                {
                    commandPacket =
                    {
                        commandTag = resp[0],
                        flags = resp[1],
                        reserved = resp[2],
                        parameterCount = resp[3]
                    },
                    status = BitConverter.ToUInt32(resp, 4),
                    dataByteCount = BitConverter.ToUInt32(resp, 8)
                };
                if (ProcessMemResponse(packet))
                {
                    status = true;
                }
            }

            return status;
        }
    }


    public class VerifyMemory : ISPReadMemory
    {
        protected AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69 mBUartDesign;

        public VerifyMemory(ISPPacketizer packetizer, AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69 mbUartDesign = null) : base(packetizer)
        {
            this.mBUartDesign = mbUartDesign;
        }

        // This function initializes and executes the MBOOT
        // operation for verify-memory
        public new bool Execute(uint startAddress, uint byteCount, uint memoryId = 0)
        {
#if DEBUG
            var sw = Stopwatch.StartNew();
#endif
            var status = false;

            // A null Packetizer is an indicator of something is very wrong.
            if (Packetizer == null)
            {
                return status;
            }

            if (!Init(startAddress, byteCount, memoryId))
            {
                return status;
            }

            if (SendTo())
            {
                status = true;

            }
#if DEBUG
            sw.Stop();
            Trace.WriteLine($"Function : {nameof(ISPReadMemory)}.{nameof(Execute)} \t Execution Time : { String.Format( "{0:0.000}", sw.Elapsed.TotalMilliseconds)} ms");
#endif
            return status;
        }

        public override bool SendTo()
        {
            var status = false;

            var resp = new byte[IspProtocolConstants.GenericResponsePacketSize];

            var val = CmdPacket.sendCommandGetResponse(ref resp);
            if (val == 0)
            {
                // Now process the read memory response to find number of bytes coming
                var packet = new ReadMemoryResponsePacket
                {
                    commandPacket =
                    {
                        commandTag = resp[0],
                        flags = resp[1],
                        reserved = resp[2],
                        parameterCount = resp[3]
                    },
                    status = BitConverter.ToUInt32(resp, 4),
                    dataByteCount = BitConverter.ToUInt32(resp, 8)
                };
                if (ProcessMemResponse(packet))
                {
                    var ret = 1;
                    NxpLPC55S69Helper.Initialize(resp, 0xFF);
                    var byteCount = ByteCount;
                    ret = VerifyDmaDataPackets(ref resp, ref byteCount);
                    if (ret == 0)
                    {
                        status = true;
                    }
                }
            }

            return status;
        }

        public int VerifyDmaDataPackets(ref byte[] resp, ref uint byteCount)
        {
            int status = 0;
            if (byteCount == 0)
            {
                status = 4;
            }
            else
            {
                AlgoPhy.MbApiResponse response = this.mBUartDesign.UART_StartVerifyBlockDma(this.StartAddress, byteCount, (uint)this.Packetizer.MaxSerialPacketSize, (uint)Packetizer.GetMaxSBRetry, (uint)Packetizer.GetMaxNakRetry);

                if (response.Fail)
                {
                    status = 1;
                    return status;
                }
            }

            return status;
        }
    }

}
