using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// Keeps settings as an XML-serialized file.
    /// </summary>
    public class SettingsFileStorage<T> : ISettingsStorage<T> where T : class
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));

        public bool TryLoad(string path, out T settings)
        {
            settings = null;
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    settings = (T)Serializer.Deserialize(stream);
                }
                return settings != null;
            }
            catch (Exception e)
            {
                Trace.TraceError("Cannot load settings from {0}: {1}", path, e.Message);
                return false;
            }
        }

        public void Save(string path, T settings)
        {
            using (var stream = File.Create(path))
            {
                Serializer.Serialize(stream, settings);
            }
        }
    }
}
