/*
 * Pairs two AuditConfigurationItemStatus values, one for removed and one for added configuration,
 * and keeps both non-null. The setters replace null with a new empty status, the default
 * constructor creates both, and the deserialization hook fills any field still null.
 * ShouldSerialize delegates to each status's own ShouldSerialize, so the result has something to
 * write only when either side has content. Clone and the copy constructor deep-copy both sides.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
    [Serializable]
    [DataContract]
    public class AuditConfigurationItemUpdateResult : Common.ICloneable<AuditConfigurationItemUpdateResult>
    {
        public AuditConfigurationItemUpdateResult()
        {
            ResetRemovedConfiguration();
            ResetAddedConfiguration();
        }

        public AuditConfigurationItemUpdateResult(AuditConfigurationItemUpdateResult other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Relies on other's statuses being non-null, which the setters and hook maintain; each
            // is cloned so the copy owns separate instances.
            this.RemovedConfiguration = other.RemovedConfiguration.Clone();
            this.AddedConfiguration = other.AddedConfiguration.Clone();
        }

        [DataMember]
        public AuditConfigurationItemStatus RemovedConfiguration
        {
            get
            {
                return this.removedConfiguration;
            }
            set
            {
                this.removedConfiguration = value ?? new AuditConfigurationItemStatus();
            }
        }

        [DataMember]
        public AuditConfigurationItemStatus AddedConfiguration
        {
            get
            {
                return this.addedConfiguration;
            }
            set
            {
                this.addedConfiguration = value ?? new AuditConfigurationItemStatus();
            }
        }

        public AuditConfigurationItemUpdateResult Clone()
        {
            return new AuditConfigurationItemUpdateResult(this);
        }

        /// <summary>
        /// Empties both statuses in place instead of replacing them, so references held to
        /// RemovedConfiguration or AddedConfiguration stay attached to this result.
        /// </summary>
        public void Clear()
        {
            RemovedConfiguration.Clear();
            AddedConfiguration.Clear();
        }

        public bool ShouldSerialize()
        {
            return ShouldSerializeRemovedConfiguration() || ShouldSerializeAddedConfiguration();
        }

        public bool ShouldSerializeRemovedConfiguration()
        {
            return this.removedConfiguration.ShouldSerialize();
        }

        public void ResetRemovedConfiguration()
        {
            this.removedConfiguration = new AuditConfigurationItemStatus();
        }

        public bool ShouldSerializeAddedConfiguration()
        {
            return this.addedConfiguration.ShouldSerialize();
        }

        public void ResetAddedConfiguration()
        {
            this.addedConfiguration = new AuditConfigurationItemStatus();
        }

        /// <summary>
        /// The constructor does not run during data contract deserialization, so missing members
        /// would otherwise leave the fields null and make Clear and ShouldSerialize throw.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (this.removedConfiguration == null)
            {
                ResetRemovedConfiguration();
            }

            if (this.addedConfiguration == null)
            {
                ResetAddedConfiguration();
            }
        }

        private AuditConfigurationItemStatus removedConfiguration;

        private AuditConfigurationItemStatus addedConfiguration;
    }
}
