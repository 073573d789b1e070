/*
 * Drives a real Server and EasyClient over loopback TCP. It covers login and its refusals,
 * registration, the user, group and work lists a user receives, relayed chat, offline messages,
 * friend notices, plugin messages and relayed transmission frames. Each test starts its own server
 * through Host.Start, which resets the shared static state, and most stop it with
 * Stop(NETAgreement.TCP). Events queues carry callbacks from listener threads back to the test
 * thread.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EasySocket.Object;
using EasySocket.TalkEnum;
using Xunit;

namespace EasySocket.Tests
{
    public class ServerTests
    {
        [Fact]
        public void LoginThroughServer()
        {
            Server server = Host.Start(Host.User("alice"));
            EasyClient client = Host.Connect(server);
            // Login on a freshly connected client returns the server's verdict directly.
            Assert.Equal(LoginAuthentication.同意登录, client.Login("alice", "pw", "8000"));
            server.Stop(NETAgreement.TCP);
        }

        [Fact]
        public void LoginRefusals()
        {
            Server server = Host.Start(Host.User("alice"));
            EasyClient client = Host.Connect(server);
            // The refusals share one connection in turn: first a wrong password, then an unknown
            // name, then a duplicate login once alice is online through a second connection.
            Assert.Equal(LoginAuthentication.密码错误, client.Login("alice", "wrong", "8000"));
            Assert.Equal(LoginAuthentication.帐号不存在, client.Login("nobody", "pw", "8000"));
            Host.Login(server, "alice");
            Assert.Equal(LoginAuthentication.该帐号已经登录, client.Login("alice", "pw", "8000"));
            // A client that never called Connect reports 连接意外中断 instead of a verdict from the
            // server.
            Assert.Equal(LoginAuthentication.连接意外中断, new EasyClient("127.0.0.1", server.Port, 65535).Login("alice", "pw", "8000"));
            //被拒的登录不留在连接上：拿不到该用户的列表
            EasyClient guesser = Host.Connect(server);
            // After a refused login the connection is not tied to alice, so GetUsers returns null
            // instead of her list.
            Assert.Equal(LoginAuthentication.密码错误, guesser.Login("alice", "wrong", "8000"));
            Assert.Null(guesser.GetUsers());
            server.Stop(NETAgreement.TCP);
        }

        [Fact]
        public void StopRefusesNewConnections()
        {
            Server server = Host.Start();
            // Once Stop returns true the port no longer accepts connections, so a new client gets
            // 无法连接到服务器.
            Assert.True(server.Stop(NETAgreement.TCP));
            Assert.Equal(MessageTips.无法连接到服务器, new EasyClient("127.0.0.1", server.Port, 65535).Connect());
        }

        [Fact]
        public void RegisterAccountSavesUser()
        {
            Host.InTempFolder(() =>
            {
                Server server = Host.Start();
                EasyClient client = Host.Connect(server);
                // Registering dave a second time is refused. The first registration both adds him
                // to Server.AllUsers and writes the users file to the current folder, which
                // Users.Load reads back.
                Assert.Equal(LoginAuthentication.注册成功, client.RegisterAccount(Host.User("dave")));
                Assert.Equal(LoginAuthentication.注册失败, client.RegisterAccount(Host.User("dave")));
                Assert.True(Server.AllUsers.Contains("dave"));
                Assert.Equal("pw", Users.Load()["dave"].Pasword);
                server.Stop(NETAgreement.TCP);
            });
        }

        [Fact]
        public void ListsForUser()
        {
            // alice gets 200 friends named f0 to f199 and the group dev. With bob and carol, that
            // makes 203 users in all.
            string friends = string.Join(",", Enumerable.Range(0, 200).Select(i => "f" + i));
            Server server = Host.Start(Enumerable.Range(0, 200).Select(i => Host.User("f" + i))
                .Concat(new[] { Host.User("alice", friends, "dev"), Host.User("bob"), Host.User("carol") }).ToArray());
            Group dev = new Group();
            dev.Name = "dev";
            dev.Display = "开发组";
            dev.Admin = "carol";
            dev.Users = new[] { "bob" };
            Server.AllGroups.Add(dev);
            // Each name triple gives a work's name, a talk user and a talk group. "mine" names
            // alice, "ours" names her group dev, and "other" names neither, so only the first two
            // should reach her.
            foreach (string[] names in new[] { new[] { "mine", "alice", "" }, new[] { "ours", "", "dev" }, new[] { "other", "bob", "qa" } })
            {
                Work work = new Work();
                work.Name = names[0];
                work.TalkUsers.Add(names[1]);
                work.TalkGroups.Add(names[2]);
                Server.Works.Add(work);
            }
            // The fixed seed keeps the 150000 random CJK characters the same on every run, so the
            // comparison after the list reply is repeatable.
            Random random = new Random(3);
            string display = new string(Enumerable.Range(0, 150000).Select(i => (char)random.Next(0x4E00, 0x9FFF)).ToArray());
            Server.AllUsers["f199"].Display = display; //回复跨多个TCP段
            EasyClient alice = Host.Login(server, "alice");

            Users users = alice.GetUsers();
            // The count covers all 203 users. carol must be present even though she is not in
            // alice's friend list.
            Assert.Equal(203, users.Count);
            Assert.Equal(display, users["f199"].Display);
            Assert.NotNull(users["carol"]);
            // alice gets dev through her own GroupList, although the group's Users array names
            // only bob.
            Assert.Equal("dev", alice.GetGroups()[0].Name);
            Works works = alice.GetWorks();
            Assert.Equal(new[] { "mine", "ours" }, Enumerable.Range(0, works.Count).Select(i => works[i].Name));
            // bob is listed in dev's Users but his GroupList is empty, and GetGroups returns null
            // for him.
            Assert.Null(Host.Login(server, "bob").GetGroups());
            // A mapping to a name with no entry in AllUsers makes the static GetUsers return null.
            // The entry is removed afterwards because UserMappings is shared static state.
            Server.UserMappings["ghost"] = "g";
            Assert.Null(Server.GetUsers("ghost"));
            Server.UserMappings.Remove("ghost");
            server.Stop(NETAgreement.TCP);
        }

        [Fact]
        public void ChatThroughServer()
        {
            Server server = Host.Start(Host.User("alice"), Host.User("bob"));
            EasyClient alice = Host.Login(server, "alice");
            Events events = Host.ListenForTalk(Host.Login(server, "bob"));

            // With bob online, the short message goes through the server and the call returns
            // 服务器转发.
            Assert.Equal(ErrorType.服务器转发, alice.SendMessage("bob", "alice", "你好"));
            TalkMessageEventArgs talk = events.Next<TalkMessageEventArgs>();
            Assert.Equal("你好", talk.Message);
            Assert.Equal("alice", talk.SendBy);

            //连发的几帧也要逐帧收到
            for (int i = 1; i <= 5; i++) alice.SendMessage("bob", "alice", "连发 " + i);
            // Frames sent back to back may reach bob in a single read. Each one must still come
            // out as its own message, in the order sent.
            for (int i = 1; i <= 5; i++) Assert.Equal("连发 " + i, events.Next<TalkMessageEventArgs>().Message);
            server.Stop(NETAgreement.TCP);
        }

        [Fact]
        public void LongChatThroughServerArrivesInChunks()
        {
            Server server = Host.Start(Host.User("alice"), Host.User("bob"));
            EasyClient alice = Host.Login(server, "alice");
            Events events = Host.ListenForTalk(Host.Login(server, "bob"));

            Random random = new Random(2);
            // 40000 random characters make the message long enough that SendMessage returns None
            // instead of 服务器转发. The text then arrives as two pieces: index 0, and index 1 marked
            // IsEnd.
            string text = new string(Enumerable.Range(0, 40000).Select(i => (char)random.Next(0x4E00, 0x9FFF)).ToArray());
            Assert.Equal(ErrorType.None, alice.SendMessage("bob", "alice", text));
            TalkMessageEventArgs first = events.Next<TalkMessageEventArgs>();
            TalkMessageEventArgs last = events.Next<TalkMessageEventArgs>();
            Assert.Equal(new[] { 0, 1 }, new[] { first.Index, last.Index });
            Assert.Equal(new[] { false, true }, new[] { first.IsEnd, last.IsEnd });
            // The pieces carry compressed bytes, so they are joined in index order and
            // decompressed with the last piece's BufferSize as the original length.
            byte[] joined = first.MsgBuffer.Concat(last.MsgBuffer).ToArray();
            Assert.Equal(text, Encoding.Unicode.GetString(MessageFormat.Decompress(joined, last.BufferSize)));
            server.Stop(NETAgreement.TCP);
        }

        [Fact]
        public void OfflineMessageAfterLogin()
        {
            Server server = Host.Start(Host.User("alice"), Host.User("bob"));
            EasyClient alice = Host.Login(server, "alice");
            string[] messages = { "留言 1", "留言 2", "留言 3" };
            foreach (string message in messages) alice.SendMessage("bob", "alice", message);
            // bob is offline, so the three messages are held under "bob" in Server.RuntimeData.
            // The wait makes sure all three are stored before the test inserts another item.
            Assert.True(SpinWait.SpinUntil(() => Server.RuntimeData.Contains("bob") && Server.RuntimeData["bob"].Objs.Count == 3, 5000));
            PluginMessageEventArgs plugin = new PluginMessageEventArgs();
            plugin.ParserFlag = "Notes";
            plugin.MessageBuffer = new byte[] { 7 };
            // Putting a plugin message first in bob's stored list checks that stored items other
            // than chat are also delivered, through ReceivedMessageEvent.
            Server.RuntimeData["bob"].Objs.Insert(0, plugin);

            //密码不对的请求拿不到留言
            EasyClient stranger = Host.Connect(server);
            Events strangerEvents = Host.ListenForTalk(stranger);
            // The request names bob but carries a wrong password, and it comes from a connection
            // that never logged in, so nothing may be delivered.
            stranger.Send(new MessageFormat().GetOfflineMessage("bob", "wrong"));
            Assert.True(strangerEvents.None());

            EasyClient bob = Host.Login(server, "bob");
            Events events = Host.ListenForTalk(bob);
            Events plugins = new Events();
            bob.ReceivedMessageEvent += (s, e) => plugins.Add(e);
            bob.Send(new MessageFormat().GetOfflineMessage("bob", "pw"));
            // The test does not depend on the order stored messages come back in, so they are
            // sorted before comparing.
            string[] received = messages.Select(m => events.Next<TalkMessageEventArgs>().Message).OrderBy(m => m).ToArray();
            Assert.Equal(messages, received);
            Assert.Equal(new byte[] { 7 }, plugins.Next<MessageEventArgs>().Buffer);
            // Repeating the request must not deliver the plugin message again.
            bob.Send(new MessageFormat().GetOfflineMessage("bob", "pw"));
            Assert.True(plugins.None());
            server.Stop(NETAgreement.TCP);
        }

        [Fact]
        public void ListeningClientHearsClosedConnection()
        {
            // A bare TcpListener lets the test close the far end of the connection itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            EasyClient client = new EasyClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 65535);
            Assert.Equal(MessageTips.连接成功, client.Connect());
            Events errors = new Events();
            client.ConnectError += (s, message) => errors.Add(message);
            client.StartListen();
            // Closing the accepted socket ends the connection from the far side, and the listening
            // client reports this through ConnectError.
            listener.AcceptSocket().Close();
            Assert.Equal("连接意外中断，请检查网络是否通畅。", errors.Next<string>());
            //应用自己的线程里写失败：拿到错误码，线程不被中止
            ErrorType[] results = new ErrorType[2];
            Thread application = new Thread(() =>
            {
                // Each send is retried for up to five seconds until it returns 无法连接, because the
                // closed connection may not be noticed at once. The results array keeps the last
                // value returned so the assertion shows it.
                SpinWait.SpinUntil(() => (results[0] = client.SendMessage("bob", "alice", "在吗")) == ErrorType.无法连接, 5000);
                SpinWait.SpinUntil(() => (results[1] = client.SendMessageByPlugin("Notes", new byte[1])) == ErrorType.无法连接, 5000);
            });
            application.Start();
            application.Join();
            Assert.Equal(new[] { ErrorType.无法连接, ErrorType.无法连接 }, results);
            listener.Stop();
        }

        [Fact]
        public void FriendNotices()
        {
            // The friend lists link bob with both alice and carol, so bob should hear each of them
            // log in and out.
            Server server = Host.Start(Host.User("alice", "bob"), Host.User("bob", "alice,carol"), Host.User("carol", "bob"));
            Events errors = new Events();
            server.ConnectError += (s, message) => errors.Add(message);
            EasyClient bob = Host.Login(server, "bob");
            Events events = new Events();
            // The login notice carries the friend's name, address and the UDP port sent at login,
            // so 8123 appears in the text.
            bob.FriendLogin += (name, ip, port) => events.Add(name + " " + ip + " " + port);
            bob.FriendOutOline += name => events.Add(name + " 下线");
            bob.TalkMessage += (s, e) => events.Add(e.Message);
            bob.StartListen();

            EasyClient alice = Host.Login(server, "alice", "8123");
            Assert.Equal("alice 127.0.0.1 8123", events.Next<string>());
            // An explicit logout raises FriendOutOline on bob with alice's name.
            alice.ExitLogin("alice");
            Assert.Equal("alice 下线", events.Next<string>());

            //EasyClient 没有关闭连接的方法，用原始连接登录、发一条聊天后断开；每帧等对方收到再发下一帧
            TcpClient dropped = new TcpClient("127.0.0.1", server.Port);
            MessageFormat format = new MessageFormat();
            byte[] login = format.Login("carol", "pw", "8124");
            dropped.GetStream().Write(login, 0, login.Length);
            // Reading the login reply before sending chat keeps the chat frame from arriving
            // before carol is logged in.
            dropped.GetStream().Read(new byte[1024], 0, 1024);
            Assert.Equal("carol 127.0.0.1 8124", events.Next<string>());
            // The talk frame is built by hand from compressed UTF-16 text. The value 4 matches the
            // uncompressed byte length of the two-character text.
            byte[] chat = format.FormatTalk("bob", "carol", "", MessageFormat.Compress(Encoding.Unicode.GetBytes("再见")), 4, 0, true);
            dropped.GetStream().Write(chat, 0, chat.Length);
            Assert.Equal("再见", events.Next<string>());
            // Closing the raw socket without logging out must still produce a logout notice for
            // bob and a 连接意外中断 error on the server.
            dropped.Close();
            Assert.Equal("carol 下线", events.Next<string>());
            Assert.Equal("连接意外中断", errors.Next<string>());
            server.Stop(NETAgreement.TCP);
        }

        [Fact]
        public void PluginMessages()
        {
            Server server = Host.Start(Host.User("alice"));
            Events received = new Events();
            ClientInfo client = null;
            // The sender of the server's ReceivedMessageEvent is the ClientInfo for alice's
            // connection. It is kept so the test can reply on that connection.
            server.ReceivedMessageEvent += (s, e) => { client = (ClientInfo)s; received.Add(e); };
            EasyClient alice = Host.Login(server, "alice");
            Events replies = new Events();
            Events types = new Events();
            alice.ReceivedMessageEvent += (s, e) => replies.Add(e);
            alice.ParserMessageEvent += type => types.Add(type);

            // No StartListen call is made for alice, yet the reply below still reaches her
            // handlers after this send.
            Assert.Equal(ErrorType.None, alice.SendMessageByPlugin("Notes", new byte[] { 1, 2, 3 }));
            MessageEventArgs request = received.Next<MessageEventArgs>();
            Assert.Equal("Notes", request.ParserFlag);
            Assert.Equal(MessageType.EasyTalk插件, request.MsgType);
            Assert.Equal(new byte[] { 1, 2, 3 }, request.Buffer);

            client.Send(new MessageFormat().FormatPluginMessage("Notes", new byte[] { 4, 5 }));
            MessageEventArgs reply = replies.Next<MessageEventArgs>();
            Assert.Equal("Notes", reply.ParserFlag);
            Assert.Equal(new byte[] { 4, 5 }, reply.Buffer);

            // Each of these ClientInfo calls reaches alice as a ParserMessageEvent carrying the
            // matching MessageType.
            client.NotParser();
            Assert.Equal(MessageType.解析器不存在, types.Next<MessageType>());
            client.ParserNotInWorkingCondition();
            Assert.Equal(MessageType.解析器拒绝解析, types.Next<MessageType>());
            client.ParserRejectedLanding();
            Assert.Equal(MessageType.解析器拒绝登录, types.Next<MessageType>());

            //再发一次不再多开侦听线程：连接断开时只报一次
            Events errors = new Events();
            alice.ConnectError += (s, message) => errors.Add(message);
            Assert.Equal(ErrorType.None, alice.SendMessageByPlugin("Notes", new byte[] { 6 }));
            Assert.Equal(new byte[] { 6 }, received.Next<MessageEventArgs>().Buffer);
            // Shutting down the server side ends alice's connection. After the second plugin send,
            // exactly one ConnectError must follow.
            client.Socket.Shutdown(SocketShutdown.Both);
            errors.Next<string>();
            Assert.True(errors.None());
            server.Stop(NETAgreement.TCP);
        }

        [Fact]
        public void RelayedTransmissionFrames()
        {
            Server server = Host.Start(Host.User("alice"), Host.User("bob"));
            EasyClient alice = Host.Login(server, "alice");
            EasyClient bob = Host.Login(server, "bob");
            Events events = new Events();
            // bob records the end-of-transmission and resend frames that alice sends wrapped for
            // the server to pass on.
            bob.ENDTransmissionEvent += (sendBy, key, count) => events.Add(sendBy + "|" + key + "|" + count);
            bob.ResendDataEvent += (key, message) => events.Add(key + "," + message);
            bob.StartListen();

            MessageFormat format = new MessageFormat();
            // FormatServerTransmittedMessage wraps an inner frame addressed to bob. The server
            // passes it on, and bob's client raises the event that matches the inner frame.
            alice.Send(format.FormatServerTransmittedMessage("bob", format.FormatTransmissionDataEND("alice", "k1", 4)));
            Assert.Equal("alice|k1|4", events.Next<string>());
            alice.Send(format.FormatServerTransmittedMessage("bob", format.FormatResendData("k1", "1|3|")));
            Assert.Equal("k1,1|3|", events.Next<string>());
            server.Stop(NETAgreement.TCP);
        }
    }
}
