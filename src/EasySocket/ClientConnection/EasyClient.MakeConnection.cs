/*
 * Opens the TCP link to the server and keeps its network stream in _nws, which every later send
 * and receive in EasyClient uses. Raw bytes can be written to that stream directly.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace EasySocket
{
    public partial class EasyClient
    {
        //========================连接服务器开始=================================================
        //连接服务器链路类
        private class TCPConnection
        {
            private int _port;
            private IPAddress _ip = null;
            private TcpClient _tcpc = null;

            public TCPConnection(IPAddress ip, int port)
            {
                _ip = ip;
                _port = port;
            }

            /// <summary>
            /// Returns null instead of throwing when the connection fails, and closes the
            /// half-built client first.
            /// </summary>
            public TcpClient Connect()
            {
                try
                {
                    _tcpc = new TcpClient();
                    _tcpc.Connect(_ip, _port);
                }
                catch (Exception)
                {
                    _tcpc.Close();
                    return null;
                }
                return _tcpc;
            }
        }

        //连接到服务器
        public EasySocket.TalkEnum.MessageTips Connect()
        {
            // Throws if serverIP is not valid address text; only connection failures are turned
            // into a status value.
            IPAddress ip = IPAddress.Parse(serverIP);
            TCPConnection tcpconnection = new TCPConnection(ip, serverPort);
            TcpClient client = tcpconnection.Connect();
            if (client == null)
            {
                return TalkEnum.MessageTips.无法连接到服务器;
            }
            else
            {
                // Until this succeeds _nws stays unset, and the login and query methods check it
                // for null.
                _nws = client.GetStream(); //准备好通信网络流
                return TalkEnum.MessageTips.连接成功;
            }
        }
        //========================连接服务器结束=================================================

        /// <summary>
        /// 发送二进制数据
        /// </summary>
        /// <param name="Buffer"></param>
        public void Send(byte[] Buffer)
        {
            // Writes the bytes as given, with no framing added and no error handling.
            _nws.Write(Buffer, 0, Buffer.Length);
        }


    }
}
