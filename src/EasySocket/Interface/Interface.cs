using System;

namespace EasySocket.Interface
{
    /// <summary>
    /// 插件通信错误信息
    /// </summary>
    public enum PluginErrMessage
    {
        找不到对应数据库服务适配器,
        该用户已经在线,
        用户许可已满,
        服务适配器没有启动,
        none,
        错误的数据流,
        用户映射错误
    }

    public interface IBase
    {
        /// <summary>
        /// 标识
        /// </summary>
        string Flag { get; }

        string Description { get; }
        string Version { get; }
    }
    public interface IMessageParser : IBase
    {

        /// <summary>
        /// 参数
        /// </summary>
        object[] Args { get; set; }
        /// <summary>
        /// 输出
        /// </summary>
        object Out { get; }
        void TalkUserLogin(string User, string Password);
        void TalkUserExit(string User);
        void Error(string Message);
        /// <summary>
        /// 解析
        /// </summary>
        PluginErrMessage ReceiveMessage(object sender, MessageEventArgs e);
        event SendMessageByPluginEventHander SendMessageByPlugin;
        /// <summary>
        /// 标记解析器是否启用
        /// </summary>
        bool IsStartParser { get; set; }
        /// <summary>
        /// 获取用户
        /// </summary>
        /// <returns></returns>
        PluginUserInfo GetPluginUser(string TalkUser);
        /// <summary>
        /// 当前登入用户
        /// </summary>
        string MyTalkUser { get; set; }
        /// <summary>
        /// 服务地址
        /// </summary>
        string ServerHost { get; set; }
    }
}
