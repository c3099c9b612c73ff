namespace LandeBex.Enums
{
    /// <summary>
    /// Master devices are the offline (file) devices, Online and Offline tell whether a known device answers.
    /// </summary>
    public enum StatusType
    {
        Offline,
        Online,
        master
    }
}
