/*
 * Keeps the known servers in an ArrayList, stored in the XML file at Basis.ServerConfig; entries
 * are keyed by Display, which the string indexer, Contains, Add and Delete compare, and Add
 * refuses a duplicate Display.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using EasySocket;

namespace EasySocket.Object
{
	public class ServerInfoList:Basis
	{ 
		/// <summary>
		/// Tells XmlSerializer to write and read each untyped ArrayList entry as a ServerInfo
		/// element.
		/// </summary>
		[XmlElement(typeof(ServerInfo))]  
		public ArrayList list = new ArrayList();
		public string LocalServer;
		
		public bool Save()
		{
			string path = Basis.ServerConfig;

			try
			{
				XmlSerializer xs=new XmlSerializer(typeof(ServerInfoList));
				using (FileStream file=new FileStream(path,FileMode.Create))
				{
					xs.Serialize(file,this);
					return true;
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return false;
		}
		
		public static ServerInfoList Load()
		{
			string path = Basis.ServerConfig;
			if (!File.Exists(path))
				return null;
			
			// Any read or parse error yields null, the same result as a missing file.
			try
			{
				XmlSerializer xs=new XmlSerializer(typeof(ServerInfoList));
				using( FileStream file=new FileStream(path,FileMode.Open))
				{
					ServerInfoList ret=(ServerInfoList)xs.Deserialize(file);
					return ret;
				}
			}
			catch{}
			return null;
		}

		public ServerInfo this[int Index]
		{
			get
			{
				// Only an index past the end returns null; a negative index still throws from
				// ArrayList.
				if (Index >= list.Count)
					return null;
				return (ServerInfo)list[Index];
			}
		}

		public ServerInfo this[string Key]
		{
			get
			{
				foreach (ServerInfo item in list)
				{
					if (item.Display == Key)
					{
						return item;
					}
				}
				return null;
			}
		}
		
		public bool Add(ServerInfo item)
		{
			if (!Contains(item.Display))
			{
				list.Add(item);
				return true;
			}
			else
				return false;
		}

		public bool Contains(string Key)
		{
			foreach (ServerInfo item in list)
			{
				if (item.Display == Key)
				{
					return true;
				}
			}
			return false;			
		}

		public bool Delete(string Key)
		{
			foreach (ServerInfo item in list)
			{
				if (item.Display == Key)
				{
					// Returning right after Remove keeps the foreach from resuming over the
					// changed list, which ArrayList would reject.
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
