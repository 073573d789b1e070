/*
 * Holds the fields of one UDP message; MaxSize defaults to 512.
 */
namespace EasySocket 
{
	public class UDPmessage
	{
		//接收对象
		public string SendBy;
		public string SendTo;
		
		public string message;
		public string IpAdderss;
		public string UDPPort;

		public bool IsServer;
		public int MaxSize=512;
	}
}
