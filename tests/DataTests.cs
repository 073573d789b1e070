/*
 * Checks the library's data classes without a network. It saves and reloads the group, work and
 * server lists, checks key uniqueness in BasesCollections, and copies a BasesClass both by Clone
 * and through a file. It also checks the compress, encrypt and framing round trips of
 * MessageFormat. Only ListsSaveAndLoad touches the current folder, and it does so through
 * Host.InTempFolder.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using EasySocket.Base;
using EasySocket.Object;
using Xunit;

namespace EasySocket.Tests
{
    public class DataTests
    {
        [Fact]
        public void ListsSaveAndLoad()
        {
            // Save and Load work on files in the current folder, so running inside a throwaway
            // folder keeps the files out of the test output and lets the folder be deleted
            // afterwards.
            Host.InTempFolder(() =>
            {
                Groups groups = new Groups();
                Group group = new Group();
                group.Name = "dev";
                group.Display = "开发组";
                group.Users = new[] { "alice", "bob" };
                groups.Add(group);
                Assert.True(groups.Save());
                // After loading, groups are looked up by Name, so "dev" must match the Name set
                // above.
                Assert.Equal(new[] { "alice", "bob" }, Groups.Load()["dev"].Users);

                Works works = new Works();
                Work work = new Work();
                work.Name = "chat";
                work.TalkGroups.Add("dev");
                works.Add(work);
                Assert.True(works.Save());
                // Works are read back by position, and the single work added is at index 0.
                Assert.Equal("dev", Works.Load()[0].TalkGroups[0]);

                ServerInfoList servers = new ServerInfoList();
                ServerInfo info = new ServerInfo();
                info.Display = "main";
                info.Port = 9000;
                servers.Add(info);
                Assert.True(servers.Save());
                // ServerInfoList is indexed by Display, here "main".
                Assert.Equal(9000, ServerInfoList.Load()["main"].Port);
            });
        }

        [Fact]
        public void CollectionKeysAreUnique()
        {
            BasesCollections items = new BasesCollections();
            BasesClass first = new BasesClass();
            first.SendTo = "bob";
            BasesClass second = new BasesClass();
            second.SendTo = "bob";
            Assert.True(items.Add(first));
            // A second item with the same SendTo is refused, and the first item stays under that
            // key, as the next assertion shows.
            Assert.False(items.Add(second));
            Assert.Same(first, items["bob"]);
            Assert.True(items.Remove("bob"));
            Assert.False(items.Contains("bob"));
            // Removing a key that is already gone returns false.
            Assert.False(items.Remove("bob"));
        }

        [Fact]
        public void CloneAndFileSerialization()
        {
            BasesClass item = new BasesClass();
            item.SendTo = "bob";
            item.SendBy = "alice";
            item.Objs.Add("留言");
            string file = Path.GetTempFileName();
            Assert.True(item.Serializable(file));
            // Both copies go through the same checks: one made in memory and one read back from
            // the file written above.
            foreach (BasesClass copy in new[] { (BasesClass)item.Clone(), (BasesClass)item.UnSerializable(file) })
            {
                Assert.NotSame(item, copy);
                Assert.Equal(new object[] { "bob", "alice", "留言" }, new object[] { copy.SendTo, copy.SendBy, copy.Objs[0] });
            }
            File.Delete(file);

            //远端传来的流只还原本库的数据类，别的类型不还原
            MemoryStream foreign = new MemoryStream();
            // Version is a serializable framework type outside the library, so this stream is well
            // formed. Even so, both UnSerializable and UnSerialization must return null for it.
            new BinaryFormatter().Serialize(foreign, new Version(1, 2));
            Assert.Null(item.UnSerializable(foreign));
            Assert.Null(new User().UnSerialization(foreign.ToArray()));
        }

        [Fact]
        public void MessageFormatRoundTrips()
        {
            byte[] data = Encoding.Unicode.GetBytes("消息消息消息");
            Assert.Equal(data, MessageFormat.Decompress(MessageFormat.Compress(data), data.Length));
            Assert.Equal("消息", MessageFormat.DecryptDES(MessageFormat.EncryptDES("消息", "KEY_HERE"), "KEY_HERE"));
            byte[] frame = MessageFormat.EncryptDES(data, "KEY_HERE");
            // The first four bytes of an encrypted frame hold the length of the rest. For example,
            // a 40-byte frame starts with 36.
            Assert.Equal(frame.Length - 4, BitConverter.ToInt32(frame, 0));
            // GetBytes(frame, 4, length) drops the length prefix, so DecryptDES receives only the
            // encrypted payload.
            Assert.Equal(data, MessageFormat.DecryptDES(new MessageFormat().GetBytes(frame, 4, frame.Length - 4), "KEY_HERE"));
            // The parser must reject both a buffer that was never a frame and a frame encrypted
            // with a different key.
            Assert.False(new MessageFormat().MessageParser(new byte[64], false));
            Assert.False(new MessageFormat().MessageParser(MessageFormat.EncryptDES(new byte[16], "OTHERKEY"), false));
        }
    }
}
