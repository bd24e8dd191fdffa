/*
 * Wraps IPv4 TCP sockets. ClientSocket exposes its socket so the caller can connect, sends strings
 * as UTF-8, reads a reply in 1024-byte chunks and closes the socket on Dispose. ServerSocket only
 * creates a socket and exposes it, with no binding or listening of its own.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;

namespace SocektHelp
{
    public class ServerSocket
    {
        private Socket serverso;
        public Socket Serverso
        {
            get { return serverso; }
        }

        public ServerSocket()
        {
            serverso = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        }




    }
    public class ClientSocket : IDisposable
    {
        private Socket clientSock;
        public Socket ClientSock
        {
            get { return clientSock; }
        }
        public ClientSocket()
        {
            // The socket starts unconnected, so Connect must be called through ClientSock before
            // SendString or ReiceivString.
            clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }
        public string SendString(string content)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(content);

            // Returns the byte count reported by Socket.Send, as text.
            return clientSock.Send(bytes).ToString();
        }

        public string ReiceivString()
        {
            StringBuilder strBuilder = new StringBuilder();
            int bufferLength = 0;
            // Only the first 1024 bytes of this buffer are used by each Receive.
            byte[] myBuffer = new byte[1024 * 100];
            Decoder decoder = Encoding.UTF8.GetDecoder();
            // The array is sized for the most characters that 1024 bytes can decode to, so one
            // chunk always fits.
            char[] myChars = new char[Encoding.UTF8.GetMaxCharCount(1024)];
            do
            {
                // The first Receive blocks until data arrives; a result of 0 means the peer
                // closed, and nothing is appended.
                bufferLength = clientSock.Receive(myBuffer, 0, 1024, SocketFlags.None);
                // One decoder for the whole reply keeps a multi-byte UTF-8 character split across
                // two chunks whole.
                strBuilder.Append(myChars, 0, decoder.GetChars(myBuffer, 0, bufferLength, myChars, 0));

            } while (clientSock.Available > 0);
            // The loop ends as soon as Available is 0, so bytes that arrive after that check are
            // not read.
            return strBuilder.ToString();
        }

        public string CloseClient()
        {
            clientSock.Close();
            // The result is "1" on every call that does not throw.
            return "1";
        }

        public void Dispose()
        {
            CloseClient();
        }
    }
}
