/*
 * Wraps five configuration sections (auditor, audit archive, metadata, managed object and audited
 * system) and exposes their settings to a collector profile as flat properties. Most properties
 * read or write straight through to a nested member of one section, so their results depend on
 * whatever object currently sits in that section field. Logon credentials fall back from the
 * managed object to the auditor account when the managed object is flagged to use the default
 * account. ManagedItems turns the managed object's computer collection items into discovery
 * objects, dropping entries it cannot map or that fail to build. DefaultConfig creates a fresh
 * instance and applies fixed defaults through the public setters.
 */
namespace FSCRLib.ConfServer
{
    using sessioninterfaces;
    using sessioninterfaces.NotificationExchenge;
    using sessioninterfaces.ComputerCollectionTypes;

    using System;
    using System.IO;
    using System.Xml.Serialization;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using FSCRLib.StaticReports.DataBase;
    using FSCRLib;
    using FSCRLib.Impl;
    using FSCRLib.TaskInfo;


    public class CollectorConfig
    {
		/// <summary>
		/// Each section starts as a new instance, so the pass-through getters do not meet a null
		/// section on a fresh object. Nested members such as AccountInfo, MailSettings or
		/// ReportingSettings are read without null checks here.
		/// </summary>
		AuditorConfig auditorConfig = new AuditorConfig();
		AuditArchiveConfig auditArchiveConfig = new AuditArchiveConfig();
		MetaInformationType metaInfo = new MetaInformationType();
		ManagedObjectConfig moConfig = new ManagedObjectConfig();
		AuditedSystemConfig auditedSystemConfig = new AuditedSystemConfig();

		/// <summary>
		/// Only stored and returned; nothing else in this class reads the profile id.
		/// </summary>
		private Guid _profileId;
		/// <summary>
		/// Kept exactly as assigned; nothing in this class parses it or keeps it in step with
		/// auditedSystemConfig.
		/// </summary>
		private string _rawAuditedSystemNode;

        #region Internal Properties
        /// <summary>
        /// These internal setters replace a whole section. Values written earlier through public
        /// setters such as IsEnabled or ProcMode went into the old object and are not carried over
        /// to the new one.
        /// </summary>
        internal  AuditorConfig AuditorConfig
        {
            get { return auditorConfig; }
            set { auditorConfig = value;}
        }

        internal AuditArchiveConfig AuditArchiveCoreConfig
        {
            get { return auditArchiveConfig; }
            set { auditArchiveConfig = value; }
        }

        internal  MetaInformationType MetaInfo
        {
            get { return metaInfo; }
            set { metaInfo = value;}
        }

        internal  ManagedObjectConfig MoConfig
        {
            get { return moConfig; }
            set { moConfig = value;}
        }

        internal  AuditedSystemConfig AuditedSystemConfig
        {
            get { return auditedSystemConfig; }
            set { auditedSystemConfig = value; }
        }

        #endregion

        #region public Properties

        public  Guid ProfileId
        {
            get { return _profileId; }
            set { _profileId = value;}
        }

        public  string ProfileDisplayName
        {
            get 
            { 
                return moConfig.DisplayName; 
            }
        }

        /// <summary>
        /// Writes into the current auditedSystemConfig, so a later assignment of
        /// AuditedSystemConfig discards this value.
        /// </summary>
        public bool IsEnabled
        {
            get { return auditedSystemConfig.CollectorEnabled; }
            set 
            {
               auditedSystemConfig.CollectorEnabled = value;
            }
        }

        /// <summary>
        /// >User name to access profiled system
        /// </summary>
        public string UserAccount
        {   
            // If the managed object's account has DefaultAccount set, the auditor's user name is
            // returned even when the managed object has its own name filled in. Otherwise the
            // managed object's name is used.
            get 
            {
                if (moConfig.AccountInfo.DefaultAccount)
                    return auditorConfig.AccountInfo.UserName;
                return moConfig.AccountInfo.UserName;
            }
        }

        /// <summary>
        /// >Password to access profiled system
        /// </summary>
        public string UserPassword
        {
            // Follows the same DefaultAccount rule as UserAccount, so the name and password always
            // come from the same account object.
            get
            {
                if (moConfig.AccountInfo.DefaultAccount)
                    return auditorConfig.AccountInfo.Password;
                return moConfig.AccountInfo.Password;
            }
        }

