/*
 * Sends and receives application messages over one UdpClient, working either as a server bound to
 * a given port or as a client that binds the first free port from 8000 to 9000. Outgoing text is
 * UTF-16 encoded and compressed, then sent as one datagram. When it is larger than the message's
 * MaxSize, it is instead split into keyed segments on a background thread, and the compressed
 * buffer is kept in the static MessageList so ResendData can replay chosen segments. A background
 * listener receives each datagram and hands it to ParserMessage on a thread of its own;
 * ParserMessage records peer addresses in the static UDPmessageList and raises events. Both static
 * tables are shared by every instance in the process, and a client instance also runs a two-minute
 * timer that sends a heartbeat to each entry in UDPmessageList.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;
using System.Timers;

namespace EasySocket
{
    /// <summary>
    /// 简单的udp网络通讯工具
    /// </summary>
    public class EasyUDP
    {
        #region 全局常量
        /// <summary>
        /// 消息队列
        /// 根据Key 寻找传递中的长消息
        /// </summary>
        public static Dictionary<string, UDPmessage> UDPmessageList = new Dictionary<string, UDPmessage>();
        public const int MaxDaDong = 10;

        /// <summary>
        /// 发送数据管理消息
        /// </summary>
        public class SendMessageArge
        {
            /// <summary>
            /// 发送的文章管理方法
            /// </summary>
            public UDPmessage udpMessage;
            private Thread th;
            /// <summary>
            /// 原始数据大小
            /// </summary>
            public int Size;
            /// <summary>
            /// 只能在消息队列管理小于62k
            /// </summary>
            public byte[] Buf;
        }

        /// <summary>
        /// 发送大尺寸的队列消息
        /// 根据key 寻找发送途中的数据
        /// </summary>
       public static Dictionary<string, SendMessageArge> MessageList = new Dictionary<string, SendMessageArge>();
        #endregion

        /// <summary>
        /// Set only by the client constructor and used by RequestChannel as the destination; it
        /// must be a literal IP address because Send parses it with IPAddress.Parse.
        /// </summary>
        public string ServerHost;
        public int ServerPort;
        /// <summary>
        /// Passed to MessageFormat.MessageParser for every received datagram, so it decides how
        /// incoming packets are parsed.
        /// </summary>
        public bool IsServer;
        // 客户端变量
        System.Timers.Timer UDPHeartbeat = new System.Timers.Timer(2 * 60 * 1000);
        /// <summary>
        /// One socket serves the listener thread, the segment-sending threads and the heartbeat
        /// timer, so sends and receives run concurrently on it.
        /// </summary>
        private UdpClient UDP;
        public Thread UDPth;

        /// <summary>
        /// 建立服务端
        /// </summary>
        /// <param name="UDPPort"></param>
        public EasyUDP(int UDPPort)
        {
            this.IsServer = true;
            // Server instances do not start the heartbeat timer; only the parameterless Init wires
            // it up.
            Init(UDPPort);
        }

        /// <summary>
        /// 建立客户端
        /// </summary>
        /// <param name="ServerIp"></param>
        /// <param name="ServerUDPort"></param>
        public EasyUDP(string ServerIp, int ServerUDPort)
        {
            this.ServerHost = ServerIp;
            this.ServerPort = ServerUDPort;
            this.IsServer = false;
            // Init chooses the local port itself; ServerUDPort is only the remote port that
            // RequestChannel sends to.
            Init();
        }

        /// <summary>
        /// Set to true by Stop.
        /// </summary>
        public bool IsStop;
        /// <summary>
        /// 关闭通讯
        /// </summary>
        /// <returns></returns>
        public bool Stop()
        {
            try
            {
                IsStop = true;
                // Stopping the timer first keeps new heartbeat ticks from starting while the
                // listener and socket are being shut down.
                UDPHeartbeat.Stop();
                UDPth.Abort();
                UDP.Close();
                return true;
            }
            catch
            {
                // If any step throws, the steps after it are skipped and false is returned, so the
                // socket can remain open.
                return false;
            }
        }
        /// <summary>
        /// 服务器初始化udp 通讯
        /// </summary>
        /// <param name="UDPPort"></param>
        /// <returns></returns>
        public bool Init(int UDPPort)
        {

            try
            {
                // Port also seeds the endpoint the listener starts receiving with.
                this.Port = UDPPort;

                // Binding throws if the port is already in use, and the catch turns that into
                // false.
                UDP = new UdpClient(this.Port);
                Thread th = new Thread(listen);
                // A background thread does not keep the process alive after the foreground threads
                // end.
                th.IsBackground = true;
                th.Start();
                UDPth = th;


                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// 客户端初始化UDP通讯
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            try
            {
                bool ok = false;
                // Tries 1001 candidate ports, 8000 through 9000 inclusive, and keeps the first one
                // that binds.
                for (int i = 8000; i <= 9000; i++)
                {

                    try
                    {

                        this.Port = i;
                        UDP = new UdpClient();
                        // ExclusiveAddressUse must be set before Bind, since the socket rejects
                        // changes after binding; it stops another socket from sharing the port.
                        UDP.ExclusiveAddressUse = true;
                        UDP.Client.Bind(new IPEndPoint(IPAddress.Any, this.Port));
                        ok = true;
                        break;

                    }
                    catch
                    {
                        // A failed bind closes that UdpClient, and the next iteration creates a
                        // fresh one for the next port.
                        UDP.Close();
                    }
                }
                if (!ok)
                {
                    // -1 marks that no port was bound; neither the listener nor the heartbeat
                    // timer is started.
                    this.Port = -1;
                    return false;
                }

                Thread th = new Thread(listen);
                th.IsBackground = true;
                th.Start();
                UDPth = th;

                UDPHeartbeat.Elapsed += new ElapsedEventHandler(UDPHeartbeat_Elapsed);
                // The timer was created with a 120,000 ms interval; AutoReset makes it fire every
                // two minutes until Stop.
                UDPHeartbeat.AutoReset = true;
                UDPHeartbeat.Enabled = true;
                return true;
            }
            catch
            {
                return false;
            }
        }


        #region UDPHeartbeat
        /// <summary>
        /// Used as the sender name of the MessageEventArgs built in ParserMessage.
        /// </summary>
        public string SendBy;
        /// <summary>
        /// The bound local port, or -1 when the client found none free.
        /// </summary>
        public int Port;
        /// <summary>
        /// Send Heartbeat by udp
        /// </summary>
        private void UDPHeartbeat_Elapsed(object sender, ElapsedEventArgs e)
        {
            List<UDPmessage> list;
            // The values are copied under the lock so the sends and sleeps below run without
            // holding it, which lets ParserMessage keep updating the table meanwhile.
            lock (UDPmessageList) list = new List<UDPmessage>(UDPmessageList.Values);
            foreach (UDPmessage m in list)
            {
                SendHeartbeat(m.SendBy, m.IpAdderss, m.UDPPort);
                // 200 ms per entry, so ten entries make one tick last at least two seconds;
                // entries keyed by a name pair are still sent a heartbeat carrying their SendBy.
                Thread.Sleep(200);

            }



        }

        #endregion
        #region 基本方法
        /// <summary>
        /// 发送udp消息
        /// </summary>
        /// <param name="MsgBuffer"></param>
        /// <param name="IpAdderss"></param>
        /// <param name="UDPPort"></param>
        public void Send(byte[] MsgBuffer, string IpAdderss, string UDPPort)
        {
            // Both strings are parsed here, so a host name or a non-numeric port throws, and the
            // exception reaches the caller.
            IPEndPoint iep = new IPEndPoint(IPAddress.Parse(IpAdderss), int.Parse(UDPPort));
            UDP.Send(MsgBuffer, MsgBuffer.Length, iep);
        }


        /// <summary>
        /// 发送一个udpmessage
        /// </summary>
        /// <param name="udpMessage"></param>
        /// <returns></returns>
        public EasySocket.TalkEnum.ErrorType SendMessage(UDPmessage udpMessage)
        {
            try
            {
                MessageFormat m = new MessageFormat();
                // UTF-16 gives two bytes per character, so "hi" becomes 4 bytes; this uncompressed
                // length travels in every packet header as the original size.
                byte[] b = Encoding.Unicode.GetBytes(udpMessage.message);

                        byte[] c = MessageFormat.Compress(b);

                        //压缩后最大尺寸
                        if (c.Length > 204000 * 50) return EasySocket.TalkEnum.ErrorType.长度溢出;
                       // The cap above is 204000 × 50 = 10,200,000 compressed bytes; past MaxSize
                       // the data goes out in segments instead of one datagram.
                       if (c.Length > udpMessage.MaxSize)
                          {
                             // Segmented sending runs on its own thread, so this method returns
                             // None at once and does not report errors that happen on that thread.
                             Thread th = new Thread(new ThreadStart(delegate()
                              {
                                  MessageThread(new SendMessageArge { udpMessage = udpMessage, Size = b.Length, Buf = c });
                             }));
                              th.Start();
                         }
                       else
                         {

                            // A single datagram carries an empty key, segment index 0 and the
                            // final flag; b.Length is read before b is reassigned, so it is still
                            // the uncompressed size.
                            b = m.FormatTalk(udpMessage.SendTo, udpMessage.SendBy, "", c, b.Length, 0,true);

                            Send(b, udpMessage.IpAdderss, udpMessage.UDPPort);
                        }

                return EasySocket.TalkEnum.ErrorType.None;

            }
            catch
            {
                // Any exception, such as an unparsable address, is reported as a connection
                // failure.
                return EasySocket.TalkEnum.ErrorType.无法连接;
            }
        }

        /// <summary>
        /// 发送长度过长的消息通过这个方法
        /// </summary>
        public void MessageThread(SendMessageArge e)
        {
            byte[] MsgBuffer = e.Buf;
            int Size = e.Size;

            UDPmessage udpMessage = e.udpMessage;

            MessageFormat f = new MessageFormat();
            int maxsize = udpMessage.MaxSize;
            // Segment count is a ceiling division: 2500 bytes with MaxSize 1000 gives 2 plus a
            // 500-byte remainder, so 3 segments; exactly 3000 bytes gives 3 with no remainder.
            int flag = MsgBuffer.Length / maxsize;

            int yushu = 0;
            string Key = "";

            yushu = MsgBuffer.Length % maxsize;

            if (yushu > 0)
            {
                flag++;

            }
            // The first 20 hex characters of a GUID identify every segment of this transfer and
            // find its buffer in MessageList.
            Key = Guid.NewGuid().ToString("N").Substring(0, 20);
            // Registered before the first segment is sent so a resend request arriving during
            // sending can find it; Dictionary.Add throws on a duplicate key.
            lock (MessageList) MessageList.Add(Key, e);
            byte[] dataBytes;

            IPEndPoint iep1 = new IPEndPoint(IPAddress.Parse(udpMessage.IpAdderss), int.Parse(udpMessage.UDPPort));
            for (int i = 0; i < flag; i++)
            {
                if (i == flag - 1)
                {
                    // The last slice starts at i × maxsize and is the remainder long, or a full
                    // maxsize when the length divides evenly, e.g. offset 2000 and length 500 in
                    // the 2500-byte case.
                    dataBytes = f.FormatTalk(udpMessage.SendTo, udpMessage.SendBy, Key, f.GetBytes(MsgBuffer, i * maxsize, yushu > 0 ? yushu : maxsize), Size, i, true);
                }
                else
                {
                    dataBytes = f.FormatTalk(udpMessage.SendTo, udpMessage.SendBy, Key, f.GetBytes(MsgBuffer, i * maxsize, maxsize), Size, i, false);
                }
                UDP.Send(dataBytes, dataBytes.Length, iep1);
            }
            // Waits 300 ms after the last segment before announcing the end of the transfer.
            System.Threading.Thread.Sleep(300);
            byte[] endmsg = f.FormatTransmissionDataEND(e.udpMessage.SendBy, Key, flag);
            // The end marker, carrying sender, key and segment count, is not sent on this socket;
            // it goes to TransmittedMessage subscribers together with the recipient name.
            OnTransmittedMessage(e.udpMessage.SendTo, endmsg);

        }


        /// <summary>
        /// 重新发送数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="msg"></param>
        public void ResendData(string key, string msg)
        {

            SendMessageArge e;
            // An unknown key leaves e null, and the request is ignored.
            lock (MessageList) MessageList.TryGetValue(key, out e);
            if (e != null)
            {

                byte[] MsgBuffer = e.Buf;

                // A list such as "3|5|" becomes "3|5", so Split yields only the two segment
                // numbers.
                msg = msg.TrimEnd('|');

                int Size = e.Size;

                UDPmessage udpMessage = e.udpMessage;

                MessageFormat f = new MessageFormat();
                int maxsize = udpMessage.MaxSize;
                // The count is recomputed exactly as in MessageThread, so a segment number maps to
                // the same slice and final flag as in the first send.
                int flag = MsgBuffer.Length / maxsize;

                int yushu = 0;


                yushu = MsgBuffer.Length % maxsize;

                if (yushu > 0)
                {
                    flag++;

                }
                byte[] dataBytes;
                string[] flags = msg.Split('|');

                IPEndPoint iep1 = new IPEndPoint(IPAddress.Parse(udpMessage.IpAdderss), int.Parse(udpMessage.UDPPort));


                for (int j = 0; j < flags.Length; j++)
                {
                    int i;
                    if (!int.TryParse(flags[j], out i) || i < 0 || i >= flag) continue; //不是有效的分段号则跳过
                    if (i == flag - 1)
                    {
                        dataBytes = f.FormatTalk(udpMessage.SendTo, udpMessage.SendBy, key, f.GetBytes(MsgBuffer, i * maxsize, yushu > 0 ? yushu : maxsize), Size, i, true);
                    }
                    else
                    {
                        dataBytes = f.FormatTalk(udpMessage.SendTo, udpMessage.SendBy, key, f.GetBytes(MsgBuffer, i * maxsize, maxsize), Size, i, false);
                    }
                    // A null packet stops the loop and skips the end marker for the remaining
                    // segments.
                    if (dataBytes == null) return;
                    UDP.Send(dataBytes, dataBytes.Length, iep1);
                }
                // After each resend the end marker is announced again with the full segment count.
                byte[] endmsg = f.FormatTransmissionDataEND(e.udpMessage.SendBy, key, flag);

                OnTransmittedMessage(e.udpMessage.SendTo, endmsg);
            }
        }

        #endregion

        public void SendHeartbeat(string UserName, string Hoset, string Port)
        {
            MessageFormat m = new MessageFormat();
            byte[] b = m.FormatHeartbeat(UserName);
            Send(b, Hoset, Port);
        }
        public void RequestChannel(string SendTo, string SendBy)
        {
            MessageFormat m = new MessageFormat();
            UDPmessage f = new UDPmessage();
            f.SendTo = SendTo;
            f.SendBy = SendBy;
            byte[] msg = m.FormatRequestChannelUDP(f);
            Send(msg, ServerHost, ServerPort.ToString());
        }

        /// <summary>
        /// 解析udp消息
        /// </summary>
        /// <param name="msgBuffer"></param>
        /// <param name="iep"></param>
        public void ParserMessage(byte[] msgBuffer, IPEndPoint iep)
        {
            MessageFormat message = new MessageFormat();
            if (message.MessageParser(msgBuffer, IsServer))//如果聊天数据已分段还原则重组
            {
                // Only ParserFlag is filled in; the event args carry the SendBy field as sender.
                MessageEventArgs e = new MessageEventArgs(SendBy, "");
                e.ParserFlag = message.ParserFlag;
                switch (message.MegType)
                {

                    case TalkEnum.MessageType.聊天:
                        if (message.TalkMessage != null)
                        {
                            message.TalkMessage.IpAddress = iep.Address.ToString();
                            message.TalkMessage.Port = iep.Port.ToString();
                            message.TalkMessage.Agreement = TalkEnum.NETAgreement.UDP;

                            // The lock guards the whole if/else, so checking and then adding or
                            // updating is one step for other parsing threads.
                            lock (UDPmessageList)
                            if (!UDPmessageList.ContainsKey(message.TalkMessage.SendBy))
                            {
                                UDPmessage udpMessage = new UDPmessage();
                                udpMessage.SendBy = message.TalkMessage.SendBy;
                                udpMessage.IpAdderss = iep.Address.ToString();
                                udpMessage.UDPPort = iep.Port.ToString();
                                UDPmessageList.Add(udpMessage.SendBy, udpMessage);
                            }
                            else
                            {
                                UDPmessage udpMessage = UDPmessageList[message.TalkMessage.SendBy];
                                udpMessage.IpAdderss = iep.Address.ToString();
                                udpMessage.UDPPort = iep.Port.ToString();
                            }
                            OnTalkMessage(message.TalkMessage);

                        }
                        break;
                    case TalkEnum.MessageType.申请UDP通道:

                        // The payload starts with "sender|recipient"; the entry key joins the two,
                        // so "A|B" is stored under "AB".
                        string[] temp = message.Message.Split('|');
                        if (temp.Length < 2) break; //缺少字段的包丢弃
                        UDPmessage udpMessage1 = new UDPmessage();
                        udpMessage1.SendBy = temp[0];
                        udpMessage1.SendTo = temp[1];

                        udpMessage1.IpAdderss = iep.Address.ToString();
                        udpMessage1.UDPPort = iep.Port.ToString();
                        udpMessage1.IsServer = true;
                        udpMessage1.message = message.Message;
                        lock (UDPmessageList)
                        if (!UDPmessageList.ContainsKey(udpMessage1.SendBy + udpMessage1.SendTo))
                        {
                            UDPmessageList.Add(udpMessage1.SendBy + udpMessage1.SendTo, udpMessage1);

                        }
                        OnUDPRequestChanne(udpMessage1);
                        break;
                    // The reply is only passed to AnswersUDPaddressEvent; it is not stored in
                    // UDPmessageList.
                    case TalkEnum.MessageType.回复UDP地址:
                        string[] temp3 = message.Message.Split('|');
                        if (temp3.Length < 2) break; //缺少字段的包丢弃
                        UDPmessage udpMessage3 = new UDPmessage();
                        udpMessage3.SendBy = temp3[0];
                        udpMessage3.SendTo = temp3[1];
                        udpMessage3.IpAdderss = iep.Address.ToString();
                        udpMessage3.UDPPort = iep.Port.ToString();
                        udpMessage3.message = message.Message;
                        OnAnswersUDPaddress(udpMessage3);
                        break;
                    case TalkEnum.MessageType.心跳:
                        UDPmessage udpMessage2 = new UDPmessage();
                        // A heartbeat's payload is the sender name, and it adds or refreshes that
                        // sender's address the same way a chat does.
                        udpMessage2.SendBy = message.Message;
                        udpMessage2.IpAdderss = iep.Address.ToString();
                        udpMessage2.UDPPort = iep.Port.ToString();

                        lock (UDPmessageList)
                        if (!UDPmessageList.ContainsKey(udpMessage2.SendBy))
                        {
                            UDPmessageList.Add(udpMessage2.SendBy, udpMessage2);
                        }
                        else
                        {
                            UDPmessageList[udpMessage2.SendBy].IpAdderss = udpMessage2.IpAdderss;
                            UDPmessageList[udpMessage2.SendBy].UDPPort = udpMessage2.UDPPort;
                        }
                        OnHeartbeat(udpMessage2);
                        break;
                    case TalkEnum.MessageType.数据传输完成:
                        // Fields arrive as count|key|sender and are passed to the event in the
                        // order sender, key, count.
                        string[] temp1 = message.Message.Split('|');
                        OnENDTransmissionEvent(temp1[2], temp1[1], int.Parse(temp1[0]));
                        break;
                    case TalkEnum.MessageType.重发数据:
                        // The payload is "key,segments", e.g. "k,3|5|", which ResendData splits on
                        // '|'.
                        string[] temp2 = message.Message.Split(',');
                        ResendData(temp2[0], temp2[1]);

                        break;


                }
            }
            else
            {
                // Until reassembly is complete, only chat segments not marked as the end are
                // raised, with IsEnd false; other message types are ignored.
                switch (message.MegType)
                {
                    case TalkEnum.MessageType.聊天:
                        if (!message.IsEND)
                        {
                            if (message.TalkMessage != null)
                            {
                                message.TalkMessage.IsEnd = false;
                                OnTalkMessage(message.TalkMessage);

                            }

                        }
                        break;

                }
            }
        }

        /// <summary>
        /// 当服务器收到客户申请udp通道会返回给客户端自身的udp通讯地址
        /// 此应答过程中客户端还会向服务器回馈自身的udp通讯地址
        /// 之后服务器和客户端都有彼此的udp通讯地址了
        /// udp通讯就可以开始发送数据了
        /// </summary>
        /// <param name="e"></param>
        public void AnswersUDPaddressToClient(UDPmessage e)
        {
            MessageFormat m = new MessageFormat();
            // The reply goes to the address held in e; ParserMessage fills a channel-request entry
            // with the address that request came from.
            byte[] r = m.FormatAnswersUDPaddress(e, false);
            Send(r, e.IpAdderss, e.UDPPort);
        }

        #region 监听数据
        /// <summary>
        /// 监听接收客户端的数据
        /// </summary>
        private void listen()
        {
            // Receive overwrites this endpoint with each datagram's source, so Port only gives its
            // starting value.
            IPEndPoint iep = new IPEndPoint(IPAddress.Any, Port);
            while (true)
            {
                byte[] msgBuffer;
                try
                {
                    // Any receive error is ignored, and the loop goes back to waiting for the next
                    // datagram.
                    msgBuffer = UDP.Receive(ref iep);
                }
                catch { continue; }
                IPEndPoint from = iep; //每个解析线程用自己的来源地址，下一次接收会改写 iep
                // One new thread per datagram means packets are parsed concurrently, and handlers
                // may see them out of arrival order.
                Thread th = new Thread(new ThreadStart(delegate()
                {
                    ParserMessage(msgBuffer, from);
                }));
                th.Start();
            }
        }


        #endregion

        #region 定义事件
        /// <summary>
        /// 服务端发送消息事件声明
        /// </summary>
        public event ServerTransmittedMessage TransmittedMessage;
        /// <summary>
        /// With no subscriber the data is silently dropped; the other On methods below follow the
        /// same pattern.
        /// </summary>
        protected virtual void OnTransmittedMessage(string SendTo, byte[] MsgBuffer)
        {
            if (TransmittedMessage != null)
            {
                TransmittedMessage(SendTo, MsgBuffer);
            }
        }

        /// <summary>
        /// 服务端接收数据发送完成事件声明
        /// </summary>
        public event ENDTransmissionEventHander ENDTransmissionEvent;
        protected virtual void OnENDTransmissionEvent(string SendBy, string Key, int Count)
        {
            if (ENDTransmissionEvent != null)
            {
                ENDTransmissionEvent(SendBy, Key, Count);
            }
        }

        /// <summary>
        /// 申请udp通道后服务器会发送消息给客户端返回udp通讯地址
        /// </summary>
        public event AnswersUDPaddressEventHander AnswersUDPaddressEvent;
        protected virtual void OnAnswersUDPaddress(UDPmessage e)
        {
            if (AnswersUDPaddressEvent != null)
            {
                AnswersUDPaddressEvent(e);
            }
        }

        /// <summary>
        /// 心跳处理事件声明
        /// </summary>
        public event HeartbeatEventHander Heartbeat;
        protected virtual void OnHeartbeat(UDPmessage e)
        {
            if (Heartbeat != null)
            {
                Heartbeat(e);
            }
        }

        /// <summary>
        /// udp客户端申请通道事件声明
        /// </summary>
        public event RequestChannelUDPEventHander UDPRequestChanne;
        protected virtual void OnUDPRequestChanne(UDPmessage e)
        {
            if (UDPRequestChanne != null)
            {
                UDPRequestChanne(e);
            }
        }

        public event TalkMessage TalkMessage;
        /// <summary>
        /// Handlers run on the parsing thread of the datagram that triggered them, not on the
        /// thread that created this instance.
        /// </summary>
        protected virtual void OnTalkMessage(TalkMessageEventArgs e)
        {
            if (TalkMessage != null)
            {
                TalkMessage(this, e);
            }
        }
        #endregion



    }
}
