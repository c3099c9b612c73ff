using System.Net.Sockets;
using System.Text;

namespace LandeBex.Models;

/// <summary>
/// Per-connection receive state: raw chunks of up to BufferSize bytes, with text gathered in sb.
/// </summary>
public class SocketState
{
    public Socket workSocket;

    public const int BufferSize = 2048;

    public byte[] buffer = new byte[BufferSize];

    public StringBuilder sb = new StringBuilder();
}
