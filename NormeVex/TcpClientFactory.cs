/*
 * Creates the NormeVex TcpClient wrapper either by connecting to an address and port or around an
 * already-accepted socket; TcpServerBase uses the interface to wrap accepted connections.
 */
using System.Net.Sockets;

namespace NormeVex
{
    public interface ITcpClientFactory
    {
        TcpClient CreateClient(string address, int port, bool async);
        TcpClient CreateClient(System.Net.Sockets.TcpClient client, bool async);
    }

    public class TcpClientFactory : ITcpClientFactory
    {
        public TcpClient CreateClient(string address, int port, bool async)
        {
            return new TcpClient(address, port, async);
        }

        public TcpClient CreateClient(System.Net.Sockets.TcpClient client, bool async)
        {
            return new TcpClient(client, async);
        }
    }
}
