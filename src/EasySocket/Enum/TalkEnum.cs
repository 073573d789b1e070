using EasySocket.Object;

namespace EasySocket.TalkEnum
{
    public enum LoginAuthentication
    {
        帐号不存在,
        密码错误,
        该帐号已经登录,
        该帐号以过期,
        同意登录,
        拒绝登录,
        连接意外中断,
        错误的数据,
        该用户已经注册,
        注册成功,
        注册失败,
        None
    }
    /// <summary>
    /// 网络使用的协议头
    /// </summary>
    public enum NETAgreement
    {
        TCP, UDP
    }


    public enum VariableFlag
    {
        用户名,
        IP地址,
        UDP端口
    }

    public enum ErrorType
    {
        None,
        /// <summary>
        /// 如果数据正文长度溢出缓冲区会触发这个错误
        /// </summary>
        长度溢出,
        无法连接,
        正在申请通道连接,
        服务器转发,
        用户不在线
    }

    public enum MessageType
    {
        EasyTalk插件,
        解析器拒绝登录,
        解析器拒绝解析,
        解析器不存在,
        文本,
        指令,
        转发,
        申请UDP通道,
        回复UDP地址,
        心跳,
        数据传输完成,
        重发数据,
        二进制,
        聊天,
        对象,
        登录,
        用户退出,
        插件用户退出,
        申请帐号,
        申请离线消息
    }

    //通讯指令
    public enum Command
    {
        #region 帐户与权限部分
        /// <summary>
        /// 表示无效的命令
        /// </summary>
        无效,
        /// <summary>
        /// 表示请求失败
        /// </summary>
        失败,
        /// <summary>
        /// 请求帐号
        /// </summary>
        申请帐号,
        /// <summary>
        /// 返回申请账户的是否成功
        /// </summary>
        回复申请帐号,
        /// <summary>
        /// 请求通讯带登录
        /// </summary>
        用户登录,
        /// <summary>
        /// 同意登录
        /// </summary>
        同意登录,
        /// <summary>
        /// 拒绝登录
        /// </summary>
        拒绝登录,
        /// <summary>
        /// 用户已经上线
        /// </summary>
        用户已经上线,
        /// <summary>
        /// 退出登录
        /// </summary>
        用户退出,
        /// <summary>
        /// 用户已经退出
        /// </summary>
        用户已经退出,
        /// <summary>
        /// 申请用户列表
        /// </summary>
        申请用户列表,
        /// <summary>
        /// 回复用户列表
        /// </summary>
        回复用户列表,
        /// <summary>
        /// 申请组列表
        /// </summary>
        申请组列表,
        /// <summary>
        /// 回复申请组列表
        /// </summary>
        回复申请组列表,
        /// <summary>
        /// 申请工作空间
        /// </summary>
        申请工作空间,
        /// <summary>
        /// 回复工作空间
        /// </summary>
        回复工作空间,
        /// <summary>
        /// 查询用户信息
        /// </summary>
        查询用户信息,
        /// <summary>
        /// 回复用户信息
        /// </summary>
        回复用户信息,
        /// <summary>
        /// 修改用户信息
        /// </summary>
        修改用户信息,
        /// <summary>
        /// 修改用户信息成功
        /// </summary>
        修改用户信息成功,
        /// <summary>
        /// 修改用户信息失败
        /// </summary>
        修改用户信息失败,
        /// <summary>
        /// 申请会议创建
        /// </summary>
        申请会议创建,
        /// <summary>
        /// 离开会议
        /// </summary>
        离开会议,
        /// <summary>
        /// 邀请会议
        /// </summary>
        邀请会议,
        /// <summary>
        /// 申请广播
        /// </summary>
        申请广播,
        /// <summary>
        /// 申请文件传输
        /// </summary>
        申请文件传输,
        /// <summary>
        /// 回复文件传输信息
        /// </summary>
        回复文件传输信息,
        /// <summary>
        /// 申请解析包下载
        /// </summary>
        申请解析包下载,
        /// <summary>
        /// 回复解析包下载
        /// </summary>
        回复解析包下载,
        #endregion


        /// <summary>
        /// UDP部分，建立UDP通道接口
        /// </summary>
        申请UDP连接,
        回复UDP连接信息,
        申请时间同步,
        回复时间同步,
        心跳,

        同意,
        拒绝,
    }
    //消息提示
    public enum MessageTips
    {
        初始化成功, 初始化失败, 
        连接成功, 连接意外中断, 无法连接到服务器, 服务器拒绝该连接,
        无效的消息包, 无效的配置文件
    }
}
