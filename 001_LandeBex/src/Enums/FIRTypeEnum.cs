namespace LandeBex.Enums
{
    /// <summary>
    /// Lower-case names: they are written to XML and parsed back. linphase comes first, so a new
    /// equalizer and a meta block holding 0 are calculated, not protected.
    /// </summary>
    public enum FIRTypeEnum
    {
        linphase,
        arbitrary
    }
}
