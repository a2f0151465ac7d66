/*
 * Stores a SitConfiguration as compact XML in a property kept against the farm feature id, and
 * caches it in a static field that every instance shares. GetConfiguration loads it lazily on
 * first use and falls back to a default when the property is absent. SetConfiguration writes to
 * storage first and then replaces the cache, and both paths take the same static lock.
 */
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Configuration;

namespace Ellavan.SharePoint.Audit.Sit
{
    internal class SitConfigurationProvider
    {
        public SitConfigurationProvider(SharePointObjectManager dataManager)
        {
            propertyStorage = new PropertyStorageModel(dataManager);
            serializer = new XmlSerializer(typeof(SitConfiguration));
        }

        public void SetConfiguration(SitConfiguration config)
        {
            lock (syncObj)
            {
                WriteConfigProperty(config);
                // The cache changes only after the write returns, so a write that throws leaves
                // the old value cached. A null argument stores nothing but clears the cache, so
                // the next GetConfiguration reloads whatever is still stored.
                SitConfigurationProvider.config = config;
            }
        }

        public SitConfiguration GetConfiguration()
        {
            // The outer test skips the lock once the value is loaded. The inner test stops a
            // thread that waited on the lock from reading storage a second time.
            if (config == null)
            {
                lock (syncObj)
                {
                    if (config == null)
                    {
                        config = ReadConfigProperty();
                    }
                }
            }

            return config;
        }

        private SitConfiguration ReadConfigProperty()
        {
            string propertyValue = propertyStorage.GetPropertyValue(GlobalParameters.FarmFeatureId, SitConfigurationPropertyName);
            if (propertyValue == null)
            {
                logger.InfoFormat("Read sitConfig: null");
                // A missing property gives SitConfiguration.Default, not null, so callers of
                // GetConfiguration get that value instead of null.
                return SitConfiguration.Default;
            }
            else
            {
                logger.InfoFormat("Read sitConfig: {0}", propertyValue);
                return DeserializeConfig(propertyValue);
            }
        }

        private SitConfiguration DeserializeConfig(string config)
        {
            using (StringReader reader = new StringReader(config))
            {
                return (SitConfiguration)serializer.Deserialize(reader);
            }
        }

        private void WriteConfigProperty(SitConfiguration config)
        {
            if (config == null)
            {
                logger.InfoFormat("Write sitConfig: null");
            }
            else
            {
                string configStr = SerializeConfig(config);
                logger.InfoFormat("Write sitConfig: {0}", configStr);

                propertyStorage.SetPropertyValue(GlobalParameters.FarmFeatureId, SitConfigurationPropertyName, configStr);
            }
        }

        private string SerializeConfig(SitConfiguration config)
        {
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            using (XmlTextWriter xmlWriter = new XmlTextWriter(writer))
            {
                // No indentation or line breaks, which keeps the stored property value on a single
                // line.
                xmlWriter.Formatting = Formatting.None;

                serializer.Serialize(xmlWriter, config);
                writer.Flush();
                return writer.ToString();
            }
        }

        private const string SitConfigurationPropertyName = "SitConfiguration";

        private readonly static object syncObj = new object();
        /// <summary>
        /// Static, so every instance shares it; null means not loaded yet.
        /// </summary>
        private static SitConfiguration config;

        private readonly IPropertyStorage propertyStorage;
        private readonly XmlSerializer serializer;

        private static readonly Common.Logging.ILog logger = SharePointLogManager.GetCurrentClassLogger();
    }
}
