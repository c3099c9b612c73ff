/*
 * Through one owner, channels reach the data sheet, device and communicator, send messages, toggle
 * sending, refresh the modification date and read admin mode.
 */
using LandeBex.Models;

namespace LandeBex.Interfaces
{
    /// <summary>
    /// The preset that owns Input and Output channels.
    /// </summary>
    public interface IChannelParent
    {
        DataSheet getDatasheet();
        Device getDevice();
        ICommunicator getCommunicator();
        void sendMessage(Message message);
        /// <summary>
        /// Lets the caller choose whether to wait for the device's answer.
        /// </summary>
        void sendMessage(Message message, bool waitForAnswer);
        void SetSendMessagesActivated(bool value);
        bool GetSendMessagesActivated();
        void RefreshModificationDate();
        bool GetAdminMode();
    }
}
