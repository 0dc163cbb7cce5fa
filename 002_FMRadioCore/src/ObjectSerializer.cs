/*
 * Converts objects of type T to and from XML text with XmlSerializer. ToXml writes indented XML
 * with no declaration into a string. FromXml reads a string back, optionally with a default
 * namespace. ItemManager uses it to save items and RadioManager to parse feeds.
 */
using System.Xml;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace FMRadio.Core
{
    public static class ObjectSerializer<T>
    {
        public static string ToXml(T value)
        {
            XmlSerializer s = new XmlSerializer(typeof(T));
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true };
            // Disposing the writer flushes it, so the string is read only after the using block
            // ends.
            using (XmlWriter xw = XmlWriter.Create(sb, settings))
            { 
                s.Serialize(xw, value); 
            }
            return sb.ToString();
        }

        public static T FromXml(string xml, string defaultNamespace = null)
        {
            XmlSerializer s;
            if (defaultNamespace != null)
            {
                s = new XmlSerializer(typeof(T), defaultNamespace);
            }
            else
            {
                s = new XmlSerializer(typeof(T));
            }
            T result;
            using (StringReader sr = new StringReader(xml))
            { 
                result = (T)s.Deserialize(sr); 
            }
            return result;
        }
    }
}
