/*
 * Holds per-run SWD settings as plain serializable fields.
 */
using System;

namespace AlgoSwd
{
    [Serializable]
    public class SwdParameters
    {
        public bool IsDebug;
        public int DutId;
        public int JobProcess;
        public uint ApSelectInitVal;
    }
}
