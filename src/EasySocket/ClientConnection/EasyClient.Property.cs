/*
 * Holds the client's connection state: the buffer size, the receive and client threads, the server
 * endpoint, the login credentials and the network stream.
 */
using System.Threading;
using System.Net.Sockets;

namespace EasySocket
{
    public partial class EasyClient
    {
        private int maxBufferSize = 65535;
        private Thread _receiveThread = null;
        private NetworkStream _nws = null;

        public string LoginUser;
        public string LoginPasword;

        private string serverIP;
        private int serverPort;
        private Thread ClientThread; 

    }
}
