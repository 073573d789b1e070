/*
 * Sets the server address, port and receive buffer size that Connect and the listener use, and
 * reports a local address.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace EasySocket
{
    public partial class EasyClient
    {
     

        public EasyClient(string ServerIp, int ServerPort, int BufferSize)
        {
            maxBufferSize = BufferSize;
            serverIP = ServerIp;
            serverPort = ServerPort;
        }

        /// <summary>
        /// Leaves server address, port and buffer size at their field defaults.
        /// </summary>
        public EasyClient()
        {
        }
       

        public string GetLocalIP()
        {
            String HostName = Dns.GetHostName(); //得到主机名
            IPHostEntry IpEntry = Dns.GetHostByName(HostName);
            // Takes only the first resolved address, whichever address family it is.
            IPAddress localIP = IpEntry.AddressList[0];
            return localIP.ToString();
        }
    }
}
