/*
 * Slopes from 12 to 48 dB; a C# identifier cannot start with a digit.
 */
namespace LandeBex.Enums
{
    public enum SlopeEnum
    {
        _12dbPerOctave,
        _24dbPerOctave,
        _36dbPerOctave,
        _48dbPerOctave
    }
}
