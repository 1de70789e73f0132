using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AlgoNxpLPC55S69.ISPProtocol
{
    // Configure Memory. kCommandTag_ConfigureMemory
    public class ISPConfigureMemory : ISPCommands
    {
        protected uint cfgBlockAddress;
        protected uint m_memoryIdorIndex;

        public ISPConfigureMemory(ISPPacketizer packetizer) : base("ConfigureMemory")
        {
            CmdPacket = null;
            Packetizer = packetizer;
            m_responseValues = null;
            m_responseDetails = "";
            cfgBlockAddress = 0;
            m_memoryIdorIndex = 0;
        }

        public bool Init(uint blockAddress, uint memoryId = 0)
        {
            var status = false;

            if (ValidateMemoryId(memoryId))
            {
                cfgBlockAddress = blockAddress;
                m_memoryIdorIndex = memoryId;
                m_responseValues = new List<uint>();
                CmdPacket = new ISPCmdPacket((byte)CmdTAGs.kCommandTag_ConfigureMemory, 0, m_memoryIdorIndex, cfgBlockAddress);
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
                var packet = new GenericResponsePacket();
                if (GenerateGenRespPacket(ref packet, resp))
                {
                    ProcessResponse(packet);
                    status = true;
                }
            }

            return status;
        }

        public bool ProcessResponse(GenericResponsePacket packet)
        {
            return ProcessResponse(packet, CmdTAGs.kCommandTag_ConfigureMemory);
        }

        public bool Execute(uint blockAddress, uint memoryId = 0)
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

            if (!Init(blockAddress, memoryId))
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
            Trace.WriteLine($"Function : {nameof(ISPConfigureMemory)}.{nameof(Execute)} \t Execution Time : { String.Format( "{0:0.000}", sw.Elapsed.TotalMilliseconds)} ms");
#endif
            return status;
        }
    }
}
