/*
 * Holds an audit configuration made of a version string and a MonitoredConfiguration, and can be
 * written by data contract, XML and binary serializers. The constructors, the
 * MonitoredConfiguration setter and the deserialization callbacks keep both the version holder and
 * the monitored configuration non-null, so callers can read them without checks. Clone goes
 * through the copy constructor, which builds a new holder and a new MonitoredConfiguration from
 * the source's.
 */
using Ellavan.Spa.Common;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
    [DataContract(Name = "AuditConfiguration")]
    [XmlRoot(ElementName = "AuditConfiguration")]
    [Serializable]
    public class AuditConfiguration : IVersion, ICloneable<AuditConfiguration>
    {
        /// <summary>
        /// Shared by all instances and returned by GetCurrentVersion; it is separate from the
        /// per-instance version, which may differ.
        /// </summary>
        private static readonly Version currentVersion = new Version(2, 0);
        private MonitoredConfiguration monitoredConfiguration;

        /// <summary>
        /// Left out of binary field serialization; OnDeserializing creates an empty holder so the
        /// Version setter has something to write into.
        /// </summary>
        [NonSerialized]
        private VersionHolder version;

        public AuditConfiguration()
            : this((System.Version)null)
        {
        }

        public AuditConfiguration(Version version)
        {
            this.version = new VersionHolder(version);

            ResetMonitoredConfiguration();
        }

        public AuditConfiguration(AuditConfiguration other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            this.version = new VersionHolder(other.version);
            this.MonitoredConfiguration = new MonitoredConfiguration(other.MonitoredConfiguration);
        }

        [DataMember]
        [XmlAttribute()]
        public string Version
        {
            get { return this.version.Text; }

            set { this.version.Text = value; }
        }

        [DataMember(Name = "MonitoredConfiguration")]
        [XmlElement(ElementName = "MonitoredConfiguration")]
        public MonitoredConfiguration MonitoredConfiguration
        {
            get { return this.monitoredConfiguration; }

            // Assigning null stores a fresh empty configuration instead, so the getter never
            // returns null.
            set { this.monitoredConfiguration = value ?? new MonitoredConfiguration(); }
        }

        public static Version GetCurrentVersion()
        {
            return currentVersion;
        }

        public Version GetVersionNumber()
        {
            return this.version.GetVersionNumber();
        }

        #region ICloneable

        public AuditConfiguration Clone()
        {
            return new AuditConfiguration(this);
        }

        #endregion

        #region Serialization

        [OnDeserializing]
        private void OnDeserializing(StreamingContext ctx)
        {
            // Data contract deserialization does not run constructors, so the holder must exist
            // before the Version member is set.
            this.version = this.version ?? new VersionHolder();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            // Runs after the data is read; if the payload had no MonitoredConfiguration element,
            // an empty one is filled in.
            if (monitoredConfiguration == null)
            {
                ResetMonitoredConfiguration();
            }
        }

        #endregion

        private void ResetMonitoredConfiguration()
        {
            this.monitoredConfiguration = new MonitoredConfiguration();
        }
    }
}
