/*
 * Serves as the base for settings classes stored as XML. It adds Version, Format and Application
 * attributes to the root element and loads or saves the derived object with XmlSerializer.
 * Loading, from a file or a string, goes through fromReader and gives null on any handled failure.
 * Saving returns an error message, with an empty string meaning success.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace RevitPOVPlugIn.Settings
{
    public abstract class SerializeXmlBase
    {
        [XmlAttribute("Version")]
        public string Version { get; set; }

        [XmlAttribute("Format")]
        public string Format { get; set; }

        [XmlAttribute("Application")]
        public string Application { get; set; }

        public SerializeXmlBase()
        {

        }
        // Serialization for XML
        public T fromReader<T>(TextReader reader) where T : SerializeXmlBase
        {
            // Deserialization errors surface as InvalidOperationException, so malformed XML or a
            // different root element gives null. The finally block closes the reader on every
            // path, including a successful return.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            try
            {
                return serializer.Deserialize(reader) as T;
            }
            catch (System.InvalidOperationException)
            {
                return null;
            }
            finally
            {
                reader.Close();
            }

        }

        public T fromXmlFile<T>(string filePath) where T : SerializeXmlBase
        {
            // The extension test is case sensitive, so a file ending in .XML is treated as missing
            // and gives null.
            if (File.Exists(filePath) &&
                Path.GetExtension(filePath) == ".xml")
            {
                TextReader reader;
                try
                {
                    reader = new StreamReader(filePath);
                }
                catch (UnauthorizedAccessException)
                {
                    return null;
                }
                return fromReader<T>(reader);
            }
            return null;
        }

        public T fromXmlString<T>(string data) where T : SerializeXmlBase
        {
            if (!string.IsNullOrEmpty(data))
            {
                return fromReader<T>(new StringReader(data));
            }
            return null;
        }

        public string saveToFile(string filePath)
        {
            FileInfo file = new FileInfo(filePath);
            StreamWriter writer = null;
            try
            {
                // An existing read-only file is reported without opening it; other failures to
                // open the file map to the messages below.
                if (file.Exists && file.IsReadOnly)
                {
                    return "File is read only.";
                }
                else
                {
                    writer = new StreamWriter(filePath);
                }
            }
            catch (UnauthorizedAccessException)
            {
                return "File access not authorized.";
            }
            catch (DirectoryNotFoundException)
            {
                return "File location not accessible.";
            }
            catch (Exception)
            {
                return "Error - cannot write file.";
            }
            // Serializing with this.GetType() writes the derived class rather than this base, so
            // the derived class's own elements are included.
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            // remove unnecessary namespace
            // from our class type reference
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding xsi
            // and xsd namespace declarations to the root.
            ns.Add(string.Empty, string.Empty);
            serializer.Serialize(writer, this, ns);
            writer.Close();

            return "";
        }

        public string saveToString(ref string str)
        {
            StringWriter string_writer = new StringWriter();
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            // remove unnecessary namespace
            // from our class type reference
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);
            serializer.Serialize(string_writer, this, ns);
            string_writer.Close();
            // The XML is returned through str; the method's return value is always empty.
            str = string_writer.ToString();
            return "";
        }
    }
}
