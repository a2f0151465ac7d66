/*
 * Presents a collector profile, held in four configuration parts (auditor settings, meta
 * information, managed-object settings and audited-system settings), as flat properties. Most
 * properties read and write straight through to nested fields of those parts, so a change made
 * here lands in the same part objects that the internal part properties return. Composite values
 * are rebuilt on each read. ReportOptions folds four collected-action flags into one flags value,
 * ThreadLimits and TimeLimits copy map entries into new objects, and ManagedItems turns each scope
 * item into a DiscoverySharedObject keyed to its optional credentials. DefaultConfig fills a new
 * CollectorConfig with starting values.
 */
using System;
using System.Collections.Generic;
using FSCRLib.ConfServer.ConfigMap2;
using FSCRLib.ConfServer.DsoMap2;
using sessioninterfaces;
using sessioninterfaces.ComputerCollectionTypes;
using Impl = FSCRLib.Impl;
using System.Net;
using FSCRLib.TaskInfo;
namespace FSCRLib.ConfServer
{
    public class CollectorConfig2
    {
        /// <summary>
        /// The four part objects start as new instances, so the chained getters below can read
        /// nested fields of a fresh profile without null checks as long as the parts are not
        /// replaced with null.
        /// </summary>
        private AuditorCommonSettings auditorConfig = new AuditorCommonSettings();
        internal AuditorCommonSettings AuditorConfig
        {
            get { return auditorConfig; }
            set { auditorConfig = value; }
        }
        private MetaInformationType metaInfo = new MetaInformationType();
        internal MetaInformationType MetaInfo
        {
            get { return metaInfo; }
            set { metaInfo = value; }
        }
        private ManagedObjectConfig moConfig = new ManagedObjectConfig();
        internal ManagedObjectConfig MoConfig
        {
            get { return moConfig; }
            set { moConfig = value; }
        }
        private AuditedSystemConfig auditedSystemConfig = new AuditedSystemConfig();
        internal AuditedSystemConfig AuditedSystemConfig
        {
            get { return auditedSystemConfig; }
            set { auditedSystemConfig = value; }
        }
        private Guid profileId;
        public Guid ProfileId
        {
            get { return profileId; }
            set { profileId = value; }
        }
        /// <summary>
        /// Reads the managed-object DisplayName, which ManagedObjectConfig marks with
        /// TranslateMember("Name").
        /// </summary>
        public string ProfileDisplayName
        {
            get { return moConfig.DisplayName; }
        }
        /// <summary>
        /// Maps to AuditedSystemConfig.CollectorEnabled, so enabling the profile here writes into
        /// the shared audited-system part.
        /// </summary>
        public bool IsEnabled
        {
            get { return auditedSystemConfig.CollectorEnabled; }
            set { auditedSystemConfig.CollectorEnabled = value; }
        }
        /// <summary>
        /// Returns null only when the managed-object AccountInfo has been cleared; a new
        /// ManagedObjectConfig starts with an empty AccountInfoType, so a fresh profile yields its
        /// unset UserName rather than null.
        /// </summary>
        public string UserAccount
        {
            get
            {
                if (moConfig.AccountInfo == null)
                    return null;
                return moConfig.AccountInfo.UserName;
            }
        }
        /// <summary>
        /// Follows the same null rule as UserAccount, returning the password as AccountInfo holds
        /// it.
        /// </summary>
        public string UserPassword
        {
            get
            {
                if (moConfig.AccountInfo == null)
                    return null;
                return moConfig.AccountInfo.Password;
            }
        }
        /// <summary>
        /// Has no null check and relies on ShortTermArchive being present, which
        /// AuditorCommonSettings creates on construction.
        /// </summary>
        public string ShortTermSavePath
        {
            get
            {
                return auditorConfig.ShortTermArchive.Path;
            }
        }
        public bool StateInTimeEnabled
        {
            get { return auditedSystemConfig.StateInTime.Enabled; }
            set { auditedSystemConfig.StateInTime.Enabled = value; }
        }
        /// <summary>
        /// DACL reporting is the StateInTime ProvideFilePermissions flag, while
        /// DaclWithShareLevelReporting below is a separate flag in the same section.
        /// </summary>
        public bool DaclReporting
        {
            get { return auditedSystemConfig.StateInTime.ProvideFilePermissions; }
            set { auditedSystemConfig.StateInTime.ProvideFilePermissions = value; }
        }
        /// <summary>
        /// Has only a getter that returns false, whatever the stored configuration holds.
        /// </summary>
        public bool SaclReporting
        {
            get { return false; }
        }
        public bool DaclWithShareLevelReporting
        {
            get { return auditedSystemConfig.StateInTime.ProvideFilePlusSharePermissions; }
            set { auditedSystemConfig.StateInTime.ProvideFilePlusSharePermissions = value; }
        }
        /// <summary>
        /// Read from the Na80MovedOptions state-in-time reporting block rather than from the
        /// StateInTime section used by the properties above.
        /// </summary>
        public bool SitStoreNullMask
        {
            get
            {
                return auditedSystemConfig.Na80MovedOptions.StateInTimeReporting.StoreNullMask;
            }
        }
        public bool SitIncludeOwnership
        {
            get { return auditedSystemConfig.StateInTime.IncludeOwnership; }
        }
        public bool SitEnableS4uDebugMode
        {
            get { return auditedSystemConfig.Na80MovedOptions.StateInTimeReporting.EnableS4uDebugMode; }
        }
        public int AcBulkSize
        {
            get { return metaInfo.Collectors.AcBulkSize; }
        }
        /// <summary>
        /// The getter falls back to defaultUseAgent while Agents is null, and the setter replaces
        /// Agents with a new AgentsType. After the first set, the getter reads the stored flag and
        /// the fallback no longer applies.
        /// </summary>
        public bool UseAgent
        {
            get
            {
                if (moConfig.Agents == null)
                    return defaultUseAgent;
                return moConfig.Agents.Enabled;
            }
            set
            {
                moConfig.Agents = new ManagedObjectConfig.AgentsType();
                moConfig.Agents.Enabled = value;
            }
        }
        private string rawAuditedSystemNode;
        public string RawAuditedSystemNode
        {
            get { return rawAuditedSystemNode; }
            set { rawAuditedSystemNode = value; }
        }
        public bool ConfigureAuditOnServers
        {
            get { return moConfig.AuditAutoConfiguration; }
            set { moConfig.AuditAutoConfiguration = value; }
        }
        /// <summary>
        /// Built on each read by OR-ing one flag per enabled collected action: failed modifications
        /// give Failed, failed reads give FailedAccess, successful modifications give Changes and
        /// successful reads give Access. With the CollectedActionsType defaults only
        /// SuccessfulModificationsEnabled is true, which gives Changes; if FailedReadsEnabled is
        /// also set, the result is FailedAccess | Changes.
        /// </summary>
        public ReportOptions ReportOptions
        {
            get
            {
                ReportOptions ro = ReportOptions.None;
                var co = this.AuditedSystemConfig.CollectedActions;
                if (co.FailedModificationsEnabled)
                {
                    ro |= ReportOptions.Failed;
                }
                if (co.FailedReadsEnabled)
                {
                    ro |= ReportOptions.FailedAccess;
                }
                if (co.SuccessfulModificationsEnabled)
                {
                    ro |= ReportOptions.Changes;
                }
                if (co.SuccessfulReadsEnabled)
                {
                    ro |= ReportOptions.Access;
                }
                return ro;
            }
        }
        private bool defaultUseAgent;
        public bool ReportAuditAceChanges
        {
            get { return auditedSystemConfig.Na80MovedOptions.FsaConfiguration.ReportAuditAceChanges; }
        }
        /// <summary>
        /// Always EventLogOnly, with no stored value behind it.
        /// </summary>
        public ProcessingMode ProcMode
        {
            get { return ProcessingMode.EventLogOnly; }
        }
        /// <summary>
        /// Each read builds a new ThreadLimits by copying every key/value pair of the
        /// FsaConfiguration ThreadLimits map into Settings. Adding or removing entries on the
        /// returned object leaves the map unchanged.
        /// </summary>
        public Impl.ThreadLimits ThreadLimits
        {
            get
            {
                var res = new Impl.ThreadLimits();
                foreach (var kvp in auditedSystemConfig.Na80MovedOptions.FsaConfiguration.ThreadLimits.GetMap())
                {
                    res.Settings.Add(new Impl.SectionToValue<int>(kvp.Key, kvp.Value));
                }
                return res;
            }
        }
        /// <summary>
        /// Built the same way as ThreadLimits, from the TimeLimits map.
        /// </summary>
        public Impl.TimeLimits TimeLimits
        {
            get
            {
                var res = new Impl.TimeLimits();
                foreach (var kvp in auditedSystemConfig.Na80MovedOptions.FsaConfiguration.TimeLimits.GetMap())
                {
                    res.Settings.Add(new Impl.SectionToValue<int>(kvp.Key, kvp.Value));
                }
                return res;
            }
        }
        /// <summary>
        /// These internal accessors read straight from the FsaConfiguration section under
        /// Na80MovedOptions.
        /// </summary>
        internal ThreadSettingsType ThreadSettings
        {
            get { return auditedSystemConfig.Na80MovedOptions.FsaConfiguration.ThreadSettings; }
        }
        internal OntapFineTuningType OntapFineTuning
        {
            get { return auditedSystemConfig.Na80MovedOptions.FsaConfiguration.OntapFineTuning; }
        }
        internal IsilonFineTuningType IsilonFineTuning
        {
            get { return auditedSystemConfig.Na80MovedOptions.FsaConfiguration.IsilonFineTuning; }
        }
        internal AuditAutoConfigType AuditAutoConfig
        {
            get { return auditedSystemConfig.Na80MovedOptions.FsaConfiguration.AuditAutoConfig; }
        }
        internal string AgentHostServer
        {
            get { return auditedSystemConfig.Na80MovedOptions.FsaConfiguration.AgentHostServer; }
        }
        internal ErrorLimitsType ErrorLimits
        {
            get { return auditedSystemConfig.Na80MovedOptions.FsaConfiguration.ErrorLimits; }
        }
        internal DfsFineTuningType DfsFineTuning
        {
            get { return auditedSystemConfig.Na80MovedOptions.FsaConfiguration.DfsFineTuning; }
        }
        internal int SslProtocolMask
        {
            get { return auditedSystemConfig.Na80MovedOptions.FsaConfiguration.SslProtocolMask; }
        }
        internal bool EnrichAuditLogsWithFileSystemData
        {
            get { return auditedSystemConfig.Na80MovedOptions.FsaConfiguration.EnrichAuditLogsWithFileSystemData; }
        }
        /// <summary>
        /// Rebuilt from ComputerCollectionItems on every read, so each call returns a new
        /// dictionary.
        /// </summary>
        public IDictionary<DiscoverySharedObject, NetworkCredential> ManagedItems
        {
            get
            {
                return BuildManagedItems(auditedSystemConfig.ComputerCollectionItems);
            }
        }
        /// <summary>
        /// Converts each scope item to a DiscoverySharedObject by testing its concrete type against
        /// five supported kinds, each paired with a predefined platform. Items of any other type
        /// are skipped. An item whose conversion throws is traced and skipped. The dictionary value
        /// is a NetworkCredential only when the item has AccountInfo with DefaultAccount false, and
        /// null otherwise.
        /// </summary>
        private IDictionary<DiscoverySharedObject, NetworkCredential> BuildManagedItems(IEnumerable<DsoType> dsoList)
        {
            var res = new Dictionary<DiscoverySharedObject, NetworkCredential>();

            foreach (var o in dsoList)
            {
                DiscoverySharedObject dso;
                try
                {
                    SharedObjectSource src = null;
                    Platform p;
                    if (o is WindowsFileShareDsoType)
                    {
                        src = new WindowsFileShareSource(((WindowsFileShareDsoType)o).AuditItemValue);
                        p = BaseEntry.GetPredefinedPlatfomById(PredefinedPlatform.WindowsFileSystem);
                    }
                    else if (o is ComputerNameDsoType)
                    {
                        src = new ComputerNameSource(((ComputerNameDsoType)o).AuditItemValue);
                        p = BaseEntry.GetPredefinedPlatfomById(PredefinedPlatform.Computer);
                    }
                    else if (o is CelerraFileServerDsoType)
                    {
                        var cso = (CelerraFileServerDsoType)o;
                        var msrc = new CelerraFileServerSource() { ServerName = cso.AuditItemValue, AuditAllShares = cso.AuditAllShares };
                        // Celerra path tails are copied only when the server is not set to audit
                        // all shares.
                        if (!msrc.AuditAllShares)
                        {
                            msrc.UncPathTails = cso.UncPathTails;
                        }
                        src = msrc;
                        p = BaseEntry.GetPredefinedPlatfomById(PredefinedPlatform.Celerra);
                    }
                    else if (o is NetAppFileServerDsoType)
                    {
                        var ncso = (NetAppFileServerDsoType)o;
                        var msrc = new NetAppFileServerSource() { ServerName = ncso.AuditItemValue, AuditAllShares = ncso.AuditAllShares };
                        if (!msrc.AuditAllShares)
                        {
                            msrc.UncPathTails = ncso.UncPathTails;
                        }
                        msrc.UncPathTails = ncso.UncPathTails;
                        msrc.ShareLogPath = ncso.ShareLogPath;
                        // Custom management credentials apply only when MgmtAccountInfo exists and
                        // is not the default account. The password is then passed through
                        // EllaVanEncription.Encrypt before it is stored on the source.
                        msrc.UseCustomCredentials = ncso.MgmtAccountInfo != null && !ncso.MgmtAccountInfo.DefaultAccount;
                        if (msrc.UseCustomCredentials)
                        {
                            msrc.Login = ncso.MgmtAccountInfo.UserName;
                            msrc.Password = EllaVanEncription.Encrypt(ncso.MgmtAccountInfo.Password);
                        }
                        msrc.MgmtServerName = ncso.MgmtServerName;
                        src = msrc;
                        p = BaseEntry.GetPredefinedPlatfomById(PredefinedPlatform.NetApp);
                    }
                    else if (o is IsilonFileServerDsoType)
                    {
                        var icso = (IsilonFileServerDsoType)o;
                        var msrc = new IsilonFileServerSource() { ServerName = icso.AuditItemValue, AuditAllShares = icso.AuditAllShares };
                        if (!msrc.AuditAllShares)
                        {
                            msrc.UncPathTails = icso.UncPathTails;
                        }
                        msrc.UncPathTails = icso.UncPathTails;
                        msrc.ShareLogPath = icso.ShareLogPath;
                        msrc.ServerZoneName = icso.ServerZoneName;
                        msrc.SystemZoneURL = icso.SystemZoneUrl;
                        src = msrc;
                        p = BaseEntry.GetPredefinedPlatfomById(PredefinedPlatform.IsilonOneFS);
                    }
                    else
                    {
                        // Unrecognised item types are dropped without a trace entry.
                        continue;
                    }
                    dso = new DiscoverySharedObject(p, src);
                    // GetHashCode is called inside the try, so a failure computing the key's hash
                    // is caught here and the item skipped, instead of being thrown later by
                    // res.Add.
                    dso.GetHashCode();
                }
                catch (Exception ex)
                {
                    // Tracing and continuing lets the remaining items still be converted after one
                    // bad item.
                    Tracer.TraceFormatInfo(v.mv(912387309), ex);
                    continue;
                }
                // Credentials come from the item's own AccountInfo, separate from the NetApp
                // management account above; a null AccountInfo or DefaultAccount true leaves the
                // value null.
                NetworkCredential cre = null;
                if (o.AccountInfo != null && !o.AccountInfo.DefaultAccount)
                {
                    cre = new NetworkCredential(o.AccountInfo.UserName, o.AccountInfo.Password);
                }
                // Dictionary.Add throws on a key equal to one already added, and this call is
                // outside the try, so such a duplicate ends the whole build.
                res.Add(dso, cre);
            }
            return res;
        }
        /// <summary>
        /// Returns a new CollectorConfig on every read, filled by createDefault.
        /// </summary>
        public static CollectorConfig DefaultConfig
        {
            get
            {
                var co = new CollectorConfig();
                createDefault(co);
                return co;
            }
        }
        /// <summary>
        /// Sets the starting values: collector enabled, agents and audit auto-configuration off,
        /// event-log-only processing, change reporting, CSV attachment disposition, SIEM
        /// integration on, and state-in-time with all its permission reporting off.
        /// </summary>
        private static void createDefault(CollectorConfig co)
        {
            co.IsEnabled = true;
            co.UseAgent = false;
            co.ConfigureAuditOnServers = false;
            co.ProcMode = ProcessingMode.EventLogOnly;
            co.ReportOptions = ReportOptions.Changes;
            co.ReportDisposition = EmailReportDisposition.CsvAttachment;
            co.ArchiveCsvFile = false;
            co.SiemIntegration = true;
            co.StateInTimeEnabled = false;
            co.DaclReporting = false;
            co.SaclReporting = false;
            co.DaclWithShareLevelReporting = false;
        }
    }
}
