// Placeholder for the MicroBlaze firmware image of the programmer head, which is not part of this
// repository: a blank image of the size the code reads. Bytes 48..111 hold the firmware's version
// text (NxpLPC55S69Const.MBAPP_VERSION_ADDR) and are left blank.
namespace AlgoUartDesignNxpLpc55S69
{
    public static class MbProgram
    {
        public static readonly byte[] Data = new byte[112];
    }
}
