/*
 * A string-to-string Dictionary that XmlSerializer can read and write. Each entry is stored as a
 * "Data" element whose "id" attribute holds the key and whose text holds the value. It compares by
 * contents rather than by reference. WriteXml emits only the entries, because the serializer
 * writes the enclosing element itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.Port;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    [System.Serializable()]
    public class SerializableDictionary : Dictionary<string, string>, IXmlSerializable
    {
        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            // Returning null is what IXmlSerializable expects when no schema is supplied.
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // A self-closing wrapper has no end tag, so after stepping past it the method returns
            // before ReadEndElement.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty) return;

            // Reads consecutive "Data" children. ReadElementContentAsString moves past each one,
            // and a repeated id overwrites the earlier value. Any other element stops the loop.
            while (reader.IsStartElement(kData))
            {
                string key = reader.GetAttribute(kId);
                string value = (string)reader.ReadElementContentAsString();
                this[key] = value;
            }
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            foreach (string key in Keys)
            {
                writer.WriteStartElement(kData);
                writer.WriteAttributeString(kId, key);
                writer.WriteValue(this[key]);
                writer.WriteEndElement();
            }
        }
        #endregion
        #region Equality Members
        const string kData = "Data";
        const string kId = "id";
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (var item in this)
            {
                // XOR makes the hash independent of entry order, matching Equals, which ignores
                // order.
                hash ^= item.Key.GetHashCode();
                hash ^= item.Value.GetHashCode();
            }
            return hash;
        }
        public bool Equals(SerializableDictionary other)
        {
            // If references are the same thay are the same
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equal counts plus every key found with the same value (ordinal string comparison)
            // prove equality both ways. For example, {"a":"1","b":"2"} equals {"b":"2","a":"1"}
            // but not {"a":"1","b":"3"}.
            if (ReferenceEquals(other, null) || other.Count != Count)
            {
                return false;
            }

            foreach (var item in this)
            {
                string otherValue;
                // Return false in case the key is missing in the other dictionary
                // or its value is different
                if (!other.TryGetValue(item.Key, out otherValue) || otherValue != item.Value)
                {
                    return false;
                }
            }

            //if we reach this point then the properties are equal

            return true;
        }

        public override bool Equals(Object props2)
        {
            return this.Equals(props2 as SerializableDictionary);
        }

        public static bool operator ==(SerializableDictionary props1, SerializableDictionary props2)
        {
            // Null on the left equals only null on the right.
            if (ReferenceEquals(props1, null))
            {
                return ReferenceEquals(props2, null);
            }

            return props1.Equals(props2);
        }

        public static bool operator !=(SerializableDictionary props1, SerializableDictionary props2)
        {
            return !(props1 == props2);
        }
        #endregion
    }
}
