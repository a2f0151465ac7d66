/*
 * Loads one ArchiveStorage snapshot in the constructor and serves all later reads from it, so
 * later config-server changes are not seen. The path comes back with environment variables
 * expanded. Account and password come back only when the custom-account flag is set.
 */
using Ellavan.AuditCore;
using System;

namespace ELMLib.Configuration
{
    public class ConfigServerCommonConfiguration
    {

        private readonly ArchiveStorage _activeStorageConfiguration;

        public ConfigServerCommonConfiguration()
        {
            _activeStorageConfiguration = ArchiveStorage.GetActiveStorageSettings();
        }

        private ArchiveStorage GetActiveStorageConfig()
        {
            return _activeStorageConfiguration;
        }

        public string LongTermPath
        {
            // For example, "%ProgramData%\Arch" becomes the machine's ProgramData folder followed
            // by "\Arch". Unknown variables are left as written, and a null Path throws
            // ArgumentNullException.
            get { return Environment.ExpandEnvironmentVariables(GetActiveStorageConfig().Path); }
        }

        public int RetentionPeriodForLongTerm
        {
            get { return GetActiveStorageConfig().RetentionPeriodForAuditedData; }
        }

        public string ActiveStorageAccount
        {
            get
            {
                // When the flag is off, an empty string is returned whatever Username holds, so
                // callers can test the result with string.IsNullOrEmpty.
                if (!GetActiveStorageConfig().UseCustomAccount)
                    return string.Empty;
                return GetActiveStorageConfig().Account;
            }
        }

        public string ActiveStoragePassword
        {
            get
            {
                // This uses the same flag check as ActiveStorageAccount, so the account and
                // password are always either both returned or both empty.
                if (!GetActiveStorageConfig().UseCustomAccount)
                    return string.Empty;
                return GetActiveStorageConfig().Password;
            }
        }
    }
}
