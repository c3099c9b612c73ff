namespace LandeBex.Enums
{
    /// <summary>
    /// Shading window of a beam array.
    /// </summary>
    public enum OptimizationTypeEnum
    {
        Hann,
        Hamming,
        Flattop
    }
}
