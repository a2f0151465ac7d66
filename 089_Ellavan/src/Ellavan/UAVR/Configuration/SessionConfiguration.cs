/*
 * Defines the per-session recording limits and storage settings, and the UserConfiguration subset
 * of the agent configuration. SessionConfiguration sets its defaults in the constructor, resolves
 * its relative storage path under the current user's LocalApplicationData folder and prints a
 * readable summary. UserConfiguration serializes itself with XmlSerializer and hashes the whole
 * XML text with SHA-1, so a change to any serialized field of its three parts changes the hash.
 */
#pragma warning disable 1591

using System;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Ellavan.UAVR.Configuration
{
	[Serializable]
	public class SessionConfiguration
	{
        /// <summary>
        /// Defaults: IdleTimeout 600000, MaxSessionLength 3600000, NonVideoSessionLength 300000,
        /// and MinFreeSpace 500 × 1024 × 1024 = 524288000; PrivacyMessage stays null.
        /// </summary>
        public SessionConfiguration()
        {
            this.IdleTimeout = 10*60*1000;
            this.MaxSessionLength = 60*60*1000;
            this.NonVideoSessionLength = 5 * 60 * 1000;
            this.UserStoragePath = @"EllavanCW\v10\recordings\";
            this.MinFreeSpace = 500L * 1024L * 1024L;
        }
        /// <summary>
        /// Unsigned, so XmlSerializer fails to read a negative value from the XML.
        /// </summary>
        [XmlElement(ElementName = "idleTimeout")]
        public uint IdleTimeout;

        [XmlElement(ElementName = "maxSessionLength")]
        public uint MaxSessionLength;

        [XmlElement(ElementName = "nonVideoSessionLength")]
        public uint NonVideoSessionLength;

        [XmlElement(ElementName = "userStoragePath")]
        public string UserStoragePath;

        [XmlElement(ElementName = "minFreeSpace")]
        public long MinFreeSpace;

        [XmlElement(ElementName = "privacyMessage")]
        public string PrivacyMessage;

        /// <summary>
        /// Defaults to true while PrivacyMessage is null, so ToString prints an empty message until
        /// one is set.
        /// </summary>
        [XmlElement(ElementName = "privacyMessageEnabled")]
        public bool PrivacyMessageEnabled = true;

        /// <summary>
        /// Per-user location: LocalApplicationData resolves for the account running the code,
        /// unlike AgentConfiguration.GetAgentStoragePath, which uses the machine-wide folder.
        /// </summary>
        public string GetStoragePath()
        {
            var userDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var directory = Path.Combine(userDirectory, this.UserStoragePath);
            return directory;
        }

        /// <summary>
        /// The "completed" subfolder of the storage path, kept with a trailing backslash.
        /// </summary>
        public string GetCompletedPath()
        {
            return Path.Combine(this.GetStoragePath(), @"completed\");
        }

        /// <summary>
        /// storage_path shows the resolved path, so the text depends on the user running it;
        /// privacy_message shows "disabled" when PrivacyMessageEnabled is false.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendLine(string.Format("idle_timeout: {0}",            this.IdleTimeout                            ));
            sb.AppendLine(string.Format("max_session_length: {0}",      this.MaxSessionLength                       ));
            sb.AppendLine(string.Format("non_video_session_length: {0}",this.NonVideoSessionLength                  ));
            sb.AppendLine(string.Format("storage_path: {0}",            this.GetStoragePath()                       ));
            sb.AppendLine(string.Format("min_free_space: {0}",          this.MinFreeSpace                           ));
            sb.AppendLine(string.Format("privacy_message: {0}",         this.PrivacyMessageEnabled ? this.PrivacyMessage : "disabled"));

            return sb.ToString();
        }
    }

	/// <summary>
	/// AgentConfiguration.GetUserConfiguration builds this. The fields stay null unless set, and
	/// XmlSerializer leaves null fields out of the XML.
	/// </summary>
	[Serializable]
	public class UserConfiguration : Ellavan.UAVR.Common.IHashProvider
	{
        [XmlElement(ElementName = "videoCfg")]
        public global::Configuration.VideoConfiguration VideoConfiguration;
        
        [XmlElement(ElementName = "sessionCfg")]
        public SessionConfiguration SessionConfiguration;
        
        [XmlElement(ElementName = "appFilterCfg")]
        public global::Configuration.ApplicationFilterConfiguration ApplicationFilterConfiguration;

        public byte[] Hash
        {
            get
            {
                // Unlike AgentConfiguration.Hash, this skips no part of the XML before hashing.
                return (new SHA1CryptoServiceProvider()).ComputeHash(Encoding.Default.GetBytes(this.ToString()));
            }
        }

        /// <summary>
        /// Serializes as UserConfiguration, so the element names come from the XmlElement
        /// attributes above.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            using (var writer = new StringWriter(builder))
            {
                var serializer = new XmlSerializer(typeof(UserConfiguration));
                serializer.Serialize(writer, this);
            }

            return builder.ToString();
        }
    }

}
