/*
 * Selectable voltage levels numbered 0 to 2; an unset value defaults to V33.
 */
namespace AlgoPhy
{
    public enum VoltageLevels
    {
        V33 = 0,
        V25 = 1,
        V18 = 2
    }
}
