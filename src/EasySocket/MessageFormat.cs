/*
 * Builds and reads the byte frames that client and server exchange. A frame is a three-character
 * UTF-16 head, most often a 40-byte zero-padded slot for a parser flag or name, a body, and a
 * 10-byte UTF-16 trailer slot; EncryptDES encrypts it and puts a 4-byte ciphertext length in
 * front. The builder methods fill that layout by hand or through the Format overloads and end with
 * EncryptDES. MessageParser reverses this: it reads the prefix, decrypts, checks the trailer and
 * switches on the head. It leaves its results in ParserFlag, Message, MegType, IsEND, BinaryBuffer
 * and TalkMessage, so one instance describes only the frame it parsed last. Text bodies carry a
 * "<code>[flag]value[/flag]</code>" markup of three-digit codes made by Format(object), which
 * CommandParser splits back into Command and Flag objects.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Security.Cryptography;
using EasySocket;
using EasySocket.Object;

namespace EasySocket
{

    /// <summary>
    /// 消息解析和生成类
    /// </summary>
    public class MessageFormat
    {
        #region 公共成员删除
        #region 压缩解压缩辅助函数
        /// <summary>
        /// 压缩字节数组
        /// </summary>
        /// <param name="buffer">需要压缩的字节数组</param>
        /// <returns>压缩后的字节数组</returns>
        public static byte[] Compress(byte[] buffer)
        {
            // Compresses with raw Deflate into a growable memory stream. The leaveOpen argument
            // keeps ms usable after the compressor is closed. Closing the DeflateStream is what
            // writes the last compressed block, so ToArray has to come after Close or the output
            // is cut short.
            MemoryStream ms = new MemoryStream();
            DeflateStream Compressedzipfile = new DeflateStream(ms, CompressionMode.Compress, true);
            Compressedzipfile.Write(buffer, 0, buffer.Length);
            Compressedzipfile.Close();
            // Reassigning the parameter only changes the local reference; the caller's array is
            // left as it was.
            buffer = ms.ToArray();
            ms.Close();
            return buffer;
        }

        /// <summary>
        /// 解压缩字节数组
        /// </summary>
        /// <param name="buffer">需解压缩的字节数组</param>
        /// <param name="size">要解压缩的字符数</param>
        /// <returns>解压缩后的字符数组</returns>
        public static byte[] Decompress(byte[] buffer, int size)
        {
            try
            {
                // The compressed bytes are copied into a fresh stream and rewound so that the
                // decompressor reads from the first byte.
                MemoryStream ms = new MemoryStream();
                ms.Write(buffer, 0, buffer.Length);
                ms.Position = 0;
                DeflateStream decomstream = new DeflateStream(ms, CompressionMode.Decompress);
                decomstream.Flush();
                // The result is always exactly size bytes long. One Read may return fewer bytes
                // than asked, so the loop repeats until size bytes have arrived or the stream
                // ends. If the data inflates to less than size, the tail stays zero, which is why
                // callers trim '\0'. For example, size 200 with 150 inflated bytes leaves bytes
                // 150 to 199 as zeros, and any data beyond size is never read.
                byte[] buf = new byte[size];
                int DeSize = 0, n;
                while (DeSize < size && (n = decomstream.Read(buf, DeSize, size - DeSize)) > 0) DeSize += n;
                decomstream.Close();
                return buf;
            }
            catch
            {
                // Any failure, including corrupt Deflate data or a negative size (new byte[-1]
                // throws), gives null instead of an exception, so callers test for null.
                return null;
            }
        }
        #endregion

        #region 解析和生成辅助函数
        /// <summary>
        /// DES加密算法的秘钥密码
        /// </summary>
        private static byte[] Keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// 用于加密字符串的函数
        /// </summary>
        /// <param name="encryptString">要加密的字符串</param>
        /// <param name="encryptKey">密钥</param>
        /// <returns>加密后的字符串</returns>
        public static string EncryptDES(string encryptString, string encryptKey)
        {
            try
            {
                // The first 8 characters of encryptKey are taken, and their UTF-8 bytes become the
                // DES key, which has to come to exactly 8 bytes. A key shorter than 8 characters
                // makes Substring throw, and control goes to the catch.
                byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
                // The static Keys array serves as the initialization vector in every encrypt and
                // decrypt call of this class. Both ends must therefore hold the same array.
                byte[] rgbIV = Keys;
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                // DESCryptoServiceProvider defaults to CBC mode with PKCS7 padding, so the
                // ciphertext is the input rounded up to the next multiple of 8 and always at least
                // one byte longer. For example, 10 bytes of UTF-8 become 16 bytes, and 16 become
                // 24.
                DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the last padded block; without it the final block would
                // never reach mStream and ToArray would return a truncated ciphertext.
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch
            {
                // On any exception the original text comes back unchanged instead of as Base64.
                return encryptString;
            }
        }

        /// <summary>
        /// 字节数组加秘密算法
        /// </summary>
        /// <param name="encryptString">要加密的字节数组</param>
        /// <param name="encryptKey">加密密码</param>
        /// <returns>加密后的字节数组</returns>
        public static byte[] EncryptDES(byte[] encryptBuffer, string encryptKey)
        {
            try
            {
                // The key is made the same way as in the string overload: the first 8 characters
                // as UTF-8, with a shorter key falling into the catch.
                byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
                byte[] rgbIV = Keys;
                byte[] inputByteArray = encryptBuffer;
                DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                byte[] reBuf = mStream.ToArray();
                // The ciphertext length, not the plaintext length, is written as a 4-byte integer
                // in BitConverter's machine byte order ahead of the ciphertext. MessageParser
                // reads it back to know how many bytes to decrypt. For example, a 16-byte status
                // frame pads to 24 bytes of ciphertext, so the result is 28 bytes and begins with
                // 24.
                byte[] headbuf = BitConverter.GetBytes(reBuf.Length);
                //将头部长度信息加到密文前边
                byte[] buffer = new byte[4 + reBuf.Length];
                headbuf.CopyTo(buffer, 0);
                reBuf.CopyTo(buffer, 4);
                return buffer;
            }
            catch
            {
                // On failure the plaintext buffer itself is returned, without the 4-byte length
                // prefix.
                return encryptBuffer;
            }
        }

        /// <summary>
        /// 用于解密字符串的函数
        /// </summary>
        /// <param name="decryptString">要解密的字符串</param>
        /// <param name="decryptKey">密钥</param>
        /// <returns>解密后的字符串</returns>
        public static string DecryptDES(string decryptString, string decryptKey)
        {
            try
            {
                // The key's UTF-8 bytes are used as given, without being cut to 8 characters. The
                // key must encode to exactly 8 bytes, or the decryptor cannot be built and null is
                // returned.
                byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey);
                byte[] rgbIV = Keys;
                // Expects the Base64 text that the string EncryptDES produces. Malformed Base64
                // throws FormatException, which ends in null.
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock checks and strips the PKCS7 padding; a wrong key or damaged
                // ciphertext normally fails that check here and yields null.
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 用于解密字节数组的函数
        /// </summary>
        /// <param name="encryptString">要解密的字节数组</param>
        /// <param name="encryptKey">解密密码</param>
        /// <returns>解密后的字节数组</returns>
        public static byte[] DecryptDES(byte[] decryptBuffer, string decryptKey)
        {
            try
            {
                // Takes bare ciphertext, without the 4-byte prefix that the byte EncryptDES adds;
                // MessageParser cuts the prefix off before calling. The key rule is the same as in
                // the string overload: its UTF-8 bytes must be exactly 8.
                byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey);
                byte[] rgbIV = Keys;
                byte[] inputByteArray = decryptBuffer;
                DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();

                // The result is the plaintext frame with its padding removed, and its length is
                // the BufSize that MessageParser works with from then on.
                return mStream.ToArray();
            }
            catch (Exception)
            { return null; }
        }
        #endregion
        #endregion

        #region 公共成员
        #region 数据成员

        /// <summary>
        /// 聊天消息事件参数类型
        /// </summary>
        public TalkMessageEventArgs TalkMessage;
        /// <summary>
        ///  发送目标
        /// </summary>
        public string SendTo;
        /// <summary>
        /// 发送源
        /// </summary>
        public string SendBy;
        /// <summary>
        /// 二进制数据
        /// </summary>
        public byte[] BinaryBuffer;
        /// <summary>
        /// 解析器标记
        /// </summary>
        private string _ParserFlag;
        /// <summary>
        /// 消息体
        /// </summary>
        private string _Message;
        /// <summary>
        /// 消息的类型
        /// </summary>
        private TalkEnum.MessageType _MessageType;
        /// <summary>
        /// 是否消息体是否结束,需要给客户端发送EndMessage(),如果为TRUE，则发送EndMessage();
        /// 指令和文本消息都需要消息结束标记.
        /// </summary>
        private bool _IsEnd;
        #endregion

        /// <summary>
        /// 生成默认指令帧
        /// </summary>
        /// <param name="ParserFlag"></param>
        /// <param name="Message"></param>
        /// <returns></returns>
        public byte[] Format(string ParserFlag, string Message)
        {
            // Builds a text frame with the "_ET" head: 6 head bytes, a 40-byte parser-flag slot,
            // the body in UTF-16 and a 10-byte "<EOF>" trailer. Length*2 is the exact UTF-16 byte
            // count, because each char takes two bytes, including each half of a surrogate pair.
            // For example, a 12-character message gives 6+40+24+10 = 80 bytes.
            string CommandCode = Message;
            byte[] MsgBuffer = new byte[6 + 40 + CommandCode.Length * 2 + 10];
            System.Text.Encoding.Unicode.GetBytes("_ET").CopyTo(MsgBuffer, 0);
            // ParserFlag is written from offset 6, and the rest of its 40 bytes stays zero for the
            // parser to trim. A flag has to stay within 20 characters to fit the slot.
            System.Text.Encoding.Unicode.GetBytes(ParserFlag).CopyTo(MsgBuffer, 6);
            System.Text.Encoding.Unicode.GetBytes(CommandCode).CopyTo(MsgBuffer, 46);
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(MsgBuffer, 46 + CommandCode.Length * 2);
            return MsgBuffer;
        }
        /// <summary>
        /// 生成带解析标记的帧
        /// </summary>
        /// <param name="ParserFlag"></param>
        /// <param name="Message"></param>
        /// <returns></returns>
        public byte[] Format(string Head, string ParserFlag, string Message)
        {
            // Same layout, but the caller supplies the head, which needs three characters to fill
            // its 6 bytes. An empty ParserFlag drops the 40-byte slot, so the body starts at
            // offset 6. For example, head "RCU", no flag and body "a|b" give 6+6+10 = 22 bytes.
            // MessageParser reads RCU and ADS bodies from offset 6 for this reason.
            string CommandCode = Message;
            byte[] MsgBuffer;
            int index = 0;
            if (ParserFlag == "")
            {
                MsgBuffer = new byte[6 + CommandCode.Length * 2 + 10];
                System.Text.Encoding.Unicode.GetBytes(Head).CopyTo(MsgBuffer, 0);
                index = 6;
            }
            else
            {
                MsgBuffer = new byte[6 + 40 + CommandCode.Length * 2 + 10];
                System.Text.Encoding.Unicode.GetBytes(Head).CopyTo(MsgBuffer, 0);
                System.Text.Encoding.Unicode.GetBytes(ParserFlag).CopyTo(MsgBuffer, 6);
                index = 46;
            }
            // index holds the body start, either 6 or 46, and the trailer follows the body
            // directly.
            System.Text.Encoding.Unicode.GetBytes(CommandCode).CopyTo(MsgBuffer, index);
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(MsgBuffer, index + CommandCode.Length * 2);
            return MsgBuffer;
        }
        #endregion
        /// <summary>
        /// 变量解析码格式化
        /// </summary>
        /// <param name="Key">需要格式化的变量解析码</param>
        /// <returns>经过格式化的变量解析码</returns>
        public string Format(object Cmd)
        {
            // Unboxes Cmd to int, so Cmd must be an int or an enum whose underlying type is int;
            // anything else throws InvalidCastException. "d3" pads to at least three digits: 7
            // becomes "007", 42 becomes "042" and 1234 stays "1234". These strings are the command
            // and flag codes in the markup that CommandParser reads.
            return String.Format("{0:d3}", (int)Cmd);
        }
        /// <summary>
        /// 将解析码从标准格式化转换成int
        /// </summary>
        /// <param name="Key">需解析的解析码</param>
        /// <returns>解析后的解析码</returns>
        public static int UnFormat(string Key)
        {
            // Reverses Format(object), so "007" parses back to 7. Text that is not numeric throws
            // FormatException; GetCommand, by contrast, catches that case.
            return Int32.Parse(Key);
        }

        /// <summary>
        /// 生成默认二进制帧
        /// </summary>
        /// <param name="ParserFlag"></param>
        /// <param name="BinaryBuffer"></param>
        /// <param name="IsEnd"></param>
        /// <param name="MsgType"></param>
        /// <returns></returns>
        public byte[] Format(string ParserFlag, byte[] BinaryBuffer, bool IsEnd, TalkEnum.MessageType MsgType)
        {
            // Builds a binary frame with the same 6/40/body/10 layout, but the body is copied as
            // raw bytes without any encoding. The 10 trailer bytes are always allocated. When
            // IsEnd is false they stay zero, so MessageParser finds no "<EOF>", sets IsEND to
            // false and returns the body with those 10 zero bytes still attached.
            byte[] MsgBuffer = new byte[6 + 40 + BinaryBuffer.Length + 10];
            #region 帧头标记
            // The head comes from MsgType. Types not listed fall back to "_ET", the same head that
            // EasyTalk插件 gets, so frames of both kinds parse back as 文本.
            switch (MsgType)
            {
                case TalkEnum.MessageType.EasyTalk插件:
                    System.Text.Encoding.Unicode.GetBytes("_ET").CopyTo(MsgBuffer, 0);
                    break;
                case TalkEnum.MessageType.指令:
                    System.Text.Encoding.Unicode.GetBytes("_CM").CopyTo(MsgBuffer, 0);
                    break;
                case TalkEnum.MessageType.对象:
                    System.Text.Encoding.Unicode.GetBytes("OBJ").CopyTo(MsgBuffer, 0);
                    break;
                case TalkEnum.MessageType.申请帐号:
                    System.Text.Encoding.Unicode.GetBytes("_RA").CopyTo(MsgBuffer, 0);
                    break;
                case TalkEnum.MessageType.二进制:
                    System.Text.Encoding.Unicode.GetBytes("_BT").CopyTo(MsgBuffer, 0);
                    break;
                default:
                    System.Text.Encoding.Unicode.GetBytes("_ET").CopyTo(MsgBuffer, 0);
                    break;
            }
            System.Text.Encoding.Unicode.GetBytes(ParserFlag).CopyTo(MsgBuffer, 6);
            // The body starts at offset 46, where the default branch of MessageParser begins its
            // slice.
            BinaryBuffer.CopyTo(MsgBuffer, 46);
            if (IsEnd)
            {
                System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(MsgBuffer, 46 + BinaryBuffer.Length);
            }
            #endregion
            return MsgBuffer;
        }

        #region 公开属性
        /// <summary>
        /// 当前消息的解析类型
        /// </summary>
        public string ParserFlag
        {
            get { return _ParserFlag; }
            set { this._ParserFlag = value; }
        }
        /// <summary>
        /// 根据消息类型生成的消息体
        /// </summary>
        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }
        /// <summary>
        /// 当前消息的消息类型
        /// </summary>
        public TalkEnum.MessageType MegType
        {
            get { return _MessageType; }
            set { _MessageType = value; }
        }
        /// <summary>
        /// 判断消息体是否结束
        /// </summary>
        public bool IsEND
        {
            // MessageParser sets this from the trailer before it switches on the head, and
            // ParserTalkMsgBuffer reads it, so inside a parse it describes the current frame.
            get { return _IsEnd; }
            set { _IsEnd = value; }
        }
        #endregion

        /// <summary>
        /// 解析消息体
        /// </summary>
        /// <param name="Buffer">需解析的消息体字节数组</param>
        /// <returns>是否成功</returns>
        public bool MessageParser(byte[] Buffer, bool IsServer)
        {
            // The first 4 bytes are the ciphertext length written by the byte EncryptDES, read in
            // machine byte order. A length of zero means there is nothing to decrypt, and the call
            // reports failure. Buffer has to hold at least these four bytes.
            int BufSize = BitConverter.ToInt32(new byte[] { Buffer[0], Buffer[1], Buffer[2], Buffer[3] }, 0);
            if (BufSize == 0)
                return false;
            // tmp keeps the whole encrypted frame, prefix included. The TLK case hands a copy of
            // it to the server side, still encrypted.
            byte[] tmp = GetBytes(Buffer, 0, BufSize + 4);
            // Only the BufSize bytes after the prefix are decrypted, and any bytes beyond them in
            // Buffer are ignored. If Buffer holds fewer bytes, GetBytes returns null, decryption
            // fails inside its own try, and the method returns false.
            byte[] DecryptBuf = DecryptDES(GetBytes(Buffer, 4, BufSize), "KEY_HERE");
            if (DecryptBuf == null) return false;
            // From here on, BufSize is the plaintext length, and each case computes its body
            // length from it.
            BufSize = DecryptBuf.Length;
            // Clears the text results of any earlier parse. BinaryBuffer and TalkMessage are not
            // cleared here and keep their old values until a case overwrites them.
            this.ParserFlag = ""; this.Message = "";
            // The last 10 bytes are the UTF-16 trailer, and only "<EOF>" sets IsEND. The "<LAT>"
            // written by FormatTalk and the zero trailer of an unfinished binary frame both give
            // false.
            byte[] EndBuf = GetBytes(DecryptBuf, BufSize - 10, 10);
            string EndMessage = System.Text.Encoding.Unicode.GetString(EndBuf);
            if (EndMessage == "<EOF>")
            {
                this.IsEND = true;
            }
            else
            {
                this.IsEND = false;
            }
            string Head;
            // The head is the first 3 UTF-16 characters (6 bytes), and it decides how the rest of
            // the frame is laid out.
            byte[] HeadBuf = { DecryptBuf[0], DecryptBuf[1], DecryptBuf[2], DecryptBuf[3], DecryptBuf[4], DecryptBuf[5] };
            Head = System.Text.Encoding.Unicode.GetString(HeadBuf);
            HeadBuf = null;
            switch (Head)
            {
                #region 已经解析过的消息类型
                // NOP, NWC and PRL are the 16-byte frames from NotParser,
                // ParserNotInWorkingCondition and ParserRejectedLanding. They carry no body, so
                // only MegType is set.
                case "NOP":
                    this.MegType = TalkEnum.MessageType.解析器不存在;
                    return true;

                case "NWC":
                    this.MegType = TalkEnum.MessageType.解析器拒绝解析;
                    return true;

                case "PRL":
                    this.MegType = TalkEnum.MessageType.解析器拒绝登录;
                    return true;
                case "TLK":
                    #region 文本解析 143
                    // A fresh TalkMessageEventArgs receives the chat fields. ParserTalkMsgBuffer
                    // needs TalkMessage created and IsEND already set before it runs. The
                    // true/false result of that call is not used.
                    this.TalkMessage = new TalkMessageEventArgs();
                    this.MegType = TalkEnum.MessageType.聊天;
                    this.TalkMessage.Head = Head;
                    ParserTalkMsgBuffer(DecryptBuf, IsServer);
                    // On the server, MsgBuffer gets a copy of the whole prefixed, encrypted frame
                    // rather than the decrypted body. On the client, ParserTalkMsgBuffer fills
                    // MsgBuffer or Message from the body.
                    if (IsServer)
                        this.TalkMessage.MsgBuffer = (byte[])tmp.Clone();
                    tmp = null; Buffer = null;
                    return true;
                    #endregion
                case "RCU":
                    this.TalkMessage = new TalkMessageEventArgs();
                    // RCU frames have no parser-flag slot, so the body runs from offset 6 to
                    // BufSize-10. It holds the "SendBy|SendTo" text from FormatRequestChannelUDP.
                    // For example, a 22-byte plaintext leaves 22-6-10 = 6 bytes, which is three
                    // characters.
                    this.MegType = TalkEnum.MessageType.申请UDP通道; byte[] rcu = new byte[BufSize - 6 - 10]; rcu = GetBytes(DecryptBuf, 6, rcu.Length);
                    this.Message = System.Text.Encoding.Unicode.GetString(rcu).TrimEnd('\u0000');
                    rcu = null;
                    return true;

                case "ADS":
                    this.TalkMessage = new TalkMessageEventArgs();
                    this.MegType = TalkEnum.MessageType.回复UDP地址;
                    // ADS frames have the same slot-less layout, holding the body from
                    // FormatAnswersUDPaddress.
                    byte[] ads = new byte[BufSize - 6 - 10];
                    ads = GetBytes(DecryptBuf, 6, ads.Length);
                    this.Message = System.Text.Encoding.Unicode.GetString(ads).TrimEnd('\u0000');
                    ads = null;
                    return true;
                #endregion

                #region 客户端向服务器请求的类型
                case "_HE":
                    this.MegType = TalkEnum.MessageType.心跳;
                    // A heartbeat from FormatHeartbeat is 56 bytes, so this body is 56-16 = 40
                    // bytes: the user name padded with zeros to 20 characters, which TrimEnd
                    // removes.
                    byte[] head = new byte[BufSize - 6 - 10];
                    head = GetBytes(DecryptBuf, 6, head.Length);
                    this.Message = System.Text.Encoding.Unicode.GetString(head).TrimEnd('\u0000');
                    head = null;
                    return true;

                case "TRA":
                    this.MegType = TalkEnum.MessageType.转发;
                    // TRA layout from FormatServerTransmittedMessage: the recipient in the 40
                    // bytes at offset 6 goes to Message, and the bytes from 46 up to the trailer
                    // go unchanged to BinaryBuffer. For example, a 100-byte payload makes BufSize
                    // 156, and 156-56 = 100 bytes are copied.
                    byte[] SendTobuf = GetBytes(DecryptBuf, 6, 40);
                    this.Message = System.Text.Encoding.Unicode.GetString(SendTobuf).TrimEnd('\u0000');
                    SendTobuf = null;
                    this.BinaryBuffer = new byte[BufSize - (40 + 6 + 10)];
                    this.BinaryBuffer = GetBytes(DecryptBuf, 6 + 40, BufSize - (40 + 6 + 10));
                    return true;

                case "END":
                    this.MegType = TalkEnum.MessageType.数据传输完成;
                    // END layout from FormatTransmissionDataEND: a 4-byte count at 6, the key in
                    // 40 bytes at 10 and the sender in 40 bytes at 50. They are joined as
                    // "count|key|sender", so count 12, key "k" and sender "u" give "12|k|u".
                    byte[] countBuf = GetBytes(DecryptBuf, 6, 4);
                    int Count = BitConverter.ToInt32(countBuf, 0);
                    this.Message = Count.ToString();
                    countBuf = null;
                    byte[] sn = GetBytes(DecryptBuf, 6 + 4, 40);
                    string key = System.Text.Encoding.Unicode.GetString(sn).TrimEnd('\u0000');
                    this.Message += ("|" + key);
                    sn = null;
                    byte[] sen = GetBytes(DecryptBuf, 6 + 4 + 40, 40);
                    string sendby = System.Text.Encoding.Unicode.GetString(sen).TrimEnd('\u0000');
                    this.Message += ("|" + sendby);
                    sen = null;
                    return true;

                case "RED":
                    this.MegType = TalkEnum.MessageType.重发数据;
                    // RED layout from FormatResendData: the key in 40 bytes at 6 and the resend
                    // list from 46 up to the trailer. Message becomes "key,list", so key "k" with
                    // list "3;5" gives "k,3;5".
                    byte[] keyBuf = GetBytes(DecryptBuf, 6, 40);
                    key = System.Text.Encoding.Unicode.GetString(keyBuf).TrimEnd('\u0000');
                    this.Message = key;
                    keyBuf = null;
                    byte[] NumberBuf = GetBytes(DecryptBuf, 6 + 40, BufSize - (40 + 6 + 10));
                    string Number = System.Text.Encoding.Unicode.GetString(NumberBuf).TrimEnd('\u0000');
                    this.Message += ("," + Number);
                    NumberBuf = null;
                    return true;
                #endregion
                default:
                    #region 客户端到服务器的类型
                    // All other heads share the 6/40/body/10 layout. The 40-byte slot at 6 is
                    // stored as ParserFlag before the head is checked, so an unknown head returns
                    // false with ParserFlag already filled.
                    byte[] parserFlagBuf = GetBytes(DecryptBuf, 6, 40);
                    this.ParserFlag = System.Text.Encoding.Unicode.GetString(parserFlagBuf).TrimEnd('\u0000');
                    parserFlagBuf = null;
                    byte[] MsgBuffer;
                    // With "<EOF>" the 10 trailer bytes are cut off; without it they stay in the
                    // body, as binary frames built with IsEnd false expect. For example, an
                    // 80-byte plaintext gives a 24-byte body when it ends with "<EOF>" and 34
                    // bytes otherwise.
                    if (this.IsEND)
                    {
                        MsgBuffer = new byte[BufSize - 46 - 10];
                        MsgBuffer = GetBytes(DecryptBuf, 46, MsgBuffer.Length);
                    }
                    else
                    {
                        MsgBuffer = new byte[BufSize - 46];
                        MsgBuffer = GetBytes(DecryptBuf, 46, MsgBuffer.Length);
                    }
                    // The inner switch maps each head to a type. Text kinds decode the body as
                    // UTF-16 into Message, while _RA, PUN, _BT and OBJ leave the raw bytes in
                    // BinaryBuffer.
                    switch (Head)
                    {
                        //登录请求
                        case "_LG":
                            this.MegType = TalkEnum.MessageType.登录;
                            this.Message = System.Text.Encoding.Unicode.GetString(MsgBuffer).TrimEnd('\u0000');
                            break;
                        //离线消息请求
                        case "OLM":
                            this.MegType = TalkEnum.MessageType.申请离线消息;
                            this.Message = System.Text.Encoding.Unicode.GetString(MsgBuffer).TrimEnd('\u0000');
                            break;
                        //退出消息
                        case "_QT":
                            this.MegType = TalkEnum.MessageType.用户退出;
                            this.Message = System.Text.Encoding.Unicode.GetString(MsgBuffer).TrimEnd('\u0000');
                            break;
                        //用户帐号申请注册解析
                        case "_RA":
                            this.MegType = TalkEnum.MessageType.申请帐号;
                            // GetBytes already returns a new array built by MemoryStream.ToArray.
                            // Copying it, or assigning it directly as the PUN case does, therefore
                            // gives BinaryBuffer an array that no other field shares.
                            this.BinaryBuffer = new byte[MsgBuffer.Length];
                            MsgBuffer.CopyTo(this.BinaryBuffer, 0);
                            break;
                        //解析器插件式解析
                        case "PUN":
                            this.MegType = TalkEnum.MessageType.EasyTalk插件;
                            this.BinaryBuffer = MsgBuffer;
                            break;
                        //文本类型
                        case "_ET":
                            // Frames from Format(string, string) and from the markup builders land
                            // here, and Message then holds their "<code>...</code>" text for
                            // CommandParser.
                            this.MegType = TalkEnum.MessageType.文本;
                            this.Message = System.Text.Encoding.Unicode.GetString(MsgBuffer).TrimEnd('\u0000');
                            break;
                        //二进制命令
                        case "_BT":
                            this.BinaryBuffer = new byte[MsgBuffer.Length];
                            MsgBuffer.CopyTo(this.BinaryBuffer, 0);
                            this.MegType = TalkEnum.MessageType.二进制;
                            break;
                        //对象类型
                        case "OBJ":
                            this.MegType = TalkEnum.MessageType.对象;
                            this.BinaryBuffer = new byte[MsgBuffer.Length];
                            MsgBuffer.CopyTo(this.BinaryBuffer, 0);
                            break;
                        //指令类型
                        case "_CM":
                            this.MegType = TalkEnum.MessageType.指令;
                            this.Message = System.Text.Encoding.Unicode.GetString(MsgBuffer).TrimEnd('\u0000');
                            break;
                        // An unknown head returns false and leaves MegType as the previous parse
                        // set it.
                        default:
                            return false;
                    }

                    MsgBuffer = null;
                    return true;
                #endregion
            }
        }
        /// <summary>
        /// 从消息中取得字节
        /// </summary>
        /// <param name="Buffer">消息字节数组</param>
        /// <param name="index">从消息字节数组的偏移量</param>
        /// <param name="count">需获取的字节长度</param>
        /// <returns>需在范围内结果</returns>
        public byte[] GetBytes(byte[] Buffer, int index, int count)
        {
            // Copies count bytes starting at index into a new array. A negative count or a range
            // past the end gives null, and a count of 0 gives an empty array. For example, with a
            // 56-byte Buffer and index 46, count 10 returns bytes 46 to 55, while count 11 returns
            // null.
            if (count < 0) return null;
            if (count + index > Buffer.Length) return null;
            MemoryStream ms = new MemoryStream();
            ms.Write(Buffer, index, count);
            return ms.ToArray();
        }
        /// <summary>
        /// 返回不知道解析类型无法解析的消息
        /// </summary>
        /// <returns></returns>
        public byte[] NotParser()
        {
            // A 16-byte frame holding only the head and "<EOF>", with no parser-flag slot. DES
            // pads it to 24 bytes and the prefix adds 4, so 28 bytes go out. MessageParser maps
            // NOP to 解析器不存在 and returns true.
            byte[] CommandCode = new byte[6 + 10];
            System.Text.Encoding.Unicode.GetBytes("NOP").CopyTo(CommandCode, 0);
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(CommandCode, 6);
            return EncryptDES(CommandCode, "KEY_HERE");
        }
        /// <summary>
        /// 返回没有处于工作状态下的解析器消息
        /// </summary>
        /// <returns></returns>
        public byte[] ParserNotInWorkingCondition()
        {
            // The same 16-byte shape with head NWC, which parses back as 解析器拒绝解析.
            byte[] CommandCode = new byte[6 + 10];
            System.Text.Encoding.Unicode.GetBytes("NWC").CopyTo(CommandCode, 0);
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(CommandCode, 6);
            return EncryptDES(CommandCode, "KEY_HERE");
        }
        /// <summary>
        /// 解析器拒绝登录
        /// </summary>
        /// <returns></returns>
        public byte[] ParserRejectedLanding()
        {
            // The same 16-byte shape with head PRL, which parses back as 解析器拒绝登录.
            byte[] CommandCode = new byte[6 + 10];
            System.Text.Encoding.Unicode.GetBytes("PRL").CopyTo(CommandCode, 0);
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(CommandCode, 6);
            return EncryptDES(CommandCode, "KEY_HERE");
        }

        /// <summary>
        /// 登录请求
        /// </summary>
        /// <param name="User">用户名</param>
        /// <param name="Pasword">登录密码</param>
        /// <param name="localAddress">使用的IP地址</param>
        /// <returns></returns>
        public byte[] Login(string User, string Pasword, string localAddress)
        {
            // User, password and address are joined with "|" into one "_LG" body. MessageParser
            // returns the joined string unsplit in Message, typed 登录. For example, "u", "p" and
            // "x" give "u|p|x", a 66-byte frame that pads to 72 bytes and goes out as 76.
            string CommandCode = User + "|" + Pasword + "|" + localAddress;
            byte[] MsgBuffer = new byte[6 + 40 + CommandCode.Length * 2 + 10];
            System.Text.Encoding.Unicode.GetBytes("_LG").CopyTo(MsgBuffer, 0);
            // "BasisParser" is 11 characters, or 22 bytes, so 18 zero bytes follow it in the
            // 40-byte flag slot.
            System.Text.Encoding.Unicode.GetBytes("BasisParser").CopyTo(MsgBuffer, 6);
            System.Text.Encoding.Unicode.GetBytes(CommandCode).CopyTo(MsgBuffer, 46);
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(MsgBuffer, 46 + CommandCode.Length * 2);
            return EncryptDES(MsgBuffer, "KEY_HERE");
        }
        /// <summary>
        /// 获取离线消息
        /// </summary>
        /// <param name="User"></param>
        /// <param name="Pasword"></param>
        /// <returns></returns>
        public byte[] GetOfflineMessage(string User, string Pasword)
        {
            // Same shape as Login, with head OLM and body "user|password"; it is parsed as 申请离线消息.
            string CommandCode = User + "|" + Pasword;
            byte[] MsgBuffer = new byte[6 + 40 + CommandCode.Length * 2 + 10];
            System.Text.Encoding.Unicode.GetBytes("OLM").CopyTo(MsgBuffer, 0);
            System.Text.Encoding.Unicode.GetBytes("BasisParser").CopyTo(MsgBuffer, 6);
            System.Text.Encoding.Unicode.GetBytes(CommandCode).CopyTo(MsgBuffer, 46);
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(MsgBuffer, 46 + CommandCode.Length * 2);
            return EncryptDES(MsgBuffer, "KEY_HERE");
        }
        /// <summary>
        /// 生成通知用户上线解析
        /// </summary>
        /// <param name="FriendName">用户名</param>
        /// <param name="IPaddress">IP地址(标准的字符串形式)</param>
        /// <param name="UDPport">UDP通道端口号</param>
        /// <returns>生成上线消息解析</returns>
        public byte[] RadioUserLogin(string FriendName, string IPaddress, string UDPport)
        {
            // Builds markup of one command tag around three flag pairs, each code made at least
            // three digits by Format(object). The text takes the form
            // "<c>[n]name[/n][i]ip[/i][p]port[/p]</c>", where c, n, i and p are the codes.
            // CommandParser turns it back into one Command with three Flags keyed by their codes.
            string Message = "<" + Format(TalkEnum.Command.用户已经上线) + ">";
            {
                Message += "[" + Format(TalkEnum.VariableFlag.用户名) + "]";
                Message += (FriendName + "[/" + Format(TalkEnum.VariableFlag.用户名) + "]");

                Message += "[" + Format(TalkEnum.VariableFlag.IP地址) + "]";
                Message += (IPaddress + "[/" + Format(TalkEnum.VariableFlag.IP地址) + "]");

                Message += ("[" + Format(TalkEnum.VariableFlag.UDP端口) + "]" + UDPport + "[/" + Format(TalkEnum.VariableFlag.UDP端口) + "]");

            }
            Message += "</" + Format(TalkEnum.Command.用户已经上线) + ">";

            // Format wraps the text in an "_ET" frame, so MessageParser yields the type 文本 with
            // this markup in Message.
            byte[] MsgBuffer = Format("BasisParser", Message);
            return EncryptDES(MsgBuffer, "KEY_HERE");
        }
        /// <summary>
        /// 生成通知好友自己已经下线指令
        /// </summary>
        /// <param name="FriendsName">需要通知的好友用户名</param>
        /// <returns>需要发送给好友的通知自己消息下线信息</returns>
        public byte[] RadioOutOline(string FriendName)
        {
            // The same markup with only a user-name flag, under the 用户已经退出 command.
            string Message = "<" + Format(TalkEnum.Command.用户已经退出) + ">";
            {
                Message += "[" + Format(TalkEnum.VariableFlag.用户名) + "]";
                Message += (FriendName + "[/" + Format(TalkEnum.VariableFlag.用户名) + "]");
            }
            Message += "</" + Format(TalkEnum.Command.用户已经退出) + ">";
            byte[] MsgBuffer = Format("BasisParser", Message);
            return EncryptDES(MsgBuffer, "KEY_HERE");
        }
        /// <summary>
        /// 登录回复消息
        /// </summary>
        /// <param name="LoginMessage">登录验证结果</param>
        /// <returns></returns>
        public byte[] LoginReply(TalkEnum.LoginAuthentication LoginMessage)
        {
            // The verification result is itself the command code, with an empty body; for example,
            // a value of 7 gives "<007></007>".
            string Message = "<" + Format(LoginMessage) + ">";
            Message += ("</" + Format(LoginMessage) + ">");
            return EncryptDES(Format("BasisParser", Message), "KEY_HERE");
        }
        /// <summary>
        /// 发送用户退出信息
        /// </summary>
        /// <param name="UserName">需要说提供的用户名</param>
        /// <returns></returns>
        public byte[] UserExit(string UserName)
        {
            // The body is the bare user name under head "_QT", which parses back as 用户退出.
            byte[] MsgBuffer = new byte[6 + 40 + UserName.Length * 2 + 10];
            System.Text.Encoding.Unicode.GetBytes("_QT").CopyTo(MsgBuffer, 0);
            System.Text.Encoding.Unicode.GetBytes("BasisParser").CopyTo(MsgBuffer, 6);
            System.Text.Encoding.Unicode.GetBytes(UserName).CopyTo(MsgBuffer, 46);
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(MsgBuffer, 46 + UserName.Length * 2);
            return EncryptDES(MsgBuffer, "KEY_HERE");
        }
        /// <summary>
        /// 注册用户帐号
        /// </summary>
        /// <param name="user">需生成注册帐号的用户</param>
        /// <returns></returns>
        public byte[] RegisterAccount(User user)
        {
            // The serialized user goes into a binary frame. The type 申请帐号 selects head "_RA", and
            // MessageParser copies that body into BinaryBuffer.
            byte[] MsgBuffer = user.Serialization();
            MsgBuffer = Format("BasisParser", MsgBuffer, true, TalkEnum.MessageType.申请帐号);
            return EncryptDES(MsgBuffer, "KEY_HERE");

        }
        /// <summary>
        /// 生成用户注册帐号消息
        /// </summary>
        /// <param name="info">需要回复的用户注册帐号审核信息</param>
        /// <returns></returns>
        public byte[] RegisterAccountReply(TalkEnum.LoginAuthentication info)
        {
            byte[] MsgBuffer;
            // Any result other than 注册成功 is sent as 注册失败, so only these two codes can go out. The
            // code travels as UTF-16 text in a "_CM" frame and parses back into Message as 指令.
            switch (info)
            {
                case TalkEnum.LoginAuthentication.注册成功:
                    MsgBuffer = System.Text.Encoding.Unicode.GetBytes(Format(info));
                    break;
                default:
                    MsgBuffer = System.Text.Encoding.Unicode.GetBytes(Format(TalkEnum.LoginAuthentication.注册失败));
                    break;
            }
            MsgBuffer = Format("BasisParser", MsgBuffer, true, TalkEnum.MessageType.指令);
            return EncryptDES(MsgBuffer, "KEY_HERE");
        }
        /// <summary>
        /// 用户列表请求
        /// </summary>
        /// <returns></returns>
        public byte[] ApplyUserList()
        {
            // The body is the command code in UTF-16. For a three-digit code that is 6 bytes,
            // which gives a 62-byte "_CM" frame, 64 bytes after padding and 68 bytes sent.
            byte[] MsgBuffer = System.Text.Encoding.Unicode.GetBytes(Format(TalkEnum.Command.申请用户列表));
            return EncryptDES(Format("BasisParser", MsgBuffer, true, TalkEnum.MessageType.指令), "KEY_HERE");
        }
        /// <summary>
        /// 消息请求
        /// </summary>
        /// <returns></returns>
        public byte[] ApplyWorks()
        {
            // The same "_CM" command frame, carrying the 申请工作空间 code.
            byte[] MsgBuffer = System.Text.Encoding.Unicode.GetBytes(Format(TalkEnum.Command.申请工作空间));
            return EncryptDES(Format("BasisParser", MsgBuffer, true, TalkEnum.MessageType.指令), "KEY_HERE");
        }
        /// <summary>
        /// 申请组消息
        /// </summary>
        /// <returns></returns>
        public byte[] ApplyGroupList()
        {
            // The same "_CM" command frame, carrying the 申请组列表 code.
            byte[] MsgBuffer = System.Text.Encoding.Unicode.GetBytes(Format(TalkEnum.Command.申请组列表));
            return EncryptDES(Format("BasisParser", MsgBuffer, true, TalkEnum.MessageType.指令), "KEY_HERE");
        }
        /// <summary>
        /// 操作失败消息回复
        /// </summary>
        /// <returns></returns>
        public byte[] FailMessage()
        {
            // The same "_CM" command frame, carrying the 失败 code.
            byte[] MsgBuffer = System.Text.Encoding.Unicode.GetBytes(Format(TalkEnum.Command.失败));
            return EncryptDES(Format("BasisParser", MsgBuffer, true, TalkEnum.MessageType.指令), "KEY_HERE");
        }
        /// <summary>
        /// 生成发送用户列表消息 M 压缩
        /// </summary>
        /// <param name="Users"></param>
        /// <returns></returns>
        public byte[] UserList(Users Users)
        {
            // A null list gives null rather than a frame.
            if (Users == null) return null;
            byte[] MsgBuffer = Users.Serialization();
            // The uncompressed length is taken before compressing and is placed ahead of the
            // Deflate data, since Decompress needs the exact output size. For example, a 1000-byte
            // serialization is sent as 1000 in 4 bytes followed by its compressed bytes, all
            // inside an OBJ frame.
            byte[] LenBuf = BitConverter.GetBytes(MsgBuffer.Length);
            MsgBuffer = Compress(MsgBuffer);
            byte[] buffer = new byte[4 + MsgBuffer.Length];
            LenBuf.CopyTo(buffer, 0);
            MsgBuffer.CopyTo(buffer, 4);
            byte[] bufBackSend = Format("BasisParser", buffer, true, TalkEnum.MessageType.对象);
            return EncryptDES(bufBackSend, "KEY_HERE");
        }
        /// <summary>
        /// 向客户端生成发送组列表信息
        /// </summary>
        /// <param name="Groups">需发送用户的组对象</param>
        /// <returns></returns>
        public byte[] GroupList(Groups Groups)
        {
            if (Groups == null) return null;
            // Unlike UserList, the group list is sent uncompressed and without a length prefix, in
            // an OBJ frame; null gives null.
            byte[] MsgBuffer = Groups.Serialization();
            byte[] bufBackSend = Format("BasisParser", MsgBuffer, true, TalkEnum.MessageType.对象);
            return EncryptDES(bufBackSend, "KEY_HERE");
        }
        /// <summary>
        /// 生成发送给客户端工作空间对象
        /// </summary>
        /// <param name="Works">需发送用户的工作空间对象</param>
        /// <returns></returns>
        public byte[] Works(Works works)
        {
            if (works == null) return null;
            // The work space object is serialized and sent uncompressed in an OBJ frame; null
            // gives null.
            byte[] buffer = works.Serialization();
            return EncryptDES(Format("BasisParser", buffer, true, TalkEnum.MessageType.对象), "KEY_HERE");
        }
        #region 聊天消息解析
        /// <summary>
        /// 格式化聊天信息
        /// </summary>
        /// <param name="SendTo">消息的接收者</param>
        /// <param name="SendBy">消息的发送者</param>
        /// <param name="Key">消息的校验码</param>
        /// <param name="message">消息体</param>
        /// <param name="CompressSize">解压缩的大小</param>
        /// <param name="Index">是否继续标记,小于0表示可行,大于0表示后面还有消息块</param>
        /// <param name="IsEND">是否消息的最后一块</param>
        /// <returns></returns>
        public byte[] FormatTalk(string SendTo, string SendBy, string Key, byte[] message, int CompressSize, int Index, bool IsEND)
        {
            // Fixed chat layout: head at 0, recipient at 6, sender at 46 and key at 86 (40 bytes
            // each), uncompressed size at 126, Index at 130, body at 134, then a 10-byte trailer.
            // For example, a 100-byte body gives 6+120+8+100+10 = 244 bytes before encryption. A
            // null message gives null.
            if (message == null) return null;
            byte[] TalkMsgBuf = new byte[6 + 40 + 40 + 40 + 4 + 4 +
                message.Length + 10];
            System.Text.Encoding.Unicode.GetBytes("TLK").CopyTo(TalkMsgBuf, 0);//指令头
            // Recipient, sender and key are each cut to 20 characters so they fit their 40-byte
            // slots. Shorter values leave zero padding, which ParserTalkMsgBuffer trims.
            System.Text.Encoding.Unicode.GetBytes(SendTo, 0, Math.Min(SendTo.Length, 20), TalkMsgBuf, 6);//消息发送目标
            System.Text.Encoding.Unicode.GetBytes(SendBy, 0, Math.Min(SendBy.Length, 20), TalkMsgBuf, 6 + 40);//消息发送源
            System.Text.Encoding.Unicode.GetBytes(Key, 0, Math.Min(Key.Length, 20), TalkMsgBuf, 6 + 40 + 40);//发送的校验码
            // The receiver passes this value to Decompress as the exact output size.
            System.BitConverter.GetBytes(CompressSize).CopyTo(TalkMsgBuf, 6 + 40 * 3);
            //原始消息压缩前的大小，用于解压缩
            System.BitConverter.GetBytes(Index).CopyTo(TalkMsgBuf, 6 + 40 * 3 + 4);
            //需要继续的标志,小于0表示该消息不需要继续,大于0表示需要继续
            message.CopyTo(TalkMsgBuf, 6 + 40 * 3 + 4 + 4);
            //消息体
            if (IsEND)
            {
                // On parse only "<EOF>" sets IsEND, and "<LAT>" reads as not ended.
                System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(TalkMsgBuf, 6 + 40 * 3 + 4 + 4 + message.Length);
                //消息类型标记,<EOF>表示结束
            }
            else
            {
                System.Text.Encoding.Unicode.GetBytes("<LAT>").CopyTo(TalkMsgBuf, 6 + 40 * 3 + 4 + 4 + message.Length);
                //消息类型标记,<LAT>表示继续
            }
            // Encrypted with the fixed key and prefixed with its ciphertext length, like every
            // other frame built here.
            return EncryptDES(TalkMsgBuf, "KEY_HERE");
        }
        /// <summary>
        /// 解析消息体
        /// </summary>
        /// <param name="MsgBuf">消息体</param>
        /// <param name="IsServer">是否为服务器端消息体</param>
        /// <returns></returns>
        public bool ParserTalkMsgBuffer(byte[] MsgBuf, bool IsServer)
        {
            // Reads FormatTalk's fixed fields back by offset into TalkMessage, which MessageParser
            // must have created first. The padding zeros are trimmed from the names and the key.
            byte[] SendToBuf = GetBytes(MsgBuf, 6, 40);
            this.TalkMessage.SendTo = System.Text.Encoding.Unicode.GetString(SendToBuf).TrimEnd('\u0000');
            SendToBuf = null;
            SendToBuf = GetBytes(MsgBuf, 6 + 40, 40);
            this.TalkMessage.SendBy = System.Text.Encoding.Unicode.GetString(SendToBuf).TrimEnd('\u0000');
            SendToBuf = null;
            SendToBuf = GetBytes(MsgBuf, 6 + 40 + 40, 40);
            this.TalkMessage.key = System.Text.Encoding.Unicode.GetString(SendToBuf).TrimEnd('\u0000');
            SendToBuf = null;
            SendToBuf = GetBytes(MsgBuf, 6 + 40 * 3, 4);
            // BufferSize is the uncompressed size that FormatTalk stored, and Decompress needs it
            // below.
            int BufSize = BitConverter.ToInt32(SendToBuf, 0);
            this.TalkMessage.BufferSize = BufSize;
            SendToBuf = null;
            SendToBuf = GetBytes(MsgBuf, 6 + 40 * 3 + 4, 4);
            int Index = BitConverter.ToInt32(SendToBuf, 0);
            this.TalkMessage.Index = Index;
            SendToBuf = null;
            // On the server only the header fields are read; the body stays in the encrypted frame
            // that MessageParser placed in MsgBuffer.
            if (!IsServer)
            {
                // The body runs from offset 134 up to 10 bytes before the end. For example, a
                // 244-byte frame gives 244-134-10 = 100 bytes.
                SendToBuf = GetBytes(MsgBuf, 6 + 40 * 3 + 8,
                    MsgBuf.Length - (6 + 40 * 3 + 8) - 10);
                // IsEND here is this instance's property, set by MessageParser from the trailer
                // before this method is called.
                if (IsEND)
                {
                    this.TalkMessage.IsEnd = IsEND;
                    // A positive Index keeps the body raw in MsgBuffer. Zero or less means the
                    // body is decompressed to BufferSize and decoded as UTF-16 into Message. The
                    // trim drops the zeros that Decompress leaves when the data is shorter than
                    // BufferSize. If Decompress returns null, Message is not set.
                    if (this.TalkMessage.Index > 0)
                    {
                        this.TalkMessage.MsgBuffer = SendToBuf;
                    }
                    else
                    {
                        SendToBuf = Decompress(SendToBuf, BufSize);
                        if (SendToBuf != null)
                            this.TalkMessage.Message = System.Text.Encoding.Unicode.GetString(SendToBuf).TrimEnd('\u0000');
                    }
                }
                else
                {
                    // Blocks without "<EOF>" keep their raw body in MsgBuffer whatever Index says.
                    this.TalkMessage.MsgBuffer = SendToBuf;
                }
                SendToBuf = null;
            }
            // Returns true whatever path was taken; failures show only as fields left unset.
            return true;
        }
        #endregion

        #region 生成UDP通道解析
        /// <summary>
        /// 发起申请UDP通道解析
        /// </summary>
        /// <param name="UDPmsg">UDPmessage结构</param>
        /// <returns></returns>
        public byte[] FormatRequestChannelUDP(UDPmessage UDPmsg)
        {
            // The body is "SendBy|SendTo" under head RCU, with no parser-flag slot. MessageParser
            // returns it in Message as 申请UDP通道.
            string Message = "";
            Message += (UDPmsg.SendBy + "|");
            Message += UDPmsg.SendTo;
            return EncryptDES(Format("RCU", "", Message), "KEY_HERE");
        }
        /// <summary>
        /// 回应UDP地址解析
        /// </summary>
        /// <param name="UDPmsg">UDPmessage结构</param>
        /// <returns></returns>
        public byte[] FormatAnswersUDPaddress(UDPmessage UDPmsg, bool IsToServer)
        {
            string Message = "";
            // Toward the server the same sender and recipient pair is sent; otherwise
            // UDPmsg.message goes out as it is. The head is ADS, which parses as 回复UDP地址.
            if (IsToServer)
            {
                Message += (UDPmsg.SendBy + "|");
                Message += UDPmsg.SendTo;
            }
            else
            { Message = UDPmsg.message; }
            return EncryptDES(Format("ADS", "", Message), "KEY_HERE");
        }
        /// <summary>
        /// 格式化心跳消息
        /// </summary>
        /// <param name="UserName">需要发送心跳消息的用户</param>
        /// <returns></returns>
        public byte[] FormatHeartbeat(string UserName)
        {
            // 56 bytes: the head, the user name in 40 bytes (cut to 20 characters) and the trailer
            // at 46, which is the layout the _HE case reads.
            byte[] HeartbeatBuf = new byte[6 + 40 + 10];
            System.Text.Encoding.Unicode.GetBytes("_HE").CopyTo(HeartbeatBuf, 0);
            System.Text.Encoding.Unicode.GetBytes(UserName, 0, Math.Min(UserName.Length, 20), HeartbeatBuf, 6);
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(HeartbeatBuf, 6 + 40);
            return EncryptDES(HeartbeatBuf, "KEY_HERE");
        }

        /// <summary>
        /// 格式化获取数据结束帧
        /// </summary>
        /// <param name="SendBy">消息发送者</param>
        /// <param name="Key">消息的校验码</param>
        /// <param name="Count">消息总大小</param>
        /// <returns></returns>
        public byte[] FormatTransmissionDataEND(string SendBy, string Key, int Count)
        {
            // 100 bytes: the head, the count at 6, the key at 10, the sender at 50 and the trailer
            // at 90, which is the layout the END case reads. Key and sender are cut to 20
            // characters.
            byte[] EndBuf = new byte[6 + 40 * 2 + 4 + 10];
            System.Text.Encoding.Unicode.GetBytes("END").CopyTo(EndBuf, 0);
            System.BitConverter.GetBytes(Count).CopyTo(EndBuf, 6);
            System.Text.Encoding.Unicode.GetBytes(Key, 0, Math.Min(Key.Length, 20), EndBuf, 6 + 4);
            System.Text.Encoding.Unicode.GetBytes(SendBy, 0, Math.Min(SendBy.Length, 20), EndBuf, 6 + 40 + 4);
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(EndBuf, 6 + 40 * 2 + 4);
            return EncryptDES(EndBuf, "KEY_HERE");
        }
        /// <summary>
        /// 格式化重发包
        /// </summary>
        /// <param name="Key">校验码</param>
        /// <param name="Message">重发列表</param>
        /// <returns></returns>
        public byte[] FormatResendData(string Key, string Message)
        {
            // The key is written at 6 without being cut, so it must stay within 20 characters to
            // keep the list at 46 intact. The list follows in UTF-16 up to the trailer.
            byte[] bufResend = new byte[6 + 40 + Message.Length * 2 + 10];
            System.Text.Encoding.Unicode.GetBytes("RED").CopyTo(bufResend, 0);
            System.Text.Encoding.Unicode.GetBytes(Key).CopyTo(bufResend, 6);
            System.Text.Encoding.Unicode.GetBytes(Message).CopyTo(bufResend, 6 + 40);
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(bufResend, 6 + 40 + Message.Length * 2);
            return EncryptDES(bufResend, "KEY_HERE");
        }

        /// <summary>
        /// 服务器转发消息
        /// </summary>
        /// <param name="SendTo">接收者</param>
        /// <param name="Msg">消息体</param>
        /// <returns></returns>
        public byte[] FormatServerTransmittedMessage(string SendTo, byte[] Msg)
        {
            // The recipient goes at 6, not cut, so it must stay within 20 characters; the payload
            // goes raw at 46. The TRA case splits them back into Message and BinaryBuffer.
            byte[] SendAppointBuf = new byte[6 + 40 + Msg.Length + 10];
            System.Text.Encoding.Unicode.GetBytes("TRA").CopyTo(SendAppointBuf, 0);
            System.Text.Encoding.Unicode.GetBytes(SendTo).CopyTo(SendAppointBuf, 6);
            Msg.CopyTo(SendAppointBuf, 6 + 40);
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(SendAppointBuf, 6 + 40 + Msg.Length);
            return EncryptDES(SendAppointBuf, "KEY_HERE");
        }
        #endregion

        #region 解析插件解析
        /// <summary>
        /// 格式化插件消息
        /// </summary>
        /// <param name="Flag">插件标志</param>
        /// <param name="message">插件消息体</param>
        /// <returns></returns>
        public byte[] FormatPluginMessage(string Flag, byte[] message)
        {
            // Flag sits in the parser-flag slot, so a PUN frame comes back with ParserFlag set to
            // Flag, the raw message in BinaryBuffer and the type EasyTalk插件.
            byte[] bufPlugin = new byte[6 + 40 + message.Length + 10];
            System.Text.Encoding.Unicode.GetBytes("PUN").CopyTo(bufPlugin, 0);
            System.Text.Encoding.Unicode.GetBytes(Flag).CopyTo(bufPlugin, 6);
            message.CopyTo(bufPlugin, 6 + 40);
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(bufPlugin, 6 + 40 + message.Length);
            return EncryptDES(bufPlugin, "KEY_HERE");
        }
        /// <summary>
        /// 格式化请求用户信息
        /// </summary>
        /// <param name="UserName">用户名</param>
        /// <returns></returns>
        public byte[] GetUserInfo(string UserName)
        {
            // The user name is wrapped in a flag whose code is the EasyTalk插件 message type, inside
            // the 查询用户信息 command. Format(object) takes any int-based enum, so MessageType values
            // also work as flag codes.
            string Message = "<" + Format(TalkEnum.Command.查询用户信息) + ">";
            Message += "[" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
            Message += UserName;
            Message += "[/" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
            Message += ("</" + Format(TalkEnum.Command.查询用户信息) + ">");
            return EncryptDES(Format("BasisParser", Message), "KEY_HERE"); ;
        }
        /// <summary>
        /// 发送用户信息
        /// </summary>
        /// <param name="user">用户对象</param>
        public byte[] UserInfo(User user)
        {
            int index = 0;
            int TLen = 0;
            // The frame mixes UTF-16 markup with raw serialized bytes, so it is built by hand
            // instead of through Format(string, string). TLen is the byte length of the four
            // markup strings.
            string StartFlag = "<" + Format(TalkEnum.Command.回复用户信息) + ">";
            string EndFlag = "</" + Format(TalkEnum.Command.回复用户信息) + ">";
            string tagStartFlag = "[" + Format(TalkEnum.MessageType.对象) + "]";
            string tagEndFlag = "[/" + Format(TalkEnum.MessageType.对象) + "]";
            byte[] bufBack = user.Serialization();
            TLen = (StartFlag.Length + EndFlag.Length + tagStartFlag.Length + tagEndFlag.Length) * 2;
            // With three-digit codes, StartFlag and tagStartFlag have 5 characters and EndFlag and
            // tagEndFlag have 6, so TLen is 22*2 = 44. A 300-byte serialization then gives
            // 6+40+44+300+10 = 400 bytes.
            byte[] TX_data = new byte[6 + 40 + TLen + bufBack.Length + 10];
            System.Text.Encoding.Unicode.GetBytes("_ET").CopyTo(TX_data, 0);
            index = 6;
            System.Text.Encoding.Unicode.GetBytes("BasisParser").CopyTo(TX_data, index);
            // index moves past each piece so the next piece starts right after it; the last step
            // leaves index exactly where the trailer begins.
            index = 46;
            System.Text.Encoding.Unicode.GetBytes(StartFlag).CopyTo(TX_data, index);
            index += StartFlag.Length * 2;
            System.Text.Encoding.Unicode.GetBytes(tagStartFlag).CopyTo(TX_data, index);
            index += tagStartFlag.Length * 2;
            // The serialized bytes are copied raw between the object tags. Because the head is
            // "_ET", MessageParser decodes the whole body as UTF-16 text, these bytes included.
            bufBack.CopyTo(TX_data, index);
            index += bufBack.Length;
            System.Text.Encoding.Unicode.GetBytes(tagEndFlag).CopyTo(TX_data, index);
            index += tagEndFlag.Length * 2;
            System.Text.Encoding.Unicode.GetBytes(EndFlag).CopyTo(TX_data, index);
            index += EndFlag.Length * 2;
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(TX_data, index);
            return EncryptDES(TX_data, "KEY_HERE");
        }
        /// <summary>
        /// 生成修改用户信息解析
        /// </summary>
        /// <param name="user">用户对象</param>
        /// <returns></returns>
        public byte[] ModifyUserInfo(User user)
        {
            int index = 0;
            int TLen = 0;
            // The same hand-built layout as UserInfo, under the 修改用户信息 command.
            string StartFlag = "<" + Format(TalkEnum.Command.修改用户信息) + ">";
            string EndFlag = "</" + Format(TalkEnum.Command.修改用户信息) + ">";
            string tagStartFlag = "[" + Format(TalkEnum.MessageType.对象) + "]";
            string tagEndFlag = "[/" + Format(TalkEnum.MessageType.对象) + "]";
            byte[] bufBack = user.Serialization();
            TLen = (StartFlag.Length + EndFlag.Length + tagStartFlag.Length + tagEndFlag.Length) * 2;
            byte[] TX_data = new byte[6 + 40 + TLen + bufBack.Length + 10];
            System.Text.Encoding.Unicode.GetBytes("_ET").CopyTo(TX_data, 0);
            index = 6;
            System.Text.Encoding.Unicode.GetBytes("BasisParser").CopyTo(TX_data, index);
            index = 46;
            System.Text.Encoding.Unicode.GetBytes(StartFlag).CopyTo(TX_data, index);
            index += StartFlag.Length * 2;
            System.Text.Encoding.Unicode.GetBytes(tagStartFlag).CopyTo(TX_data, index);
            index += tagStartFlag.Length * 2;
            bufBack.CopyTo(TX_data, index);
            index += bufBack.Length;
            System.Text.Encoding.Unicode.GetBytes(tagEndFlag).CopyTo(TX_data, index);
            index += tagEndFlag.Length * 2;
            System.Text.Encoding.Unicode.GetBytes(EndFlag).CopyTo(TX_data, index);
            index += EndFlag.Length * 2;
            System.Text.Encoding.Unicode.GetBytes("<EOF>").CopyTo(TX_data, index);
            return EncryptDES(TX_data, "KEY_HERE");
        }
        /// <summary>
        /// 生成用户信息修改回复解析
        /// </summary>
        /// <param name="txtMessage">回复消息</param>
        /// <param name="IsFailure">是否修改信息失败</param>
        public byte[] ModifyUserInfoReply(string txtMessage, bool IsFailure)
        {
            string Message;
            // A failure reply carries txtMessage inside a flag, while a success reply is an empty
            // command tag.
            if (IsFailure)
            {
                Message = "<" + Format(TalkEnum.Command.修改用户信息失败) + ">";
                Message += "[" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
                Message += txtMessage;
                Message += "[/" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
                Message += ("</" + Format(TalkEnum.Command.修改用户信息失败) + ">");
                return EncryptDES(Format("BasisParser", Message), "KEY_HERE"); ;
            }
            else
            {
                Message = "<" + Format(TalkEnum.Command.修改用户信息成功) + ">";
                Message += ("</" + Format(TalkEnum.Command.修改用户信息成功) + ">");
                return EncryptDES(Format("BasisParser", Message), "KEY_HERE"); ;
            }
        }
        /// <summary>
        /// 生成文件传输解析
        /// </summary>
        /// <returns></returns>
        public byte[] FileDeliveryApply(string UserName)
        {
            // The user name is wrapped in a flag under the 申请文件传输 command.
            string Message = "<" + Format(TalkEnum.Command.申请文件传输) + ">";
            Message += "[" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
            Message += UserName;
            Message += "[/" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
            Message += ("</" + Format(TalkEnum.Command.申请文件传输) + ">");
            return EncryptDES(Format("BasisParser", Message), "KEY_HERE"); ;
        }
        /// <summary>
        /// 生成回复文件传输信息解析
        /// </summary>
        /// <returns></returns>
        public byte[] FileDeliveryReply(string IP, string Host)
        {
            // IP and Host are joined by "|" into a single flag value.
            string Message = "<" + Format(TalkEnum.Command.回复文件传输信息) + ">";
            Message += "[" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
            Message += IP + "|" + Host;
            Message += "[/" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
            Message += ("</" + Format(TalkEnum.Command.回复文件传输信息) + ">");
            return EncryptDES(Format("BasisParser", Message), "KEY_HERE"); ;
        }
        /// <summary>
        /// 生成申请UDP连接解析
        /// </summary>
        /// <returns></returns>
        public byte[] UDPApply(string UserName)
        {
            // The user name is wrapped in a flag under the 申请UDP连接 command.
            string Message = "<" + Format(TalkEnum.Command.申请UDP连接) + ">";
            Message += "[" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
            Message += UserName;
            Message += "[/" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
            Message += ("</" + Format(TalkEnum.Command.申请UDP连接) + ">");
            return EncryptDES(Format("BasisParser", Message), "KEY_HERE"); ;
        }
        /// <summary>
        /// 生成回复UDP连接信息解析
        /// </summary>
        /// <returns></returns>
        public byte[] UDPinfoReply(string IP, string Host)
        {
            // IP and Host are joined by "|" into a single flag, as in FileDeliveryReply.
            string Message = "<" + Format(TalkEnum.Command.回复UDP连接信息) + ">";
            Message += "[" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
            Message += IP + "|" + Host;
            Message += "[/" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
            Message += ("</" + Format(TalkEnum.Command.回复UDP连接信息) + ">");
            return EncryptDES(Format("BasisParser", Message), "KEY_HERE"); ;
        }
        /// <summary>
        /// 生成申请服务器时间解析
        /// </summary>
        /// <returns></returns>
        public byte[] TimeSynchronizationApply()
        {
            // An empty command tag; the code alone carries the request.
            string Message = "<" + Format(TalkEnum.Command.申请时间同步) + ">";
            Message += ("</" + Format(TalkEnum.Command.申请时间同步) + ">");
            return EncryptDES(Format("BasisParser", Message), "KEY_HERE"); ;
        }
        /// <summary>
        /// 生成回复服务器时间解析
        /// </summary>
        /// <param name="Time">服务器时间</param>
        /// <returns></returns>
        public byte[] TimeSynchronizationReply(string Time)
        {
            // The time string travels as given inside one flag.
            string Message = "<" + Format(TalkEnum.Command.回复时间同步) + ">";
            Message += "[" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
            Message += Time;
            Message += "[/" + Format(TalkEnum.MessageType.EasyTalk插件) + "]";
            Message += ("</" + Format(TalkEnum.Command.回复时间同步) + ">");
            return EncryptDES(Format("BasisParser", Message), "KEY_HERE"); ;
        }
        /// <summary>
        /// 心跳指令
        /// </summary>
        /// <returns></returns>
        public byte[] Heartbeat()
        {
            // Unlike FormatHeartbeat's "_HE" frame, this heartbeat is a 心跳 command inside an "_ET"
            // text frame, and it parses as 文本.
            string Message = "<" + Format(TalkEnum.Command.心跳) + ">";
            Message += ("</" + Format(TalkEnum.Command.心跳) + ">");
            return EncryptDES(Format("BasisParser", Message), "KEY_HERE"); ;
        }
        #endregion
        /// <summary>
        /// 从格式化的字符串构造枚举命令
        /// </summary>
        /// <param name="CommandCode"></param>
        /// <returns></returns>
        public TalkEnum.Command GetCommand(string CommandCode)
        {
            try
            {
                // A failed int.Parse returns 无效. A number that names no enum member still casts
                // without error, so the result can be a Command value that is not defined.
                int Code = int.Parse(CommandCode);
                TalkEnum.Command command = (TalkEnum.Command)Code;
                return command;
            }
            catch
            {
                return TalkEnum.Command.无效;
            }
        }

        #region 命令和标志解析

        #region 指令先关类
        /// <summary>
        /// 封装一个EasySocket命令的格式[<001>内容</001>]
        /// </summary>
        public class Command
        {
            /// <summary>
            /// 命令的字符串表达格式,用于生成解析
            /// </summary>
            public string strCommand;
            /// <summary>
            /// 将命令的字符串格式转换为用于程序上使用的枚举结构
            /// </summary>
            /// <returns></returns>
            public TalkEnum.Command ToEnumCommand()
            {
                // strCommand holds the digits, so "007" becomes 7. Text that is not numeric makes
                // UnFormat throw.
                return (TalkEnum.Command)UnFormat(strCommand);
            }
            /// <summary>
            /// 命令中所使用的标志字典
            /// </summary>
            public Dictionary<string, Flag> FlagList = new Dictionary<string, Flag>();
        }

        /// <summary>
        /// 封装命令中所使用的一个标志格式[<[001]内容[/001]>]
        /// </summary>
        public class Flag
        {
            /// <summary>
            /// 标志的字符串表达格式,用于生成解析
            /// </summary>
            public string strFlag;

            /// <summary>
            /// 标志中所包含的消息
            /// </summary>
            public string Message;

            /// <summary>
            /// 将标志的字符串格式转换为用于程序中操作的枚举结构
            /// </summary>
            /// <returns></returns>
            public TalkEnum.VariableFlag ToVariableFlag()
            {
                // The same conversion for flags: "001" becomes 1, and text that is not numeric
                // throws.
                return (TalkEnum.VariableFlag)UnFormat(strFlag);
            }
        }
        #endregion

        #region 命令和标志分析的方法
        /// <summary>
        /// 分析字符串消息中的命令
        /// </summary>
        /// <param name="Message">需要分析的消息</param>
        /// <returns></returns>
        public Dictionary<string, Command> CommandParser(string Message)
        {
            Dictionary<string, Command> CommandList = new Dictionary<string, Command>();
            // Holds at most ten command matches; an eleventh would write past the array and throw
            // IndexOutOfRangeException.
            string[] CommandBuf = new string[10];
            // The lookahead captures the tag name where "<name>" starts. The greedy .* then runs
            // to the last "</name>" on the same line, since '.' does not match a newline. Matches
            // do not overlap, so a command nested inside another stays part of the outer match.
            // For example, "<005>[001]a[/001]</005><006></006>" gives two entries.
            Regex reg = new Regex(@"(?=<(\w+)>).*(<\/\1>)");
            MatchCollection mc = reg.Matches(Message);
            int index = 0;
            foreach (Match c in mc)
            {
                CommandBuf[index] = c.ToString();
                index++;
            }
            // reg2 takes the text between "[name]" and the last matching "[/name]". reg3 finds
            // "<name>" tags. reg4 takes a word that follows "[" and ends at "]", which skips
            // closing flags because "/" is not a word character.
            Regex reg2 = new Regex(@"(?<=\[(\w+)\]).*(?=\[\/\1\])");
            Regex reg3 = new Regex(@"(<)(?<Command>\w+)(>)");
            Regex reg4 = new Regex(@"(?<=\[)(?<Command>\w+)(?=\])");
            for (int i = 0; i < index; i++)
            {
                MatchCollection mc1 = reg3.Matches(CommandBuf[i]);
                Command command = new Command();
                // Each command match begins with its opening tag, so the first reg3 match gives
                // the command code.
                command.strCommand = mc1[0].Groups["Command"].ToString();
                // At most ten flags per command, for the same reason as CommandBuf.
                string[] FlagName = new string[10];
                string[] FlagMessages = new string[10];
                int index1 = 0;
                MatchCollection mc2 = reg2.Matches(CommandBuf[i]);
                foreach (Match c1 in mc2)
                {
                    // Flag contents are collected in the order they appear; empty content such as
                    // "[001][/001]" gives "".
                    FlagMessages[index1++] = c1.ToString();
                }
                index1 = 0;
                MatchCollection mc3 = reg4.Matches(CommandBuf[i]);
                foreach (Match c in mc3)
                {
                    // Flag names are collected in order, and below the i-th name is paired with
                    // the i-th content; index1 now counts the names.
                    FlagName[index1++] = c.ToString();
                }
                for (int i1 = 0; i1 < index1; i1++)
                {
                    Flag flag = new Flag();
                    flag.strFlag = FlagName[i1];
                    flag.Message = FlagMessages[i1];
                    // Dictionary.Add throws ArgumentException on a repeated flag name within one
                    // command, and the command Add below does the same for a repeated command
                    // code.
                    command.FlagList.Add(flag.strFlag, flag);
                }
                CommandList.Add(command.strCommand, command);
            }
            // The keys are the code strings as written, such as "005", not parsed numbers;
            // ToEnumCommand and ToVariableFlag convert them.
            return CommandList;
        }
        #endregion
        #endregion
    }
}
