using System;
using System.Linq;
using System.Text;
using EasySocket.TalkEnum;
using Xunit;

namespace EasySocket.Tests
{
    public class UdpTests : IDisposable
    {
        private EasyUDP sender = new EasyUDP("127.0.0.1", 0);
        private EasyUDP receiver = new EasyUDP("127.0.0.1", 0);
        private Events events = new Events();

        public void Dispose()
        {
            sender.Stop();
            receiver.Stop();
        }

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
            server.UDPort = Host.FreePort();
            Assert.True(server.RunUDPServer());
            EasyClient bob = Host.Login(server, "bob");
            bob.UDPRequestChanne += e => events.Add(e);
            bob.StartListen();

            sender.ServerPort = server.UDPort;
            sender.RequestChannel("bob", "alice");
            UDPmessage request = events.Next<UDPmessage>();
            Assert.Equal(new[] { "alice", "bob", "127.0.0.1", sender.Port.ToString() },
                new[] { request.SendBy, request.SendTo, request.IpAdderss, request.UDPPort });
            server.Stop(NETAgreement.UDP);
            server.Stop(NETAgreement.TCP);
        }

        [Fact]
        public void ShortChatBetweenClientsOnOneHost()
        {
            Events replies = new Events();
            receiver.TalkMessage += (s, e) => events.Add(e);
            sender.TalkMessage += (s, e) => replies.Add(e);
            Assert.Equal(ErrorType.None, sender.SendMessage(Message("alice", "bob", receiver, "你好")));
            TalkMessageEventArgs talk = events.Next<TalkMessageEventArgs>();
            Assert.Equal("你好", talk.Message);
            Assert.Equal(sender.Port.ToString(), talk.Port);

            receiver.SendMessage(Message("bob", "alice", sender, "你也好"));
            Assert.Equal("你也好", replies.Next<TalkMessageEventArgs>().Message);
        }

        [Fact]
        public void LongChatArrivesInChunksAndIsResent()
        {
            Random random = new Random(1);
            string text = new string(Enumerable.Range(0, 1035).Select(i => (char)random.Next(0x4E00, 0x9FFF)).ToArray());
            Assert.Equal(2048, MessageFormat.Compress(Encoding.Unicode.GetBytes(text)).Length);
            Events frames = new Events();
            sender.TransmittedMessage += (sendTo, buffer) => frames.Add(buffer);
            receiver.TalkMessage += (s, e) => events.Add(e);

            Assert.Equal(ErrorType.None, sender.SendMessage(Message("carol", "bob", receiver, text)));
            TalkMessageEventArgs[] chunks = Enumerable.Range(0, 4).Select(i => events.Next<TalkMessageEventArgs>()).OrderBy(c => c.Index).ToArray();
            Assert.All(chunks, c => Assert.Equal(512, c.MsgBuffer.Length));
            Assert.True(chunks[3].IsEnd);
            byte[] joined = chunks.SelectMany(c => c.MsgBuffer).ToArray();
            Assert.Equal(text, Encoding.Unicode.GetString(MessageFormat.Decompress(joined, chunks[3].BufferSize)));
            MessageFormat end = new MessageFormat();
            Assert.True(end.MessageParser(frames.Next<byte[]>(), false));
            Assert.Equal(MessageType.数据传输完成, end.MegType);
            string[] parts = end.Message.Split('|');
            Assert.Equal(new[] { "4", "carol" }, new[] { parts[0], parts[2] });

            receiver.Send(new MessageFormat().FormatResendData(parts[1], "1|3|"), "127.0.0.1", sender.Port.ToString());
            TalkMessageEventArgs[] resent = { events.Next<TalkMessageEventArgs>(), events.Next<TalkMessageEventArgs>() };
            Assert.Equal(new[] { 1, 3 }, resent.Select(c => c.Index).OrderBy(i => i));
            Assert.All(resent, c => Assert.Equal(chunks[c.Index].MsgBuffer, c.MsgBuffer));
            Assert.True(events.None());
        }

        [Fact]
        public void HeartbeatCarriesSender()
        {
            receiver.Heartbeat += e => events.Add(e);
            sender.SendHeartbeat("dave", "127.0.0.1", receiver.Port.ToString());
            UDPmessage beat = events.Next<UDPmessage>();
            Assert.Equal("dave", beat.SendBy);
            Assert.Equal(sender.Port.ToString(), beat.UDPPort);
        }

        [Fact]
        public void AddressReplyRaisesEvent()
        {
            receiver.AnswersUDPaddressEvent += e => events.Add(e);
            sender.AnswersUDPaddressToClient(Message("", "", receiver, "alice|bob"));
            UDPmessage answer = events.Next<UDPmessage>();
            Assert.Equal(new[] { "alice", "bob", "alice|bob", sender.Port.ToString() },
                new[] { answer.SendBy, answer.SendTo, answer.message, answer.UDPPort });
        }
    }
}
