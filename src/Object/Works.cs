/*
 * Defines a Work entry with user and group lists, and a Works collection stored as XML at
 * Basis.WorksConfig. Add accepts any non-null Work with no duplicate check, so callers can test a
 * Name with Contains first. The two-key indexer filters the collection into a new Works.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace EasySocket.Object
{
	[Serializable]
	public class Work:Basis
	{
		public string Name;  //唯一主键
		public string Flag;  //图标的标志值
		public string Description;
		public string Program;
		public string Args;
		public bool ShareDiskDrives;
		public string Host;
		public string Port;
		public string WindowsUser;
		public string Password;
		public string Icon;

		/// <summary>
		/// Both lists start empty; the two-key indexer of Works searches them with
		/// ArrayList.Contains.
		/// </summary>
		public ArrayList TalkUsers=new ArrayList();
		public ArrayList TalkGroups=new ArrayList();
	}

	[Serializable]
	public class Works:Basis
	{
		[XmlElement(typeof(Work))]  
		public ArrayList list=new ArrayList();
		
		public bool Save()
		{
			string path=Basis.WorksConfig;
			try
			{
				XmlSerializer xs=new XmlSerializer(typeof(Works));
				using (FileStream file=new FileStream(path,FileMode.Create))
				{
					xs.Serialize(file,this);
					return true;
				}
			}
			catch{}
			return false;
		}
		
		public static Works Load()
		{
			string path=Basis.WorksConfig;
			if (!File.Exists(path))
				return null;
			
			try
			{
				XmlSerializer xs=new XmlSerializer(typeof(Works));
				using( FileStream file=new FileStream(path,FileMode.Open))
				{
					Works ret=(Works)xs.Deserialize(file);
					return ret;
				}
			}
			catch{}
			return null;
		}

		public Work this[int Index]
		{
			get
			{
				if (Index >= list.Count)
					return null;
				return (Work)list[Index];
			}
		}
		public bool Contains(string Name)
		{
			foreach (Work item in list)
			{
				if (item.Name == Name)
				{
					return true;
				}
			}
			return false;			
		}
		public Works this[string User,userType Type]
		{
			get
			{
				// Builds a new Works holding the same Work objects, not copies, whose TalkUsers or
				// TalkGroups contains User. For example, a Work whose TalkGroups holds "g1" is
				// returned for ("g1", userType.Group) but not for ("g1", userType.User); a Type
				// the switch does not handle yields an empty Works.
				Works works=new Works();
				switch(Type)
				{
					case userType.User:
						foreach(Work item in list)
						{
							if (item.TalkUsers.Contains(User))
							{
								works.Add(item);
							}
						}
						break;
					case userType.Group:
						foreach(Work item in list)
						{
							if (item.TalkGroups.Contains(User))
							{
								works.Add(item);
							}
						}
						break;
				}
				return works;
			}
		}

		public bool Add(Work item)
		{
			if (item==null)
				return false;
			else
			{
				try
				{
					list.Add(item);
					return true;
				}
				catch
				{
					return false;
				}
			}
		}
		
		public bool Remove(int Index)
		{
			try
			{
				// An invalid index throws from RemoveAt and is reported as false.
				list.RemoveAt(Index);
				return true;
			}
			catch
			{
				return false;
			}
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
