/*
 * Groups a command packet with a 32-bit status and data byte count.
 */
namespace AlgoNxpLPC55S69.ISPProtocol
{
    public struct ReadMemoryResponsePacket
    {
        public CommandPacket commandPacket;
        public uint status;
        public uint dataByteCount;
    }
}
