using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace PrivaLio
{
    public class XmlUtility
    {
        /// <summary>
        /// Null text gives default(T), while empty text gives a new T, which needs a public
        /// parameterless constructor.
        /// </summary>
        static public T XmlStr2Obj<T>(String xml)
        {
            if (xml == null)
                return default(T);
            if (xml == String.Empty)
                return (T)Activator.CreateInstance(typeof(T));
            StringReader sr = new StringReader(xml);
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
            return (T)(xs.Deserialize(sr));
        }
        static public bool WriteToFile(String xml, String full_path)
        {
            string dir;
            try
            {
                dir = Path.GetDirectoryName(full_path);
                // A bare file name gives an empty directory, for which CreateDirectory throws, so
                // the write fails and false is returned.
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(full_path, xml);
                return true;
            }
            catch
            {
                return false;
            }

        }
        static public string ReadFromFile(String full_path)
        {
            try
            {
                // Any read error, including a missing file, returns null rather than throwing.
                return File.ReadAllText(full_path);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Output is the text of a StringWriter, so the declaration names utf-16 whatever encoding
        /// the text is later saved in; serialization failures return String.Empty, the same as a
        /// null object.
        /// </summary>
        static public String Obj2XmlStr(Object obj,String nameSpace)
        {
            if (obj == null)
                return String.Empty;
            try
            {
                XmlSerializer xs = new XmlSerializer(obj.GetType());
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb, CultureInfo.InvariantCulture);
                xs.Serialize(sw, obj, new XmlSerializerNamespaces(new[] { new XmlQualifiedName("", nameSpace) }));
                String result = sb.ToString();
                return result;
            }
            catch
            {
                return String.Empty;
            }
        }
        /// <summary>
        /// Unlike the overload above, a null object or a serialization error throws here.
        /// </summary>
        static public String Obj2XmlStr(Object obj)
        {
            XmlSerializer xs = new XmlSerializer(obj.GetType());
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb, CultureInfo.InvariantCulture);
            xs.Serialize(sw, obj);
            String result = sb.ToString();
            return result;
        }
        // Generic version of object to xml
        // Don't generate xmlns
        static public String Obj2XmlStr<T>(T obj)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter())
            {
                XmlSerializerNamespaces xmlSerializerNamespace = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops the default xsi and xsd
                // namespace declarations from being written.
                xmlSerializerNamespace.Add("", "");
                serializer.Serialize(writer, obj, xmlSerializerNamespace);
                return writer.ToString();
            }
        }
        /// <summary>
        /// Null gives null and empty text gives an empty list, matching XmlStr2Obj for a list of
        /// strings.
        /// </summary>
        static public List<string> XmlStr2ListString(String xml)
        {
            if (xml == null)
                return null;
            if (xml == String.Empty)
                return (List<string>)Activator.CreateInstance(typeof(List<string>));
            StringReader sr = new StringReader(xml);
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(List<string>));
            return (List<string>)(xs.Deserialize(sr));
        }


    }
}
