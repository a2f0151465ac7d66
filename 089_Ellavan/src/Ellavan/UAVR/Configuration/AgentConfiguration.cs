/*
 * Defines the configuration sent to an agent, which ServerConfiguration.GetAgentConfiguration
 * builds, with XML element names fixed by attributes. ToString serializes the whole object with
 * XmlSerializer. Hash takes SHA-1 over that text after GetConfigurationForHash trims its start, so
 * a change to any serialized field that survives the trim alters the hash. GetUserConfiguration
 * passes the video, session and application filter parts on as a UserConfiguration.
 */
#pragma warning disable 1591
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using Configuration;

namespace Ellavan.UAVR.Configuration
{
    [Serializable]
    public class AgentConfiguration : Ellavan.UAVR.Common.IHashProvider
    {
        /// <summary>
        /// Parameterless constructor for XmlSerializer; it leaves UserFilterConfiguration null, and
        /// the serializer then omits that element.
        /// </summary>
        public AgentConfiguration()
        {
        }
        /// <summary>
        /// The argument is ignored. This overload differs only by creating an empty
        /// UserFilterConfiguration, which has both filters off and so has includeAll true.
        /// </summary>
        public AgentConfiguration(bool serializationCrutch)
        {
            this.UserFilterConfiguration = new global::Configuration.UserFilterConfiguration();
        }
        [XmlElement(ElementName = "userFilterCfg")]
        public global::Configuration.UserFilterConfiguration UserFilterConfiguration;

        [XmlElement(ElementName = "videoCfg")]
        public global::Configuration.VideoConfiguration VideoConfiguration = new global::Configuration.VideoConfiguration();

        [XmlElement(ElementName = "sessionCfg")]
        public SessionConfiguration SessionConfiguration = new SessionConfiguration();

        [XmlElement(ElementName = "agentStoragePath")]
        public string AgentStoragePath = @"EllavanCW\v10\";

        [XmlElement(ElementName = "connectPeriod")]
        public int ConnectPeriod = 60000;

        [XmlElement(ElementName = "appFilterCfg")]
        public global::Configuration.ApplicationFilterConfiguration ApplicationFilterConfiguration = new global::Configuration.ApplicationFilterConfiguration();

        /// <summary>
        /// The new object shares these three instances by reference rather than holding copies.
        /// </summary>
        public UserConfiguration GetUserConfiguration()
        {
            return new UserConfiguration
            {
                VideoConfiguration = this.VideoConfiguration,
                SessionConfiguration = this.SessionConfiguration,
                ApplicationFilterConfiguration = this.ApplicationFilterConfiguration
            };
        }

        /// <summary>
        /// Resolves AgentStoragePath under the machine-wide CommonApplicationData folder;
        /// Path.Combine returns AgentStoragePath alone if it is rooted.
        /// </summary>
        public string GetAgentStoragePath()
        {
            var userDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var directory = Path.Combine(userDirectory, this.AgentStoragePath);
            return directory;
        }

        /// <summary>
        /// Include filter switched on with no entries: includeAll is false and includeSids is
        /// empty.
        /// </summary>
        public static UserFilterConfiguration EmptyFilterConfiguration()
        {
            return new UserFilterConfiguration()
            {
                useIncludeFilter = true,
                includeFilter = new List<UserFilterEntry>()
            };
        }

        #region IHashProvider Members

        /// <summary>
        /// Drops the start of the serialized XML before hashing. Each pass searches for
        /// "&lt;uniqueId" from one past the previous hit, and the result starts one character after
        /// the second hit's '&lt;'. If the text has fewer than two matches, the miss returns -1,
        /// lastIndex falls back to 0 and the whole text is hashed.
        /// </summary>
        private string GetConfigurationForHash()
        {
            var result = this.ToString();
            int lastIndex = 0;

            for (int i = 0; i < 2; i++)
            {
                lastIndex = result.IndexOf("<uniqueId", lastIndex) + 1;
            }

            return result.Substring(lastIndex);
        }

        public byte[] Hash
        {
            get
            {
                // Encoding.Default depends on the system, so non-ASCII text can hash differently
                // on machines with different code pages; a new provider is created on each read.
                return (new SHA1CryptoServiceProvider()).ComputeHash(Encoding.Default.GetBytes(this.GetConfigurationForHash()));
            }
        }

        #endregion

        /// <summary>
        /// Full XML document from XmlSerializer; the declaration names utf-16 because StringWriter
        /// reports that encoding.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            using (var writer = new StringWriter(builder))
            {
                var serializer = new XmlSerializer(typeof(AgentConfiguration));
                serializer.Serialize(writer, this);
            }

            return builder.ToString();
        }
    }
}
