/*
 * Holds a serializable group record: names, an administrator, admin and member user lists, a
 * system flag and a description.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.ComponentModel;//文本属性

namespace EasySocket.Object
{
    [Serializable]
    public class Group : Basis
    {

        public string Name;
        public string Display;//显示名称
        public string Admin;
        public string[] AdminUsers;
        public string[] Users;
        public bool IsSystem;
        public override string ToString()
        {
            // Text form is Display, not Name, so it is null until Display is set.
            return Display;
        }
        public string Description = "";
    }
}
