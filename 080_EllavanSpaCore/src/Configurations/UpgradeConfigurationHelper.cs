/*
 * Keeps a root path for configuration upgrades and provides static helpers that move a monitored
 * object's audit configuration file into and out of a backup folder, gated by the version recorded
 * in that file. UpgradeToNewConfigDataParameters remaps every file name of a parameter set into
 * the backup folder, and the two upgrade routines copy only the audit configuration file between
 * the original and remapped locations. GetConfigVersion reads the Version attribute, and
 * GetConfigPaths builds a semicolon-separated list of file name expressions, some prefixed with a
 * $(ConfigPath) token.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Common.Core;

namespace Ellavan.Spa.Core.Configurations
{
    public class UpgradeConfigurationHelper
    {
        private string _rootPath;
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
        public string RootPath
        {
            get
            {
                return _rootPath;
            }
        }
        public UpgradeConfigurationHelper(string rootPath)
        {
            // A null path throws, but an empty string is stored as it is.
            if (rootPath == null)
                throw new ArgumentNullException("rootPath");
            SetRootPath(rootPath);
        }
        private void SetRootPath(string value)
        {
            _rootPath = value;
        }
        public void CreateBackup(IManagedObjectNode managedObject, string backupPath)
        {
        }
        public void Upgrade(IManagedObjectNode managedObject)
        {
        }
        public void RestoreBackup(IManagedObjectNode managedObject, string backupPath)
        {
        }
        private static void UpgradeConfigurationFromVersion1To2(ManagedObjectConfiguration.Parameters moConfigParams, string moId, string backupPath)
        {
            // True when the audit configuration version is at least 1.0 and below 2.0: '1.5'
            // passes, while '0.9' or '2.0' copies nothing. Each helper reloads the file.
            if (IsVersionOlderThan1Dot0(moConfigParams) && !IsVersionOlderThan2Dot0(moConfigParams))
            {
                Log.InfoFormat(CultureInfo.InvariantCulture, "Migration of monitored object '{0}' from product version 1.0 to the latest version has started. Backing up monitored object's configuration to '{1}'...", moId, backupPath);
                // The folder is created before the copy so File.Copy has a target directory; the
                // copy overwrites an existing backup file.
                FileUtils.CreateDirectory(backupPath, true);
                ManagedObjectConfiguration.Parameters resouceParameters = UpgradeToNewConfigDataParameters(moConfigParams, backupPath);
                File.Copy(moConfigParams.AuditConfigFileName, resouceParameters.AuditConfigFileName, true);
            }
        }
        private static void UpgradeConfigurationFromBackup(ManagedObjectConfiguration.Parameters moConfigParams, string moId, string backupPath)
        {
            ManagedObjectConfiguration.Parameters resouceParameters = UpgradeToNewConfigDataParameters(moConfigParams, backupPath);
            // The version is read from the backup copy, not the live file, so a backup outside the
            // range from 1.0 up to but not including 2.0 is left unused.
            if (IsVersionOlderThan1Dot0(resouceParameters) && !IsVersionOlderThan2Dot0(resouceParameters))
            {
                Log.InfoFormat(CultureInfo.InvariantCulture, "Restoring monitored object '{0}' configuration to the latest version from backup that is stored at '{1}'...", moId, backupPath);
                // Overwrites the live audit configuration file with the backed-up one.
                File.Copy(resouceParameters.AuditConfigFileName, moConfigParams.AuditConfigFileName, true);
            }
        }

        private static ManagedObjectConfiguration.Parameters UpgradeToNewConfigDataParameters(ManagedObjectConfiguration.Parameters srcParameters, string folder)
        {
            // Each name keeps only its file part and moves into folder; for example
            // 'cfg/audit.xml' with folder 'bak' becomes Path.Combine('bak', 'audit.xml').
            var retVal = new ManagedObjectConfiguration.Parameters
            {
                AuditConfigFileName = UpdateFileName(srcParameters.AuditConfigFileName, folder),
                ServiceConfigFileName = UpdateFileName(srcParameters.ServiceConfigFileName, folder),
                ProviderConfigFileName = UpdateFileName(srcParameters.ProviderConfigFileName, folder),
                EventReceiverConfigFileName = UpdateFileName(srcParameters.EventReceiverConfigFileName, folder),
                RealTimeConfigFileName = UpdateFileName(srcParameters.RealTimeConfigFileName, folder),
                ExcludedWebApplicationsFileName = UpdateFileName(srcParameters.ExcludedWebApplicationsFileName, folder),
                ExcludedSiteCollectionsFileName = UpdateFileName(srcParameters.ExcludedSiteCollectionsFileName, folder),
                ExcludedViewSiteCollectionsFileName = UpdateFileName(srcParameters.ExcludedViewSiteCollectionsFileName, folder),
                ExcludedViewItemLocationsFileName = UpdateFileName(srcParameters.ExcludedViewItemLocationsFileName, folder),
                ExcludedAccountsFileName = UpdateFileName(srcParameters.ExcludedAccountsFileName, folder),
                ExcludedEventLogFileName = UpdateFileName(srcParameters.ExcludedEventLogFileName, folder),
                DeploymentDataFileName = UpdateFileName(srcParameters.DeploymentDataFileName, folder),
                IncludedSiteCollectionsFileName = UpdateFileName(srcParameters.IncludedSiteCollectionsFileName, folder),
                IncludedViewSitesFileName = UpdateFileName(srcParameters.IncludedViewSitesFileName, folder),
            };
            return retVal;
        }
        private static string UpdateFileName(string srcFullFileName, string destDirectory)
        {
            string destFileName = Path.GetFileName(srcFullFileName);
            // Path.GetFileName gives null or empty for a null path or one ending in a separator,
            // and the directory itself is then returned in place of a file path.
            return string.IsNullOrEmpty(destFileName) ? destDirectory : Path.Combine(destDirectory, destFileName);
        }
        private static string GetConfigPaths()
        {
            string[] paths = new string[]{ManagedObjectConfiguration.Parameters.AuditConfigFileNameExpression, ManagedObjectConfiguration.Parameters.ExcludedAccountsFileNameExpression, ManagedObjectConfiguration.Parameters.ExcludedEventLogFileNameExpression, ManagedObjectConfiguration.Parameters.DeploymentDataFileNameExpression, ManagedObjectConfiguration.Parameters.IncludedSiteCollectionsFileNameExpression, ManagedObjectConfiguration.Parameters.IncludedViewSitesFileNameExpression, ManagedObjectConfiguration.Parameters.ExcludedSiteCollectionsFileNameExpression};
            string[] pathsGlobal = new string[]
            {
                AddPathString(ManagedObjectConfiguration.Parameters.ServiceConfigFileNameExpression),
                AddPathString(ManagedObjectConfiguration.Parameters.ExcludedWebApplicationsFileNameExpression),
                AddPathString(ManagedObjectConfiguration.Parameters.AuditedSystemConfigFileNameExpression)
            };
            // The result is the seven expressions as they are, then the three global expressions,
            // then the logging and service port file names, the last five each prefixed with
            // $(ConfigPath), all joined by semicolons, as in 'a;b;$(ConfigPath)c'.
            string retVal = string.Join(";", paths) + string.Format(CultureInfo.InvariantCulture, ";{0}", string.Join(";", pathsGlobal)) + ";" + AddPathString(ProductConstants.LoggingConfigurationFileName) + ";" + AddPathString(ProductConstants.ServicePortConfigurationFileName);
            return retVal;
        }
        private static string AddPathString(string path)
        {
            string retVal = "$(ConfigPath)" + path;
            return retVal;
        }
        private static bool IsVersionOlderThan1Dot0(ManagedObjectConfiguration.Parameters parameters)
        {
            Version version1Dot0 = new Version(1, 0);
            // Version.CompareTo treats unset parts as lower, so a file version of '1.0.0' counts
            // as greater than 1.0.
            return GetConfigVersion(ManagedObjectConfiguration.Parameters.ParamNameSpace, parameters.AuditConfigFileName).CompareTo(version1Dot0) >= 0;
        }
        private static bool IsVersionOlderThan2Dot0(ManagedObjectConfiguration.Parameters parameters)
        {
            Version version2Dot0 = new Version(2, 0);
            return GetConfigVersion(ManagedObjectConfiguration.Parameters.ParamNameSpace, parameters.AuditConfigFileName).CompareTo(version2Dot0) >= 0;
        }

        private static Version GetConfigVersion(string elementName, string configFileName)
        {
            XmlDocument document = new XmlDocument();
            // Loads the whole file on every call; a missing or malformed file throws from
            // XmlDocument.Load.
            document.Load(configFileName);
            XmlAttribute attribute = GetVersionAttribute(elementName, document);
            if (attribute == null)
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Cannot get configuration data version from '{0}'.", configFileName));
            // The attribute text must have two to four numeric parts, such as '1.5'; text like '1'
            // makes the Version constructor throw.
            return new Version(attribute.Value);
        }

        private static XmlAttribute GetVersionAttribute(string elementName, XmlDocument document)
        {
            // The XPath is relative to the document node, so elementName must be the root
            // element's name; its Version attribute is returned, or null when absent.
            XmlAttribute versionAttribute = document.SelectSingleNode(elementName + "/@Version") as XmlAttribute;
            return versionAttribute;
        }
    }
}
