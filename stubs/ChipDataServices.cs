// Stand-in for the host's chip-data services (BaseAlgo.InvokeProvideChipData). Filled in with the
// HSM stand-in.
using System;

namespace AlgoBase
{
    public static class ChipDataServices
    {
        public static byte[] Provide(int dutId, string function, string argument, byte[] data)
        {
            throw new NotSupportedException($"Chip-data service '{function}' ({argument})");
        }
    }
}
