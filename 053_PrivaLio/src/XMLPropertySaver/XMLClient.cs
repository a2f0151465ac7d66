using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Diagnostics;
using System.Collections.Generic;

namespace PrivaLio.XMLPropertySaver
{
    /// <summary>
    /// Класс для загрузки и сохранения простых пар ключ-значение в xml
    /// Формат документа<br />  
    /// &lt;?xml version='1.0' encoding='utf-8'?&gt;<br />
    /// &lt;settings&gt;<br />
    ///    &lt;setting key = &quot;test&quot; value = &quot;test_value&quot; /&gt;<br />
    /// &lt;/settings&gt;
    /// Формат схемы:
    /// &lt;?xml version="1.0" encoding="utf-8"?&gt;
    /// &lt;xs:schema id="EllaVanSettings" attributeFormDefault="unqualified" elementFormDefault="qualified" xmlns:xs="http://www.w3.org/2001/XMLSchema"&gt;
    ///      &lt;xs:element name="settings"&gt;
    ///         &lt;xs:complexType&gt;
    ///             &lt;xs:choice minOccurs="0" maxOccurs="unbounded"&gt;
    ///                 &lt;xs:element name="setting"&gt;
    ///                  &lt;xs:complexType&gt;
    ///                     &lt;xs:attribute name="key" type="xs:string" use="required" /&gt;
    ///                     &lt;xs:attribute name="value" type="xs:string" use="optional" /&gt;
    ///                  &lt;/xs:complexType&gt;
    ///                 &lt;/xs:element&gt;
    ///             &lt;/xs:choice&gt;
    ///         &lt;/xs:complexType&gt;
    ///     &lt;/xs:element&gt;
    /// &lt;/xs:schema&gt;
    /// <br />
    /// Клиент загружает xml-файл и сохраняет все простые пары ключ-значение как свойства класса. Сохранение происходит
    /// методом Save, если Rights==Write, иначе перезаписи не будет, также, при создании объекта, если указан параметр 
    /// -right равный Write, старое содержимое перезаписывается.
    /// </summary>
    public class XMLClient
    {
        /// <summary>
        /// Право доступа к файлу XML
        /// </summary>
        public enum Rights
        {
            Read,
            Write
        };
        /// <summary>
        /// Only the Read path parses the file, so a client opened for Write always starts with no
        /// keys even when the file held some before.
        /// </summary>
        private XMLClient(XmlDocument xmlDoc, string fileName, Rights rights)
        {
            m_xmlFileName = fileName;
            m_xmlDoc = xmlDoc;
            m_rights = rights;
            if (rights == Rights.Read)
                ParseXML();
        }

        /// <summary>
        /// Создает клиент для файла
        /// Если файл отсутствует или ошибка чтения - записывает ошибку в Трейс и возвращает null
        /// </summary>
        /// <param name="fileName">полное имя файла</param>
        /// <param name="rights">права доступа</param>
        /// <returns></returns>
        static public XMLClient GetClient(String fileName, Rights rights)
        {
            String ErrorString;
            XMLClient client = GetClient(fileName, rights, out ErrorString);
            if (client == null)
                Trace.WriteLine("Ошибка загрузки конфигурации: " + ErrorString);
            return client;
        }

        /// <summary>
        /// Создает клиент для файла
        /// </summary>
        /// <param name="fileName">полное имя файла</param>
        /// <param name="rights">права доступа</param>
        /// <param name="errorString">ошибка чтения или отсутствия файла</param>
        /// <returns></returns>
        static public XMLClient GetClient(String fileName, Rights rights, out String errorString)
        {
            XmlDocument doc;
            XMLClient client;
            StreamReader sr = null;
            errorString = String.Empty;
            try
            {
                if (String.IsNullOrEmpty(fileName))
                {
                    errorString = "Неверное имя файла конфигурации.";
                    return null;
                }

                doc = new XmlDocument();
                if (rights == Rights.Read)
                {
                    // The reader is closed only on success; if Load or Validate throws, the catch
                    // below returns null and leaves the file handle to the finalizer.
                    sr = new StreamReader(fileName);
                    doc.Load(sr);
                    // Validation runs only when settings.xsd was found and read by the static
                    // constructor; without it any well-formed XML is accepted as is.
                    if (m_xmlSchema != null)
                    {
                        doc.Schemas.Add(m_xmlSchema);
                        // Schema errors go to SchemaValidationHandler, which only traces them, so
                        // an invalid file still produces a client.
                        doc.Validate(SchemaValidationHandler);
                    }
                    sr.Close();
                    client = new XMLClient(doc, fileName, rights);
                    return client;
                }
                if (rights == Rights.Write)
                {
                    // Opening with append false truncates the file to zero length right away, so
                    // the old contents are lost even if Save is never called.
                    new StreamWriter(fileName, false).Close();
                    client = new XMLClient(doc, fileName, rights);
                    return client;
                }
            }
            catch (Exception e)
            {
                errorString = e.Message;
                return null;
            }
            // Reached only for a Rights value other than Read or Write, for example a cast
            // integer.
            errorString = "Неверный параметр прав доступа.";
            return null;
        }