        public bool SaveHistory
        {
            get
            {
                // True only for a positive retention. For example, 3 months gives true, while 0 or
                // a negative value gives false.
                return NumberOfMonthsToSaveHistory > 0;
            } 
        }



        public int NumberOfMonthsToSaveHistory
        {
            get { return auditorConfig.AuditArchive.RetentionPeriodForAuditedData; } 
        }

        public int SessionRetention
        {
            get { return auditorConfig.AuditArchive.RetentionPeriodForSessions; }  
        }

        public string SmtpServer
        {
            get { return auditorConfig.MailSettings.SmtpServer;  }
         }

        public int SmtpPort
        {
            get { return auditorConfig.MailSettings.PortNumber; }
         }


        public string StrSmtpFromAddress
        {
            get { return auditorConfig.MailSettings.SenderAddress; }
         }

        public string SmtpAuthLogonName
        {
            get { return  auditorConfig.MailSettings.UserName;}
        }

        public string SmtpAuthPassword
        {
            get { return auditorConfig.MailSettings.Password; }
        }

        public bool UseSmtpAuthentication
        {
            get{ return auditorConfig.MailSettings.SmtpAuthentication; }
        }

        public bool UseSmtpSsl
        {
            get { return auditorConfig.MailSettings.Ssl; }
         }

        /// <summary>
        /// ImplicitSsl true maps to Implicit and false maps to Explicit. This is read independently
        /// of UseSmtpSsl, so Explicit is returned even when SSL is off.
        /// </summary>
        public SslSecurity SslSecurity
        {
            get { return auditorConfig.MailSettings.ImplicitSsl ? SslSecurity.Implicit : SslSecurity.Explicit; }
        }


        public  bool SaveToSqlDB
        {
            get
            {
                return auditedSystemConfig.ReportingSettings.Enabled;
            }
        }

        public  string SqlDataBase
        {
            get { return auditedSystemConfig.ReportingSettings.Database; }
        }

        public  string SqlServerInstance
        {
            get { return auditedSystemConfig.ReportingSettings.SqlServerInstance; }
        }

        public  bool SqlWinAuth
        {
            get { return auditedSystemConfig.ReportingSettings.WindowsAuthentication; }
        }

        public  string SqlDbUserName
        {
            get { return auditedSystemConfig.ReportingSettings.UserName; }
        }

        public  string SqlDbPassword
        {
            get { return auditedSystemConfig.ReportingSettings.Password; }
        }



        /// <summary>
        /// The path comes from auditorConfig.AuditArchive, while the long-term storage account and
        /// password below come from the separate auditArchiveConfig section. Replacing one section
        /// does not change the other.
        /// </summary>
        public  string LongTermSavePath
        {
            get
            {
                return auditorConfig.AuditArchive.Path; 
            }    
        }

        public  string LtsUserName
        {
           get { return AuditArchiveCoreConfig.LongTermStorage.ActiveStorage.Account; }
        }

        public  string LtsUserPassword
        {
            get { return AuditArchiveCoreConfig.LongTermStorage.ActiveStorage.Password; }
        }

        /// <summary>
        /// This flag is read from auditorConfig.AuditArchive, not from the section that supplies
        /// LtsUserName and LtsUserPassword.
        /// </summary>
        public  bool LtsUseCustomAccount
        {
            get
            {
                return auditorConfig.AuditArchive.UseCustomAccount;
            }
        }

        public string ShortTermSavePath
        {
            get { return auditorConfig.ShortTermArchive.Path; }
        }
        #endregion


        #region SIT

        /// <summary>
        /// The state-in-time setters write into StateInTimeReporting of the current
        /// auditedSystemConfig and are lost if that section is replaced.
        /// </summary>
        public bool StateInTimeEnabled
        {
            get { return auditedSystemConfig.StateInTimeReporting.Enabled; }
            set { auditedSystemConfig.StateInTimeReporting.Enabled = value; }
        }

        public bool DaclReporting
        {
            get { return auditedSystemConfig.StateInTimeReporting.DaclReporting; }
            set { auditedSystemConfig.StateInTimeReporting.DaclReporting = value; }
        }

        public bool SaclReporting
        {
            get { return auditedSystemConfig.StateInTimeReporting.SaclReporting; }
            set { auditedSystemConfig.StateInTimeReporting.SaclReporting = value; }
        }

