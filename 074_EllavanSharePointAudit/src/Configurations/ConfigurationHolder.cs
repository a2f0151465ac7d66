/*
 * Keeps the audit configuration as a single string farm property, read and written through an
 * IPropertyStorage under GlobalParameters.FarmFeatureId. Saving turns the configuration into XML,
 * encodes it as UTF-8 and compresses it with GZip, then wraps the bytes in a PropertyValue with
 * version 1 and serializes that to XML; loading runs the same steps backwards. Each step logs its
 * failures and falls back to an empty result instead of throwing, so a missing or unreadable
 * property loads as a new, empty AuditConfiguration. The event service connection string is stored
 * next to it as a plain, uncompressed property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit.Configurations
{
    internal class ConfigurationHolder
    {
        private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Built once and shared by all instances and by the static helpers below.
        /// </summary>
        private static readonly XmlSerializer configSerializer = new XmlSerializer(typeof(AuditConfiguration));
        private static readonly XmlSerializer propSerializer = new XmlSerializer(typeof(PropertyValue));
        /// <summary>
        /// Used both to turn the XML into bytes before compression and to turn the unzipped bytes
        /// back into text, so both directions depend on this one encoding.
        /// </summary>
        private static readonly Encoding xmlEncoding = System.Text.Encoding.UTF8;
        private readonly IPropertyStorage propertyStorage;

        public ConfigurationHolder(IPropertyStorage store)
        {
            propertyStorage = store;
        }

        public AuditConfiguration GetConfiguration()
        {
            return GetCurrentConfiguration();
        }

        public void SetConfiguration(AuditConfiguration configuration)
        {
            SetCurrentConfiguration(configuration);
        }


        
        /// <summary>
        /// Stored as raw text under its own farm property, without the XML envelope or compression
        /// used for the audit configuration; the setter logs the value at debug level.
        /// </summary>
        public string EventServiceConnection
        {
            get
            {
                return GetFarmPropertyName("EventServiceConnectionConfiguration");
            }
            set
            {
                logger.DebugFormat(CultureInfo.InvariantCulture, "Store EventServiceConnection configuration: {0}", value);
                SetFarmPropertyName("EventServiceConnectionConfiguration", value);
            }
        }
        private AuditConfiguration GetCurrentConfiguration()
        {
            logger.Debug("Get current configuration");
            var value = GetFarmPropertyName("EventReceiversConfiguration");
            AuditConfiguration result = StringToAuditConfig(value);
            // The configuration is serialized a second time only for the trace log, so this extra
            // work happens only when tracing is on.
            if (logger.IsTraceEnabled)
            {
                var serializedConfiguration = AuditConfigurationHelper.Serialize(result);
                logger.TraceFormat("Get config: {0}{1}", Environment.NewLine, serializedConfiguration);
            }

            return result;
        }

        private void SetCurrentConfiguration(AuditConfiguration configuration)
        {
            logger.Debug("Store audit configuration in farm property");
            var value = AuditConfigToString(configuration);
            if (logger.IsTraceEnabled)
            {
                var serializedConfiguration = AuditConfigurationHelper.Serialize(configuration);
                logger.TraceFormat("Set config: {0}{1}", Environment.NewLine, serializedConfiguration);
            }

            SetFarmPropertyName("EventReceiversConfiguration", value);
        }


        /// <summary>
        /// Example: a configuration becomes an XML string, then its UTF-8 bytes, then GZip data,
        /// then a PropertyValue with Version 1 whose byte array XmlSerializer writes as base64
        /// text. A null configuration gives an empty string, no bytes and an empty Data array.
        /// </summary>
        private static string AuditConfigToString(AuditConfiguration configuration)
        {
            var cfgString = SerializeConfig(configuration);
            var buf = ZipConfig(xmlEncoding.GetBytes(cfgString));
            return SerializePropertyValue(new PropertyValue(1, buf));

        }

        /// <summary>
        /// Version is not checked on load. For a null or empty property the chain yields empty
        /// Data, no bytes and an empty string, which DeserializeConfig turns into a new
        /// AuditConfiguration.
        /// </summary>
        private static AuditConfiguration StringToAuditConfig(string value)
        {
            var prop = DeserializePropertyValue(value);
            var buf = UnzipConfig(prop.Data);
            return DeserializeConfig(xmlEncoding.GetString(buf));
        }

        private static string SerializeConfig(AuditConfiguration configuration)
        {
            // On a null configuration or a serialization error the result stays empty and the
            // error is only logged.
            string result = string.Empty;
            if (configuration != null)
            {
                try
                {
                    using (StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture))
                    {
                        using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
                        {
                            writer.Formatting = Formatting.None;
                            configSerializer.Serialize(writer, configuration);
                            stringWriter.Flush();
                            result = stringWriter.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("SerializeConfig, unexpected error", ex);
                }
            }

            logger.InfoFormat("SerializeConfig complete");
            return result;
        }

        private static AuditConfiguration DeserializeConfig(string value)
        {
            // Starts from a new AuditConfiguration, which is returned unchanged for empty input or
            // when deserialization throws.
            AuditConfiguration config = new AuditConfiguration();
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    using (StringReader stringReader = new StringReader(value))
                    {
                        config = (AuditConfiguration)configSerializer.Deserialize(stringReader);
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("DeserializeConfig, unexpected error", ex);
                }
            }

            logger.InfoFormat("DeserializeConfig complete");
            return config;
        }
        private static byte[] ZipConfig(byte[] value)
        {
            // Null or empty input returns an empty array and logs a before length of zero.
            byte[] result = new byte[0];
            int lenBefore = 0;
            if (value != null && value.Length != 0)
            {
                lenBefore = value.Length;
                try
                {
                    using (var ms = new MemoryStream())
                    {
                        using (var gZipStream = new GZipStream(ms, CompressionMode.Compress))
                        {
                            gZipStream.Write(value, 0, value.Length);
                        }

                        // ToArray runs only after the GZipStream is disposed, because disposing it
                        // writes the remaining compressed data and the GZip footer into the memory
                        // stream; reading any earlier would give a cut-off archive.
                        result = ms.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("ZipConfig, unexpected error", ex);
                }
            }
            logger.InfoFormat("ZipConfig, before = {0}, after = {1}", lenBefore, result.Length);
            return result;
        }

        private static byte[] UnzipConfig(byte[] value)
        {
            byte[] result = new byte[0];
            int lenBefore = 0;
            if (value != null && value.Length != 0)
            {
                try
                {
                    lenBefore = value.Length;
                    using (var ms = new MemoryStream(value))
                    {
                        using (var gZipStream = new GZipStream(ms, CompressionMode.Decompress))
                        {
                            // The size after decompression is not known in advance, so the data is
                            // read in 4096-byte chunks and added byte by byte to a growing list.
                            List<byte> buffer = new List<byte>();
                            int chunkSize = 1024 * 4;
                            byte[] chunk = new byte[chunkSize];
                            int length;

                            while ((length = gZipStream.Read(chunk, 0, chunkSize)) > 0)
                            {
                                for (int i = 0; i < length; i++)
                                {
                                    buffer.Add(chunk[i]);
                                }
                            }

                            result = buffer.ToArray();
                        }
                    }
                }
                catch (InvalidDataException ex)
                {
                    logger.WarnFormat("UnzipConfig, value is not zip archive", ex);
                    result = value;
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("UnzipConfig, unexpected error", ex);
                }
            }
            logger.InfoFormat("UnzipConfig, before = {0}, after = {1}", lenBefore, result.Length);
            return result;
        }

        private static string SerializePropertyValue(PropertyValue propValue)
        {
            string result = string.Empty;
            if (propValue != null)
            {
                try
                {
                    using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
                    {
                        using (var writer = new XmlTextWriter(stringWriter))
                        {
                            writer.Formatting = Formatting.None;
                            propSerializer.Serialize(writer, propValue);
                            stringWriter.Flush();
                            result = stringWriter.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("SerializeProperty, unexpected error", ex);
                }
            }
            logger.InfoFormat("SerializeProperty complete, lenght = {0}", result.Length);
            logger.TraceFormat("SerializeProperty, value = {0}", result);
            return result;
        }


        private static PropertyValue DeserializePropertyValue(string property)
        {
            // Defaults to version 0 with empty Data, which is what a null or empty property
            // yields.
            PropertyValue value = new PropertyValue(0, new byte[0]);
            if (!string.IsNullOrEmpty(property))
            {
                try
                {
                    using (StringReader stringReader = new StringReader(property))
                    {
                        value = (PropertyValue)propSerializer.Deserialize(stringReader);
                    }
                    logger.TraceFormat("DeserializeProperty, value = {0}", property);
                }
                catch (Exception ex)
                {
                    // When the property is not PropertyValue XML, its raw text is kept as UTF-8
                    // bytes in Data; UnzipConfig then passes those bytes through, so a property
                    // holding bare configuration XML is still read.
                    value.Data = xmlEncoding.GetBytes(property);
                    logger.ErrorFormat("DeserializeConfig, unexpected error", ex);
                }
            }
            logger.InfoFormat("DeserializeConfig complete");
            return value;
        }

        /// <summary>
        /// Both accessors work with any property name under the farm feature id; the configuration
        /// and the connection string use two different names.
        /// </summary>
        public void SetFarmPropertyName(string propertyName, string value)
        {
            propertyStorage.SetPropertyValue(GlobalParameters.FarmFeatureId, propertyName, value);
        }

        public string GetFarmPropertyName(string propertyName)
        {
            return propertyStorage.GetPropertyValue(GlobalParameters.FarmFeatureId, propertyName);
        }
    }
    /// <summary>
    /// Envelope stored in the farm property; XmlSerializer needs the public type and its
    /// parameterless constructor to read it back.
    /// </summary>
    [Serializable()]
    public class PropertyValue
    {
        public PropertyValue() { }

        public PropertyValue(int version, byte[] data)
        {
            Version = version;
            Data = data;

        }

        /// <summary>
        /// Written as 1 on save and left at 0 by the fallback paths; nothing here reads it.
        /// </summary>
        public Int32 Version { get; set; }

        public byte[] Data { get; set; }
    }
}
