using System;
using System.Xml.Serialization;
using System.ComponentModel;//文本属性
using System.Windows.Forms;
using EasySocket.TalkEnum;
using EasySocket.Interface;
using EasySocket.Object;
namespace EasySocket
{
    #region 会话与解析包插件

    /// <summary>
    /// Handlers receive only the MessageType, with no sender or payload.
    /// </summary>
    public delegate void ParserMessageEventHander(MessageType Type);

    /// <summary>
    /// 发送事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void SendMessageEventHandler(object sender, MessageEventArgs e);

    /// <summary>
    /// 收到消息
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ReceivedMessageEventHandler(object sender, MessageEventArgs e);

    /// <summary>
    /// Carries the still-encoded byte buffer addressed to SendTo.
    /// </summary>
    public delegate void ServerTransmittedMessage(string SendTo, byte[] MsgBuffer);

    public delegate void OfflineMessageEventHandler(object sender,MessageEventArgs e);

    public delegate void ResendDataEventHander(string Key, string Message);

    /// <summary>
    /// Handlers get the IMessageParser instance along with the plugin event data.
    /// </summary>
    public delegate void SendMessageByPluginEventHander(IMessageParser Parser, PluginMessageEventArgs e);

    /// <summary>
    /// Uses its own TalkMessageEventArgs rather than MessageEventArgs.
    /// </summary>
    public delegate void TalkMessage(object sender, TalkMessageEventArgs e);

    /// <summary>
    /// 用户登录
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void UserLoginEventHandler(object sender, MessageEventArgs e);
    /// <summary>
    /// 用户退出
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void UserExitEventHandler(object sender, MessageEventArgs e);


    /// <summary>
    /// These strings are written into packets, so every peer must use identical values. Changing
    /// one breaks peers that still expect the old one. Each head and code is exactly three
    /// characters. End and Later are five. Keep lengths in mind when adding a marker, because other
    /// markers share the same packet text. SysMessageParser is the name under which the default
    /// parser is found.
    /// </summary>
    public static class TalkConst
    {
        /// <summary>
        /// 离线消息
        /// </summary>
        public const string offLineMessage = "OLM";

        /// <summary>
        /// 文本消息包标识符
        /// </summary>
        public const string TxtHead = "_ET";
        /// <summary>
        /// 插件操作
        /// </summary>
        public const string Plugin = "PUN";
        /// <summary>
        /// 没有找到解析器
        /// </summary>
        public const string NoParser = "NOP";
        /// <summary>
        /// 解析器不在工作状态
        /// </summary>
        public const string ParserNotInWorkingCondition = "NWC";
        /// <summary>
        /// 解析器拒绝登陆
        /// </summary>
        public const string ParserRejectedLanding = "PRL";
        /// <summary>
        /// 数组标识符
        /// </summary>
        public const string ByteHead = "_BT";
        /// <summary>
        /// 系统指令包标识符
        /// </summary>
        public const string CmdHead = "_CM";
        /// <summary>
        /// 消息转发
        /// </summary>
        public const string Transmitted = "TRA";
        /// <summary>
        /// 请求打开UDP隧道
        /// </summary>
        public const string RequestChannelUDP = "RCU";
        /// <summary>
        /// 请求目标用户UDP地址
        /// </summary>
        public const string UDPAddress = "ADS";
        /// <summary>
        /// 对象
        /// </summary>
        public const string Object = "OBJ";
        /// <summary>
        /// 聊天
        /// </summary>
        public const string Talk = "TLK";
        /// <summary>
        /// 登录请求标志
        /// </summary>
        public const string LoginFlag = "_LG";
        /// <summary>
        /// UDP心跳
        /// </summary>
        public const string Heartbeat = "_HE";
        /// <summary>
        /// 传输结束标志符
        /// </summary>
        public const string TransmissionDataEND = "END";
        /// <summary>
        /// 重新发送数据通告
        /// </summary>
        public const string ResendData = "RED";
        /// <summary>
        /// 退出登录包标识符
        /// </summary>
        public const string QuitLogin = "_QT";
        /// <summary>
        /// 账户申请包标志符
        /// </summary>
        public const string RegisterAccount = "_RA";
        /// <summary>
        /// 数据包结束标注
        /// </summary>
        public const string End = "<EOF>";
        /// <summary>
        /// 预览信息分割符
        /// </summary>
        public const string Later = "<LAT>";
        /// <summary>
        /// 加密密钥
        /// </summary>
        public const string DecryptKey = "PLACEHLD";
        /// <summary>
        /// 系统默认的消息解析器
        /// </summary>
        public const string SysMessageParser = "BasisParser";
    }
    #endregion
}
