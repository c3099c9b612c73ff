/*
 * Filter shapes for templates: eleven values, numbered 0 to 10 in declaration order.
 */
namespace LandeBex.Enums
{
    public enum TemplateFilterEnum
    {
        Bandpass,
        Lowpass,
        Highpass,
        Peak,
        Notch,
        LowShelf,
        HighShelf,
        BrickLowpass,
        BrickHighpass,
        PeakPhase,
        Allpass
    }
}
