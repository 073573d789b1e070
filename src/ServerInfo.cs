/*
 * Describes one server entry; ToString returns Display, and Port and UDPport stay 0 until set.
 */
using System;
using System.Xml.Serialization;
using EasySocket;

namespace EasySocket.Object
{
	public class ServerInfo:Basis
	{
		public int MaxClient;
		
		public string Display="";
		public string Host="";     //服务器的IP地址或主机名
		public int Port=0;
		public int UDPport=0;
		public override string ToString () 
		{
			return Display;
		}
		public string Description="";
	}
}
