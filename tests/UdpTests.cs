/*
 * Exercises EasyUDP over loopback. It covers a channel request relayed by the server's UDP side,
 * short and long chat between two EasyUDP instances, resending of long-message chunks, heartbeats
 * and address replies. xUnit creates a new class instance for each test, so each test gets its own
 * sender and receiver, and Dispose stops both afterwards. The events field is the queue the
 * receiver's handlers fill.
 */
using System;
using System.Linq;
using System.Text;
using EasySocket.TalkEnum;
using Xunit;

namespace EasySocket.Tests
{
    public class UdpTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets each instance bind any free port, and the tests read the actual port back
        /// from Port.
        /// </summary>
        private EasyUDP sender = new EasyUDP("127.0.0.1", 0);
        private EasyUDP receiver = new EasyUDP("127.0.0.1", 0);
        private Events events = new Events();

        public void Dispose()
        {
            sender.Stop();
            receiver.Stop();
        }

        /// <summary>
        /// Builds a message addressed to the given EasyUDP instance's port on loopback.
        /// </summary>
        private UDPmessage Message(string sendBy, string sendTo, EasyUDP to, string text)
        {
            UDPmessage message = new UDPmessage();
            message.SendBy = sendBy;
            message.SendTo = sendTo;
            message.message = text;
            message.IpAdderss = "127.0.0.1";
            message.UDPPort = to.Port.ToString();
            return message;
        }

        [Fact]
        public void ChannelRequestReachesTargetThroughServer()
        {
            Server server = Host.Start(Host.User("alice"), Host.User("bob"));
            // The UDP side gets its own free port, set before RunUDPServer is called.
            server.UDPort = Host.FreePort();
            Assert.True(server.RunUDPServer());
            EasyClient bob = Host.Login(server, "bob");
            bob.UDPRequestChanne += e => events.Add(e);
            bob.StartListen();

            // RequestChannel sends through the server, so sender needs the server's UDP port.
            sender.ServerPort = server.UDPort;
            //缺少字段的申请被丢弃，解析线程不抛出异常
            Events crashes = new Events();
            UnhandledExceptionEventHandler crashed = (s, e) => crashes.Add(e.ExceptionObject);
            AppDomain.CurrentDomain.UnhandledException += crashed;
            // A malformed RCU frame goes first. The server must drop it without an unhandled
            // exception and still serve the full request that follows.
            sender.Send(MessageFormat.EncryptDES(new MessageFormat().Format("RCU", "", "alice"), "KEY_HERE"), "127.0.0.1", server.UDPort.ToString());
            sender.RequestChannel("bob", "alice");
            UDPmessage request = events.Next<UDPmessage>();
            // bob receives the requester's name, his own name, and the address and bound port that
            // sender's datagrams come from.
            Assert.Equal(new[] { "alice", "bob", "127.0.0.1", sender.Port.ToString() },
                new[] { request.SendBy, request.SendTo, request.IpAdderss, request.UDPPort });
            AppDomain.CurrentDomain.UnhandledException -= crashed;
            Assert.True(crashes.None());
            server.Stop(NETAgreement.UDP);
            server.Stop(NETAgreement.TCP);
        }

        [Fact]
        public void ShortChatBetweenClientsOnOneHost()
        {
            Events replies = new Events();
            // sender also handles TalkMessage so the reply going the other way can be checked.
            receiver.TalkMessage += (s, e) => events.Add(e);
            sender.TalkMessage += (s, e) => replies.Add(e);
            Assert.Equal(ErrorType.None, sender.SendMessage(Message("alice", "bob", receiver, "你好")));
            TalkMessageEventArgs talk = events.Next<TalkMessageEventArgs>();
            Assert.Equal("你好", talk.Message);
            // The receiver reports the datagram's source port, which here is sender's bound port.
            Assert.Equal(sender.Port.ToString(), talk.Port);

            receiver.SendMessage(Message("bob", "alice", sender, "你也好"));
            Assert.Equal("你也好", replies.Next<TalkMessageEventArgs>().Message);

            //两处来的消息挨着到达，各记各的来源端口
            EasyUDP third = new EasyUDP("127.0.0.1", 0);
            // Interleaving sends from two sockets checks that each message keeps its own source
            // port rather than picking up a neighbour's.
            for (int i = 0; i < 20; i++)
            {
                sender.SendMessage(Message("alice", "bob", receiver, "甲"));
                third.SendMessage(Message("carol", "bob", receiver, "乙"));
            }
            for (int i = 0; i < 40; i++)
            {
                TalkMessageEventArgs e = events.Next<TalkMessageEventArgs>();
                Assert.Equal((e.SendBy == "alice" ? sender : third).Port.ToString(), e.Port);
            }
            third.Stop();
        }

