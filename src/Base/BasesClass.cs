/*
 * Carries a message from one user to another with an untyped list of attached objects, and its Key
 * is simply the recipient in SendTo.
 */
using System;
using System.Collections;

namespace EasySocket.Base
{
	[Serializable()]
	public class BasesClass:BasesSerializable,IBasesClass
	{
		private string _SendTo;
		private string _SendBy;
		private ArrayList _Objs;
		private string _Key;
		/// <summary>
		/// 接收对象的用户
		/// </summary>
		public virtual string SendTo
		{
			get
			{
				return _SendTo;
			}
			set
			{
				_SendTo = value;
			}
		}

		/// <summary>
		/// 发送对象的用户 
		/// </summary>
		public virtual string SendBy
		{
			get
			{
				return _SendBy;
			}
			set
			{
				_SendBy = value;
			}
		}
		
		/// <summary>
		/// 存放object的集合类
		/// </summary>
		public ArrayList Objs
		{
			get
			{
				// Creates the list lazily, so a read never yields null, even after Objs was set to
				// null.
				if (_Objs == null)
				{
					_Objs = new ArrayList();
				}
				return _Objs;
			}
			set
			{
				_Objs = value;
			}
		}
		public virtual string Key
		{
			get
			{
				// Key is recomputed from SendTo on every read, so it follows any later change to
				// SendTo.
				_Key = _SendTo;
				return _Key;
			}
		}
	}
}
