/*
 * The two noise kinds, white and pink, numbered 0 and 1.
 */
namespace LandeBex.Enums
{
    public enum NoiseTypeEnum
    {
        WhiteNoise,
        PinkNoise
    }
}
