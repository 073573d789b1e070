/*
 * Declares three event-argument classes that carry chat, plugin and talk message data as public
 * fields, with no behavior beyond construction.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using EasySocket.Object;


namespace EasySocket 
{
	public class MessageEventArgs:EventArgs
	{
		public bool IsEnd;
		public string user;
		public string password;
		public string sendTo;
		public string ParserFlag;
		public string Message;
		public byte[] Buffer;
		public object Obj;
		public EasySocket.TalkEnum.MessageType MsgType;
		/// <summary>
		/// Sets only the user name and password; every other field keeps its default of null, false
		/// or zero.
		/// </summary>
		public MessageEventArgs(string User,string Password)
		{
			user=User;
			password=Password;
		}
		/// <summary>
		/// Leaves every field at its default, for callers that fill the fields one by one.
		/// </summary>
		public MessageEventArgs()
		{
		}
	}

	public class PluginMessageEventArgs:EventArgs
	{
		public string user;
		public string password;
		public string ParserFlag;
		public string SendTo;
		public string SendBy;
		public byte[] MessageBuffer;
	}
	
	/// <summary>
	/// 存储聊天信息的结构
	/// </summary>
	public class TalkMessageEventArgs:EventArgs
	{
		public string IpAddress;
		public string Port;
		public string SendTo;
		public string SendBy;
		public string Message;
		public byte[] MsgBuffer;
		public bool IsEnd;
		public int Index;
		public string key;
		public bool IsServerMessage;
		public EasySocket.TalkEnum.NETAgreement Agreement;
		public int BufferSize;
		public string Head;
	}
}
