/*
 * Handles the request-reply exchanges with the server: registration, login, logout and fetching
 * the group, user and work lists. Each request method checks that Connect set _nws, writes a
 * request built by MessageFormat, then reads the single reply frame itself with ReadFrame and
 * parses it on the calling thread. These reads take the next frame from the shared stream, so they
 * depend on the background listener not reading at the same time; the listener locks _nws, but
 * these methods do not.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EasySocket.Object;

namespace EasySocket
{
    public partial class EasyClient
    {
        public EasySocket.TalkEnum.LoginAuthentication RegisterAccount(User newUser)
        {
            if (_nws == null) return TalkEnum.LoginAuthentication.连接意外中断;
            MessageFormat format = new MessageFormat();
            byte[] bufferFormat = format.RegisterAccount(newUser);
            try
            {
                _nws.Write(bufferFormat, 0, bufferFormat.Length);
                // Replies longer than 1024 bytes are cut to that size by ReadFrame, and the rest
                // is discarded.
                byte[] buffer = new byte[1024];
                ReadFrame(buffer);


                format.MessageParser(buffer, false);
                // The reply text is turned into a number and cast to the enum, and any read or
                // parse failure becomes 连接意外中断.
                return (EasySocket.TalkEnum.LoginAuthentication)MessageFormat.UnFormat(format.Message);
            }
            catch (Exception )
            {
                return TalkEnum.LoginAuthentication.连接意外中断;
            }
        }

        public EasySocket.TalkEnum.LoginAuthentication Login(string User, string Pasword, string localAddress)
        {
            // These are stored before the connection check, so the listener attaches them to every
            // MessageEventArgs even when login fails.
            LoginUser = User;
            LoginPasword = Pasword;
            if (_nws == null) return TalkEnum.LoginAuthentication.连接意外中断;
            MessageFormat format = new MessageFormat();
            byte[] bufferFormat = format.Login(User, Pasword, localAddress);
            try
            {
                _nws.Write(bufferFormat, 0, bufferFormat.Length);
                byte[] buffer = new byte[1024];
                ReadFrame(buffer);
                format.MessageParser(buffer, false);
            }
            catch (Exception)
            {
              return  TalkEnum.LoginAuthentication.连接意外中断;
            }
            // The reply is a set of commands, and only the first command's value is used, returned
            // on the first loop pass.
            Dictionary<String, MessageFormat.Command> comList = format.CommandParser(format.Message);
            foreach (MessageFormat.Command cmd in comList.Values)
            {
                return (EasySocket.TalkEnum.LoginAuthentication)MessageFormat.UnFormat(cmd.strCommand);
            }
            // Reached only when the reply held no commands.
            return TalkEnum.LoginAuthentication.拒绝登录;
        }

        public Groups GetGroups()
        {

            if (_nws == null){ 
                OnConnectError("连接意外中断，请检查网络是否通畅。");
                return null;
            }
            MessageFormat format = new MessageFormat();
            byte[] bufferFormat = format.ApplyGroupList();
            try
            {
                _nws.Write(bufferFormat, 0, bufferFormat.Length);
                // A group list must fit in 65535 bytes; ReadFrame truncates longer replies.
                byte[] buffer = new byte[65535];
                ReadFrame(buffer);

                format.MessageParser(buffer, false);
                buffer = null;
                // Only an object reply is deserialized; a command reply or any other type gives
                // null.
                switch (format.MegType)
                {
                    case EasySocket.TalkEnum.MessageType.对象:
                        Groups groups = new Groups();
                        return (Groups)groups.UnSerialization(format.BinaryBuffer);
                    case EasySocket.TalkEnum.MessageType.指令:

                        break;
                }
                return null;
            }
            catch (Exception)
            {
                OnConnectError("连接意外中断，请检查网络是否通畅。");
                return null;
            }
        }

        /// <summary>
        /// 获取注册所有用户信息
        /// </summary>
        /// <returns></returns>
        /// 
        public Users GetUsers()
        {
            if (_nws == null)
            {
                OnConnectError("连接意外中断，请检查网络是否通畅。");
                return null;
            }
            MessageFormat format = new MessageFormat();
            byte[] bufferFormat = format.ApplyUserList();
            try
            {
                _nws.Write(bufferFormat, 0, bufferFormat.Length);
                // ReadFrame truncates reply frames beyond 655350 bytes.
                byte[] buffer = new byte[655350];
                ReadFrame(buffer);
                format.MessageParser(buffer, false);
                buffer = null;
                Users users = new Users();
                // The binary payload starts with a 4-byte decompressed length followed by the
                // compressed data. For a prefix of 5000, the remainder is decompressed back to
                // 5000 bytes before deserialization.
                byte[] bs = new byte[4] { format.BinaryBuffer[0], format.BinaryBuffer[1], format.BinaryBuffer[2], format.BinaryBuffer[3] };
                int ToLength = BitConverter.ToInt32(bs, 0);
                format.BinaryBuffer = MessageFormat.Decompress(format.GetBytes(format.BinaryBuffer, 4, format.BinaryBuffer.Length - 4), ToLength);
                return (Users)users.UnSerialization(format.BinaryBuffer);
            }
            catch (Exception)
            {
                OnConnectError("连接意外中断，请检查网络是否通畅。");
                return null;
            }
        }

        /// <summary>
        /// 获取服务器所有工作信息
        /// </summary>
        /// <returns></returns>
        /// 
        public Works GetWorks()
        {
            if (_nws == null)
            {
                OnConnectError("连接意外中断，请检查网络是否通畅。");
                return null;
            }
            MessageFormat format = new MessageFormat();
            byte[] bufferFormat = format.ApplyWorks();
            try
            {
                _nws.Write(bufferFormat, 0, bufferFormat.Length);
                byte[] buffer = new byte[655350];
                ReadFrame(buffer);
                format.MessageParser(buffer, false);
                buffer = null;
                Works works = new Works();
                // Here, unlike GetUsers, BinaryBuffer is deserialized as received.
                byte[] bs = new byte[4] { format.BinaryBuffer[0], format.BinaryBuffer[1], format.BinaryBuffer[2], format.BinaryBuffer[3] };
                int ToLength = BitConverter.ToInt32(bs, 0);
                return (Works)works.UnSerialization(format.BinaryBuffer);
            }
            catch (Exception )
            {
                OnConnectError("连接意外中断，请检查网络是否通畅。");
                return null;
            }
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        public void ExitLogin(string UserName)
        {
            try
            {
                // Nothing is sent when no connection was made, write errors are swallowed, and no
                // reply is read.
                if (_nws != null)
                {
                    MessageFormat format = new MessageFormat();
                    byte[] bufferFormat = format.UserExit(UserName);
                    _nws.Write(bufferFormat, 0, bufferFormat.Length);
                } //避免程序在未连接服务器是被关
            }
            catch
            {

            }
        }
    }
}