        public bool DaclWithShareLevelReporting
        {
            get { return auditedSystemConfig.StateInTimeReporting.DaclWithShareLevelReporting; }
            set { auditedSystemConfig.StateInTimeReporting.DaclWithShareLevelReporting = value; }
        }

        public int SitZeroSessionUpdateInterval
        {
            get { return auditedSystemConfig.StateInTimeReporting.ZeroSessionUpdateInterval; }
        }

        public int SitSqlOperationTimeout
        {
            get { return auditedSystemConfig.StateInTimeReporting.SqlOperationTimeout; }
        }

        public bool SitStoreNullMask
        {
            get { return auditedSystemConfig.StateInTimeReporting.StoreNullMask; }
        }

        public bool SitIncludeOwnership
        {
            get { return auditedSystemConfig.StateInTimeReporting.IncludeOwnership; }
        }

        public bool SitEnableS4uDebugMode
        {
            get { return auditedSystemConfig.StateInTimeReporting.EnableS4uDebugMode; }
        }

        /// <summary>
        /// GetBulkLimits is called on every read, so each access reflects the current
        /// BulkImportLimits data.
        /// </summary>
        public SitImportOptions.BulkImportLimits SitBulkLimits
        {
            get { return auditedSystemConfig.StateInTimeReporting.BulkImportLimits.GetBulkLimits(); }
        }

        #endregion

        /// <summary>
        /// The database version comes from the metadata section, not from the audited system's
        /// ReportingSettings used by the other Sql properties.
        /// </summary>
        public int SqlDbVersion
        {
            get { return metaInfo.Collectors.FsaMeta.ReportingSettings.DatabaseVersion; }
        }


        /// <summary>
        /// The Ac values come from the metadata section's Collectors and have no setters here.
        /// </summary>
        public  int AcBulkSize
        {
            get
            {
                return metaInfo.Collectors.AcBulkSize;
            }
        }

        public  int AcRetryOnBusyMaxCount
        {
            get
            {
                return metaInfo.Collectors.AcRetryOnBusyMaxCount;
            }
        }

        public  int AcRetryOnBusyDelayMs
        {
            get
            {
                return metaInfo.Collectors.AcRetryOnBusyDelayMs;
            }
        }

        public  int AcRetryOnBusyMultiplier
        {
            get
            {
                return metaInfo.Collectors.AcRetryOnBusyMultiplier;
            }
        }

        /// <summary>
        /// Returned only when neither the audited system config nor the managed object config has
        /// an Agents element.
        /// </summary>
        private bool _useAgent = false;
        public bool UseAgent
        {
            // The audited system's Agents is checked first, then the managed object's. The first
            // one present decides the result even when its Enabled is false.
            get
            {
                if (auditedSystemConfig.Agents != null)
                    return auditedSystemConfig.Agents.Enabled;

                if (moConfig.Agents != null)
                    return moConfig.Agents.Enabled;
                
                return _useAgent;
            }
            // Every set creates a new Agents object on the audited system config and replaces any
            // earlier one. From then on it takes priority over the managed object's Agents in the
            // getter.
            set
            {
                auditedSystemConfig.Agents = new ManagedObjectConfig.AgentsType();
                auditedSystemConfig.Agents.Enabled = value;
                
            }
        }

        public bool ConfigureAuditOnServers
        {
            get { return auditedSystemConfig.AuditAutoConfiguration; }
            set { auditedSystemConfig.AuditAutoConfiguration = value; }
        }

        #region FSA parameters
        /// <summary>
        /// Passes the FsaConfiguration value straight through, unlike ThreadLimits and TimeLimits
        /// below, which build new objects on each read.
        /// </summary>
        public Collection<Recipient> ReportAddressList
        {
            get { return auditedSystemConfig.FsaConfiguration.ReportAddressList; }
        }

        public EmailReportDisposition ReportDisposition
        {
            get { return auditedSystemConfig.FsaConfiguration.ReportDisposition; }
            set { auditedSystemConfig.FsaConfiguration.ReportDisposition = value; }
        }

        public bool ArchiveCsvFile
        {
            get { return auditedSystemConfig.FsaConfiguration.ArchiveCsvFile; }
            set { auditedSystemConfig.FsaConfiguration.ArchiveCsvFile = value; }
        }

        public bool SiemIntegration
        {
            get { return auditedSystemConfig.FsaConfiguration.SiemIntegration; }
            set { auditedSystemConfig.FsaConfiguration.SiemIntegration = value; }
        }



