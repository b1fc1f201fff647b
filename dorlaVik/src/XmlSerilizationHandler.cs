/*
 * Converts objects of type T to XML and back with a single XmlSerializer, through either an
 * in-memory string or a file. Each method opens and disposes its own reader or writer, so calls
 * share no stream state.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace dorlaVik
{

/// <summary>
/// XmlSerializer round trip of one type to a string or a UTF-8 file.
/// </summary>
public class XmlSerilizationHandler<T>
{
    /// <summary>
    /// Built once per handler from typeof(T) and shared by all four methods.
    /// </summary>
    private readonly XmlSerializer moSerializer = new XmlSerializer(typeof(T));

    public string SerializeToString(T poObject)
    {
        using (var oWriter = new StringWriter()) {
            moSerializer.Serialize(oWriter, poObject);
            return oWriter.ToString();
        }
    }

    public void SerializeToFile(string psFilename, T poObject)
    {
        // Passing false overwrites an existing file. Encoding.UTF8 writes a byte order mark, and
        // the StreamReader in LoadFromFile detects it when reading the file back.
        using (var oWriter = new StreamWriter(psFilename, false, Encoding.UTF8)) {
            moSerializer.Serialize(oWriter, poObject);
        }
    }

    public T LoadFromFile(string psFilename)
    {
        using (var oReader = new StreamReader(psFilename)) {
            return (T)moSerializer.Deserialize(oReader);
        }
    }

    public T LoadFromString(string psXML)
    {
        using (var oReader = new StringReader(psXML)) {
            return (T)moSerializer.Deserialize(oReader);
        }
    }
}
}
