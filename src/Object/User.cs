/*
 * Defines a user record and a Users collection kept as XML at Basis.UserConfig. Users keys entries
 * by LoginName: the string indexer, Contains, Add and Delete all compare it, and Add rejects null
 * or a repeated LoginName. Save and Load report any failure only as false or null.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.IO;


namespace EasySocket.Object
{
	[Serializable]
	public class User:Basis
	{
		public string UserMapping;
		public string Host;
		public string Port;
		public string localAddress;
		public int Level;	//响应指令与服务类型，不同的指令与类型对应不同的权限值

		public string ID;
		
		public string Display = "";
		public string LoginName="";			//去掉工作群组后的用户名
		public string Pasword="";
		public string Gender="";
		public string Department="";
		public string Duty="";
		public string Phone="";
		public string Mobile="";
		public string Memo="";
		public string Mail="";
		public bool IsOnline=false;

		public string GroupList="";	//存储群组名，存储格式g1,g2,g3
		public string FriendsList="";//存储好友的显示名，存储格式f1,f2,f3

		/// <summary>
		/// Returns Display, so anything that formats a User as text shows the display name.
		/// </summary>
		public override string ToString () 
		{
			return Display;
		}
	}
	
	/// <summary>
	/// 用户列表
	/// </summary>
	[Serializable]
	public class Users:Basis
	{ 
		public int Index;
		/// <summary>
		/// Lets XmlSerializer write and read each untyped list entry as a User element.
		/// </summary>
		[XmlElement(typeof(User))]  
		public ArrayList list=new ArrayList();
		/// <summary>
		/// Each of these three fields holds two comma-separated entries and is saved along with
		/// list.
		/// </summary>
		public string GridColumnHead="用户,帐号";
		public string Att="Display,loginName";
		public string ColumnWidth="200,200";

		public bool Save()
		{
			string path=Basis.UserConfig;
			try
			{
				XmlSerializer xs=new XmlSerializer(typeof(Users));
				// FileMode.Create truncates an existing file, so the whole list is rewritten on
				// each save.
				using (FileStream file=new FileStream(path,FileMode.Create))
				{
					xs.Serialize(file,this);
					return true;
				}
			}
			catch{}
			return false;
		}

		public static Users Load()
		{
			string path=Basis.UserConfig;
			if (!File.Exists(path))
				return null;

			try
			{
				XmlSerializer xs=new XmlSerializer(typeof(Users));
				using( FileStream file=new FileStream(path,FileMode.Open))
				{
					Users ret=(Users)xs.Deserialize(file);
					return ret;
				}
			}
			catch{}
			return null;
		}

		public User this[int Index]
		{
			get
			{
				// Only an index past the end returns null; a negative index throws from ArrayList.
				if (Index >= list.Count)
					return null;
				return (User)list[Index];
			}
		}

		public User this[string Key]
		{
			get
			{
				foreach (User item in list)
				{
                    if (item.LoginName == Key)
					{
						return item;
					}
				}
				return null;
			}
		}

		public bool Add(User item)
		{
			if(item==null)
				return false;
            if (!Contains(item.LoginName))
			{
				list.Add(item);
				return true;
			}
			else
				return false;
		}

		public bool Contains(string Key)
		{
			foreach (User item in list)
			{
				if (item.LoginName == Key)
				{
					return true;
				}
			}
			return false;			
		}

		public bool Delete(string Key)
		{
			foreach (User item in list)
			{
				if (item.LoginName == Key)
				{
					// Returning at once after Remove stops the foreach before it resumes over a
					// changed list, which would throw.
					list.Remove(item);
					return true;
				}
			}
			return false;			
		}
		

		public int Count
		{
			get
			{
				return list.Count;
			}
		}
	}
}
