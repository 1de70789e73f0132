// Stand-in for the host SDK's MicroBlaze loader (AlgoBase): writes a design's byte code into the
// firmware memory of the programmer head, word by word from address 0, which restarts the firmware.
using AlgoPhy;

namespace AlgoBase
{
    public static class MicroBlazeHandler
    {
        public static void LoadByteCode(IMicroBlaze design, IAlgoFpgaApi api)
        {
            var head = (IAlgoFpgaMB3)api;
            byte[] code = design.GetByteCode();
            for (int i = 0; i < code.Length; i += 4)
            {
                uint word = 0;
                for (int b = 0; b < 4 && i + b < code.Length; b++)
                {
                    word |= (uint)code[i + b] << (8 * b);
                }
                head.MBWriteMemory(word, (uint)i);
            }
        }
    }
}
