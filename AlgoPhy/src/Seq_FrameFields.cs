/*
 * Names four sequence frame fields, numbered implicitly from DataIn as 0 to CompMask as 3.
 */
namespace AlgoPhy
{
    public enum Seq_FrameFields {
            DataIn,
            CtrlIn,
            CompData,
            CompMask
    }
}