		/// <summary>
		/// Converts a tick count to a TimeSpan, with 24 hours as the fallback. Only values strictly
		/// between 0 and 864000000000 ticks (one day at 10,000,000 ticks per second) are used. For
		/// example, 36000000000 gives one hour, while 0, a negative value, or one day or more gives
		/// 24 hours.
		/// </summary>
		private TimeSpan GetReportHistoryPeriod(long reportHistoryPeriod)
		{
			TimeSpan rValue = TimeSpan.FromHours(24);
			if (reportHistoryPeriod > 0 && reportHistoryPeriod < 864000000000) //ticks max 1 day
				rValue = TimeSpan.FromTicks(reportHistoryPeriod);

			return rValue;
		}

        public  ReportOptions ReportOptions
        {
            get { return auditedSystemConfig.FsaConfiguration.ReportOptions; }
            set { auditedSystemConfig.FsaConfiguration.ReportOptions = value; }
        }

        public bool ReportAuditAceChanges
        {
            get { 
                return auditedSystemConfig.FsaConfiguration.ReportAuditAceChanges;
            }
            set { 
                auditedSystemConfig.FsaConfiguration.ReportAuditAceChanges = value;
            }
        }

        public  ProcessingMode ProcMode
        {
            get { return auditedSystemConfig.FsaConfiguration.ProcMode; }
            set { auditedSystemConfig.FsaConfiguration.ProcMode = value; }
        }

        /// <summary>
        /// Builds a new ThreadLimits on every read and copies each key/value pair of the
        /// FsaConfiguration map into Settings in the map's enumeration order. Adding to or removing
        /// from the returned Settings does not change the configuration.
        /// </summary>
        public ThreadLimits ThreadLimits
        {
            get
            {
                ThreadLimits newThreadLimits = new ThreadLimits();
                foreach (var entry in auditedSystemConfig.FsaConfiguration.ThreadLimits.GetMap())
                {
                    newThreadLimits.Settings.Add(new SectionToValue<int>(entry.Key, entry.Value));
                }

                return newThreadLimits;
            }
        }

        /// <summary>
        /// Built the same way as ThreadLimits: a new object per read, filled from the TimeLimits
        /// map.
        /// </summary>
        public TimeLimits TimeLimits
        {
            get
            {
                TimeLimits newTimeLimits = new TimeLimits();
                foreach (var entry in auditedSystemConfig.FsaConfiguration.TimeLimits.GetMap())
                {
                    newTimeLimits.Settings.Add(new SectionToValue<int>(entry.Key, entry.Value));
                }

                return newTimeLimits;
            }
        }

        /// <summary>
        /// The internal pass-throughs below hand out FsaConfiguration sub-objects to other code in
        /// the assembly, without conversion.
        /// </summary>
        internal ThreadSettingsType ThreadSettings
        {
            get { return auditedSystemConfig.FsaConfiguration.ThreadSettings; }
        }

        internal OntapFineTuningType OntapFineTuning
        {
            get { return auditedSystemConfig.FsaConfiguration.OntapFineTuning; }
        }

        internal IsilonFineTuningType IsilonFineTuning
        {
            get { return auditedSystemConfig.FsaConfiguration.IsilonFineTuning; }
        }

        internal AuditAutoConfigType AuditAutoConfig
        {
            get { return auditedSystemConfig.FsaConfiguration.AuditAutoConfig; }
        }

        internal string AgentHostServer
        {
            get { return auditedSystemConfig.FsaConfiguration.AgentHostServer; }
        }

        internal ErrorLimitsType ErrorLimits
        {
            get { return auditedSystemConfig.FsaConfiguration.ErrorLimits; }
        }

        internal DfsFineTuningType DfsFineTuning
        {
            get { return auditedSystemConfig.FsaConfiguration.DfsFineTuning; }
        }

        internal int SslProtocolMask
        {
            get
            {
                return auditedSystemConfig.FsaConfiguration.SslProtocolMask;
            }
        }

        internal bool EnrichAuditLogsWithFileSystemData
        {
            get
            {
                return auditedSystemConfig.FsaConfiguration.EnrichAuditLogsWithFileSystemData;
            }
        }

        #endregion

        /// <summary>
        /// Builds a new collection on every read. The List constructor runs the lazy iterator to
        /// the end, so a skipped or failed item never stops the rest, and the order follows
        /// ComputerCollectionItems.
        /// </summary>
        public Collection<DiscoverySharedObject> ManagedItems
		{
			get 
            {
                return new Collection<DiscoverySharedObject>( new List< DiscoverySharedObject>( GetSharedObjectSource(moConfig.ComputerCollectionItems)));
            }
        }

