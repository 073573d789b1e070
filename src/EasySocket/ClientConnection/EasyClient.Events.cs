/*
 * Declares the client's public events and the protected virtual methods that raise them. Each
 * raiser invokes its event only when it has subscribers. OnConnectError also drops the stored
 * network stream before notifying. The parsers in ReceivedMessageAnalyze feed OnFriendLogin and
 * OnFriendOutOline.
 */
using EasySocket.Object;

namespace EasySocket
{
    public partial class EasyClient
    {
        public event RequestChannelUDPEventHander UDPRequestChanne;
        protected virtual void OnUDPRequestChanne(UDPmessage e)
        {
            if (UDPRequestChanne != null)
            {
                UDPRequestChanne(e);
            }
        }

        public event FriendLoginEventHandler FriendLogin;
        protected virtual void OnFriendLogin(string UserName, string IPaddress, string UDPport)
        {
            if (FriendLogin != null)
            {
                FriendLogin(UserName, IPaddress, UDPport);
            }
        }

        public event FriendOutOlineEventHandler FriendOutOline;
        protected virtual void OnFriendOutOline(string UserName)
        {
            if (FriendOutOline != null)
            {
                FriendOutOline(UserName);
            }
        }

        public event ConnectErrorEventHandler ConnectError;
        protected virtual void OnConnectError(string Msg)
        {
            // The stream is cleared before handlers run, so it is already null inside a
            // ConnectError handler.
            this._nws = null;
            if (ConnectError != null)
            {
                ConnectError(this, Msg);
            }
        }

        public event ReceivedMessageEventHandler ReceivedMessageEvent;
        protected virtual void OnReceivedMessage(MessageEventArgs e)
        {
            if (ReceivedMessageEvent != null)
            {
                ReceivedMessageEvent(this, e);
            }
        }
        public event TalkMessage TalkMessage;
        protected virtual void OnTalkMessage(TalkMessageEventArgs e)
        {
            if (TalkMessage != null)
            {
                TalkMessage(this, e);
            }
        }
    }
}
