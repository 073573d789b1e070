/*
 * Interprets the commands parsed from a server text message and turns friend online and offline
 * broadcasts into FriendLogin and FriendOutOline events. ParserTxtMessage splits the message into
 * commands and dispatches on each command's enum value. 用户已经上线 goes to ParserFriendLoginRadio,
 * while the 用户已经退出 branch reads the user name inline, the same way ParserFriendOutOlineRadio does.
 * Any other command kind is ignored.
 */
using System;
using System.Collections.Generic;

namespace EasySocket
{
    public partial class EasyClient
    {
        /// <summary>
        /// 解析文本信息指令
        /// </summary>
        /// <param name="msgFormat"></param>
        public void ParserTxtMessage(MessageFormat msgFormat)
        {
            // Each command is handled on its own, so one message carrying several commands can
            // raise several events.
            Dictionary<String, MessageFormat.Command> comList = msgFormat.CommandParser(msgFormat.Message);
            foreach (MessageFormat.Command cmd in comList.Values)
            {
                switch (cmd.ToEnumCommand())
                {
                    case TalkEnum.Command.用户已经上线:
                        ParserFriendLoginRadio(cmd);
                        break;
                    case TalkEnum.Command.用户已经退出:
                        // An empty string means the name was not found; if several 用户名 flags are
                        // present, the last one read wins.
                        string UserName = "";
                        foreach (MessageFormat.Flag f in cmd.FlagList.Values)
                        {
                            switch (f.ToVariableFlag())
                            {
                                case TalkEnum.VariableFlag.用户名:
                                    UserName = f.Message;
                                    break;
                            }
                        }
                        // A logout command with no 用户名 flag raises no event.
                        if (UserName != "")
                        {
                            OnFriendOutOline(UserName);
                        }
                        break;
                }
            }
        }

        public void ParserFriendLoginRadio(MessageFormat.Command cmd)
        {
            string UserName = "";
            string IPAddress = "";
            string UDPPort = "";
            foreach (MessageFormat.Flag f in cmd.FlagList.Values)
            {
                switch (f.ToVariableFlag())
                {
                    case TalkEnum.VariableFlag.用户名:
                        UserName = f.Message;
                        break;
                    case TalkEnum.VariableFlag.IP地址:
                        IPAddress = f.Message;
                        break;
                    case TalkEnum.VariableFlag.UDP端口:
                        UDPPort = f.Message;
                        break;
                }
            }
            // Both name and IP are required, but the port is not: flags holding only 用户名 and IP地址
            // still raise FriendLogin, with UDPport set to "".
            if (UserName != "" && IPAddress != "")
            {
                OnFriendLogin(UserName, IPAddress, UDPPort);
            }
        }
        /// <summary>
        /// Performs the same name extraction as the 用户已经退出 branch in ParserTxtMessage, for a single
        /// command passed in directly.
        /// </summary>
        public void ParserFriendOutOlineRadio(MessageFormat.Command cmd)
        {
            string UserName = "";
            foreach (MessageFormat.Flag f in cmd.FlagList.Values)
            {
                switch (f.ToVariableFlag())
                {
                    case TalkEnum.VariableFlag.用户名:
                        UserName = f.Message;
                        break;
                }
            }
            if (UserName != "")
            {
                OnFriendOutOline(UserName);
            }
        }
    }
}
