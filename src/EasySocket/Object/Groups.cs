/*
 * Holds a list of Group items kept unique by name and stores it as XML at the path in GroupConfig,
 * which comes from Basis. Save writes the whole object. Load returns a new instance, or null when
 * the file is missing or cannot be read. Lookups compare names with ==, so they are
 * case-sensitive. The first match wins.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;
using System.Windows.Forms;
using System.IO;
namespace EasySocket.Object
{
    [Serializable]
    public class Groups:Basis
    {

        public bool Save()
        {
            string fileName = GroupConfig;

            try
            {
                XmlSerializer xSerializer = new XmlSerializer(typeof(Groups));
                // FileMode.Create truncates an existing file, so a failed write can leave it empty
                // or partial.
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    xSerializer.Serialize(fs, this);
                    return true;
                }
            }
            catch { }
            // Any exception from serialization or file access is swallowed and reported only as
            // false.
            return false;
        }

        public static Groups Load()
        {
            string fileName = GroupConfig;
            // A missing file and a failed read both give null, so callers cannot tell them apart.
            if (!System.IO.File.Exists(fileName)) return null;
            try
            {
                XmlSerializer xSerializer = new XmlSerializer(typeof(Groups));
                using (FileStream fs = new FileStream(fileName, FileMode.Open))
                {
                    Groups tmpGroups = (Groups)xSerializer.Deserialize(fs);
                    return tmpGroups;
                }
            }
            catch { }

            return null;
        }


        /// <summary>
        /// Tells XmlSerializer the untyped ArrayList holds Group items, which it cannot infer on
        /// its own.
        /// </summary>
        [XmlElement(typeof(Group))]

        public ArrayList list = new ArrayList();

        public Group this[int Index]
        {
            get
            {
                // Only the upper bound is checked. With 3 items, index 3 gives null, but a
                // negative index reaches ArrayList and throws.
                if (Index >= list.Count) return null;
                return list[Index] as Group;
            }
        }

        public Group this[string Key]
        {
            get
            {
                foreach (Group item in list)
                {
                    if (item.Name == Key)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        public bool Add(Group item)
        {
            if (item == null) return false;
            // Rejects a duplicate name. If "A" exists, adding another "A" returns false and the
            // list stays unchanged.
            if (!Contains(item.Name))
            {
                list.Add(item);
                return true;
            }
            return false;
        }
        public bool Contains(string Key)
        {
            foreach (Group item in list)
            {
                if (item.Name == Key)
                {
                    return true;
                }
            }
            return false;
        }
        public bool Delete(string Key)
        {
            foreach (Group item in list)
            {
                if (item.Name == Key)
                {
                    // Returning right after Remove ends the foreach. Continuing to enumerate after
                    // changing the list would throw.
                    list.Remove(item);
                    return true;
                }
            }
            return false;
        }
        public int Count { get { return list.Count; } }
    }
}
