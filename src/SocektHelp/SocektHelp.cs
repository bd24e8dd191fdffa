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
            clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }
        public string SendString(string content)
        {
            // Text is sent as UTF-8, so the byte count can exceed the character count for
            // non-ASCII names.
            byte[] bbb = Encoding.UTF8.GetBytes(content);

            return clientSock.Send(bbb).ToString();
        }

        public string ReiceivString()
        {
            StringBuilder strBuilder = new StringBuilder();
            int bufferLength = 0;
            byte[] myBuffer = new byte[1024 * 100];
            do
            {
                // Each call reads at most 1024 bytes, even though the buffer holds 100 KB. Looping
                // stops once no more bytes are queued, so data that arrives after a short pause is
                // not included.
                bufferLength = clientSock.Receive(myBuffer, 0, 1024, SocketFlags.None);
                // Each chunk is decoded on its own, so a multi-byte UTF-8 character split across
                // two chunks would decode wrongly.
                strBuilder.Append(Encoding.UTF8.GetString(myBuffer, 0, bufferLength));

            } while (clientSock.Available > 0);
            return strBuilder.ToString();
        }

        public string CloseClient()
        {
            clientSock.Close();
            return "1";
        }

        /// <summary>
        /// Dispose only closes the socket, the same as CloseClient.
        /// </summary>
        public void Dispose()
        {
            CloseClient();
        }
    }
}
