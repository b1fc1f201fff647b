using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Deep copies through XmlSerializer: what XML serialization writes is copied, what it skips
    /// ([XmlIgnore], read-only properties) is not. Null gives null.
    /// </summary>
    public static class CloneFactory<T> where T : class
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));

        public static T GetClone(T source)
        {
            if (source == null)
                return null;
            return GetCloneFromXML(GetXML(source));
        }

        public static string GetXML(T source)
        {
            if (source == null)
                return null;
            using (var writer = new StringWriter())
            {
                _serializer.Serialize(writer, source);
                return writer.ToString();
            }
        }

        public static T GetCloneFromXML(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return null;
            using (var reader = new StringReader(xml))
            {
                return (T)_serializer.Deserialize(reader);
            }
        }
    }
}
