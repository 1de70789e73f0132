using AlgoNxpLPC55S69;
using AlgoNxpLPC55S69.ISPProtocol;

namespace NxpLpc55S69.NxpLpc55S6x
{
    /// <summary>
    /// Sizes and status values of the LPC55S6x ROM: ISP status, PUF key and config page sizes, and
    /// the byte lengths of the RSA key components for each key size.
    /// </summary>
    public static class NxpConstants
    {
        public const uint ISPRespSuccess = (uint)GenericStatus.kStatus_Success;
        public const uint PufKeySize16 = AlgoConst.AES_128_LENGTH;
        public const int CfpaSize512 = (int)NxpLPC55S69Const.CFPA_PAGE_SIZE;
        public const int CmpaSize512 = (int)NxpLPC55S69Const.CMPA_PAGE_SIZE;

        /// <summary>
        /// The public exponent is stored in 3 bytes (65537 = 0x010001).
        /// </summary>
        public const int Fixed24bitExponentKeysize = 3;
        public const int Rsa512Size32 = 32;
        public const int Rsa512Size64 = 64;
        public const int Rsa1024Size64 = 64;
        public const int Rsa1024Size128 = 128;
        public const int Rsa1152Size72 = 72;
        public const int Rsa1152Size144 = 144;
        public const int Rsa2048Size128 = 128;
        public const int Rsa2048Size256 = 256;
        public const int Rsa3072Size192 = 192;
        public const int Rsa3072Size384 = 384;
        public const int Rsa4096Size256 = 256;
        public const int Rsa4096Size512 = 512;
    }
}
