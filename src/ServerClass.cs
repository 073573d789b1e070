/*
 * Keeps the state of one connected client on the server and runs its receive loop. ThreadFunc
 * reads length-prefixed frames into a 65535-byte Buffer, parses each with MessageFormat, and
 * dispatches by message type. Login and offline-message requests re-parse that same Buffer to fill
 * User and Pasword, then rely on the static Server for the answer. Commands and account
 * registration are answered directly on the socket, while chat, plugin, forwarded and other
 * messages are raised as events. A send failure, or a SocketException in the loop, raises
 * ConnectError and aborts the current thread.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.Net.Sockets;
using EasySocket.Object;
using EasySocket;

namespace EasySocket 
{
	/// <summary>
	/// 客户端socket信息类
	/// </summary>
	public class ClientInfo
	{
		public Socket Socket;
		public string localAddress;
		private Socket ServerSocket;
		public string User="";
		public string Pasword="";
		public string PluginFlag="";
		public string PluginUser="";
		public ArrayList MessageParserFlag=new ArrayList();
		public int Size;
		public byte[] PluginBuffer;

		// Data to send/receive    
		public byte[] Buffer; 
		public int WriteIndex;//收
		public int ReadIndex;//发

		public enum AnswersLoginMessage
		{
			数据接收不完整=0,
			错误的数据格式=1,
			正确=2,
		}
		
		public ClientInfo()
		{
			// The buffer length caps a frame: a frame is a 4-byte length followed by that many
			// bytes, and at most 65535 bytes of it, header included, are kept.
			Buffer=new byte[65535];
		}

		public event TalkMessage talkMessage;
		protected virtual void OntalkMessage(TalkMessageEventArgs e)
		{
			if (talkMessage!=null)
			{
				talkMessage(this,e);
			}
		}
		
		public event ReceivedMessageEventHandler ReceivedMessage;
		protected virtual void OnReceivedMessage(MessageEventArgs e)
		{
			if (ReceivedMessage!=null)
			{
				ReceivedMessage(this,e);
			}
		}
		
		public event UserExitEventHandler UserExit;
		protected virtual void OnUserExit(MessageEventArgs e)
		{
			if (UserExit!=null)
			{
				UserExit(this,e);
			}
		}	

		public event ConnectErrorEventHandler ConnectError;
		protected virtual void OnConnectError (string ErrMessage) 
		{
			if (ConnectError != null)
			{
				ConnectError(this,ErrMessage);
			}
		}	

		public event OfflineMessageEventHandler OfflineMessageEvent;
		protected virtual void OnOfflineMessageEvent(MessageEventArgs e)
		{
			if (OfflineMessageEvent!=null)
			{
				OfflineMessageEvent(this,e);
			}
		}	

		public event UserLoginEventHandler UserLogin;
		protected virtual void OnUserLogin(MessageEventArgs e)
		{
			if (UserLogin!=null)
			{
				UserLogin(this,e);
			}
		}
		
		/// <summary>从一个聊天客户点发出的在服务端广播的消息事件</summary>
        public event ServerTransmittedMessage TransmittedMessage;
		/// <summary>
		/// Only the recipient and the payload reach handlers; the sending ClientInfo is not passed.
		/// </summary>
		protected virtual void OnTransmittedMessage(string SendTo,byte[] MsgBuffer)
		{
			if (TransmittedMessage!=null)
			{
				TransmittedMessage(SendTo,MsgBuffer);
			}
		}

		/// <summary>
		/// On a send failure these helpers raise ConnectError and abort the calling thread, which
		/// is the receive thread when they are called from ThreadFunc.
		/// </summary>
		public void NotParser()
		{
			try
			{
				MessageFormat MsgCommon=new MessageFormat();
				Socket.Send(MsgCommon.NotParser());
			}
			catch
			{
				OnConnectError("连接意外中断");
				Thread.CurrentThread.Abort();
			}
		}

		public void ParserNotInWorkingCondition()
		{
			try
			{
				MessageFormat MsgCommon=new MessageFormat();
				Socket.Send(MsgCommon.ParserNotInWorkingCondition());
			}
			catch
			{
				OnConnectError("连接意外中断");
				Thread.CurrentThread.Abort();
			}
		}

		public void ParserRejectedLanding()
		{
			try
			{
				MessageFormat MsgCommon=new MessageFormat();
				Socket.Send(MsgCommon.ParserRejectedLanding());
			}
			catch
			{
				OnConnectError("连接意外中断");
				Thread.CurrentThread.Abort();
			}
		}

		public void Send(byte[] MessageBuffer)
		{
			try
			{
				Socket.Send(MessageBuffer);
			}
			catch
			{
				OnConnectError("连接意外中断");
				Thread.CurrentThread.Abort();
			}
		}
		
		/// <summary>
		/// 线程入口函数，用于侦听客户端发来的请求
		/// </summary>
		/// <param name="serverSocket">ClientInfo对象内部的socket属性值</param>
		public void ThreadFunc(object serverSocket)
		{
			try
			{
				ServerSocket=(Socket)serverSocket;
				// Loop until the user goes away
				while (true)
				{
					int Received=0,Count;
					do	//先收4字节帧头，再只收该帧的其余部分
					{
						// Until 4 bytes are in, only the rest of the header is requested; after
						// that the target is the header's length plus 4, capped at Buffer.Length.
						// For a header of 100 the loop stops at 104 bytes. Receive returning 0
						// means the peer closed, and it is turned into a SocketException so the
						// catch below handles it.
						if ((Count=Socket.Receive(Buffer,Received,(Received<4?4:Math.Min(BitConverter.ToInt32(Buffer,0)+4,Buffer.Length))-Received,SocketFlags.None))==0) throw new SocketException((int)SocketError.ConnectionReset);
						Received+=Count;
					} while (Received<4 || Received<Math.Min(BitConverter.ToInt32(Buffer,0)+4,Buffer.Length));
					// For a header of 70000 the buffer holds 65535 bytes, so Rest is 70004 - 65535
					// = 4469 bytes, read in chunks and dropped so that the next frame starts on
					// its own header.
					for (int Rest=BitConverter.ToInt32(Buffer,0)+4-Received;Rest>0;Rest-=Count)	//超出缓冲区的帧尾读出丢弃，不当作下一帧
						if ((Count=Socket.Receive(new byte[Math.Min(Rest,Buffer.Length)]))==0) throw new SocketException((int)SocketError.ConnectionReset);
					MessageFormat MsgReceived=new MessageFormat();
					// Frames the parser rejects are dropped without a reply.
					if (MsgReceived.MessageParser(Buffer,true))
					{
						// The event args capture User and Pasword as they are before this message;
						// the login and offline cases refresh them only after authentication
						// succeeds.
						MessageEventArgs e=new MessageEventArgs(User,Pasword);
						e.ParserFlag=MsgReceived.ParserFlag;
						switch (MsgReceived.MegType)
						{
							case EasySocket.TalkEnum.MessageType.登录:
								if (Login(MsgReceived.Message))
								{
									e.user=User;
									e.password=Pasword;
									OnUserLogin(e);
								}
								break;
							case EasySocket.TalkEnum.MessageType.申请离线消息:
								if (AuthenticationOfflineMessage())
								{
									e.user=User;
									e.password=Pasword;
									OnOfflineMessageEvent(e);
								}
								break;
							case EasySocket.TalkEnum.MessageType.用户退出:
								OnUserExit(e);
								// Abort ends the thread here; its exception is not a
								// SocketException, so the catch below does not raise ConnectError.
								Thread.CurrentThread.Abort();
								return;
							case EasySocket.TalkEnum.MessageType.申请帐号:
								byte[] RegMsgBuffer=RegisterAccount(MsgReceived.BinaryBuffer);
								Socket.Send(RegMsgBuffer);
								break;

							case EasySocket.TalkEnum.MessageType.指令:
								byte[] CommandBuffer= ExecCommand(MsgReceived.Message);
								// A null buffer, from an unknown command or a null list, gets a
								// failure reply, so every command is answered.
								if (CommandBuffer!=null)
								{
									this.Socket.Send(CommandBuffer);
								}
								else
								{
									CommandBuffer=MsgReceived.FailMessage();
									Socket.Send(CommandBuffer);
								}
								break;

							case EasySocket.TalkEnum.MessageType.对象:
								break;

							case EasySocket.TalkEnum.MessageType.聊天:
								OntalkMessage(MsgReceived.TalkMessage);
								break;

							case EasySocket.TalkEnum.MessageType.EasyTalk插件:
								e.MsgType=EasySocket.TalkEnum.MessageType.EasyTalk插件;
								e.ParserFlag=MsgReceived.ParserFlag;
								e.Buffer=MsgReceived.BinaryBuffer;
								OnReceivedMessage(e);
								break;
							case EasySocket.TalkEnum.MessageType.转发:
								// Message carries the recipient and BinaryBuffer the payload.
								OnTransmittedMessage(MsgReceived.Message,MsgReceived.BinaryBuffer);
								break;
							default:
								e.MsgType=MsgReceived.MegType;
								e.Buffer=MsgReceived.BinaryBuffer;
								OnReceivedMessage(e);
								break;
						}
					}
				}
			}
			catch(SocketException)
			{
				OnConnectError("连接意外中断");
				try
				{
					Thread.CurrentThread.Abort();
				}
				catch(Exception ex)
				{
					System.Console.WriteLine(ex.Message);
				}
			}
		}
		
		private bool Login(string Message)
		{

			MessageFormat LoginReplyMsg;
			// Example: a refused login for "u|p|h" leaves User and Pasword as they were, but
			// localAddress keeps "h", since only the first two are restored.
			string LastUser=User,LastPasword=Pasword;	//登录被拒时恢复，不让声称的用户名留在连接上
			switch (AuthenticationLoginMessage())
			{
				case AnswersLoginMessage.错误的数据格式:
					LoginReplyMsg=new MessageFormat();
					Socket.Send(LoginReplyMsg.LoginReply(EasySocket.TalkEnum.LoginAuthentication.错误的数据));
					return false;

				case AnswersLoginMessage.数据接收不完整:
					LoginReplyMsg=new MessageFormat();
					Socket.Send(LoginReplyMsg.LoginReply(EasySocket.TalkEnum.LoginAuthentication.错误的数据));
					return false;
				case AnswersLoginMessage.正确:
					LoginReplyMsg=new MessageFormat();
					// AuthenticationLoginMessage has already copied the claimed name and password
					// into User and Pasword, and those are the values Server checks.
					EasySocket.TalkEnum.LoginAuthentication RetMessage=Server.AnswersClientLogin(User,Pasword);
					Socket.Send(LoginReplyMsg.LoginReply(RetMessage));
					if (RetMessage==EasySocket.TalkEnum.LoginAuthentication.同意登录)
					{
						return true;
					}
					User=LastUser;
					Pasword=LastPasword;
					return false;
				default:return false;
			}
		}

		private byte[] RegisterAccount(byte[] UserBuffer)
		{
			User RegUser=new User();
			RegUser=(User)RegUser.UnSerialization(UserBuffer);
			MessageFormat ReplyMsg=new MessageFormat();
			return ReplyMsg.RegisterAccountReply(Server.RegisterAccount(RegUser));
		}
		private byte[] ExecCommand(string message)
		{
			// The message text is decoded by MessageFormat.UnFormat and cast to a Command. Each
			// known command asks Server for data scoped to this connection's User, and a null from
			// Server becomes a null reply.
			switch ((EasySocket.TalkEnum.Command)MessageFormat.UnFormat(message))
			{
				case EasySocket.TalkEnum.Command.申请用户列表:
					Users users=Server.GetUsers(this.User);
					if (users==null)
					{
						return null;
					}
					else
					{
						MessageFormat UserList=new MessageFormat();
						return UserList.UserList(users);
					}

				case EasySocket.TalkEnum.Command.申请组列表:
					Groups groups=Server.GetGroups(this.User);
					if (groups==null)
					{
						return null;
					}
					else
					{
						MessageFormat UserList=new MessageFormat();
						return UserList.GroupList(groups);
					}
				case EasySocket.TalkEnum.Command.申请工作空间:
					Works works=Server.GetWorks(this.User);
					if (works==null)
					{
						return null;
					}
					else
					{
						MessageFormat ret=new MessageFormat();
						return ret.Works(works);
					}
				default:return null;
			}
		}
		
		/// <summary>
		/// 解析接收到的消息，判断登录消息是否符合格式要求
		/// </summary>
		/// <returns></returns>
		public AnswersLoginMessage AuthenticationLoginMessage()
		{
			MessageFormat msg=new MessageFormat();
			msg.MessageParser(Buffer,true);
			if (msg.ParserFlag!="BasisParser")
			{
				return AnswersLoginMessage.错误的数据格式;
			}

			string message=msg.Message;
			
			if (message=="")
			{
				return AnswersLoginMessage.错误的数据格式;
			}

			// The text must split into exactly three '|' fields: user, password and address. A
			// password containing '|' gives four fields and is rejected as malformed.
			string[] SIdList=message.Split('|');
			if (SIdList.Length!=3)
			{
				return AnswersLoginMessage.错误的数据格式;
			}
			
			
			User=SIdList[0];
			Pasword=SIdList[1];
			localAddress=SIdList[2];
			return AnswersLoginMessage.正确;
		}

		/// <summary>
		/// 解析接收到的消息，判断离线消息请求是否符合格式要求
		/// </summary>
		/// <returns></returns>
		public bool AuthenticationOfflineMessage()
		{
			MessageFormat msg=new MessageFormat();
			msg.MessageParser(Buffer,true);
			if (msg.ParserFlag!="BasisParser")
			{
				return false;
			}

			string message=msg.Message;
			
			if (message=="")
			{
				return false;
			}

			// Expects exactly "user|password". Unlike login, the pair is checked against
			// Server.AllUsers here and written to the connection only when it matches.
			string[] SIdList=message.Split('|');
			if (SIdList.Length!=2)
			{
				return false;
			}
			if (Server.AllUsers[SIdList[0]]==null || Server.AllUsers[SIdList[0]].Pasword!=SIdList[1])
			{
				return false;
			}
			
			User=SIdList[0];
			Pasword=SIdList[1];
			return true;
		}
	}
}
