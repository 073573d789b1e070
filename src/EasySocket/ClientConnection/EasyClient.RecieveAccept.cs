/*
 * Runs the background receive loop and the outgoing text and plugin senders. StartListen starts a
 * background thread that repeatedly reads one length-prefixed frame from _nws through ReadFrame,
 * parses it with MessageFormat and turns it into events. Chat and UDP-channel requests get only
 * their own events. Transfer-end, resend and parser-status messages fire dedicated events and
 * then, like most other parsed messages, also raise OnReceivedMessage. A read failure raises
 * OnConnectError and ends the thread. SendMessageByPlugin starts the listener after a successful
 * write if none is running, and SendMessage splits large compressed text into 65000-byte chunks
 * that share one key.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;

namespace EasySocket
{
    public partial class EasyClient
    {
        //启动消息侦听线程
        public void StartListen()
        {
            ClientThread = new Thread(new ThreadStart(RecieveAccept));
            ClientThread.IsBackground = true;
            ClientThread.Start();
        }
       
        private void RecieveAccept()
        {
           
            while (true)
            {
                try
                {
                    // ReadFrame cuts frames longer than maxBufferSize to this size, so the parser
                    // sees only the first maxBufferSize bytes.
                    byte[] recieveBuffer = new byte[maxBufferSize];
                    try
                    {
                        lock (_nws) //可能有多个侦听线程，一帧只由一个线程读
                        ReadFrame(recieveBuffer);
                    }
                    catch
                    {
                        // Any read failure, including a closed connection reported by ReadFrame,
                        // is reported once, and then the thread aborts itself, which ends the
                        // loop.
                        OnConnectError("连接意外中断，请检查网络是否通畅。");
                        Thread.CurrentThread.Abort();
                    }
                    MessageFormat msgFormat = new MessageFormat();
                    //解析客户端发送过来的消息
                    if (msgFormat.MessageParser(recieveBuffer, false))
                    {
                        // Every event carries the credentials stored by Login.
                        MessageEventArgs e = new MessageEventArgs(LoginUser, LoginPasword);
                        e.ParserFlag = msgFormat.ParserFlag;
                        switch (msgFormat.MegType)
                        {
                            case TalkEnum.MessageType.二进制:
                                e.MsgType = TalkEnum.MessageType.二进制;
                                e.Buffer = msgFormat.BinaryBuffer;
                                break;
                            case TalkEnum.MessageType.文本:
                                e.MsgType = TalkEnum.MessageType.文本;
                                e.Message = msgFormat.Message;
                                ParserTxtMessage(msgFormat);
                                break;
                            case TalkEnum.MessageType.EasyTalk插件:
                                e.MsgType = TalkEnum.MessageType.EasyTalk插件;
                                e.Buffer = msgFormat.BinaryBuffer;
                                break;
                            case TalkEnum.MessageType.对象:
                                e.MsgType = TalkEnum.MessageType.对象;
                                e.Message = msgFormat.Message;
                                break;
                            case TalkEnum.MessageType.指令:
                                e.MsgType = TalkEnum.MessageType.指令;
                                e.Message = msgFormat.Message;
                                break;
                            case TalkEnum.MessageType.聊天:
                                // Chat messages are marked as TCP server messages and delivered
                                // only through OnTalkMessage; continue skips OnReceivedMessage.
                                if (msgFormat.TalkMessage != null)
                                {
                                    msgFormat.TalkMessage.Agreement = TalkEnum.NETAgreement.TCP;
                                    msgFormat.TalkMessage.IsServerMessage = true;
                                    OnTalkMessage(msgFormat.TalkMessage);
                                }
                                continue;
                            case TalkEnum.MessageType.申请UDP通道:
                                // Expects four '|'-separated fields, in this order: sender,
                                // target, IP address, UDP port.
                                string[] udpMessage = msgFormat.Message.Split('|');
                                UDPmessage msg = new UDPmessage();
                                msg.SendBy = udpMessage[0];
                                msg.SendTo = udpMessage[1];
                                msg.IpAdderss = udpMessage[2];
                                msg.UDPPort = udpMessage[3];
                                OnUDPRequestChanne(msg); //激活UDP 请求通道
                                // This case also skips OnReceivedMessage, so the request is
                                // delivered only through OnUDPRequestChanne.
                                continue;
                            case TalkEnum.MessageType.数据传输完成:
                                 // The fields come as count|key|sender and are passed in reverse
                                 // order: for "3|abc|u1", SendBy is "u1", Key is "abc" and Count
                                 // is 3.
                                 string[] mm = msgFormat.Message.Split('|');
                                 OnENDTransmissionEvent(mm[2],mm[1], int.Parse(mm[0]));
                                break;
                            case TalkEnum.MessageType.重发数据:
                                // Resend requests use a comma, not '|': "k1,data" gives Key "k1"
                                // and Message "data".
                                string[] resendmessage = msgFormat.Message.Split(',');
                                OnResendDataEvent(resendmessage[0], resendmessage[1]);
                                break;
                            case  TalkEnum.MessageType.解析器不存在:
                                // Each of the three parser-status types reports only its type
                                // through ParserMessageEvent and still reaches OnReceivedMessage
                                // below.
                                OnParserMessageEvent(msgFormat.MegType);
                                break;
                            case TalkEnum.MessageType.解析器拒绝登录:
                                OnParserMessageEvent(msgFormat.MegType);
                                break;
                            case TalkEnum.MessageType.解析器拒绝解析:
                                OnParserMessageEvent(msgFormat.MegType);
                                break;
                   
                        }
                        //解析出BasisParser  不在客户端处理
                        if (msgFormat.ParserFlag != "BasisParser")
                        {
                            OnReceivedMessage(e); //提起消息接收异步事件
                        }
                    }
                }
                catch (SocketException)
                {
                    OnConnectError("连接意外中断，请检查网络是否通畅。");
                    Thread.CurrentThread.Abort();
                }
            }
        }

        /// <summary>
        /// 读一帧：先读4字节帧头，再只读该帧的其余部分；超出缓冲区的帧尾读出丢弃，不当作下一帧
        /// </summary>
        private void ReadFrame(byte[] buffer)
        {
            // received counts the bytes already in buffer. Once the first four bytes are present,
            // BitConverter.ToInt32 reads them, in machine byte order, as the payload length L, so
            // the whole frame is L+4 bytes.
            int received = 0, count;
            do
            {
                // While fewer than four bytes are in, it asks only for the rest of the header, so
                // it never reads into the payload before the length is known. After that it asks
                // for at most min(L+4, buffer.Length) minus what is already in. A zero-byte read
                // means the peer closed, and it is raised as ConnectionReset.
                if ((count = _nws.Read(buffer, received, (received < 4 ? 4 : Math.Min(BitConverter.ToInt32(buffer, 0) + 4, buffer.Length)) - received)) == 0) throw new SocketException((int)SocketError.ConnectionReset);
                received += count;
            } while (received < 4 || received < Math.Min(BitConverter.ToInt32(buffer, 0) + 4, buffer.Length));
            // Example: with a 1024-byte buffer and L of 2000, the loop stops at 1024 bytes and
            // rest is 2004-1024 = 980. Those bytes are read into throwaway arrays so the stream
            // stays aligned on the next frame header. If the frame fit, rest is 0 and nothing more
            // is read.
            for (int rest = BitConverter.ToInt32(buffer, 0) + 4 - received; rest > 0; rest -= count)
                if ((count = _nws.Read(new byte[Math.Min(rest, buffer.Length)], 0, Math.Min(rest, buffer.Length))) == 0) throw new SocketException((int)SocketError.ConnectionReset);
        }

        public event ParserMessageEventHander ParserMessageEvent;
        protected virtual void OnParserMessageEvent(EasySocket.TalkEnum.MessageType Type)
        {
            if (ParserMessageEvent != null)
            {
                ParserMessageEvent(Type);
            }
        }


        public event ResendDataEventHander ResendDataEvent;
        protected virtual void OnResendDataEvent(string Key, string Message)
        {
            if (ResendDataEvent != null)
            {
                ResendDataEvent(Key, Message);
            }
        }

        public event ENDTransmissionEventHander ENDTransmissionEvent;
        protected virtual void OnENDTransmissionEvent(string SendBy,string Key,int Count)
        {
            if (ENDTransmissionEvent != null)
            {
                ENDTransmissionEvent(SendBy,Key, Count);
            }
        }

        //发送插件数据
        public EasySocket.TalkEnum.ErrorType SendMessageByPlugin(string ParserFlag, byte[] message)
        {
            MessageFormat format = new MessageFormat();
            byte[] bufferFormat = format.FormatPluginMessage(ParserFlag, message);
            try
            {
                // Frames over 65535 bytes are refused before anything is written, so no partial
                // frame goes out.
                if (bufferFormat.Length > 65535) return TalkEnum.ErrorType.长度溢出;
                try
                {
                    _nws.Write(bufferFormat, 0, bufferFormat.Length);
                    // A listener that has stopped, for example one aborted after a read failure,
                    // is started again here.
                    if (ClientThread == null || !ClientThread.IsAlive) StartListen(); //发送后开启侦听，已在侦听则不再开
                    return TalkEnum.ErrorType.None;
                }
                catch
                {
                    OnConnectError("连接意外中断，请检查网络是否通畅。");
                    return TalkEnum.ErrorType.无法连接;
                }
            }
            catch
            {
                return TalkEnum.ErrorType.无法连接;
            }
        }
        //发送文本消息
        public EasySocket.TalkEnum.ErrorType SendMessage(string SendTo, string SendBy, string message)
        {
            try
            {
                MessageFormat format = new MessageFormat();
                // The UTF-16 bytes are measured before compression, and this uncompressed length
                // is what each frame carries.
                byte[] messgeBuffer = Encoding.Unicode.GetBytes(message);    
                byte[] bufferFormat = MessageFormat.Compress(messgeBuffer); //压缩文本消息流
                if (bufferFormat.Length > 10200000) return TalkEnum.ErrorType.长度溢出;
                //判断是否分包
                if (bufferFormat.Length > 65000)
                {
                    // Chunk count: 150000 compressed bytes give 150000/65000 = 2 full chunks, and
                    // the remainder of 20000 makes 3. For exactly 130000 bytes the remainder is 0
                    // and the count stays 2.
                    int index = bufferFormat.Length / 65000;
                    int lastPkg = 0;
                    string Key = "";
                    lastPkg = bufferFormat.Length % 65000;
                    if (lastPkg > 0)
                    {
                        index++;
                    }
                    Key = DateTime.Now.ToString();
                    for (int i = 0; i < index; i++)
                    {
                        byte[] messageBuffer;
                        // Only the last chunk is flagged as final. It takes the remainder length,
                        // or a full 65000 when the size divides evenly, and each chunk also
                        // carries its index i.
                        if (i == index - 1)
                        {
                            messageBuffer = format.FormatTalk(SendTo, SendBy, Key, format.GetBytes(bufferFormat, i * 65000, lastPkg > 0 ? lastPkg : 65000), messgeBuffer.Length, i, true);
                        }
                        else
                        {
                            messageBuffer = format.FormatTalk(SendTo, SendBy, Key, format.GetBytes(bufferFormat, i * 65000, 65000), messgeBuffer.Length, i, false);
                        }

                        try
                        {
                            _nws.Write(messageBuffer, 0, messageBuffer.Length);
                            System.Threading.Thread.Sleep(2000);        //安全模式下，发送数据延迟，放置UDP传输在TCP传输之前达到目标主机
                        }
                        catch
                        {
                            OnConnectError("连接意外中断，请检查网络是否通畅。");
                            // A write failure stops the remaining chunks, but earlier chunks have
                            // already been sent.
                            return TalkEnum.ErrorType.无法连接;
                        }
                    }
                }
                else   //没有分包，直接转发数据
                {
                    bufferFormat = format.FormatTalk(SendTo, SendBy,"", bufferFormat, messgeBuffer.Length, 0,true);
                    try
                    {
                        _nws.Write(bufferFormat, 0, bufferFormat.Length);
                        // The unsplit path reports 服务器转发, while the chunked path falls through to
                        // None.
                        return TalkEnum.ErrorType.服务器转发;
                    }
                    catch 
                    {
                        OnConnectError("连接意外中断，请检查网络是否通畅。");
                        return TalkEnum.ErrorType.无法连接;
                    }
                }
                return TalkEnum.ErrorType.None;

            }
            catch
            {
                return TalkEnum.ErrorType.无法连接;
            }
        }


    }

}
