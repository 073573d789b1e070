/*
 * Keeps objects in list and each one's Key in listkey at the same index, so a key lookup finds its
 * index in listkey and reads list there; every add and remove touches both lists to keep them
 * aligned.
 */
using System;
using System.Collections.Generic;

namespace EasySocket.Base
{
	/// <summary>
	/// Basis Collection class
	/// </summary>
	[Serializable()]
	public class BasesCollections:BasesSerializable
	{
		//目前类型只使用的BasesClass,此为基类
		protected List<IBasesClass> list = new List<IBasesClass>();
		protected List<string> listkey = new List<string>();

		public int Count
		{
			get
			{
                return list.Count;
			}
		}
		public BasesClass this[int index]
		{
			get
			{
				// An out-of-range index, including a negative one, returns null instead of
				// throwing.
				if (index > -1 && index < list.Count)
				{
                    return (BasesClass)list[index];
				}
				return null;
			}
		}
		
		public BasesClass this[string Key]
		{
			get
			{
				if(Key!=null)
				{
					int index = listkey.IndexOf(Key);
					if (index > -1)
					{
                        return (BasesClass)list[index];
					}
				}
				return null;
			}
		}

		public bool Add(IBasesClass obj)
		{
			if (obj == null)
			{
				return false;
			}
			else
			{
				// A key already present is rejected, so each key appears once; a null Key can be
				// stored once too.
				if (!listkey.Contains(obj.Key))
				{
					try
					{
						// The key is captured at add time; if the object's Key changes later,
						// listkey keeps the old value.
						listkey.Add(obj.Key);
						list.Add(obj);
						
						return true;
					}
					catch
					{
						return false;
					}
				}
				else
					return false;
			}
		}

		public bool Remove(int Index)
		{
			try
			{
				// An invalid index throws on the first RemoveAt, before either list changes, and
				// is reported as false.
				list.RemoveAt(Index);
				listkey.RemoveAt(Index);
				return true;
			}
			catch
			{
				return false;
			}
		}
		public bool Remove(string Key)
		{
			if (Key == null)
				return false;
			
			int index = listkey.IndexOf(Key);
			if (index > -1)
			{
				try
				{
					list.RemoveAt(index);
					listkey.RemoveAt(index);
					return true;
				}
				catch
				{
					return false;
				}
			}
			else
				return false;
		}

		public int GetKey(string Key)
		{
			return listkey.IndexOf(Key);
		}

		public bool Contains(string Key)
		{
			return listkey.Contains(Key);
		}

		public void Clear()
		{
			list.Clear();
			listkey.Clear();
		}
	}
}
