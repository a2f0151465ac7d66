using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;

namespace Ellavan.Spa.Core
{
    /// <summary>
    ///     Provides an access to the MembershipTracker.Console configuration.
    /// </summary>
    public class ProxyConsoleConfigurationProvider : CommonConfiguration<HostItemKey, SpaServiceConfiguration>, IConsoleConfiguration
    {
        private readonly ICollection<Range<Version>> _supportedAgents;
        private readonly string _supportedAgentsFolder;

        /// <summary>
        /// 005's form: the configuration is read under its own lock.
        /// </summary>
        public ProxyConsoleConfigurationProvider(IRootNode node, SpaServiceConfiguration holder, string supportedAgentsFolder)
            : this(node, holder, supportedAgentsFolder, new MonitorResourceLock())
        {
        }

        internal ProxyConsoleConfigurationProvider(
            IRootNode node,
            SpaServiceConfiguration holder,
            string supportedAgentsFolder,
            ILockPolicy lockPolicy)
            : base(node, holder, ProductInfo.Get().SubProductName, lockPolicy)
        {
            _supportedAgentsFolder = supportedAgentsFolder;
            // Starts empty, so SupportedAgents yields no ranges until the setter is called.
            _supportedAgents = new List<Range<Version>>();
        }

        /// <summary>
        ///     Gets full path to the file that contains AD information against which changes are reported.
        /// </summary>
        /// <param name="forestName">
        ///     The name of the forest.
        /// </param>
        public string GetMembershipDatabaseFileName(string forestName)
        {
            // The forestName argument is not used, so every forest resolves to the same
            // NwMembershipDB.db file under AuditArchiveDataPath.
            string result = Path.Combine(AuditArchiveDataPath, "NwMembershipDB.db");
            return result;
        }

        /// <summary>
        ///     Gets full path to the file that contains supported Agent versions.
        /// </summary>
        /// <summary>
        /// The state-in-time collect status file of the item (005's host).
        /// </summary>
        public string SitCollectStatusFilename
        {
            get { return Path.Combine(SitDataPath, "CollectStatus.json"); }
        }

        /// <summary>
        /// The folder of the SharePoint groups, roles and view events caches (005's host).
        /// </summary>
        public string ProviderStoreCacheDataPath
        {
            get { return Path.Combine(DataPath, "ProviderStoreCache"); }
        }

        public string SupportedAgentsFileName
        {
            // Rebuilt on each read from the folder given to the constructor.
            get { return Path.Combine(_supportedAgentsFolder, "SupportedVersions.xml"); }
        }

        /// <summary>
        ///     Gets or sets supported Agent versions.
        /// </summary>
        public IEnumerable<Range<Version>> SupportedAgents
        {
            get { return _supportedAgents; }

            set
            {
                // Rejects null, so the collection is never replaced by nothing.
                if (value == null)
                    throw new ArgumentNullException("value");

                // Assign fills the existing collection from value instead of replacing the
                // reference, so the instance handed out by the getter stays the same one.
                _supportedAgents.Assign(value);
            }
        }
    }
}
