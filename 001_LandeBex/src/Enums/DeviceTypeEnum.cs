/*
 * Tells demo, offline and online devices apart, numbered 0 to 2.
 */
namespace LandeBex.Enums
{
    public enum DeviceTypeEnum
    {
        demo,
        offline,
        online
    }
}
