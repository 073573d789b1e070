/*
 * Declares delegate signatures for events: connection errors, users coming online or going
 * offline, UDP messages, end of transmission and connection close. None of them return a value.
 */
using System.Xml.Serialization;
using System.ComponentModel;//文本属性
using System.Windows.Forms;

namespace EasySocket
{
    public delegate void ConnectErrorEventHandler(object sender, string ErrMessage);
    /// <summary>
    /// Passes the user name, IP address and UDP port as three strings, so the port is text rather
    /// than a number.
    /// </summary>
    public delegate void FriendLoginEventHandler(string UserName, string IPadderss, string UDPport);
    public delegate void FriendOutOlineEventHandler(string UserName);
    /// <summary>
    /// 收到目标主机的UDP地址
    /// </summary>
    /// <param name="e"></param>
    public delegate void ReceiveTargetUDPaddressEventHander(UDPmessage e);
    public delegate void HeartbeatEventHander(UDPmessage e);
    /// <summary>
    /// 发送应答信号
    /// </summary>
    /// <param name="e"></param>
    public delegate void AnswersUDPaddressEventHander(UDPmessage e);
    /// <summary>
    /// 请求创建通道
    /// </summary>
    /// <param name="e"></param>
    public delegate void RequestChannelUDPEventHander(UDPmessage e);

    /// <summary>
    /// Reports a sender name, a key and an integer count.
    /// </summary>
    public delegate void ENDTransmissionEventHander(string SendBy, string Key, int Count);

    /// <summary>
    /// Takes no arguments, so the handler gets no details about the close.
    /// </summary>
    public delegate void ConnectCloseEventHander();
}
