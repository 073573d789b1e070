/*
 * Writes an object to a file or a MemoryStream with BinaryFormatter, reads it back, and clones an
 * object by a round trip through memory. Every read goes through BasesBinder. BasesBinder resolves
 * each type named in the stream and refuses it unless it comes from this assembly, is a primitive,
 * string or ArrayList, or is an array or List<T> of such types. A refused type throws inside the
 * reader, and that throw surfaces as a null result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace EasySocket.Base
{
	/// <summary>
	/// C#物体序列化与反序列化
	/// 功能：物体与磁盘回送与取物，物体复制
	/// <example>
	///  使用现例：
	///  将userlist对象进行序列化，存储到磁盘
	///  userList.Serializable();
	///  远程端可从磁盘恢复这个userlist对象
	///  BasesCollections ret=(BasesCollections)ret.UnSerializable() 
	///  可以使用内存流传输相应MemoryStream(Mstream)与unSerializable(Mstream)
	///  使用Object的克隆 this.Clone()
	/// </example>
	/// </summary>
	[Serializable()]
	public class BasesSerializable:IBasesSerializable
	{
		/// <summary>
		/// 序列化自身到磁盘
		/// </summary>
		/// <returns></returns>
		public bool Serializable(string FileName)
		{
			// The file is opened before the try, so a failure to create it reaches the caller
			// instead of returning false. FileMode.Create truncates any existing file.
			FileStream FStream=new FileStream(FileName,FileMode.Create);
			IFormatter serializer=new BinaryFormatter();
			
			try
			{
				serializer.Context=new StreamingContext(StreamingContextStates.Clone);
				serializer.Serialize(FStream,this);
				return true;
			}
			catch
			{
				return false;
			}
			finally
			{
				FStream.Close();
			}
		}

		/// <summary>
		/// 从磁盘恢复this
		/// </summary>
		/// <returns></returns>
		public object UnSerializable(string FileName)
		{
			try
			{
				using (FileStream FStream=new FileStream(FileName,FileMode.Open))
				{
					IFormatter serializer=new BinaryFormatter();
					serializer.Binder=new BasesBinder();
					FStream.Position=0;
					return serializer.Deserialize(FStream);
				}
			}
			catch
			{
				return null;
			}
		}
		
		/// <summary>
		/// 序列化自身到内存流
		/// </summary>
		/// <returns>返回一个内存流(MemoryStream)</returns>
		public MemoryStream  Serializable()
		{
			MemoryStream Mstream=new MemoryStream();
			IFormatter serializer=new BinaryFormatter();
			try
			{
				serializer.Context=new StreamingContext(StreamingContextStates.Clone);
				serializer.Serialize(Mstream,this);
				// The stream is returned positioned at its end; UnSerializable(MemoryStream)
				// rewinds it to zero, so the pair works without a manual seek.
				return Mstream;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// 从内存流恢复this
		/// </summary>
		/// <param name="Mstream">从内存流Mstream中恢复</param>
		/// <returns></returns>
		public object UnSerializable(MemoryStream Mstream)
		{
			try
			{
				IFormatter serializer=new BinaryFormatter();
				serializer.Binder=new BasesBinder();
				Mstream.Position=0;
				return serializer.Deserialize(Mstream);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// 克隆对象
		/// </summary>
		/// <returns>返回一个和本省相同的对象 </returns>
		public object Clone()
		{
			
			try
			{
				// If Serializable() fails it yields null, and UnSerializable then fails on the
				// null stream and also returns null, so a failed clone gives null.
				return UnSerializable(Serializable());
			}
			catch
			{
				return null;
			}
		}
	}

	/// <summary>
	/// 反序列化时只还原本库的数据类及其所用的集合，其他类型一律拒绝
	/// </summary>
	public class BasesBinder:SerializationBinder
	{
		public override Type BindToType(string assemblyName,string typeName)
		{
			Type type=Type.GetType(typeName+", "+assemblyName);
			if (!IsAllowed(type))
			{
				throw new SerializationException("不允许反序列化的类型: "+typeName);
			}
			return type;
		}

		private static bool IsAllowed(Type type)
		{
			if (type==null) return false;
			// Arrays and List<T> are judged by their element type, recursively: List<int[]>
			// unwraps to int[], then int, which is allowed. Other generics, and non-primitive
			// types such as DateTime or decimal, are refused.
			if (type.IsArray) return IsAllowed(type.GetElementType());
			if (type.IsGenericType && type.GetGenericTypeDefinition()==typeof(List<>)) return IsAllowed(type.GetGenericArguments()[0]);
			return type.Assembly==typeof(BasesBinder).Assembly || type.IsPrimitive || type==typeof(string) || type==typeof(ArrayList);
		}
	}
}