        [Fact]
        public void LongChatArrivesInChunksAndIsResent()
        {
            Random random = new Random(1);
            // Seed 1 and 1035 characters make the compressed text exactly 2048 bytes, as the next
            // assertion pins down. At 512 bytes per chunk, that is four full chunks.
            string text = new string(Enumerable.Range(0, 1035).Select(i => (char)random.Next(0x4E00, 0x9FFF)).ToArray());
            Assert.Equal(2048, MessageFormat.Compress(Encoding.Unicode.GetBytes(text)).Length);
            Events frames = new Events();
            // TransmittedMessage exposes each frame the sender sends with its recipient, including
            // the end frame that End reads.
            sender.TransmittedMessage += (sendTo, buffer) => frames.Add(new object[] { sendTo, buffer });
            // Takes the next captured frame, checks that it parses as 数据传输完成, and returns the
            // recipient followed by the frame's '|'-separated fields, for example bob, 4, key,
            // carol.
            string[] End() //结束帧：接收者、分段数、Key、发送者
            {
                object[] frame = frames.Next<object[]>();
                MessageFormat end = new MessageFormat();
                Assert.True(end.MessageParser((byte[])frame[1], false));
                Assert.Equal(MessageType.数据传输完成, end.MegType);
                return new[] { (string)frame[0] }.Concat(end.Message.Split('|')).ToArray();
            }
            receiver.TalkMessage += (s, e) => events.Add(e);

            Assert.Equal(ErrorType.None, sender.SendMessage(Message("carol", "bob", receiver, text)));
            // Chunks may arrive out of order, so they are sorted by Index before joining.
            TalkMessageEventArgs[] chunks = Enumerable.Range(0, 4).Select(i => events.Next<TalkMessageEventArgs>()).OrderBy(c => c.Index).ToArray();
            Assert.All(chunks, c => Assert.Equal(512, c.MsgBuffer.Length));
            Assert.True(chunks[3].IsEnd);
            byte[] joined = chunks.SelectMany(c => c.MsgBuffer).ToArray();
            Assert.Equal(text, Encoding.Unicode.GetString(MessageFormat.Decompress(joined, chunks[3].BufferSize)));
            string[] parts = End();
            Assert.Equal(new[] { "bob", "4", "carol" }, new[] { parts[0], parts[1], parts[3] });

            // The request names the transmission key taken from the end frame and asks for chunks
            // 1 and 3. The sender sends only those, identical to the originals, and then another
            // end frame.
            receiver.Send(new MessageFormat().FormatResendData(parts[2], "1|3|"), "127.0.0.1", sender.Port.ToString());
            TalkMessageEventArgs[] resent = { events.Next<TalkMessageEventArgs>(), events.Next<TalkMessageEventArgs>() };
            Assert.Equal(new[] { 1, 3 }, resent.Select(c => c.Index).OrderBy(i => i));
            Assert.All(resent, c => Assert.Equal(chunks[c.Index].MsgBuffer, c.MsgBuffer));
            Assert.Equal("bob", End()[0]);
            //不是有效分段号的重发请求只回结束帧
            receiver.Send(new MessageFormat().FormatResendData(parts[2], "x|9|"), "127.0.0.1", sender.Port.ToString());
            End();
            // None confirms that no chunk followed the end frame.
            Assert.True(events.None());

            //同一秒内发出的两条长消息各有各的 Key
            sender.SendMessage(Message("carol", "bob", receiver, text));
            sender.SendMessage(Message("carol", "bob", receiver, text));
            // The key is the third field of each end frame, and the two messages must not share
            // one.
            Assert.NotEqual(End()[2], End()[2]);
        }

        [Fact]
        public void HeartbeatCarriesSender()
        {
            receiver.Heartbeat += e => events.Add(e);
            // The heartbeat reaches the receiver with the given name, and UDPPort is sender's
            // bound port.
            sender.SendHeartbeat("dave", "127.0.0.1", receiver.Port.ToString());
            UDPmessage beat = events.Next<UDPmessage>();
            Assert.Equal("dave", beat.SendBy);
            Assert.Equal(sender.Port.ToString(), beat.UDPPort);
        }

        [Fact]
        public void AddressReplyRaisesEvent()
        {
            receiver.AnswersUDPaddressEvent += e => events.Add(e);
            // The reply carries "alice|bob" as its message. The receiver raises the event with
            // SendBy and SendTo split from it, and with UDPPort taken from the datagram's source.
            sender.AnswersUDPaddressToClient(Message("", "", receiver, "alice|bob"));
            UDPmessage answer = events.Next<UDPmessage>();
            Assert.Equal(new[] { "alice", "bob", "alice|bob", sender.Port.ToString() },
                new[] { answer.SendBy, answer.SendTo, answer.message, answer.UDPPort });
        }
    }
}
