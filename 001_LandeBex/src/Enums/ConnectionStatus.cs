/*
 * Values for whether a device is online, saved and synchronised.
 */
namespace LandeBex.Enums
{
    public enum ConnectionStatus
    {
        offline,
        online,
        online_saved,
        online_unsaved,
        sync,
        notSync
    }
}
