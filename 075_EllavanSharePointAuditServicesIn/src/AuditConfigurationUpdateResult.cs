using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// Contains failed configuration items during deleting/adding individual audit configuration.
    /// </summary>
    [DataContract]
    public class AuditConfigurationUpdateResult
    {
        /// <summary>
        /// The backing fields are never null: the setters swap null for an empty status, and
        /// OnDeserialized covers data received without these members.
        /// </summary>
        private AuditConfigurationItemsStatus removedConfiguration;
        private AuditConfigurationItemsStatus addedConfiguration;

        public AuditConfigurationUpdateResult()
        {
            ResetRemovedConfiguration();
            ResetAddedConfiguration();
        }

        /// <summary>
        /// Configuration items with security operations that require unselecting audit on configuration delete are successfully removed.
        /// Configuration items with security operations that do not require unselecting audit on configuration delete are NOT removed in any case.
        /// </summary>
        [DataMember]
        public AuditConfigurationItemsStatus RemovedConfiguration
        {
            get
            {
                return removedConfiguration;
            }
            set
            {
                // Assigning null stores a new empty status, so ShouldSerialize calls can never
                // throw on a null value.
                removedConfiguration = value ?? new AuditConfigurationItemsStatus();
            }
        }

        /// <summary>
        /// Configuration items with security operations that require setting audit on configuration add may be skipped if audit could not be set.
        /// Configuration items with security operations that do not require setting audit on configuration add are always added.
        /// </summary>
        [DataMember]
        public AuditConfigurationItemsStatus AddedConfiguration
        {
            get
            {
                return addedConfiguration;
            }
            set
            {
                addedConfiguration = value ?? new AuditConfigurationItemsStatus();
            }
        }

        /// <summary>
        /// Delegates to the status object itself, so an empty result can be left out of the output.
        /// </summary>
        public bool ShouldSerializeRemovedConfiguration()
        {
            return removedConfiguration.ShouldSerialize();
        }

        /// <summary>
        /// Kept private so that the only ways to replace the status are through the null-guarding
        /// setters.
        /// </summary>
        private void ResetRemovedConfiguration()
        {
            removedConfiguration = new AuditConfigurationItemsStatus();
        }

        public bool ShouldSerializeAddedConfiguration()
        {
            return addedConfiguration.ShouldSerialize();
        }

        private void ResetAddedConfiguration()
        {
            addedConfiguration = new AuditConfigurationItemsStatus();
        }

        # region Evolution

        /// <summary>
        /// The DataContractSerializer may write backing fields without using the setters, and it
        /// does not run constructors, so null values are repaired here.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (removedConfiguration == null)
            {
                ResetRemovedConfiguration();
            }
            if (addedConfiguration == null)
            {
                ResetAddedConfiguration();
            }
        }

        # endregion Evolution
    }
}
