/*
 * Runs a TCP chat server. A background thread accepts each connection, creates a ClientInfo for it
 * and wires that object's events to the handlers here. The handlers keep a static map from login
 * name to connection, mark users online or offline, send presence notices to online friends and
 * group members, and then raise the server's own public events. A message for a user with no entry
 * in the map is queued in the static RuntimeData cache and sent when that user's client raises its
 * offline-message event. The static AllUsers, AllGroups, Works and RuntimeLoginUsers are read
 * without null checks, so they must be assigned before clients connect or the static helpers are
 * called.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EasySocket.Object;
using EasySocket.TalkEnum;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using EasySocket.Base;
using System.IO;

namespace EasySocket
{
    /// <summary>
    /// 服务器类
    /// </summary>
    public class Server
    {
        /// <summary>
        /// Static, so every Server instance in the process shares it. It is keyed by login name,
        /// and every access in this class first locks the dictionary itself.
        /// </summary>
        public static Dictionary<string, ClientInfo> ClientSocketList = new Dictionary<string, ClientInfo>(); //客户端连接列表
        private IPEndPoint ServerInfo;					//服务器网络信息
        private Socket ServerSocket;					//服务器网络流控制
        private Thread ServerThread;					//服务器主线程
        /// <summary>
        /// Stays null until RunUDPServer succeeds, which is why Stop checks it before stopping UDP.
        /// </summary>
        public EasyUDP UDPServer;							//UDP服务器
        private string host;							//主机地址
        private int port;								//端口号
        /// <summary>
        /// The constructor does not set this, so UDPort must be assigned before RunUDPServer is
        /// called.
        /// </summary>
        private int udport;								//UDP端口号
        /// <summary>
        /// Passed to Socket.Listen as the backlog of pending connections. It does not cap how many
        /// clients stay connected.
        /// </summary>
        private int maxClint;							//最大客户端
        /// <summary>
        /// This class never assigns it, and it is dereferenced directly. Unknown names are expected
        /// to index to null, as the null checks in NotificationFriend show.
        /// </summary>
        public static Users AllUsers;					//服务器端所有用户Xml
        public static Groups AllGroups;					//服务器端所有组Xml
        public static Works Works;						//服务器端角色Xml
        /// <summary>
        /// Only GetUsers reads it, copying the mapped value onto the matching User.
        /// </summary>
        public static Dictionary<string, string> UserMappings = new Dictionary<string, string>();	//服务器端用户名映射表
        /// <summary>
        /// Holds pending message objects per recipient. Each entry is a BasesClass whose Objs list
        /// is filled by Client_talkMessage and drained by Client_OfflineMessageEvent.
        /// </summary>
        public static BasesCollections RuntimeData = new BasesCollections();		//服务器端运行时缓存区
        /// <summary>
        /// Only read here, by AnswersClientLogin, to reject a second login under the same name.
        /// </summary>
        public static ArrayList RuntimeLoginUsers;		//服务器端运行时在线列表
        /// <summary>
        /// Replaced on every pass of the accept loop. The handlers take the connection from their
        /// sender argument, so they do not depend on this field.
        /// </summary>
        private ClientInfo Client;						//当前等待连接的客户端

        public string Host
        {
            get
            {
                return host;
            }
            set
            {
                host = value;
            }
        }
        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }
        public int UDPort
        {
            get
            {
                return udport;
            }
            set
            {
                udport = value;
            }
        }
        public int MaxClint
        {
            get
            {
                return maxClint;
            }
            set
            {
                maxClint = value;
            }
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="Host">服务器地址</param>
        /// <param name="Port">端口号</param>
        /// <param name="MaxClint">最大客户端连接数</param>
        public Server(string Host, int Port, int MaxClint)
        {
            // Only stores the settings. Binding and listening happen in RunServer.
            this.host = Host;
            this.port = Port;
            this.maxClint = MaxClint;
        }
        /// <summary>
        /// 用户登录事件
        /// </summary>
        public event UserLoginEventHandler UserLogin;
        protected virtual void OnUserLogin(object Sender, MessageEventArgs e)
        {
            if (UserLogin != null)
            {
                UserLogin(Sender, e);
            }
        }
        /// <summary>
        /// 消息接收事件
        /// </summary>
        public event ReceivedMessageEventHandler ReceivedMessageEvent;
        protected virtual void OnReceivedMessageEvent(object Sender, MessageEventArgs e)
        {
            if (ReceivedMessageEvent != null)
            {
                ReceivedMessageEvent(Sender, e);
            }
        }
        /// <summary>
        /// 连接错误/异常
        /// </summary>
        public event ConnectErrorEventHandler ConnectError;
        protected virtual void OnConnectError(object Sender, string ErrMessage)
        {
            if (ConnectError != null)
            {
                ConnectError(Sender, ErrMessage);
            }
        }

        /// <summary>
        /// Raised at the end of Client_UserExit, after the user has been removed from
        /// ClientSocketList.
        /// </summary>
        public event UserExitEventHandler UserExitEvent;
        protected virtual void OnUserExitEvent(object Sender, MessageEventArgs e)
        {
            if (UserExitEvent != null)
            {
                UserExitEvent(Sender, e);
            }
        }

        #region UDP
        /// <summary>
        /// 开启UDP服务器方法
        /// </summary>
        /// <returns>成功返回true，否则返回false</returns>
        public bool RunUDPServer()
        {
            try
            {
                // Any exception while creating the listener or attaching the handler is caught,
                // and the method returns false.
                UDPServer = new EasyUDP(this.UDPort);
                UDPServer.UDPRequestChanne += new RequestChannelUDPEventHander(UDPServer_UDPRequestChanne);
                return true;
            }
            catch
            {
                return false;
            }
        }
        private void UDPServer_UDPRequestChanne(UDPmessage e)
        {
            // Forwards a UDP channel request over TCP. This happens only when the target is a
            // known user, is flagged online and has a connection in the map; otherwise the request
            // is dropped.
            if (AllUsers.Contains(e.SendTo))
            {
                User user = AllUsers[e.SendTo];
                if (user.IsOnline == true)
                {
                    // The lock covers only the following if statement, including the send inside
                    // it.
                    lock (ClientSocketList)
                    if (ClientSocketList.ContainsKey(user.LoginName))
                    {
                        ClientInfo clients=ClientSocketList[user.LoginName];
                        string content = e.message + "|";
                        content += e.IpAdderss+"|";
                        content += e.UDPPort;
                        MessageFormat mf = new MessageFormat();
                        byte[] buff=EasySocket.MessageFormat.EncryptDES(mf.Format("RCU", "", content), "KEY_HERE");
                        clients.Send(buff);
                    }
                }
            }
           
        }

        #endregion

        #region 主程序方法
        /// <summary>
        /// 开启服务器方法
        /// </summary>
        /// <returns>成功返回true，否则返回false</returns>
        public bool RunServer()
        {
            try
            {
                // Creates an IPv4 stream socket. host must be a numeric address, because
                // IPAddress.Parse does not resolve host names; a parse or bind failure is reported
                // as false.
                ServerSocket = new Socket(AddressFamily.InterNetwork,
                    SocketType.Stream, ProtocolType.Tcp);

                IPAddress hostIP = IPAddress.Parse(host);
                ServerInfo = new IPEndPoint(hostIP, port);
                ServerSocket.Bind(ServerInfo);
                ServerSocket.Listen(maxClint);
                // The accept loop runs on a background thread, so RunServer returns at once and
                // this thread does not keep the process alive.
                ServerThread = new Thread(new ThreadStart(RecieveAccept));
                ServerThread.IsBackground = true;
                ServerThread.Start();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private void Client_ReceivedMessage(object sender, MessageEventArgs e)
        {
            // Passes the ClientInfo through as the sender of the public event.
            OnReceivedMessageEvent(sender, e);
        }
        /// <summary>
        /// 好友通知方法
        /// </summary>
        /// <param name="UserName">通知人的名称</param>
        /// <param name="address">对应的上线通知的IP地址</param>
        /// <param name="UDPport">对应上线通知的UDP端口</param>
        /// <param name="type">消息通知类型</param>
        private void NotificationFriend(string UserName, string address, string UDPport, NotificationType type)
        {
            // Builds a set of online recipients in allFriend: first personal friends, then for
            // each group its admin, its moderators (AdminUsers) and its members. The Contains
            // check means each name is sent at most one notice.
            User user = AllUsers[UserName];
            ClientInfo client;
            MessageFormat mf = new MessageFormat();
            ArrayList allFriend = new ArrayList();
            string[] groupFirend;	//好友组
            byte[] msgBuffer;		//消息数据包

            // FriendsList is a comma-separated list of login names. For example, "bob,carol"
            // produces two lookups, and a name missing from AllUsers is skipped.
            if (user.FriendsList != "")  //通知个人好友
            {
                groupFirend= user.FriendsList.Split(new char[] { ',' });
                foreach (string item in groupFirend)
                {
                    if (AllUsers[item] == null)
                    {
                        continue;
                    }
                    if (AllUsers[item].IsOnline == true)
                        if (!allFriend.Contains(item))
                            allFriend.Add(item);
                }
            }
            if (user.GroupList != "") //通知组内成员
            {
                
                // GroupList is a comma-separated list of group names. A name missing from
                // AllGroups is skipped.
                groupFirend = user.GroupList.Split(new char[] { ',' });
                foreach (string groupItem in groupFirend)
                {
                    Group group = AllGroups[groupItem];
                    if (group == null) continue;
                    if (group.Admin != "")
                    {
                        if (AllUsers[group.Admin] == null) continue;
                        if (AllUsers[group.Admin].IsOnline == true)//通知管理员
                        {
                            if (!allFriend.Contains(group.Admin))
                                allFriend.Add(group.Admin);
                        }
                    }
                    if (group.AdminUsers != null)//通知版主
                    {
                        foreach (string item in group.AdminUsers)
                        {
                              if (AllUsers[item] == null)
                              {
                                    continue;
                              }
                            if (AllUsers[item].IsOnline == true)
                                if (!allFriend.Contains(item))
                                    allFriend.Add(item);
                        }
                    }
                    if (group.Users != null)//通知普通成员
                    {
                        foreach (string item in group.Users)
                        {
                            if (AllUsers[item] == null)
                            {
                                continue;
                            }
                            if (AllUsers[item].IsOnline == true)
                                if (!allFriend.Contains(item))
                                    allFriend.Add(item);
                        }
                    }
                }
            }

            for (int i = 0; i < allFriend.Count; i++)
            {
                string name = (string)allFriend[i];
                // The user whose status changed can appear in its own groups, so it is skipped
                // here and never notified about itself.
                if (name == UserName)
                    continue;
                // A recipient flagged online but missing from the map is passed over without a
                // message.
                lock (ClientSocketList)
                if (ClientSocketList.ContainsKey(name))
                {
                    client = ClientSocketList[name];
                    // An offline notice needs only the name, so the exit and error handlers pass
                    // empty strings for address and port.
                    switch (type)
                    {
                        case NotificationType.好友上线:
                            msgBuffer = mf.RadioUserLogin(UserName, address,UDPport);
                            client.Send(msgBuffer);
                            break;
                        case NotificationType.好友下线:
                            msgBuffer = mf.RadioOutOline(UserName);
                            client.Send(msgBuffer);
                            break;
                    }
                }
            }

        }
        /// <summary>
        /// Chooses the notice kind: the login handler passes 好友上线, and the exit and error handlers
        /// pass 好友下线.
        /// </summary>
        private enum NotificationType
        {
            好友上线,
            好友下线
        }
        /// <summary>
        /// 请求转发消息
        /// </summary>
        /// <param name="SendTo">目标用户</param>
        /// <param name="MessageBuffer">消息数据包</param>
        private void Client_TransmittedMessage(string SendTo, byte[] MessageBuffer)
        {
            // Delivers the message only if the target is connected. Otherwise it is dropped,
            // unlike Client_talkMessage, which queues it.
            lock (ClientSocketList)
            if (ClientSocketList.ContainsKey(SendTo))
            {
                ClientInfo client = ClientSocketList[SendTo];
                client.Send(MessageBuffer);
            }
        }
        /// <summary>
        /// 客户端请求/回答文件传送事件
        /// </summary>
        private void Client_talkMessage(object sender, TalkMessageEventArgs e)
        {
            // Sends straight to the target if the target is connected. Otherwise the whole event
            // args object is queued under SendTo so Client_OfflineMessageEvent can deliver it
            // later.
            lock (ClientSocketList)
            if (ClientSocketList.ContainsKey(e.SendTo))
            {
                ClientInfo client = ClientSocketList[e.SendTo];
                client.Send(e.MsgBuffer);
            }
            else
            {
                // RuntimeData is locked inside the ClientSocketList lock.
                // Client_OfflineMessageEvent takes the two locks in the same order, so the two
                // handlers cannot wait on each other in reverse.
                lock (RuntimeData)
                if (RuntimeData.Contains(e.SendTo))
                {          
                    RuntimeData[e.SendTo].Objs.Add(e);
                }
                else
                {
                    // The first queued item for a recipient creates its entry, so SendBy records
                    // only that first sender.
                    EasySocket.Base.BasesClass nc = new EasySocket.Base.BasesClass();
                    nc.SendTo = e.SendTo;
                    nc.SendBy = e.SendBy;
                    nc.Objs.Add(e);
                    RuntimeData.Add(nc);
                }

            }
        }
        /// <summary>
        /// 客户端登录消息
        /// </summary>
        private void Client_UserLogin(object sender, MessageEventArgs e)
        {
            ClientInfo client = (ClientInfo)sender;
            User user = AllUsers[e.user];
            string hostPort = client.Socket.RemoteEndPoint.ToString();
            string[] HostPort = hostPort.Split(new char[] { ':' });
            user.Host = HostPort[0];
            user.Port = HostPort[1];
            user.localAddress = client.localAddress;
            user.IsOnline = true;
            // Friends are notified before this connection is added to the map. The
            // NotificationFriend name check also keeps the user from receiving its own notice.
            NotificationFriend(user.LoginName, user.Host, user.localAddress, NotificationType.好友上线);
            // Only the first connection under a name is stored. A later login with the same name
            // leaves the existing entry in place.
            lock (ClientSocketList)
            if (!ClientSocketList.ContainsKey(e.user))
            {
                ClientSocketList.Add(e.user, client);
            }
            OnUserLogin(sender, e);
        }
        /// <summary>
        /// 客户端退出消息
        /// </summary>
        private void Client_UserExit(object sender, MessageEventArgs e)
        {
            User user = AllUsers[e.user];
            // The user is marked offline and the notices go out before the map entry is removed.
            // The public exit event is raised last.
            user.IsOnline = false;
            NotificationFriend(user.LoginName, "", "", NotificationType.好友下线);
            lock (ClientSocketList)
            if (ClientSocketList.ContainsKey(e.user))
            {
                ClientSocketList.Remove(e.user);
            }
            OnUserExitEvent(sender, e);
        }
        /// <summary>
        /// 客户端连接错误消息
        /// </summary>
        private void Client_ConnectError(object sender, string ErrMessage)
        {
            // If the connection fails before a known user is attached, the lookup yields null and
            // only the public ConnectError event is raised.
            ClientInfo client = (ClientInfo)sender;
            User user = AllUsers[client.User];
            if (user != null)
            {
                user.IsOnline = false;
                NotificationFriend(user.LoginName, "", "", NotificationType.好友下线);
                lock (ClientSocketList)
                if (ClientSocketList.ContainsKey(client.User))
                {
                    ClientSocketList.Remove(client.User);
                }
            }
            OnConnectError(sender, ErrMessage);
        }
        /// <summary>
        ///开启服务器接收线程函数
        /// </summary>
        private void RecieveAccept()
        {
            byte[] buffer = new byte[1];
            // The loop never exits by itself. Stop ends it by aborting this thread and closing the
            // listening socket.
            while (true)
            {
                // A fresh ClientInfo gets all seven handlers attached before Accept blocks, so the
                // handlers are in place before its thread starts.
                Client = new ClientInfo();
                Client.UserExit += new UserExitEventHandler(Client_UserExit);
                Client.ReceivedMessage += new ReceivedMessageEventHandler(Client_ReceivedMessage);
                Client.ConnectError += new ConnectErrorEventHandler(Client_ConnectError);
                Client.UserLogin += new UserLoginEventHandler(Client_UserLogin);
                Client.talkMessage += new EasySocket.TalkMessage(Client_talkMessage);
                Client.TransmittedMessage += new EasySocket.ServerTransmittedMessage(Client_TransmittedMessage);
                Client.OfflineMessageEvent += new OfflineMessageEventHandler(Client_OfflineMessageEvent);
                try
                {
                    Client.Socket = ServerSocket.Accept();
                    // Each accepted connection gets its own background thread running ThreadFunc,
                    // with the listening socket passed as the thread argument. Exceptions from
                    // Accept or thread start are swallowed, and the loop keeps going.
                    Thread myThread = new Thread(new ParameterizedThreadStart(Client.ThreadFunc));
                    myThread.IsBackground = true;
                    myThread.Start(ServerSocket);
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// 客户端请求/回复离线消息事件
        /// </summary>
        private void Client_OfflineMessageEvent(object sender, MessageEventArgs e)
        {
            // Sends the requesting client everything queued for e.user under both locks.
            ClientInfo client = (ClientInfo)sender;
            lock (ClientSocketList)
            lock (RuntimeData)
            if (RuntimeData.Contains(e.user))
            {
                BasesClass nc = RuntimeData[e.user];
                // Walks the list backwards so that RemoveAt(i) does not shift items not yet
                // visited. For example, with three items the indexes visited are 2, 1 and 0, so
                // items go out newest first.
                for (int i = nc.Objs.Count - 1; i >= 0; i--)
                {
                    // Items are matched by runtime class name. A plugin item is re-encoded with
                    // its parser flag, and a talk item is sent as its stored buffer. Other types
                    // stay queued, and the entry stays in RuntimeData even when its list is empty.
                    if (nc.Objs[i].GetType().Name == "PluginMessageEventArgs")
                    {
                        PluginMessageEventArgs plugin = (PluginMessageEventArgs)nc.Objs[i];
                        if (client != null)
                        {
                            MessageFormat mf = new MessageFormat();
                            byte[] msgBuf = mf.FormatPluginMessage(plugin.ParserFlag, plugin.MessageBuffer);
                            client.Send(msgBuf);
                            nc.Objs.RemoveAt(i);
                        }
                    }
                    else if (nc.Objs[i].GetType().Name == "TalkMessageEventArgs")
                    {
                        if (client != null)
                        {
                            TalkMessageEventArgs talk = (TalkMessageEventArgs)nc.Objs[i];
                            client.Send(talk.MsgBuffer);
                            nc.Objs.RemoveAt(i);
                        }
                    }

                }
            }
        }
        #endregion

        #region 静态方法
        /// <summary>
        /// 静态方法，服务器端回复客户端登录请求
        /// </summary>
        /// <param name="UserName">登录名称</param>
        /// <param name="Password">登录密码</param>
        /// <returns>返回登录验证枚举类型</returns>
        public static LoginAuthentication AnswersClientLogin(string UserName, string Password)
        {
            // Checks in a fixed order: unknown account, then wrong password (exact string
            // comparison), then already logged in according to RuntimeLoginUsers, and otherwise
            // accepts. It changes no state.
            if (AllUsers.Contains(UserName))
            {
                User user;
                user = AllUsers[UserName];
                if (user.Pasword != Password)
                {
                    return LoginAuthentication.密码错误;
                }
                else if (RuntimeLoginUsers.Contains(UserName))
                {
                    return LoginAuthentication.该帐号已经登录;
                }
                else
                {
                    return LoginAuthentication.同意登录;
                }
            }
            else
            {
                return LoginAuthentication.帐号不存在;
            }
        }
        /// <summary>
        /// 注册用户
        /// </summary>
        /// <param name="newUser">新用户</param>
        /// <returns>返回验证类型</returns>
        public static LoginAuthentication RegisterAccount(User newUser)
        {

            // A duplicate LoginName is rejected. Otherwise the user is added and AllUsers.Save is
            // called at once.
            if (AllUsers.Contains(newUser.LoginName))
            {
                return LoginAuthentication.该用户已经注册;
            }
            else
            {
                AllUsers.Add(newUser);
                AllUsers.Save();
                return LoginAuthentication.注册成功;
            }
        }
        /// <summary>
        /// 根据用户名返回群
        /// </summary>
        /// <param name="UserName">用户名称</param>
        public static Groups GetGroups(string UserName)
        {
            User user;
            // Returns null for an unknown user, an empty GroupList, or an empty result. Otherwise
            // it adds the AllGroups lookup for each comma-separated group name.
            user = AllUsers[UserName];
            if (user == null) return null;
            if (user.GroupList != "")
            {
                Groups tempGroups = new Groups();
                string[] arrGroup = user.GroupList.Split(new char[] { ',' });
                foreach (string item in arrGroup)
                {
                    tempGroups.Add(AllGroups[item]);
                }
                if (tempGroups.Count == 0)
                {
                    return null;
                }
                return tempGroups;
            }
            return null;
        }
        /// <summary>
        /// 根据用户名返回用户
        /// </summary>
        /// <param name="UserName">用户名称</param>
        public static Users GetUsers(string UserName)
        {
            User user;
            // The mapping is copied onto the User object stored in AllUsers, so it stays on that
            // object after this call.
            user = AllUsers[UserName];
            if (user != null && UserMappings.ContainsKey(UserName)) user.UserMapping = UserMappings[UserName];
            if (user == null) return null;
            // The result starts with the user itself. It then adds, for each listed group, the
            // moderators, the members and the admin, and finally the personal friends, each by an
            // AllUsers lookup.
            Users tempUsers = new Users();
            tempUsers.Add(user);
            string[] arrUser;
            if (user.GroupList != "")
            {
                arrUser = user.GroupList.Split(new char[] { ',' });
                foreach (string item in arrUser)
                {
                    Group group = AllGroups[item];
                    if (group != null)
                    {
                        if (group.AdminUsers != null)
                        {
                            foreach (string useritem in group.AdminUsers)
                            {
                                tempUsers.Add(AllUsers[useritem]);
                            }
                        }
                        if (group.Users != null)
                        {
                            foreach (string useritem in group.Users)
                            {
                                tempUsers.Add(AllUsers[useritem]);
                            }
                        }
                        tempUsers.Add(AllUsers[group.Admin]);
                    }
                }
            }
            if (user.FriendsList != "")
            {
                arrUser = user.FriendsList.Split(new char[] { ',' });
                foreach (string item in arrUser)
                {
                    tempUsers.Add(AllUsers[item]);
                }
            }
            if (tempUsers.Count == 0)
            {
                return null;
            }
            return tempUsers;
        }
        /// <summary>
        /// 根据用户名返回角色
        /// </summary>
        /// <param name="UserName">用户名称</param>
        public static Works GetWorks(string UserName)
        {
            User user;
            user = AllUsers[UserName];
            if (user == null) return null;
            // Starts from the user's own roles and merges in each group's roles by Name. For
            // example, if the user has "edit" and a group has "edit" and "view", the result is
            // edit and view.
            Works works = Works[UserName, userType.User];
            if (user.GroupList != "")
            {
                string[] arrGroup = user.GroupList.Split(new char[] { ',' });
                foreach (string item in arrGroup)
                {
                    Works gworks = Works[item, userType.Group];
                    for (int i = 0; i < gworks.Count; i++)
                    {
                        Work work = gworks[i];
                        if (!works.Contains(work.Name))
                        {
                            works.Add(work);
                        }
                    }
                }
            }
            return works;
        }
        #endregion

        private void RecieveCallBack(IAsyncResult AR)
        {

        }
        /// <summary>
        /// 停止服务器方法
        /// </summary>
        /// <param name="Agreement">协议类型</param>
        /// <returns>成功返回true，否则返回false</returns>
        public bool Stop(NETAgreement Agreement)
        {
            try
            {
                // TCP aborts the accept thread and closes the listening socket. Client threads and
                // the entries in ClientSocketList are left as they are.
                switch (Agreement)
                {
                    case NETAgreement.TCP:
                        ServerThread.Abort();
                        ServerSocket.Close();
                        return true;
                    case NETAgreement.UDP:
                        // UDP reports true even when the UDP server was never started.
                        if (UDPServer != null)
                        {
                            UDPServer.Stop();
                            return true;
                        }
                        return true;
                }

            }
            catch (Exception)
            {

                return false;
            }

            // Reached only for an Agreement value with no case, which makes Stop return false.
            return false;
        }
    }
}
