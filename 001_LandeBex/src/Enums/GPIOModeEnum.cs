namespace LandeBex.Enums
{
    /// <summary>
    /// The device's GPIO mode, sent and read back as its number: 1 is the preset-only mode.
    /// </summary>
    public enum GPIOModeEnum
    {
        SimpleMode = 0,
        PresetOnlyMode = 1
    }
}
