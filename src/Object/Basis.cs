using System;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace EasySocket.Object
{
	/// <summary>Basis object class.This class is .NetSerializable 
	/// serialization class, can save the object to a memory stream or 
	/// save to disk in the disk, and can load the object from the storage 
	/// device stored this class derived object just do not save the
	/// members decorated [NonSerialized]
	/// </summary>
	[Serializable]
	public class Basis
	{
		[NonSerialized] 
        public const string UserConfig = "Users.XML";
		[NonSerialized] 
		public const string GroupConfig = "Groups.XML";
		[NonSerialized] 
        public const string ServerConfig = "ServerList.XML";
		[NonSerialized] 
		public const string WorksConfig = "Works.XML";
		
		/// <summary>Serialized  object in a byte array method.</summary>
		/// <returns>Returns a byte array</returns>
		public byte[] Serialization()
		{
			byte[] objByte;
			MemoryStream ms=new MemoryStream();
			IFormatter serializer=new BinaryFormatter();
			serializer.Context=new StreamingContext(StreamingContextStates.Clone);
			serializer.Serialize(ms,this);
			// ToArray copies all written bytes whatever the position. Serialize exceptions are not
			// caught here, unlike in UnSerialization.
			objByte=ms.ToArray();
			return objByte;
		}
		
		/// <summary>The Unserialized baked byte array to the object.</summary>
		public object UnSerialization(byte[] Buff)
		{
			try{
				MemoryStream ms=new MemoryStream();
				ms.Write(Buff,0,Buff.Length);
				IFormatter serializer=new BinaryFormatter();
				// Same type whitelist as BasesSerializable; a rejected type, a null Buff or
				// malformed bytes all return null.
				serializer.Binder=new EasySocket.Base.BasesBinder();
				ms.Position=0;
				return serializer.Deserialize(ms);
			}
			catch
			{
				return null;
			}
		}
	}
}
