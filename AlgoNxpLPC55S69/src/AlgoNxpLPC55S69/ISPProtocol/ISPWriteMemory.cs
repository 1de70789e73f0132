using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AlgoNxpLPC55S69.ISPProtocol
{
    // kCommandTag_WriteMemory
    public class ISPWriteMemory : IspOutDataPhaseCommands
    {
        protected uint MemoryIdOrIndex;

        public ISPWriteMemory(ISPPacketizer packetizer, AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69 MBUartDesign = null, bool Dma = false) : base(MBUartDesign, Dma)
        {
            m_name = "WriteMemory";
            Packetizer = packetizer; // Weird but necessary
            MemoryIdOrIndex = 0;
        }

        public bool Init(byte[] data, uint startAddress, uint byteCount, uint memoryId = 0)
        {
            var status = false;

            if (ValidateMemoryId(memoryId))
            {

                StartAddress = startAddress;
                ByteCount = byteCount;
                Data = new byte[ByteCount];
                Buffer.BlockCopy(data, 0, Data, 0, (int)ByteCount);
                MemoryIdOrIndex = memoryId;
                m_responseValues = new List<uint>();
                CmdPacket = new ISPCmdPacket((byte)CmdTAGs.kCommandTag_WriteMemory, (byte)CmdPacketFlags.kCommandFlag_HasDataPhase, StartAddress, ByteCount, MemoryIdOrIndex);
                CmdPacket.Packetizer = Packetizer;
                status = true;
            }

            return status;
        }

        protected override bool ProcessResponse(GenericResponsePacket packet)
        {
            return ProcessResponse(packet, CmdTAGs.kCommandTag_WriteMemory);
        }

        public bool Execute(byte[] data, uint startAddress, uint byteCount, uint memoryId = 0)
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

            if (!Init(data, startAddress, byteCount, memoryId))
            {
                return status;
            }

            if (SendTo())
            {
                if (useDma == false)
                {
                    Packetizer.finalize();
                }

                status = true;

            }
#if DEBUG
            sw.Stop();
            Trace.WriteLine($"Function : {nameof(ISPWriteMemory)}.{nameof(Execute)} \t Execution Time : { String.Format( "{0:0.000}", sw.Elapsed.TotalMilliseconds)} ms");
#endif
            return status;
        }
    }
}
