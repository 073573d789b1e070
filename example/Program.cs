/*
 * Runs a self-contained demo: it fills the Server's static user, group and work data, starts TCP
 * and UDP servers, then takes two clients through login, a UDP channel request, a chat message and
 * logout. Bob's handlers all go through Show, which signals the shared event. Main waits on it
 * after each of Alice's steps so Bob's notification can print before the next step.
 */
using System;
using System.Collections;
using System.Threading;
using EasySocket;
using EasySocket.Object;
using EasySocket.TalkEnum;

namespace EasySocket.Example
{
    /// <summary>
    /// 宿主示例：载入数据，设置 Server 的静态成员，启动服务器，两个客户端登录、聊天、退出
    /// </summary>
    class Program
    {
        /// <summary>
        /// Auto-reset: each Set releases one WaitOne and then resets, so several notifications that
        /// arrive before a wait count as one.
        /// </summary>
        static AutoResetEvent received = new AutoResetEvent(false);

        static void Main()
        {
            Server.AllUsers = Users.Load();
            Server.AllGroups = Groups.Load();
            Server.Works = Works.Load();
            Server.RuntimeLoginUsers = new ArrayList();

            Server server = new Server("127.0.0.1", 9500, 10);
            server.UDPort = 9501;
            // These handlers add and remove entries in RuntimeLoginUsers, so the list has to be
            // created above before the server starts.
            server.UserLogin += delegate(object sender, MessageEventArgs e) { Server.RuntimeLoginUsers.Add(e.user); };
            server.UserExitEvent += delegate(object sender, MessageEventArgs e) { Server.RuntimeLoginUsers.Remove(e.user); };
            // && short-circuits, so the UDP server is not started if RunServer returns false.
            Console.WriteLine("服务器启动: " + (server.RunServer() && server.RunUDPServer()));

            EasyClient bob = new EasyClient("127.0.0.1", server.Port, 65535);
            bob.TalkMessage += delegate(object sender, TalkMessageEventArgs e) { Show("bob 收到 " + e.SendBy + " 的消息: " + e.Message); };
            bob.FriendLogin += delegate(string name, string ip, string port) { Show("bob: 好友上线 " + name + " " + ip + " UDP端口 " + port); };
            bob.FriendOutOline += delegate(string name) { Show("bob: 好友下线 " + name); };
            bob.UDPRequestChanne += delegate(UDPmessage e) { Show("bob: " + e.SendBy + " 申请UDP通道 " + e.IpAdderss + ":" + e.UDPPort); };
            bob.Connect();
            Console.WriteLine("bob 登录: " + bob.Login("bob", "456", ""));
            bob.StartListen();

            EasyUDP udp = new EasyUDP("127.0.0.1", server.UDPort);
            EasyClient alice = new EasyClient("127.0.0.1", server.Port, 65535);
            alice.Connect();
            Console.WriteLine("alice 登录: " + alice.Login("alice", "123", udp.Port.ToString()));
            // Waits up to 5000 ms. A timeout is ignored and the demo goes on.
            received.WaitOne(5000);

            Console.WriteLine("alice 的用户列表: " + alice.GetUsers().Count + " 人");
            udp.RequestChannel("bob", "alice");
            received.WaitOne(5000);
            alice.SendMessage("bob", "alice", "你好，bob");
            received.WaitOne(5000);

            alice.ExitLogin("alice");
            received.WaitOne(5000);
            bob.ExitLogin("bob");
            udp.Stop();
            Console.WriteLine("服务器停止: " + (server.Stop(NETAgreement.UDP) && server.Stop(NETAgreement.TCP)));
        }

        static void Show(string line)
        {
            Console.WriteLine(line);
            received.Set();
        }
    }
}
