/*
 * Supplies an email sender with license, host metadata, summary, collector and recipient data.
 * Each piece comes from a virtual Get method, so a subclass can override one part and keep the
 * rest. Every property except SendChanges computes its value on first read and returns the cached
 * object after that. Reading CollectorData creates a working directory on disk, and Dispose
 * deletes it, so the provider must be disposed once the email has been built.
 */
using Ellavan.AuditCore;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Email.Sender;
using Ellavan.Vma.Common.Properties;
using Ellavan.Vma.Host.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.Vma.Common.EmailArgsProvider
{
    internal abstract class CommonEmailSenderArgsProvider : IEmailSenderArgsProvider, IDisposable
    {
        protected readonly HostInfo hostInfo;
        protected readonly ILicenseManager licenseManager;
        protected readonly CollectResult collectResult;
        /// <summary>
        /// Set only when GetCollectorData runs. If it stays null, CleanupWorkingFolder has nothing
        /// to delete.
        /// </summary>
        private string _workingDir;
        private LicenseArgs _license;
        private MetaDataArgs _metadata;
        private SummaryDataArgs _summaryData;
        private CollectorDataArgs _collectorData;
        private IEnumerable<IACNode> _changesNodes;
        private IEnumerable<SummaryItem> _summaries;
        private IEnumerable<RecipientItem> _recepients;

        public CommonEmailSenderArgsProvider(HostInfo hostInfo, ILicenseManager licenseManager, CollectResult collectResult)
        {
            if (hostInfo == null)
            {
                throw new ArgumentNullException("hostInfo");
            }
            if (licenseManager == null)
            {
                throw new ArgumentNullException("licenseManager");
            }
            this.hostInfo = hostInfo;
            this.collectResult = collectResult;
            this.licenseManager = licenseManager;
        }

        /// <summary>
        /// This property is not cached, so the override is asked on every read. The base answer is
        /// false.
        /// </summary>
        public bool SendChanges { get { return GetSendChanges(); } }
        /// <summary>
        /// The null-coalescing assignment caches the first result. If a Get method returned null,
        /// it would be called again on the next read.
        /// </summary>
        public LicenseArgs License { get { return _license ?? (_license = GetLicense()); } }
        public MetaDataArgs MetaData { get { return _metadata ?? (_metadata = GetMetaData()); } }
        public SummaryDataArgs SummaryData { get { return _summaryData ?? (_summaryData = GetSummaryData()); } }
        public CollectorDataArgs CollectorData { get { return _collectorData ?? (_collectorData = GetCollectorData()); } }
        public IEnumerable<IACNode> ChangesNodes { get { return _changesNodes ?? (_changesNodes = GetChangesNodes()); } }
        public IEnumerable<SummaryItem> Summaries { get { return _summaries ?? (_summaries = GetSummaries()); } }
        public IEnumerable<RecipientItem> Recipients { get { return _recepients ?? (_recepients = GetRecepients()); } }

        public void Dispose()
        {
            CleanupWorkingFolder();
        }

        protected virtual bool GetSendChanges()
        {
            return false;
        }
        protected virtual LicenseArgs GetLicense()
        {
            ILicense license = licenseManager.GetLicense();
            // Only the whole-day component of DaysLeft is kept, so 2 days 20 hours gives 2. A null
            // DaysLeft becomes Int64.MaxValue.
            return new LicenseArgs {
                DaysLeft = (long?)license.DaysLeft?.Days ?? Int64.MaxValue,
                LicenseType = license.LicenseType,
                IsOutOfComliance = license.IsOutOfCompliance
            };
        }
        protected virtual MetaDataArgs GetMetaData()
        {
            return new MetaDataArgs
            {
                DisplayWorkstation = true,
                ComputerName = Utils.GetFqdn(),
                CollectorName = EmailConstants.CollectorName,
                CollectorSiteCode = EmailConstants.CollectorSiteCode
            };
        }
        protected virtual SummaryDataArgs GetSummaryData()
        {
            return new SummaryDataArgs
            {
                IsFirstCollection = false,
                State = GetCollectionState().ToString(),
                AttachmentFileName = EmailConstants.AttachmentsFileName,
                EmailSubject = Resources.Email_Subject_Format,
                CompressAttachment = hostInfo.NotificationConfiguration.CompressAttachment,
                SendChangesInAttachment = hostInfo.NotificationConfiguration.SendChangesInAttachment,
            };
        }
        protected virtual CollectorDataArgs GetCollectorData()
        {
            // A new unique path under the store data path is produced on each call. Because
            // CollectorData caches its result, this runs once per provider unless a subclass calls
            // it directly.
            _workingDir = CollectorConfigStorePaths.GetCollectorUnicueRandomPath(hostInfo.RepositoryConfiguration.StoreDataPath);
            Directory.CreateDirectory(_workingDir);

            return new CollectorDataArgs
            {
                XSLTPackMode = XsltPack.Digest.ToString(),
                CollectorGuid = CollectorConfigStorePaths.CollectorGuid,
                WorkingDirectory = _workingDir,
                ManagedObjectGUID = hostInfo.ManagedObjectGuid
            };
        }
        protected virtual IEnumerable<RecipientItem> GetRecepients()
        {
            // Each entry's key becomes the address and its value becomes the enabled flag. Select
            // is deferred, so the cached sequence reads the configuration again each time it is
            // enumerated.
            var recepients = hostInfo.NotificationConfiguration.EmailRecipients;
            return recepients.Select(i => new RecipientItem { Address = i.Key, IsEnable = i.Value });
        }
        protected virtual IEnumerable<IACNode> GetChangesNodes() { return Enumerable.Empty<IACNode>(); }
        protected virtual IEnumerable<SummaryItem> GetSummaries() { return Enumerable.Empty<SummaryItem>(); }

        /// <summary>
        /// Error takes precedence over Warning. A result carrying both flags maps to Error, and one
        /// carrying neither maps to None.
        /// </summary>
        private CollectionState GetCollectionState()
        {
            if (collectResult.HasFlag(CollectResult.Error)) { return CollectionState.Error; }
            if (collectResult.HasFlag(CollectResult.Warning)) { return CollectionState.Warning; }

            return CollectionState.None;
        }
        private void CleanupWorkingFolder()
        {
            // A failed delete is only traced, not thrown, so Dispose does not fail here. The
            // exists check skips the delete when the directory is already gone.
            if (!String.IsNullOrEmpty(_workingDir) && Directory.Exists(_workingDir) && !DirectoryHelper.TryDeleteDirectory(_workingDir))
            {
                System.Diagnostics.Trace.TraceWarning("Working directory cleanup failed - " + _workingDir);
            }
        }
    }
}
