/*
 * Declares a contract to save an object to a file or a memory stream, restore it, and clone it.
 */
using System;
using System.IO;
namespace EasySocket.Base
{
    public interface IBasesSerializable
    {
        bool Serializable(string FileName);
        object UnSerializable(string FileName);
        System.IO.MemoryStream Serializable();
        object UnSerializable(System.IO.MemoryStream Mstream);
        object Clone();
    }
}
