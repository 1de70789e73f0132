using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AlgoNxpLPC55S69.ISPProtocol
{
    // kCommandTag_FillMemory
    public class ISPFillMemory : ISPCommands
    {
        protected uint StartAddress;
        protected uint ByteCount;
        protected uint Pattern;

        public uint GetAddress()
        {
            return StartAddress;
        }

        public uint GetByteCount()
        {
            return ByteCount;
        }

        public uint GetPattern()
        {
            return Pattern;
        }

        public ISPFillMemory(ISPPacketizer packetizer) : base("FillMemory")
        {
            StartAddress = 0;
            ByteCount = 0;
            Pattern = 0;

            Packetizer = packetizer;
            m_responseValues = null;
            m_responseDetails = "";
            CmdPacket = null;
        }

        // For the CPU to work, the start address for fill, and past the
        // fill, need to be on 4 byte boundry. If the CPU tries to access a non
        // 4 byte aligned, it will take a unaligned access msg.
        public bool Init(uint address, uint byteCount, uint pattern)
        {
            var status = false;

            if (((address < 0x9DE00) || (address >= NxpLPC55S69Const.MCURAM_OFFSET) && (address < NxpLPC55S69Const.MCURAM_OFFSET + NxpLPC55S69Const.MCURAM_SIZE))
                && (address % 4 == 0) && (byteCount % 4 == 0))
            {
                StartAddress = address;
                ByteCount = byteCount;
                Pattern = pattern;
                m_responseValues = new List<uint>();
                CmdPacket = new ISPCmdPacket((byte)CmdTAGs.kCommandTag_FillMemory, 0, StartAddress, ByteCount, Pattern);
                CmdPacket.Packetizer = Packetizer;
                status = true;
            }

            return status;
        }

        public bool ProcessResponse(GenericResponsePacket packet)
        {
            return ProcessResponse(packet, CmdTAGs.kCommandTag_FillMemory);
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
                    ProcessResponse(packet);
                    status = true;
                }
            }

            return status;
        }

        // Execute fill-memory command from host to target. Generate
        // command packet, send to target and process the response
        // received from target.
        public bool Execute(uint address, uint byteCount, uint pattern)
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

            if (!Init(address, byteCount, pattern))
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
            Trace.WriteLine($"Function : {nameof(ISPFillMemory)}.{nameof(Execute)} \t Execution Time : { String.Format( "{0:0.000}", sw.Elapsed.TotalMilliseconds)} ms");
#endif
            return status;
        }
    }
}
