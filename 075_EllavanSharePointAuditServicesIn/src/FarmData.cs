/*
 * Serializable farm description keyed by the Guid passed to the base ObjectIdentifier. The
 * constructor fills every member with a non-null default except FarmAccount. The OnDeserialized
 * hook re-creates any collection left null after deserialization, so callers can add to Features,
 * Solutions, ManagedAccounts and Services without null checks. The collection setters are private,
 * so the public Reset methods are the only way to replace a collection, and each one swaps in a
 * new empty collection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class FarmData : ObjectIdentifier
    {
        [DataMember(IsRequired = true)]
        public DatabaseInfo ConfigDatabase { get; set; }

        [DataMember(IsRequired = true)]
        public Version Version { get; set; }

        [DataMember(IsRequired = true)]
        public ICollection<FeatureData> Features { get; private set; }

        [DataMember(IsRequired = true)]
        public ICollection<SolutionData> Solutions { get; private set; }

        /// <summary>
        /// A HashSet with the default string comparer, so adding the same account name twice keeps
        /// one entry, while names that differ only in case are kept apart.
        /// </summary>
        [DataMember(IsRequired = true)]
        public HashSet<string> ManagedAccounts { get; private set; }

        [DataMember(IsRequired = true)]
        public ICollection<ServiceData> Services { get; private set; }

        [DataMember(IsRequired = true)]
        public SharePointAccount FarmAccount { get; set; }

        public FarmData(Guid id)
            : base(id)
        {
            // These defaults are placeholders: a new DatabaseInfo and Version 0.0, while
            // FarmAccount stays null until it is set.
            ConfigDatabase = new DatabaseInfo();
            Version = new Version();
            FarmAccount = null;
            ResetFeatures();
            ResetSolutions();
            ResetManagedAccounts();
            ResetServiceAccounts();
        }

        # region ShouldSerialize...()

        /// <summary>
        /// Each ShouldSerialize method returns true only when its collection holds at least one
        /// element.
        /// </summary>
        public bool ShouldSerializeFeatures()
        {
            return Features.Count > 0;
        }

        public bool ShouldSerializeSolutions()
        {
            return Solutions.Count > 0;
        }

        public bool ShouldSerializeManagedAccounts()
        {
            return ManagedAccounts.Count > 0;
        }

        public bool ShouldSerializeServiceAccounts()
        {
            return Services.Count > 0;
        }

        # endregion ShouldSerialize...()

        public void ResetFeatures()
        {
            Features = new List<FeatureData>();
        }

        public void ResetSolutions()
        {
            Solutions = new List<SolutionData>();
        }

        public void ResetManagedAccounts()
        {
            ManagedAccounts = new HashSet<string>();
        }

        public void ResetServiceAccounts()
        {
            Services = new List<ServiceData>();
        }

        # region Evolution

        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (Features == null)
            {
                ResetFeatures();
            }
            if (Solutions == null)
            {
                ResetSolutions();
            }
            if (ManagedAccounts == null)
            {
                ResetManagedAccounts();
            }
            if (Services == null)
            {
                ResetServiceAccounts();
            }
        }

        # endregion Evolution
    }
}
