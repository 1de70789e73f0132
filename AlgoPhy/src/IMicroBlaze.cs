namespace AlgoPhy
{
    /// <summary>
    /// A MicroBlaze design: the firmware image that is loaded into the head.
    /// </summary>
    public interface IMicroBlaze
    {
        byte[] GetByteCode();
    }
}
