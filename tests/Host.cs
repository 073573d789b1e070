/*
 * Stands in for the hosting application during tests. It resets Server's shared static state,
 * starts a server on a free loopback port, connects and logs in clients, and runs code in a
 * temporary working folder. Events turns callbacks raised on other threads into a queue that the
 * test thread waits on with a timeout. Start must come before Connect or Login, and Login depends
 * on the UserLogin handler that Start attaches to fill RuntimeLoginUsers.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using EasySocket.Object;
using EasySocket.TalkEnum;
using Xunit;

//Server 的静态成员与 EasyUDP 的列表为全进程共享，测试不可并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasySocket.Tests
{
    /// <summary>
    /// 测试中代替宿主：设置 Server 的静态成员，启动服务器，登录客户端
    /// </summary>
    static class Host
    {
        //留住客户端：被回收时连接关闭，旧服务器会把同名用户从共享的在线表中移除
        private static List<EasyClient> clients = new List<EasyClient>();

        /// <summary>
        /// Binding to port 0 lets the operating system pick an unused port. The listener is stopped
        /// at once, so the port is only likely, not certain, to still be free when the server binds
        /// it.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Every test user has the password "pw", which Login below sends. Friends and groups are
        /// comma-joined name lists stored as given.
        /// </summary>
        public static User User(string name, string friends = "", string groups = "")
        {
            User user = new User();
            user.LoginName = name;
            user.Display = name;
            user.Pasword = "pw";
            user.FriendsList = friends;
            user.GroupList = groups;
            return user;
        }

        public static Server Start(params User[] users)
        {
            // Server keeps its users, groups, works, online list, sockets and stored data in
            // static members, so each start replaces or clears them to keep one test's state out
            // of the next.
            Server.AllUsers = new Users();
            foreach (User user in users) Server.AllUsers.Add(user);
            Server.AllGroups = new Groups();
            Server.Works = new Works();
            Server.RuntimeLoginUsers = new ArrayList();
            Server.ClientSocketList.Clear();
            Server.RuntimeData.Clear();
            Server server = new Server("127.0.0.1", FreePort(), 10);
            // The server only raises these events. These handlers keep RuntimeLoginUsers in step
            // with logins and exits, and Login below waits on that list.
            server.UserLogin += (s, e) => Server.RuntimeLoginUsers.Add(e.user);
            server.UserExitEvent += (s, e) => Server.RuntimeLoginUsers.Remove(e.user);
            Assert.True(server.RunServer());
            return server;
        }

        public static EasyClient Connect(Server server)
        {
            EasyClient client = new EasyClient("127.0.0.1", server.Port, 65535);
            Assert.Equal(MessageTips.连接成功, client.Connect());
            clients.Add(client);
            return client;
        }

        /// <summary>在临时文件夹中运行：数据文件名是相对当前文件夹的</summary>
        public static void InTempFolder(Action body)
        {
            // A GUID folder name keeps runs from colliding with each other or with leftover
            // folders.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                body();
            }
            finally
            {
                // The previous directory is restored first, so the temporary folder is no longer
                // the current directory when it is deleted with its contents.
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
            }
        }

        /// <summary>登录并等到服务器把该用户登记在线</summary>
        public static EasyClient Login(Server server, string name, string udpPort = "8000")
        {
            EasyClient client = Connect(server);
            // The client gets the server's answer before the server's UserLogin handler may have
            // run. The spin wait therefore polls RuntimeLoginUsers for up to five seconds.
            Assert.Equal(LoginAuthentication.同意登录, client.Login(name, "pw", udpPort));
            Assert.True(SpinWait.SpinUntil(() => Server.RuntimeLoginUsers.Contains(name), 5000));
            return client;
        }

        /// <summary>开始侦听，收集该客户端收到的聊天消息</summary>
        public static Events ListenForTalk(EasyClient client)
        {
            Events events = new Events();
            // The handler is attached before StartListen, so a message arriving as soon as
            // listening begins is not missed.
            client.TalkMessage += (s, e) => events.Add(e);
            client.StartListen();
            return events;
        }
    }

    /// <summary>
    /// 收集其他线程触发的事件，按到达顺序取出
    /// </summary>
    class Events
    {
        /// <summary>
        /// BlockingCollection is thread safe, so listener threads can add items while the test
        /// thread takes them.
        /// </summary>
        private BlockingCollection<object> queue = new BlockingCollection<object>();

        public void Add(object item)
        {
            queue.Add(item);
        }

        /// <summary>
        /// Waits up to ten seconds for the next item and casts it to the caller's expected type.
        /// CallerLineNumber places the caller's position in the failure message, which shows which
        /// wait timed out.
        /// </summary>
        public T Next<T>([CallerLineNumber] int line = 0)
        {
            object item;
            Assert.True(queue.TryTake(out item, 10000), "事件未到达 " + line);
            return (T)item;
        }

        /// <summary>
        /// Waits half a second and returns true if nothing arrived, which lets a test assert that
        /// an event did not happen. If an item does arrive, it is taken off the queue.
        /// </summary>
        public bool None()
        {
            object item;
            return !queue.TryTake(out item, 500);
        }
    }
}
