/*
 * Holds three string arrays for user names, passwords and flags.
 */
namespace EasySocket.Interface
{
	public class PluginUserInfo
	{
		public string[] UserName;
		public string[] Pasword;
		public string[] Flag;
	}
}
