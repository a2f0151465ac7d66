/*
 * Holds one managed object's guid and name, a copy of its scope items, and its repository, summary
 * notification and state-in-time configurations, all set once in the constructor. The two path
 * properties combine the collector's own folder under a repository store path with the object
 * guid, giving each managed object its own subfolder in both the short-term and the long-term
 * store.
 */
using System.Collections.Generic;
using System.IO;
using Ellavan.Vma.Common.Configurations;

namespace Ellavan.Vma.Common
{
    public class HostInfo
    {
        #region Fields (6)

        private readonly string m_hostGuid;
        private readonly string m_hostName;
        private readonly RepositoryConfiguration m_repositoryConfiguration;
        private readonly StateInTimeConfiguration m_stateInTimeConfiguration;
        private readonly Dictionary<string, string> m_scopeItemsName;
        private readonly SummaryNotificationConfiguration m_notificationConfiguration;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// moGuid and moName become ManagedObjectGuid and ManagedObjectName; the configurations are
        /// stored as given.
        /// </summary>
        public HostInfo(string moGuid, string moName, IDictionary<string, string> scopeItems,
                        RepositoryConfiguration repositoryConfig,
                        SummaryNotificationConfiguration notificationConfig,
                        StateInTimeConfiguration stateInTimeConfig)
        {
            m_hostGuid = moGuid;
            m_hostName = moName;

            // scopeItems is copied, so later changes to the caller's dictionary do not show here;
            // a null scopeItems throws ArgumentNullException.
            this.m_scopeItemsName = new Dictionary<string, string>(scopeItems);
            this.m_repositoryConfiguration = repositoryConfig;
            this.m_notificationConfiguration = notificationConfig;

            this.m_stateInTimeConfiguration = stateInTimeConfig;
        }

        #endregion Constructors

        #region Properties (8)

        public string ManagedObjectGuid
        {
            get
            {
                return this.m_hostGuid;
            }
        }

        public string ManagedObjectName
        {
            get
            {
                return this.m_hostName;
            }
        }

        public RepositoryConfiguration RepositoryConfiguration
        {
            get
            {
                return this.m_repositoryConfiguration;
            }
        }

        public StateInTimeConfiguration StateInTimeConfiguration
        {
            get
            {
                return this.m_stateInTimeConfiguration;
            }
        }

        /// <summary>
        /// Returns the internal dictionary itself, so changes made through it are seen by every
        /// holder of this HostInfo.
        /// </summary>
        public Dictionary<string, string> ScopeItemsNames
        {
            get
            {
                return this.m_scopeItemsName;
            }
        }

        public SummaryNotificationConfiguration NotificationConfiguration
        {
            get
            {
                return this.m_notificationConfiguration;
            }
        }

        public string SavePath
        {
            get
            {
                // Recomputed on each read from RepositoryConfiguration.StoreDataPath, so a null
                // repository configuration makes this getter throw NullReferenceException.
                return Path.Combine(CollectorConfigStorePaths.GetCollectorOwnPath(this.RepositoryConfiguration.StoreDataPath), this.m_hostGuid);
            }
        }

        public string LongTermSavePath
        {
            get
            {
                // Same layout as SavePath, but rooted at LongTermStoreDataPath.
                return Path.Combine(CollectorConfigStorePaths.GetCollectorOwnPath(this.RepositoryConfiguration.LongTermStoreDataPath), this.m_hostGuid);
            }
        }

        #endregion Properties
    }
}
