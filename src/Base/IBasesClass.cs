/*
 * Declares an interface with writable sender, recipient and object-list properties, and a
 * read-only key.
 */
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections;
namespace EasySocket.Base
{
    public interface IBasesClass
    {
        string SendTo { get; set; }
        string SendBy { get; set; }
        ArrayList Objs { get; set; }
        string Key { get; }
    }
}