        static private void SchemaValidationHandler(object sender, ValidationEventArgs args)
        {
            Trace.WriteLine("Ошибка в параметрах EllaVan: " + args.Message);
        }

        private readonly Dictionary<string,string> m_dItems = new Dictionary<string, string>();
        private readonly XMLClient.Rights m_rights;
        private readonly string m_xmlFileName;
        private readonly XmlDocument m_xmlDoc;
        private static readonly string m_xmlSchemaFilePath;
        private static readonly XmlSchema m_xmlSchema;
        static XMLClient()
        {
            // The schema is looked up once per process in the application base directory, not next
            // to the settings file.
            m_xmlSchemaFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xsd");
            if (File.Exists(m_xmlSchemaFilePath))
            {
                try
                {
                 using (FileStream fs = new FileStream(m_xmlSchemaFilePath, FileMode.Open))
                   {
                       // Errors inside the schema itself are traced by the same handler, and a
                       // failed read leaves m_xmlSchema null, which turns validation off for every
                       // client.
                       m_xmlSchema = XmlSchema.Read(fs, SchemaValidationHandler);
                   }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("EllaVan configuration schema load error: " + ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            
        }

        private void ParseXML()
        {
            // Only top-level elements named settings are read; the XML declaration, comments and
            // other roots are skipped.
            foreach (XmlNode docNode in m_xmlDoc.ChildNodes)
            {
                if (docNode.Name != "settings")
                    continue;

                foreach (XmlNode node in docNode.ChildNodes)
                {
                    // Every child of settings must carry a key attribute; a comment, text node or
                    // element without key makes this throw, and since the constructor calls this,
                    // GetClient returns null.
                    string key = node.Attributes["key"].Value;
                    XmlAttribute valueAttr = node.Attributes["value"];
                    string value = valueAttr != null ? valueAttr.Value : String.Empty;
                    // A repeated key keeps the value of the last occurrence.
                    this[key] = value;
                }
            }
        }

        /// <summary>
        /// Значение параметра. Если параметр отсутствует, то вернет String.Empty
        /// </summary>
        public string this[string name]
        {
            get {
                // A missing key and a key stored with an empty value both read as String.Empty.
                return m_dItems.ContainsKey(name) ? m_dItems[name] : String.Empty; 
            }
            set {
                m_dItems[name] = value; 
            }
        }

        /// <summary>
        /// Сохраняет значения параметров в файле
        /// </summary>
        /// <returns>удалось ли сохранить</returns>
        public Boolean Save()
        {
            if (m_rights != Rights.Write)
                return false;

            // The document is rebuilt from the dictionary on each save, so the file holds exactly
            // the current keys and nothing else.
            m_xmlDoc.RemoveAll();
            XmlNode node;
            XmlElement root = m_xmlDoc.CreateElement("settings");
            m_xmlDoc.InsertAfter(root, null);
            
            foreach(KeyValuePair<string,string> item in m_dItems)
            {
                node = m_xmlDoc.CreateElement("setting");
                XmlAttribute nameNodeAttr = m_xmlDoc.CreateAttribute("key");
                XmlAttribute valueNodeAttr = m_xmlDoc.CreateAttribute("value");
                nameNodeAttr.Value = item.Key;
                valueNodeAttr.Value = item.Value;
                node.Attributes.Append(nameNodeAttr);
                node.Attributes.Append(valueNodeAttr);
                // Inserting at the front of root reverses dictionary order: keys a, b, c are
                // written as c, b, a.
                root.InsertAfter(node, null);
            }

            try
            {
                // Any failure to write is swallowed and reported only as false; the writer is left
                // unclosed if Save throws.
                StreamWriter sw = new StreamWriter(m_xmlFileName);
                m_xmlDoc.Save(sw);
                sw.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
