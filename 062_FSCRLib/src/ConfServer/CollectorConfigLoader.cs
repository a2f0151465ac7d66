/*
 * Reads and writes a file-system collector's configuration in a configuration server tree, and
 * turns that configuration into the CTaskInfo a collector runs from. A read starts from
 * CollectorConfig.DefaultConfig. It then overwrites each section whose node exists under the
 * managed object's path, and finally back-fills a missing file-system section from the defaults. A
 * write goes the other way: it serialises the chosen sections of a CollectorConfig under the
 * collector node inside one operations group. All tree access goes through ReadType and WriteType,
 * which wrap nodes for an AcTreeTranslator limited to marked fields. The LowLevel region maps
 * between configuration objects and CTaskInfo in both directions.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore.ConfigMap;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;
using System.Data.SqlClient;
using FSCRLib.TaskInfo;
using FSCRLib.TaskInfo.Version2;
using Funcs=Ellavan.AuditCore.ConfigMap.ConfigMapFuncs;
using FSCR;
using FSCRLib.TaskInfo.Serialization;
using Ellavan.AuditCore.RepositoryLib;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.AuditCore.Packaging;
using Ellavan.FSA.Embedded;
using FSCRLib.ConfServer.ConfigMap2;
using sessioninterfaces;

namespace FSCRLib.ConfServer
{
    /// <summary>
    /// Содержит методы для чтения/записи конфигурации из/в ConfigServer
    /// </summary>
    public class CollectorConfigLoader
    {
        /// <summary>
        /// Cached connection behind CsConn; it stays null until the property is first read.
        /// </summary>
        private IConfigServer csConn;

        /// <summary>
        /// Name of the child node of a managed object that holds per-collector subtrees;
        /// FileSystemAuditNodePath places it between the managed-object id and CollectorGuid.
        /// </summary>
        internal const string AuditedSystems = "AuditedSystems";

        /// <summary>
        /// Fixed id naming this collector's subtree under AuditedSystems; every path built by
        /// FileSystemAuditNodePath and FileSystemConfigNodePath depends on it.
        /// </summary>
        public static readonly Guid CollectorGuid = new Guid("EBCD7D65-3A84-4FD8-8CCF-0589A5187B7F");     

        /// <summary>
        /// Создаёт и возвращает подключение к ConfigServer-у
        /// </summary>
        protected IConfigServer CsConn
        {
            // The connection is taken from the factory on first access and reused afterwards, so
            // all instance methods of one loader share it.
            get
            {
                if (csConn == null)
                {
                    csConn = ConfigServerFactory.GetInstance();
                }
                return csConn;
            }
        }

        /// <summary>
        /// Обобщённый метод для чтения типа из AC дерева
        /// </summary>
        internal static T ReadType<T>(IACNode node)
        {
            // MarkedFieldsOnly restricts which members of T the translator maps from the tree.
            AcTreeTranslator translator = new AcTreeTranslator(MemberFiltering.MarkedFieldsOnly);

            T result;
            // The wrapper is disposed as soon as the read finishes, whether or not it succeeded.
            using (AcTreeNode atn = new AcTreeNode(node, false))
            {
                // When the subtree cannot be read as T, the result is default(T), which is null
                // for reference types; a failed try-read shows up only as that value, so callers
                // that use members of the result rely on the read succeeding.
                if (!translator.TryReadDirectObject<T>(atn, out result))
                {
                    result = default(T);
                }
            }

            return result;
        }

        /// <summary>
        /// Обобщённый метод для записи типа в AC дерево
        /// </summary>
        internal static void WriteType(IConfigServer cs, object obj, IACNode currentNode, string name)
        {
            // Unlike ReadType, the translator here is given the server connection;
            // WriteRawConfiguratuion passes null for it.
            AcTreeTranslator translator = new AcTreeTranslator(MemberFiltering.MarkedFieldsOnly, cs);

            using (AcTreeNode atn = new AcTreeNode(currentNode, false))
            {
                // Writes obj as a subtree named name beneath currentNode.
                translator.WriteToSubTree(obj, atn, name);
            }
        }

        /// <summary>
        /// Back-fills a configuration whose file-system section came back null: that section and
        /// the three state-in-time reporting flags are taken from CollectorConfig.DefaultConfig
        /// together.
        /// </summary>
        static void TrackAuditedSystemConfigChanges(CollectorConfig existingConf)
        {
            CollectorConfig defaultConf = CollectorConfig.DefaultConfig;

            // A present section means the stored reporting flags are kept unchanged.
            if (existingConf.AuditedSystemConfig.FsaConfiguration != null)
                return;

            existingConf.AuditedSystemConfig.FsaConfiguration = defaultConf.AuditedSystemConfig.FsaConfiguration;
            // The flags are replaced along with the section, so whatever values were read for
            // these three flags are discarded whenever the section is missing.
            existingConf.AuditedSystemConfig.StateInTimeReporting.DaclReporting = defaultConf.AuditedSystemConfig.StateInTimeReporting.DaclReporting;
            existingConf.AuditedSystemConfig.StateInTimeReporting.SaclReporting = defaultConf.AuditedSystemConfig.StateInTimeReporting.SaclReporting;
            existingConf.AuditedSystemConfig.StateInTimeReporting.DaclWithShareLevelReporting = defaultConf.AuditedSystemConfig.StateInTimeReporting.DaclWithShareLevelReporting;
        }

        private ICollection<ManagedObjectType> LoadFsaManagedObjectTypes()
        {
            IConfigServer cs = CsConn;
            List<ManagedObjectType> result = new List<ManagedObjectType>();
            // A missing /ManagedObjects root yields an empty list rather than null.
            using (IACNode snapshotDataNode = cs.RetrieveByPathIfExists(@"/ManagedObjects"))
            {
                if (snapshotDataNode != null)
                {
                    // Returning inside the using block still disposes the root node.
                    return ReadManagedObjects(snapshotDataNode);
                }
            }
            return result;
        }

        internal static ICollection<ManagedObjectType> ReadManagedObjects(IACNode moNode)
        {
            List<ManagedObjectType> readed = new List<ManagedObjectType>();
            // Each child is one managed object, keyed by its id string.
            foreach (KeyValuePair<string, IACNode> pair in moNode.ChildrenDict)
            {
                // Each child node is disposed right after its entry is read.
                using (pair.Value)
                {
                    ManagedObjectType mo = ReadType<ManagedObjectType>(pair.Value);
                    // The key is parsed as a Guid and overrides any id read from the node; a key
                    // that is not Guid text throws FormatException and ends the whole read.
                    mo.MoId = new Guid(pair.Key);

                    readed.Add(mo);
                }
            }

            return readed;
        }

        private static ICollection<string> GetEnumeratedManagedObjectsAsStrings(IACNode node)
        {
            // Returns the child names in a new list.
            return new List<string>(node.ChildrenDict.Keys);
        }

        /// <summary>
        /// Returns the ids of managed objects that carry a file-system subsystem configuration;
        /// objects whose FsaSubsystem.Config is null are skipped, and the list is empty when
        /// /ManagedObjects is absent.
        /// </summary>
        public ICollection<Guid> EnumerateFsaManagedObjects()
        {
            ManagedObjectType mot;
            List<Guid> ret = new List<Guid>();
            foreach (var mo in LoadFsaManagedObjectTypes())
            {
                mot = mo;
                if (mot.FsaSubsystem.Config == null)
                    continue;
                ret.Add(mot.MoId);
            }
            return ret;
        }

        /// <summary>
        /// Only the first MoList entry is used, so an empty list throws; its MoId string is parsed
        /// into ProfileId and must be Guid text. RawAuditedSystemNode keeps a string form of the
        /// whole auditor node, not just that entry.
        /// </summary>
        public static CollectorConfig2 ReadFromAuditorConfig(IACNode auditorNode)
        {
            CollectorConfig2 res = new CollectorConfig2();
            ConfigMap2.AuditorConfig audNode = ReadType<ConfigMap2.AuditorConfig>(auditorNode);
            res.MoConfig = audNode.MoList[0];
            res.AuditedSystemConfig = audNode.MoList[0].FsaSubsystem.Config;
            res.ProfileId = new Guid(audNode.MoList[0].MoId);
            res.AuditorConfig = audNode.CommonSettings;
            res.RawAuditedSystemNode = auditorNode.ToStringPresentation(true);
            return res;
        }

        /// <summary>
        /// Reads omit settings straight through ReadType, so a failed read returns null.
        /// </summary>
        internal static OmitConfig ReadFromOmitsConfig(IACNode node)
        {
            OmitConfig omitConfig = ReadType<OmitConfig>(node);
            return omitConfig;
        }

        /// <summary>
        /// Uses this instance's lazily created connection and otherwise behaves like the static
        /// overload.
        /// </summary>
        public CollectorConfig ReadFromCs(Guid moId)
        {
            return ReadFromCs(CsConn, moId);
        }

        /// <summary>
        /// Here both nodes come from the caller and ProfileId comes from the managed-object node's
        /// name, which must parse as a Guid. Auditor settings, meta information, archive settings
        /// and the raw node text keep their defaults.
        /// </summary>
        public static CollectorConfig ReadFromMoNodes(IACNode moNode, IACNode auditedSystemNode)
        {
            CollectorConfig config = CollectorConfig.DefaultConfig;
            config.ProfileId = new Guid(moNode.Name);

            config.AuditedSystemConfig = ReadType<AuditedSystemConfig>(auditedSystemNode);
            config.MoConfig = ReadType<ManagedObjectConfig>(moNode);

            TrackAuditedSystemConfigChanges(config);
            return config;
        }

        /// <summary>
        /// Each of the five lookups is optional: a missing node leaves that part of the default
        /// configuration in place. A managed object with no tree at all still yields the defaults,
        /// with ProfileId set to moId.
        /// </summary>
        public static CollectorConfig ReadFromCs(IConfigServer confServer, Guid moId)
        {
            CollectorConfig config = CollectorConfig.DefaultConfig;
            config.ProfileId = moId;

            using (IACNode node = confServer.RetrieveByPathIfExists(FileSystemAuditNodePath(moId)))
            {
                if (node != null)
                {
                    config.AuditedSystemConfig = ReadType<AuditedSystemConfig>(node);
                    // The raw text of the collector node is kept alongside the parsed settings;
                    // CreateTaskInfo copies it into RawAuditedSystemConfiguration.
                    config.RawAuditedSystemNode = node.ToStringPresentation(true);
                }
            }

            using (IACNode node = confServer.RetrieveByPathIfExists(MoNode(moId)))
            {
                if (node != null)
                {
                    config.MoConfig = ReadType<ManagedObjectConfig>(node);
                }
            }

            // These three paths are the same for every managed object, unlike the two per-object
            // paths read above.
            using (IACNode node = confServer.RetrieveByPathIfExists(@"/ManagedObjects/Auditor/CommonSettings"))
            {
                if (node != null)
                {
                    config.AuditorConfig = ReadType<AuditorConfig>(node);
                }
            }

            using (IACNode node = confServer.RetrieveByPathIfExists(@"/ManagedObjects/Auditor/MetaInformation"))
            {
                if (node != null)
                {
                    config.MetaInfo = ReadType<MetaInformationType>(node);
                }
            }

            using (IACNode node = confServer.RetrieveByPathIfExists(@"/ManagedObjects/Auditor/AuditArchive"))
            {
                if (node != null)
                {
                    config.AuditArchiveCoreConfig = ReadType<AuditArchiveConfig>(node);
                }
            }

            // Runs after all reads, so the back-fill sees exactly what came from the server.
            TrackAuditedSystemConfigChanges(config);
            return config;
        }

        public static bool ReadEnabledState(IACNode colNode)
        {
            // Reads the whole collector subtree to get one flag; a failed read leaves the result
            // null and member access throws.
            return ReadType<AuditedSystemConfig>(colNode).CollectorEnabled;
        }

        public static void WriteRawConfiguratuion(IACNode colNode, string rawConf)
        {
            // Stores the string as a child named RawAuditedSystemConfiguration, passing no
            // connection, so only the node is needed.
            WriteType(null, rawConf, colNode, "RawAuditedSystemConfiguration");
        }

        /// <summary>
        /// Does nothing when the collector node for moId is absent; no node is created.
        /// </summary>
        public void WriteConfToCs(Guid moId, CollectorConfig conf, ConfSection sect)
        {
            using (IACNode currentNode = CsConn.RetrieveByPathIfExists(FileSystemAuditNodePath(moId)))
            {
                if (currentNode != null)
                {
                    WriteConfToCs(CsConn, currentNode, conf, sect);
                }
            }
        }

        /// <summary>
        /// Only the CollectorSpecific and Sit bits are acted on; SrsDbRetention and SrsDb have no
        /// effect here. Example: sect = All (0x0F) writes both parts, while sect = Sit (0x02) gives
        /// 0x02 &amp; 0x01 = 0, so only StateInTimeReporting is written.
        /// </summary>
        public static void WriteConfToCs(IConfigServer confServer, IACNode colNode, CollectorConfig conf, ConfSection sect)
        {

            // With a connection, the writes are gathered in one group that is applied at the end;
            // with a null connection there is no group and each WriteType runs on its own.
            using (IOperationsGroup gr = confServer != null ? confServer.CreateGroup() : null)
            {
                if ((sect & ConfSection.CollectorSpecific) > 0)
                { //update the collector specific setings subtree

                    // The four collector-specific parts go under colNode as separate children with
                    // fixed names.
                    WriteType(confServer, conf.AuditedSystemConfig.FsaConfiguration, colNode, "Config");
                    // ----- AuditedSystemConfig ----
					WriteType(confServer, conf.AuditedSystemConfig.CollectorEnabled, colNode, @"Task\CollectorEnabled");

                    WriteType(confServer, conf.AuditedSystemConfig.Agents, colNode, "Agents");
                    
                    WriteType(confServer, conf.AuditedSystemConfig.AuditAutoConfiguration, colNode, "AuditAutoConfiguration");
                }

                if ((sect & ConfSection.Sit) > 0)
                {
                    WriteType(confServer, conf.AuditedSystemConfig.StateInTimeReporting, colNode, "StateInTimeReporting");
                }

                // Apply runs only after every selected write; an exception before it skips Apply,
                // and the group is disposed without being applied.
                if (gr != null)
                    gr.Apply();
            }
        }

        /// <summary>
        /// Returns the existing child named name, or adds and returns a new one when none is found.
        /// </summary>
        private static IACNode CheckChildAndCreate(IACNode node, string name)
        {
            IACNode node2 = node.CheckChildByName(name);
            if (node2 == null)
            {
                return node.AddChild(name);
            }
            return node2;
        }

        /// <summary>
        /// Managed-object path: /ManagedObjects combined with the id string from MoIdToString.
        /// </summary>
        static string MoNode(Guid moGuid)
        {
            return Funcs.Combine(@"/ManagedObjects", Funcs.MoIdToString(moGuid));
        }

        /// <summary>
        /// Collector node path: the managed-object path, then AuditedSystems, then CollectorGuid's
        /// string. ReadFromCs and WriteConfToCs both locate the collector node through it.
        /// </summary>
        static string FileSystemAuditNodePath(Guid moId)
        {
            return Funcs.Combine(MoNode(moId), AuditedSystems, Funcs.MoIdToString(CollectorGuid));
        }

        /// <summary>
        /// The Config child of the collector node, the same name WriteConfToCs writes the
        /// file-system configuration under.
        /// </summary>
        static string FileSystemConfigNodePath(Guid moId)
        {
            return Funcs.Combine(FileSystemAuditNodePath(moId), "Config");
        }

        #region LowLevel
        
        /// <summary>
        /// Copies only reporting, scheduling, processing-mode, SIEM and agent fields from the task
        /// info; every other setting keeps what a new CollectorConfig starts with.
        /// </summary>
        public static CollectorConfig CreateFromTaskInfo(CTaskInfo ti)
        {

            CollectorConfig result = new CollectorConfig();
            result.DaclReporting = ti.DaclReporting;
            result.SaclReporting = ti.SaclReporting;
            result.DaclWithShareLevelReporting = ti.DaclWithShareLevelReporting;

            result.IsEnabled = ti.IsTaskScheduled;
            result.ReportOptions = ti.ReportOptions;
            result.ArchiveCsvFile = ti.IsArchiveCsvFile;
            // Every address becomes an enabled recipient.
            foreach (string s in ti.ChangesReportAddressList)
            {
                Recipient recipient = new Recipient();
                recipient.Mailbox = s;
                recipient.Enabled = true;
                result.ReportAddressList.Add(recipient);
            }

            result.ProcMode = ti.ProcMode;
            result.ReportDisposition = ti.ReportDisposition;

            result.StateInTimeEnabled = ti.SessionImport;
            result.SiemIntegration = ti.SiemIntegration;
            result.UseAgent = ti.UseAgent;
            result.ConfigureAuditOnServers = ti.ConfigureAuditOnServers;
            return result;
        }

        /// <summary>
        /// Only enabled recipients are copied, so a round trip through CreateFromTaskInfo drops
        /// disabled ones.
        /// </summary>
        public static CTaskInfo CreateTaskInfo(CollectorConfig cc)
        {
            CTaskInfo ti = new CTaskInfo();
            foreach (Recipient recipient in cc.ReportAddressList)
            {
                if (recipient.Enabled)
                {
                    ti.ChangesReportAddressList.Add(recipient.Mailbox);
                }
            }
            // The display name passes through EscapeProfileName before it becomes the profile
            // name.
            ti.ProfileName = CTaskInfo.EscapeProfileName(cc.ProfileDisplayName);
            ti.ProfileId = cc.ProfileId;
            ti.IsTaskScheduled = cc.IsEnabled;
            // Environment variables are expanded on the machine building the task info; for
            // example, %SystemDrive%\Data becomes C:\Data where the system drive is C:. A null
            // path leaves the task-info field untouched.
            if (cc.ShortTermSavePath != null)
                ti.LocalSavePath = Environment.ExpandEnvironmentVariables(cc.ShortTermSavePath);
            if (cc.LongTermSavePath != null)
                ti.LtsSavePath = Environment.ExpandEnvironmentVariables(cc.LongTermSavePath);
            // Long-term storage credentials are copied only when a custom account is selected.
            if (cc.LtsUseCustomAccount)
            {
                ti.LtsUserName = cc.LtsUserName;
                ti.LtsPassword = cc.LtsUserPassword;
            }
            ti.SaveHistory = cc.SaveHistory;
            // SessionRetention and NumberOfMonthsToSaveHistory receive the same month count.
            ti.SessionRetention = cc.NumberOfMonthsToSaveHistory;
            ti.NumberOfMonthsToSaveHistory = cc.NumberOfMonthsToSaveHistory;
            ti.SaveToSqlDB = cc.SaveToSqlDB;
            // All SQL settings, and the state-in-time settings that follow, are copied only when
            // saving to SQL is on; otherwise they keep CTaskInfo's initial values.
            if (ti.SaveToSqlDB == true)
            {
                ti.SqlDbName = cc.SqlDataBase;
                ti.SqlServerInstance = cc.SqlServerInstance;
                // Authentication choice: Windows auth with a user name gives WinAuthWithCred and
                // copies the credentials; Windows auth without one gives WinAuth and copies none;
                // anything else gives SqlAuth with the credentials. Example: SqlWinAuth true and
                // SqlDbUserName "" picks WinAuth.
                if (cc.SqlWinAuth)
                {
                    if (!string.IsNullOrEmpty(cc.SqlDbUserName))
                    {
                        ti.SqlAuthenticationType = SqlAuthType.WinAuthWithCred;
                        ti.SqlDbUserName = cc.SqlDbUserName;
                        ti.SqlDbPassword = cc.SqlDbPassword;
                    }
                    else
                    {
                        ti.SqlAuthenticationType = SqlAuthType.WinAuth;
                    }
                }
                else
                {
                    ti.SqlAuthenticationType = SqlAuthType.SqlAuth;
                    ti.SqlDbUserName = cc.SqlDbUserName;
                    ti.SqlDbPassword = cc.SqlDbPassword;
                }

                //// ----------  SessionTaskSettings --------------

                ti.SessionImport = cc.StateInTimeEnabled;
                ti.DaclReporting = cc.DaclReporting;
                ti.SaclReporting = cc.SaclReporting;
                ti.DaclWithShareLevelReporting = cc.DaclWithShareLevelReporting;
                ti.SitZeroSessionUpdateInterval = cc.SitZeroSessionUpdateInterval;
                ti.SitSqlOperationTimeout = cc.SitSqlOperationTimeout;
                ti.SitStoreNullMask = cc.SitStoreNullMask;
                ti.SitIncludeOwnership = cc.SitIncludeOwnership;
                ti.SitEnableS4uDebugMode = cc.SitEnableS4uDebugMode;
                ti.SitBulkLimits = cc.SitBulkLimits;
                ti.SqlDbVersion = cc.SqlDbVersion;
            }
            // Bulk size and busy-retry settings lie outside the SQL block and are copied on every
            // call.
            ti.AcOutputOptions.BulkSize = cc.AcBulkSize;
            ti.AcOutputOptions.RetryOnBusyDelayMs = cc.AcRetryOnBusyDelayMs;
            ti.AcOutputOptions.RetryOnBusyMaxCount = cc.AcRetryOnBusyMaxCount;
            ti.AcOutputOptions.RetryOnBusyMultiplier = cc.AcRetryOnBusyMultiplier;
            ti.IsArchiveCsvFile = cc.ArchiveCsvFile;

            ti.ReportDisposition = cc.ReportDisposition;
            ti.ReportOptions = cc.ReportOptions;
            ti.ReportAuditAceChanges = cc.ReportAuditAceChanges;
            ti.ProcMode = cc.ProcMode;
            ti.UseAgent = cc.UseAgent;
            ti.ConfigureAuditOnServers = cc.ConfigureAuditOnServers;
            // These two flags are set to false whatever the configuration holds.
            ti.IsFilterTopLevel = false;
            ti.UseShadowCopy = false;
            ti.SiemIntegration = cc.SiemIntegration;
            ti.ThreadLimits = cc.ThreadLimits;
            ti.TimeLimits = cc.TimeLimits;
            ti.RemoteSnaphotCollectionThreadNum = cc.ThreadSettings.RemoteSnapshotCollection;
            ti.LocalSnaphotCollectionThreadNum = cc.ThreadSettings.LocalSnapshotCollection;
            ti.BatModeDataAnalysisThreadNum = cc.ThreadSettings.BatModeDataAnalysis;
            ti.OntapRotationPause = cc.OntapFineTuning.RotationPause;
            ti.CDotAuditLogDateTolerance = cc.OntapFineTuning.CDotAuditLogDateTolerance;
            // Collections are appended item by item to the lists of the new task info.
            foreach (int eventCharacter in cc.OntapFineTuning.EscapeEventCharacters)
            {
                ti.CDotEscapeEventCharacters.Add(eventCharacter);
            }
            foreach (uint failureNtStatus in cc.IsilonFineTuning.FailureNtStatuses)
            {
                ti.IsilonFailureNtStatuses.Add(failureNtStatus);
            }
            ti.IsilonOmitSystemSecurityAccess = cc.IsilonFineTuning.OmitSystemSecurityAccess;
            ti.IsiAuditLogDateTolerance = cc.IsilonFineTuning.AuditLogDateTolerance;
            ti.IsiEventLimit = cc.IsilonFineTuning.EventLimit;
            ti.IsiEventPerMByteArchiveFactor = cc.IsilonFineTuning.EventPerMByteArchiveFactor;
            ti.AacTraverseJobInterval = cc.AuditAutoConfig.TraverseJobInterval;
            ti.AacTraverseJobTtl = cc.AuditAutoConfig.TraverseJobTtl;
            ti.AacTraverseJobRuntimeLimit = cc.AuditAutoConfig.TraverseJobRuntimeLimit;
            ti.AacTraverseJobSpeedLimit = cc.AuditAutoConfig.TraverseJobSpeedLimit;
            // The write-mode enum is reduced to one bool: true only for Overwrite, false for any
            // other mode.
            ti.AacOverwriteExistingAcl = cc.AuditAutoConfig.AclWriteMode == AuditAutoConfigType.AclWriteModeType.Overwrite;
            ti.AacStopCheckOnMaxError = cc.AuditAutoConfig.StopCheckOnMaxError;
            ti.IncorrectAuditErrorLimit = cc.ErrorLimits.IncorrectAudit;
            ti.UnnecessaryAuditErrorLimit = cc.ErrorLimits.UnnecessaryAudit;
            ti.AccessErrorLimit = cc.ErrorLimits.AccessError;
            ti.DoNotFollowDfsLinks = cc.DfsFineTuning.DoNotFollowDfsLinks;
            ti.SslProtocolMask = cc.SslProtocolMask;
			ti.EnrichAuditLogsWithFileSystemData = cc.EnrichAuditLogsWithFileSystemData;

            ti.AgentHostServer = cc.AgentHostServer;
            ti.UserAccount = cc.UserAccount;
            // The account password and, below, the SMTP password are stored in the task info
            // through Encrypt.
            ti.UserPassword = EllaVanEncription.Encrypt(cc.UserPassword);
            
            ti.SmtpServer = cc.SmtpServer;
            ti.SmtpPort = cc.SmtpPort;
            ti.StrSmtpFromAddress = cc.StrSmtpFromAddress;
            ti.UseSmtpAuthentication = cc.UseSmtpAuthentication;
            ti.SmtpAuthLogonName = cc.SmtpAuthLogonName;
            ti.SmtpAuthPassword = EllaVanEncription.Encrypt(cc.SmtpAuthPassword);
            ti.UseSmtpSsl = cc.UseSmtpSsl;
            ti.SslSecurity = cc.SslSecurity;

            // The raw collector node text set by ReadFromCs travels with the task info.
            ti.RawAuditedSystemConfiguration = cc.RawAuditedSystemNode;
            return ti;
        }

        /// <summary>
        /// Variant for CollectorConfig2 with no recipient, long-term storage, SQL or SMTP mapping.
        /// History saving, SIEM integration and all busy-retry values are fixed off or zero, and
        /// managed items are converted into the entry list.
        /// </summary>
        public static CTaskInfo CreateTaskInfo(CollectorConfig2 cc)
        {
            CTaskInfo ti = new CTaskInfo();

            ti.ProfileName = CTaskInfo.EscapeProfileName(cc.ProfileDisplayName);
            ti.ProfileId = cc.ProfileId;
            ti.IsTaskScheduled = cc.IsEnabled;
            if (cc.ShortTermSavePath != null)
                ti.LocalSavePath = Environment.ExpandEnvironmentVariables(cc.ShortTermSavePath);

            ti.SaveHistory = false;


            ti.SessionImport = cc.StateInTimeEnabled;
            ti.DaclReporting = cc.DaclReporting;
            ti.SaclReporting = cc.SaclReporting;
            ti.DaclWithShareLevelReporting = cc.DaclWithShareLevelReporting;
            ti.SitStoreNullMask = cc.SitStoreNullMask;
            ti.SitIncludeOwnership = cc.SitIncludeOwnership;
            ti.SitEnableS4uDebugMode = cc.SitEnableS4uDebugMode;

            ti.AcOutputOptions.BulkSize = cc.AcBulkSize;
            // Busy retry is turned off by zeroing all three values.
            ti.AcOutputOptions.RetryOnBusyDelayMs = 0;
            ti.AcOutputOptions.RetryOnBusyMaxCount = 0;
            ti.AcOutputOptions.RetryOnBusyMultiplier = 0;

            ti.ReportOptions = cc.ReportOptions;
            ti.ReportAuditAceChanges = cc.ReportAuditAceChanges;
            ti.ProcMode = cc.ProcMode;
            ti.UseAgent = cc.UseAgent;
            ti.ConfigureAuditOnServers = cc.ConfigureAuditOnServers;
            ti.IsFilterTopLevel = false;
            ti.UseShadowCopy = false;
            ti.SiemIntegration = false;
            ti.ThreadLimits = cc.ThreadLimits;
            ti.TimeLimits = cc.TimeLimits;
            ti.RemoteSnaphotCollectionThreadNum = cc.ThreadSettings.RemoteSnapshotCollection;
            ti.LocalSnaphotCollectionThreadNum = cc.ThreadSettings.LocalSnapshotCollection;
            ti.BatModeDataAnalysisThreadNum = cc.ThreadSettings.BatModeDataAnalysis;
            ti.OntapRotationPause = cc.OntapFineTuning.RotationPause;
            ti.CDotAuditLogDateTolerance = cc.OntapFineTuning.CDotAuditLogDateTolerance;

            foreach (int eventCharacter in cc.OntapFineTuning.EscapeEventCharacters)
            {
                ti.CDotEscapeEventCharacters.Add(eventCharacter);
            }

            foreach (uint failureNtStatus in cc.IsilonFineTuning.FailureNtStatuses)
            {
                ti.IsilonFailureNtStatuses.Add(failureNtStatus);
            }
            ti.IsilonOmitSystemSecurityAccess = cc.IsilonFineTuning.OmitSystemSecurityAccess;
            ti.IsiAuditLogDateTolerance = cc.IsilonFineTuning.AuditLogDateTolerance;
            ti.IsiEventLimit = cc.IsilonFineTuning.EventLimit;
            ti.IsiEventPerMByteArchiveFactor = cc.IsilonFineTuning.EventPerMByteArchiveFactor;
            ti.AacTraverseJobInterval = cc.AuditAutoConfig.TraverseJobInterval;
            ti.AacTraverseJobTtl = cc.AuditAutoConfig.TraverseJobTtl;
            ti.AacTraverseJobRuntimeLimit = cc.AuditAutoConfig.TraverseJobRuntimeLimit;
            ti.AacTraverseJobSpeedLimit = cc.AuditAutoConfig.TraverseJobSpeedLimit;
            ti.AacOverwriteExistingAcl = cc.AuditAutoConfig.AclWriteMode == AuditAutoConfigType.AclWriteModeType.Overwrite;
            ti.AacStopCheckOnMaxError = cc.AuditAutoConfig.StopCheckOnMaxError;
            ti.IncorrectAuditErrorLimit = cc.ErrorLimits.IncorrectAudit;
            ti.UnnecessaryAuditErrorLimit = cc.ErrorLimits.UnnecessaryAudit;
            ti.AccessErrorLimit = cc.ErrorLimits.AccessError;
            ti.DoNotFollowDfsLinks = cc.DfsFineTuning.DoNotFollowDfsLinks;
            ti.SslProtocolMask = cc.SslProtocolMask;
            ti.EnrichAuditLogsWithFileSystemData = cc.EnrichAuditLogsWithFileSystemData;

            ti.AgentHostServer = cc.AgentHostServer;
            ti.UserAccount = cc.UserAccount;
            ti.UserPassword = cc.UserPassword;

            ti.RawAuditedSystemConfiguration = cc.RawAuditedSystemNode;

            // Every converted item goes into EntryList, and the first item met while UserAccount
            // is still empty supplies the account and password. Example: with UserAccount "" and
            // items A (user a) then B (user b), A sets account a and B is added without changing
            // it. Order follows the dictionary's enumeration.
            foreach (var kvp in ConvertManagedItems(cc.ManagedItems)) 
            {
                ti.EntryList.Add(kvp.Key, kvp.Value);

                if (!string.IsNullOrEmpty(ti.UserAccount))
                    continue;

                ti.UserAccount = kvp.Value.UserName;
                ti.UserPassword = kvp.Value.Password;
            }

            return ti;
        }

        /// <summary>
        /// Converts discovered shared objects into typed entries, each keyed to the same credential
        /// as its source object.
        /// </summary>
        private static IDictionary<BaseEntry, System.Net.NetworkCredential> ConvertManagedItems(IDictionary<ComputerCollectionTypes.DiscoverySharedObject, System.Net.NetworkCredential> source) 
        {
            Dictionary<BaseEntry, System.Net.NetworkCredential> result = new Dictionary<BaseEntry, System.Net.NetworkCredential>();

            foreach (var dso in source.Keys) 
            {
                try 
                {
                    BaseEntry value = null;
                    // Platform IDs 4, 5 and 10 share one entry type, while 8, 7 and 12 each map to
                    // their own. Any other ID leaves value null, so that object is left out
                    // without a trace.
                    switch (dso.Platform.ID) 
                    {
                        case 4:
                        case 5:
                        case 10:
                            value = new WindowsEntry();
                            value.SharedObject = dso;
                            break;
                        case 8:
                            value = new CelerraEntry();
                            value.SharedObject = dso;
                            break;
                        case 7:
                            value = new NetAppEntry();
                            value.SharedObject = dso;
                            break;
                        case 12:
                            value = new IsilonEntry();
                            value.SharedObject = dso;
                            break;
                    }

                    // Dictionary.Add throws on a duplicate key; like any other failure for this
                    // item, that lands in the catch below.
                    if (value != null)
                        result.Add(value, source[dso]);
                } 
                catch (Exception ex) 
                {
                    // A failing item is only traced and dropped, and the loop moves on, so the
                    // result can hold fewer entries than the source.
                    Tracer.TraceFormatInfo("Computer collection metadata conversion failed: {0}", ex);
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Секции конфигурации
        /// </summary>
		[Flags]
        public enum ConfSection
        {
            /// <summary>
            /// None
            /// </summary>
            None = 0,

            /// <summary>
            /// Collector specific settings
            /// </summary>
            CollectorSpecific = 0x01,

            /// <summary>
            /// Session settings
            /// </summary>
            Sit = 0x02,

            /// <summary>
            /// Reporting retention
            /// </summary>
            SrsDbRetention = 0x04,

            /// <summary>
            /// Reporting DB settings
            /// </summary>
            SrsDb = 0x08,

            /// <summary>
            /// All
            /// </summary>
            All = 0x0F
        }
    }    
}
