namespace LandeBex.Enums
{
    /// <summary>
    /// Lower-case names: they are written to XML and parsed back.
    /// </summary>
    public enum FIRTypeEnum
    {
        arbitrary,
        linphase
    }
}