        /// <summary>
        /// Maps each DsoType to a source by testing its source members in a fixed order and taking
        /// the first non-null one, so an item with several set takes the earliest in this chain.
        /// Items with none set are skipped. An item whose build throws is traced and skipped, so
        /// the result can be shorter than the input.
        /// </summary>
        private IEnumerable<DiscoverySharedObject> GetSharedObjectSource(IEnumerable<DsoType> computerCollectionItems)
        {
            foreach (DsoType dso in computerCollectionItems)
            {
                // Reset on every pass, so a value from an earlier item is never yielded again.
                DiscoverySharedObject retval = null;

                try
                {
                    SharedObjectSource source = null;

                    if (dso.ComputerNameSource != null)
                    {
                        source = new ComputerNameSource(dso.ComputerNameSource.Name);
                    }
                    else if( dso.SQLInstanceSource != null )
                    {
                        source = new SQLInstanceSource(dso.SQLInstanceSource.Name);
                    }
                    else if(dso.WindowsFileShareSource != null)
                    {
                        source = new WindowsFileShareSource(dso.WindowsFileShareSource.Name);
                    }
                    else if (dso.ADContainerSource != null)
                    {
                        ADContainerSource adContrainer = new ADContainerSource();
                        adContrainer.CanonicalName = dso.ADContainerSource.CanonicalName;
                        // The stored computer type is cast straight to the ComputerType enum.
                        // Timeout is stored in seconds, so a stored 30 becomes a 30-second
                        // TimeSpan.
                        adContrainer.ComputerType = (ComputerType)dso.ADContainerSource.ComputerType;
                        adContrainer.Asynchronous = dso.ADContainerSource.Asynchronous;
                        adContrainer.ExcludeContainers = dso.ADContainerSource.ExcludeContainers;
                        adContrainer.PageSize = dso.ADContainerSource.PageSize;
                        adContrainer.Timeout = TimeSpan.FromSeconds(dso.ADContainerSource.Timeout);
                        source = adContrainer;
                    }
                    else if (dso.FromFile != null)
                    {
                        source = new FilePathSource(dso.FromFile.Path);
                    }
                    else if (dso.IPRangeSource != null)
                    {
                        IPRangeSource ipRangeSource = new IPRangeSource();

                        // Start and end addresses are cast to UInt32 and turned into bytes through
                        // IP. Each exclude range is converted the same way and added after the
                        // include range is set.
                        ipRangeSource.IncludeRange = new IPRange(new IP((UInt32)dso.IPRangeSource.StartIP).ToBytes(), new IP((UInt32)dso.IPRangeSource.EndIP).ToBytes());

                        foreach(IPRangeSourceType excludeRange in dso.IPRangeSource.ExcludeRanges)
                            ipRangeSource.ExcludeRanges.Add(new IPRange(new IP((UInt32)excludeRange.StartIP).ToBytes(), new IP((UInt32)excludeRange.EndIP).ToBytes()));

                        source = ipRangeSource;
                    }
                    else if (dso.CelerraFileServerSource != null)
                    {
                        CelerraFileServerSource celerraFileServerSource = new CelerraFileServerSource();

                        celerraFileServerSource.ServerName       = dso.CelerraFileServerSource.ServerName;
                        celerraFileServerSource.AuditAllShares   = dso.CelerraFileServerSource.AuditAllShares;
                        celerraFileServerSource.UncPathTails     = dso.CelerraFileServerSource.UncPathTails;

                        source = celerraFileServerSource;
                    }
					else if(dso.NetAppFileServerSource != null)
					{
                        NetAppFileServerSource netAppFileServerSource = new NetAppFileServerSource();
						netAppFileServerSource.ServerName     = dso.NetAppFileServerSource.ServerName;
						netAppFileServerSource.AuditAllShares = dso.NetAppFileServerSource.AuditAllShares;
                        // Share tails are copied only when AuditAllShares is false, so with it
                        // true UncPathTails keeps the value a new NetAppFileServerSource starts
                        // with. The Celerra and Isilon branches copy the tails unconditionally.
                        if (!netAppFileServerSource.AuditAllShares)
							netAppFileServerSource.UncPathTails = dso.NetAppFileServerSource.UncPathTails;
						netAppFileServerSource.ConType        = (NetAppFileServerSource.ConnectionType)dso.NetAppFileServerSource.ConType;
						// Custom credentials are used exactly when account info is present. The
						// password is passed through EllaVanEncription.Encrypt before it is
						// stored on the source.
						if (dso.NetAppFileServerSource.AccountInfo != null)
						{
							netAppFileServerSource.UseCustomCredentials = true;
							netAppFileServerSource.Login                = dso.NetAppFileServerSource.AccountInfo.UserName;
							netAppFileServerSource.Password             = EllaVanEncription.Encrypt(dso.NetAppFileServerSource.AccountInfo.Password);
						}
						else
						{
							netAppFileServerSource.UseCustomCredentials = false;
						}
						netAppFileServerSource.ShareLogPath       = dso.NetAppFileServerSource.ShareLogPath;
						netAppFileServerSource.MgmtServerName     = dso.NetAppFileServerSource.MgmtServerName;
                        source = netAppFileServerSource;
					}
					else if(dso.IsilonFileServerSource != null)
					{
						IsilonFileServerSource isilonFileServerSource = new IsilonFileServerSource();
						isilonFileServerSource.ServerName     = dso.IsilonFileServerSource.ServerName;
						isilonFileServerSource.AuditAllShares = dso.IsilonFileServerSource.AuditAllShares;
						isilonFileServerSource.UncPathTails   = dso.IsilonFileServerSource.UncPathTails;
						isilonFileServerSource.ShareLogPath   = dso.IsilonFileServerSource.ShareLogPath;
						isilonFileServerSource.ServerZoneName = dso.IsilonFileServerSource.ServerZoneName;
						isilonFileServerSource.SystemZoneURL  = dso.IsilonFileServerSource.SystemZoneUrl;

                        source = isilonFileServerSource;
					}
                    else
                    {
                        // Leaves the try without yielding, so an item with no recognised source is
                        // dropped silently, with no trace.
                        continue;
                    }

                    // The platform is looked up from PlatformId cast to PredefinedPlatform. An
                    // exception from this lookup or from the constructor is handled by the catch
                    // below and drops only this item.
                    retval = new DiscoverySharedObject(BaseEntry.GetPredefinedPlatfomById((PredefinedPlatform)dso.PlatformId), source);
                    retval.GetHashCode();
                }
                catch (System.Exception e)
                {
                    // Traced at info level with the exception text; the loop then moves on to the
                    // next item.
                    Tracer.TraceFormatInfo("Exception in GetSharedObjectSource method {0}", e);
                    continue;
                }

                // The yield sits outside the try block because C# does not allow yield return
                // inside a try that has a catch clause; that is why the result is held in retval
                // first.
                yield return retval;
            }
        }




