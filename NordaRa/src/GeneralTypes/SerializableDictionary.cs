/*
 * Makes a Dictionary readable and writable by XmlSerializer: WriteXml writes one item per entry
 * and ReadXml reads that layout back, building a fresh XmlSerializer for key and value type on
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace NordaRa.GeneralTypes
{
    /// <summary>
    /// Dictionary that XmlSerializer can write: each entry is
    /// &lt;item&gt;&lt;key&gt;&lt;string&gt;k&lt;/string&gt;&lt;/key&gt;&lt;value&gt;...&lt;/value&gt;&lt;/item&gt;,
    /// key and value each serialized as their own type.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // The empty flag must be read before Read moves past the start tag; <dictionary/> then
            // yields no entries.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;

            reader.MoveToContent();
            // Loops until the dictionary's end tag; the None check stops the loop at the end of
            // the document.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                // A value element that is missing or empty leaves the default, matching the empty
                // element WriteXml writes for null.
                TValue value = default(TValue);
                reader.MoveToContent();
                if (reader.IsStartElement("value"))
                {
                    if (reader.IsEmptyElement)
                    {
                        reader.Read();
                    }
                    else
                    {
                        reader.ReadStartElement("value");
                        value = (TValue)valueSerializer.Deserialize(reader);
                        reader.ReadEndElement();
                    }
                }

                // Uses the indexer rather than Add, so a repeated key keeps its last value instead
                // of throwing.
                this[key] = value;

                reader.ReadEndElement();
                reader.MoveToContent();
            }
            // Consumes the dictionary's end tag so the caller's reader continues at the next
            // sibling.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Writes no wrapper element; XmlSerializer has already written the root or member
            // element around this content.
            foreach (KeyValuePair<TKey, TValue> entry in this)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, entry.Key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                if (entry.Value != null)
                    valueSerializer.Serialize(writer, entry.Value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }
}
