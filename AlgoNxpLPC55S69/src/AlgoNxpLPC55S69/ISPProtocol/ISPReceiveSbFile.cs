using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AlgoNxpLPC55S69.ISPProtocol
{
    public class ISPReceiveSbFile : IspOutDataPhaseCommands
    {
        public ISPReceiveSbFile(ISPPacketizer packetizer, AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69 MBUartDesign = null, bool Dma = false) : base(MBUartDesign, Dma)
        {
            CmdPacket = null;
            m_name = "ReceiveSBFile";
            Packetizer = packetizer;
            m_responseValues = null;
            m_responseDetails = "";
            Data = null;
            ByteCount = 0;
        }

        public bool Init(byte[] data, uint byteCount)
        {
            var status = false;

            if ((data != null) && (byteCount != 0))
            {
                ByteCount = byteCount;
                Data = new byte[ByteCount];
                Buffer.BlockCopy(data, 0, Data, 0, (int)ByteCount);
                m_responseValues = new List<uint>();
                CmdPacket = new ISPCmdPacket((byte)CmdTAGs.kCommandTag_ReceiveSbFile, (byte)CmdPacketFlags.kCommandFlag_HasDataPhase, ByteCount);
                CmdPacket.Packetizer = Packetizer;
                status = true;
            }

            return status;
        }

        protected override bool ProcessResponse(GenericResponsePacket packet)
        {
            return ProcessResponse(packet, CmdTAGs.kCommandTag_ReceiveSbFile);
        }

        public bool Execute(byte[] data, uint byteCount)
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

            if (!Init(data, byteCount))
            {
                return status;
            }

            if (SendTo())
            {
                if (useDma == false)
                    Packetizer.finalize();

                status = true;

            } 
#if DEBUG
            sw.Stop();
            Trace.WriteLine($"Function : {nameof(ISPReceiveSbFile)}.{nameof(Execute)} \t Execution Time : { String.Format( "{0:0.000}", sw.Elapsed.TotalMilliseconds)} ms");
#endif
            return status;
        }
    }
}
