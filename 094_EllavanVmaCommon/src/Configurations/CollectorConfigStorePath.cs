/*
 * Declares an exception for an audited system that cannot be found, names for collector
 * configuration nodes and attributes, and helpers that build repository folder paths under a given
 * common root. GetCollectorOwnPath appends the repository folder, GetCollectorSitPath puts the sit
 * audited-systems folder below that, and GetCollectorUnicueRandomPath picks a random folder name
 * there that does not exist yet.
 */
using System;
using System.IO;

namespace Ellavan.Vma.Common.Configurations
{
    public class AuditedSystemNotFoundException : Exception
    {
        private readonly string managedObjectGuid;
        private readonly string auditedSystemGuid;

        /// <summary>
        /// The message names the audited system first and then the managed object, the reverse of
        /// the parameter order.
        /// </summary>
        public AuditedSystemNotFoundException(string managedObjectGuid, string auditedSystemGuid)
            : base(string.Format("AuditedSystem {0} can not be found for ManagedObject {1}", auditedSystemGuid, managedObjectGuid))
        {
            this.managedObjectGuid = managedObjectGuid;
            this.auditedSystemGuid = auditedSystemGuid;
        }

        public string ManagedObjectGuid => managedObjectGuid;

        public string AuditedSystemGuid => auditedSystemGuid;
    }

    public static class CollectorConfigNodeTypes
    {
        public static string AuditConfiguration = "AuditConfigurationNodeType";
        public static string MOAuditConfiguration = "MOAuditConfigurationNodeType";
        public static string MOAuditTarhet = "MOauditTargetNodeType";
    }

    public static class CollectorConfigStorePaths
    {
        /// <summary>
        /// As a const, unlike its neighbours, its value is compiled into every assembly that uses
        /// it.
        /// </summary>
        public const string SslProtocolMask =  "SslProtocolMask"; 
        /// <summary>
        /// The VMware collector's id: its node under a plan's audited systems and the audit system
        /// of its records, which 093 reads as a Guid (it stood here as the text "CollectorGuid").
        /// </summary>
        public static string CollectorGuid = "6A1C3E0B-9F2D-4C57-8E41-2B7D9A5C0F13";
        public static string CollectorsRootPath = "/Collectors/";
        public static int CollectorProductCode = 2;
        public static string AuditConfigurationRootName = "AuditConfiguration";
        public static string AuditConfigurationUserNameAttribute = "UserName";
        public static string AuditConfigurationPasswordAttribute = "Password";
        public static string AuditConfigurationConnectionTimeoutAttribute = "ConnectionTimeout";
        public static string LogUnsupportedEventWarning = "LogUnsupportedEventWarning";

        public static readonly string MOAuditConfigurationAuditTargetName = "AuditTarget";
        public static readonly string MOAuditConfigurationAuditTargetLogonName = "Logon";
        public static readonly string MOAuditConfigurationAuditTargetFailedLogonName = "FailedLogon";
        public static readonly string MOAuditConfigurationAuditTargetUserDirectory = "UserDirectory";
        public static readonly string MOAuditConfigurationOmitDataListName = "OmitDataList";
        public static readonly string MOAuditConfigurationIncludeListEnabledAttributeName = "IsIncludeListEnabled";
        public static readonly string MOAuditConfigurationIncludeListName = "IncludeList";
        public static readonly string MOAuditConfigurationExcludeListEnabledAttributeName = "IsExcludeListEnabled";
        public static readonly string MOAuditConfigurationExcludeListName = "ExcludeList";
        public static readonly string MOAuditConfigurationOmitWhatAttributeName = "What";
        public static readonly string MOAuditConfigurationOmitObjectTypeAttributeName = "ObjectType";

        public static string Emails = "Emails";
        public static string EmailEnabledAttribute = "Enabled";
        public static string EmailValueAttribute = "email";

        public static string AcNodesBufferName = "ACNodes";

        /// <summary>
        /// CmdLineParser.GetTraceLogName builds the log name from this, e.g.
        /// "Collector.log.sit.collector.&lt;id&gt;.log" when isSit is true.
        /// </summary>
        public static string DefaultLogName = "Collector.log";
        public static string TempFolderPrefix = "_normal_";

        public static string RepositoryRootFolder = "Repository";
        /// <summary>
        /// Holds a backslash, which Path.Combine keeps as written: GetCollectorSitPath("C:\\Data")
        /// gives "C:\\Data\\Repository\\sit\\AuditedSystems".
        /// </summary>
        public static string RepositorySitFolder = "sit\\AuditedSystems";

        public static string GetCollectorOwnPath(string commonPath)
        {
            return Path.Combine(commonPath, RepositoryRootFolder);
        }

        public static string GetCollectorSitPath(string commonPath)
        {
            return Path.Combine(GetCollectorOwnPath(commonPath), RepositorySitFolder);
        }

        /// <summary>
        /// Only chooses a path; creating the folder is left to the caller.
        /// </summary>
        public static string GetCollectorUnicueRandomPath(string commonPath)
        {
            string path = null;
            var ownFolder = GetCollectorOwnPath(commonPath);

            // 5 tries
            for (int i = 0; i < 5; i++)
            {
                // GetRandomFileName gives a new random name on each try.
                path = Path.Combine(ownFolder, Path.GetRandomFileName());

                if (!Directory.Exists(path))
                    break;
            }

            // The loop always runs, so path is never null here; this throws only when all five
            // random names already exist.
            if (Directory.Exists(path))
                throw new InvalidOperationException("Failed to create temporary archive folder: already exists.");

            return path;
        }
    }
}
