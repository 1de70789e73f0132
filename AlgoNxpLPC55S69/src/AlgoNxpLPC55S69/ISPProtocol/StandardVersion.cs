/*
 * Splits a 32-bit version word into four bytes, lowest first. For example, 0x01020304 gives bugfix
 * 4, minor 3, major 2 and name 1.
 */
using System;

namespace AlgoNxpLPC55S69.ISPProtocol
{
    public class StandardVersion
    {
        public byte bugfix;
        public byte minor;
        public byte major;
        public byte name;

        public StandardVersion()
        {
            bugfix = 0;
            minor = 0;
            major = 0;
            name = 0;
        }

        public void SetVersion(UInt32 ver)
        {
            bugfix = (byte)((ver >> 0) & 0x000000FF);
            minor = (byte)((ver >> 8) & 0x000000FF);
            major = (byte)((ver >> 16) & 0x000000FF);
            name = (byte)((ver >> 24) & 0x000000FF);
        }
    }
}
