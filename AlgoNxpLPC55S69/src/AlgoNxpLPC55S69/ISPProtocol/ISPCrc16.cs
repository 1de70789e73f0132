/*
 * Computes a CRC-16 most significant bit first with polynomial 0x1021 and a starting value of
 * zero. Crc16Update can be called several times to fold in more bytes, and Crc16Finalize reads the
 * running value without resetting it.
 */
using AlgoNxpLPC55S69.ISPProtocol;
using System;

namespace AlgoNxpLPC55S69.ISPProtocol
{
    public class ISPCrc16
    {
        public ISPProtocol.Crc16Data Crc16Data;
        #region Constructor(s)

        public ISPCrc16()
        {
            Crc16Data.currentCrc = 0;
        }
        #endregion Constructor(s)

        #region Method(s)

        public void Crc16Update(byte[] src, UInt32 lengthInBytes)
        {
            UInt32 crc = Crc16Data.currentCrc;
            UInt32 j;
            for (UInt32 i = 0; i < lengthInBytes; ++i)
            {
                UInt32 byte1 = src[i];
                // Each byte enters the top of the 16-bit register. Shifts push bits above bit 15,
                // but they never reach the lower 16 bits and the UInt16 cast drops them when the
                // value is stored.
                crc ^= byte1 << 8;
                for (j = 0; j < 8; ++j)
                {
                    UInt32 temp = crc << 1;
                    if ((crc & 0x8000) == 0x8000)
                    {
                        temp ^= 0x1021; // Uses 0x1021 which is x16+x12+x5+x0 polynomial
                    }
                    crc = temp;
                }
            }

            Crc16Data.currentCrc = (UInt16)crc;
        }

        public void Crc16Finalize(out UInt16 hash)
        {
            hash = Crc16Data.currentCrc;
        }
        #endregion Method(s)
    }
}
