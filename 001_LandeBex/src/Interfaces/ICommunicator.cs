namespace LandeBex.Interfaces
{
    /// <summary>
    /// The transport to a device (serial port or TCP socket).
    /// </summary>
    public interface ICommunicator
    {
        void Send(string msg);
        /// <summary>
        /// Blocking read of one reply.
        /// </summary>
        string Receive();
        /// <summary>
        /// Switches the asynchronous receiving (which hands every reply to the device) on or off.
        /// </summary>
        void SetReceiveHandler(bool status);
        void Close();
        /// <summary>
        /// Port name or remote end point.
        /// </summary>
        string GetMetaInformation();
    }
}
