/*
 * Holds the server's storage settings and a name-indexed set of managed object definitions, and
 * reduces them to a SHA-1 fingerprint. The constructor rejects empty archive and STS paths,
 * expands environment variables in them, and reads the common configuration settings to decide
 * where session storage lives. Managed objects are registered afterwards through AddManagedObject
 * and looked up by name with Find. ToString renders the storage paths, the default account, the
 * archive account and every registered definition as text, and Hash digests that text, so the hash
 * changes whenever any of those parts change.
 */
using Ellavan.UAVR.Common;
using Ellavan.UAVR.ConfigServer;
using Ellavan.UAVR.ConfigurationModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using UAVR.Common;
using UAVR.Common.Helpers;
using ILogWriter = Ellavan.UAVR.Common.EventLog.ILogWriter;

namespace Ellavan.UAVR.ServerLib.Configuration
{
    public class UavrServerConfiguration : IHashProvider
    {
        /// <summary>
        /// Keys compare case-insensitively under the current culture, so "Camera" and "CAMERA" name
        /// the same definition.
        /// </summary>
        private readonly IDictionary<string, ManagedObjectDefinition> moDefinitions =
            new Dictionary<string, ManagedObjectDefinition>(StringComparer.CurrentCultureIgnoreCase);


        private readonly NetworkCredential archiveAccount;

        private readonly string archivePath;

        private readonly string sessionStorage;

        private readonly string stsSessionStorage;

        private readonly SecuredAccount defaultAccount;


        public UavrServerConfiguration(string archivePath, SecuredAccount defaultAccount, string stsPath,
            NetworkCredential ltsAccount, bool auditArhiveEnabled, ILogger logger, ILogWriter logWriter)
        {
            if (string.IsNullOrEmpty(archivePath))
            {
                throw new ArchivePathArgumentException(Localization.SessionArchiveUri_cannot_be_empty);
            }

            this.archivePath = Environment.ExpandEnvironmentVariables(archivePath);
            archiveAccount = ltsAccount;

            var config = new ConfigurationHelper(logger, logWriter).GetUavrCommonConfigurationSettings();

            // A custom share is used as its UNC path unchanged; otherwise the expanded archive
            // path is joined with the configured subfolder and passed through FixPath.
            sessionStorage = config.UseCustomShare
                ? config.VideoShareUncPath
                : FilePathHelper.FixPath(Path.Combine(this.archivePath, config.SessionStorageSubfolder));

            this.defaultAccount = defaultAccount;

            // Checked after the common settings have been read, and reported with the same
            // exception and message as an empty archive path.
            if (string.IsNullOrEmpty(stsPath))
            {
                throw new ArchivePathArgumentException(Localization.SessionArchiveUri_cannot_be_empty);
            }

            stsSessionStorage = Environment.ExpandEnvironmentVariables(stsPath);
            // The STS path gets the same expansion and the same storage subfolder as the main
            // archive, but the custom share setting never replaces it.
            stsSessionStorage = FilePathHelper.FixPath(Path.Combine(stsSessionStorage, config.SessionStorageSubfolder));
            AuditArhiveEnabled = auditArhiveEnabled;
        }

        public readonly bool AuditArhiveEnabled;

        private IEnumerable<ManagedObjectDefinition> MONames
        {
            get
            {
                var returnValue = new List<ManagedObjectDefinition>(moDefinitions.Values).ToArray();
                return returnValue;
            }
        }

        public string[] ManagedObjectNames
        {
            get
            {
                var returnValue = new List<string>(moDefinitions.Keys).ToArray();
                return returnValue;
            }
        }

        public void AddManagedObject(ManagedObjectDefinition mo)
        {
            // Indexer assignment lets a later definition with the same name, ignoring case,
            // replace the earlier one instead of throwing.
            moDefinitions[mo.Name] = mo;
        }

        public string AbsoluteSessionStorage
        {
            get
            {
                string pf = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Path.Combine returns the second path unchanged when it is rooted, so a UNC share
                // or absolute archive path passes through, while a relative one such as Sessions
                // lands under the common application data folder.
                var returnValue = Path.Combine(pf, sessionStorage);
                return returnValue;
            }
        }

        public string AbsoluteStsSessionStorage
        {
            get
            {
                string pf = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var returnValue = Path.Combine(pf, stsSessionStorage);
                return returnValue;
            }
        }

        public string ArchivePath => archivePath;

        public NetworkCredential ArchiveAccount => archiveAccount;

        public ManagedObjectDefinition Find(string moName)
        {
            return moDefinitions.TryGetValue(moName, out var returnValue) ? returnValue : null;
        }

        public byte[] Hash
        {
            get
            {
                var sha1 = new SHA1CryptoServiceProvider();
                // AuditArhiveEnabled is not in the hashed text, and the archive path enters it
                // only through sessionStorage, so neither changes the digest on its own.
                var returnValue = sha1.ComputeHash(Encoding.Default.GetBytes(ToString()));
                return returnValue;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Session Archive URI = '{sessionStorage}'");
            sb.AppendLine($"Default Account = '{defaultAccount}'");
            sb.AppendLine($"STS Session Archive URI = '{stsSessionStorage}'");
            var accHash = string.Empty;
            if (archiveAccount != null)
            {
                var secured = new SecuredAccount(archiveAccount.UserName, archiveAccount.Password);
                accHash = secured.AccountName + secured.EncryptedPassword;
            }

            sb.AppendLine(accHash);

            foreach (var mo in MONames)
            {
                sb.AppendLine($"{mo}");
            }

            var returnValue = sb.ToString();
            return returnValue;
        }
    }
}