        /// <summary>
        /// Each read returns a new instance with defaults applied, so callers never share or change
        /// a single default object.
        /// </summary>
        public static CollectorConfig DefaultConfig
        {

            get
            {
                var cfg = new CollectorConfig();
                SetDefaultValues(cfg);
                return cfg;
            }
        }

		/// <summary>
		/// Goes through the public setters. UseAgent = false therefore creates an Agents element on
		/// the audited system config with Enabled false, which takes priority over any managed
		/// object Agents setting in the UseAgent getter. Settings not assigned here keep whatever
		/// the section constructors give them.
		/// </summary>
		private static void SetDefaultValues(CollectorConfig cfg)
		{
            cfg.IsEnabled = true;
            cfg.UseAgent = false;
            cfg.ConfigureAuditOnServers = false;

            cfg.ProcMode = ProcessingMode.EventLogOnly;
            cfg.ReportOptions = ReportOptions.Changes;
            cfg.ReportDisposition = EmailReportDisposition.CsvAttachment;
            cfg.ArchiveCsvFile = false;
            cfg.SiemIntegration = true;

            cfg.StateInTimeEnabled = false;
            cfg.DaclReporting = false;
            cfg.SaclReporting = false;
            cfg.DaclWithShareLevelReporting = false;
		}

        /// <summary>
        /// Independent of the section fields; assigning it does not change auditedSystemConfig, and
        /// replacing that section does not change this value.
        /// </summary>
        public string RawAuditedSystemNode
        {
            get { return _rawAuditedSystemNode; }
            set { _rawAuditedSystemNode = value; }
        }
    }
}
