/*
 * A Dictionary that also implements IXmlSerializable, so XmlSerializer can write and read it as
 * XML. WriteXml emits each pair as an Entry element with Key and Value children. The content of
 * each child comes from an XmlSerializer built for TKey or TValue. ReadXml consumes that same
 * shape and adds each pair back with Add. The protected constructor lets binary serialization go
 * through Dictionary's own support.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace SyneLor.Common
{
    [XmlRoot("SerializableDictionary")]
    public class CaSerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region Constructors

        public CaSerializableDictionary()
        {
        }

        public CaSerializableDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
        }

        public CaSerializableDictionary(IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
        }

        public CaSerializableDictionary(int capacity)
            : base(capacity)
        {
        }

        public CaSerializableDictionary(int capacity, IEqualityComparer<TKey> comparer)
            : base(capacity, comparer)
        {
        }

        #endregion
        #region ISerializable Members

        /// <summary>
        /// Hands the serialization data straight to Dictionary's matching constructor.
        /// </summary>
        protected CaSerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            // Returning null is what the IXmlSerializable contract asks of implementers.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // This flag must be read before Read moves past the wrapper element. An empty element
            // such as <SerializableDictionary/> has no end tag, so returning early avoids reading
            // one.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // Each pass consumes one whole Entry. The loop stops at the wrapper's end tag.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("Entry");

                reader.ReadStartElement("Key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("Value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws if the XML repeats a key, so duplicate entries fail the whole read.
                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace so the loop condition sees either the next Entry or the closing
                // tag.
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag, leaving the reader just past this dictionary for the
            // caller.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // No wrapper element is written here, because XmlSerializer writes the enclosing
            // element around an IXmlSerializable.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("Entry");

                writer.WriteStartElement("Key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("Value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
