/*
 * Selectable simulation kinds, numbered 0 to 3 in declaration order.
 */
namespace LandeBex.Enums
{
    public enum SimulationTypeEnum
    {
        Single,
        SingleOct,
        ThirdOct,
        Broadband
    }
}
