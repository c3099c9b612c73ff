/*
 * Names the response characteristics, in declaration order, numbered from zero.
 */
namespace LandeBex.Enums
{
    public enum CharacteristicEnum
    {
        Butterworth,
        Bessel,
        LinkwitzRiley,
        Tschebyscheff
    }
}
