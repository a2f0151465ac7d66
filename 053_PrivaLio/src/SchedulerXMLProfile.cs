/*
 * Holds a product's scheduler settings as name/value pairs in memory. They are loaded from an XML
 * profile when the file exists and written back by Save. If the root element's name differs from
 * the short product name, the dictionary stays empty. The indexer returns an empty string for an
 * absent key and adds or overwrites on set. Enumeration yields the dictionary's KeyValuePair
 * entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace PrivaLio
{
    public class SchedulerXMLProfile : IEnumerable
    {
        private Dictionary<string, string> _dic = new Dictionary<string, string>();
        private string _pathToProfile;
        private string _shortProductName;
        private bool _profileExists = false;

        public SchedulerXMLProfile(string pathToProfile, string shortProductName)
        {
            _shortProductName = shortProductName;
            _pathToProfile = pathToProfile;
            _profileExists = File.Exists(_pathToProfile);
            if (_profileExists)
            {
                LoadXML();
            }
        }

        public bool ProfileExists
        {
            get { return _profileExists; }
        }
 
        public string PathToProfile
        {
            get { return _pathToProfile; }
        }

        private void LoadXML()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources that the file references are not fetched while
            // loading.
            doc.XmlResolver = null;
            doc.Load(_pathToProfile);
            XmlElement root = doc.DocumentElement;
            if (root.Name != _shortProductName)
            {
                Trace.TraceWarning("Profile file corrupted. tag name {0} doesn't equal _shortProductName", root.Name);
                return;
            }
            // "//param" matches param elements anywhere in the document. Each one needs a name
            // attribute, and a repeated name makes Add throw.
            XmlNodeList childs = root.SelectNodes("//param");
            foreach (XmlElement el in childs)
            {
                _dic.Add(el.Attributes["name"].Value, el.InnerText);
            }
        }

        public bool ContainsKey(string key)
        {
            return _dic.ContainsKey(key);
        }

        /// <summary>
        /// Returns "" if key not found
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (_dic.ContainsKey(key))
                {
                     return _dic[key];
                }
                else
                {
                    return "";
                }
            }
            set 
            { 
                _dic[key] = value; 
            }
        }


        /// <summary>
        /// Saves profile
        /// </summary>
        public void Save()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            // The parent directory is created first when the file is absent, so the writer has a
            // folder to create the file in.
            if (!File.Exists(_pathToProfile))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_pathToProfile));
            }

            XmlWriter writer = XmlWriter.Create(_pathToProfile, settings);
            writer.WriteStartDocument();
            // Writes a root named after the product with a profile element holding every param,
            // which matches what LoadXML reads back through "//param".
            writer.WriteStartElement(_shortProductName);
            writer.WriteStartElement("profile");                
            foreach (KeyValuePair<string, string> kvp in _dic)
            {
                writer.WriteStartElement("param");
                writer.WriteStartAttribute("name");
                writer.WriteString(kvp.Key);
                writer.WriteEndAttribute();
                writer.WriteString(kvp.Value);
                writer.WriteEndElement();
            }
            // WriteEndDocument also closes the profile and root elements that are still open.
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
        }


        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return _dic.GetEnumerator();
        }

        #endregion
    }


}
