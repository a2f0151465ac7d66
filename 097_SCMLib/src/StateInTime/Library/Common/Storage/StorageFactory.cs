/*
 * Builds the storage objects for the state-in-time area of an audit archive. Local storage sits in
 * the state-in-time folder under the archive path. Remote storage sits in the remote folder, and
 * its access is checked before it is returned. When a custom account is configured, the access
 * check runs under impersonation, and the storage is wrapped so that later operations also run
 * under that account. Impersonation providers are cached per credential pair, and the cache keeps
 * only the most recent pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.Impersonation;
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.Common.FileStorage;
using System.IO;

namespace SCMLib.StateInTime.Library.Common.Storage
{
    static class StorageFactory
    {
        #region static fields

        /// <summary>
        /// Lock object for every read and write of the provider cache.
        /// </summary>
        private static readonly object sync = new Object();

        /// <summary>
        /// Keyed by the user name and password values rather than object identity, through the
        /// comparer below. It holds at most one entry, because adding a new key first clears the
        /// cache.
        /// </summary>
        private static readonly IDictionary<LogonCredentials, ImpersonationContextProvider>
            ImpersonatingContextProviderCache =
                new Dictionary<LogonCredentials, ImpersonationContextProvider>(new LogonCredentialsEqualityComparer());

        #endregion

        #region public GetLocalSitStorage(), GetRemoteSitStorage(), GetAuditedSystemStorage()

        public static IStorage GetLocalSitStorage(string auditArchivePath)
        {
            return GetAuditedSystemStorage(GetSitStoragePath(auditArchivePath));
        }

        /// <summary>
        /// The access check probes auditArchiveSettings.Path, the archive root, not the remote
        /// subfolder that the storage points to. A failed probe surfaces as an Exception carrying
        /// the path.
        /// </summary>
        public static IStorage GetRemoteSitStorage(IAuditArchiveSettings auditArchiveSettings)
        {
            var storage = GetAuditedSystemStorage(GetRemoteSitStoragePath(auditArchiveSettings.Path));

            if (auditArchiveSettings.UseCustomAccount)
            {
                using (GetImpersonatingContextProviderFromCache(auditArchiveSettings.Account, auditArchiveSettings.Password).GetImpersonationContext())
                {
                    VerifyStorageAccess(auditArchiveSettings.Path);                    
                }

                // With unchanged credentials this returns the same cached provider that was used
                // for the check just above.
                storage = GetImpersonatingStorage(storage,
                    GetImpersonatingContextProviderFromCache(auditArchiveSettings.Account,
                        auditArchiveSettings.Password));
            }
            else
            {
                VerifyStorageAccess(auditArchiveSettings.Path);
            }
            return storage;
        }

        public static IStorage GetAuditedSystemStorage(string path)
        {
            return new SitAuditedSystemStorage(path);
        }

        #endregion

        /// <summary>
        /// Only the file storage returned at this level is filtered. Sub storages come back from
        /// the inner storage unwrapped.
        /// </summary>
        public static IStorage GetExcludingFilesStorage(IStorage inner, IEnumerable<string> fileNames)
        {
            return new WrappingFileStorageStorageWrapper(inner, fileStorage => new ExcludingFileStorageWrapper(fileStorage, fileNames));
        }

        public static IStorage GetImpersonatingStorage(IStorage storage, IImpersonationContextProvider provider)
        {
            return new StorageImpersonatingWrapper(storage, provider);
        }

        #region private VerifyStorageAccess(), GetSitStoragePath(), GetRemoteSitStoragePath()

        /// <summary>
        /// Listing directories serves only as a probe; the result is discarded. Any failure is
        /// rethrown with the path in the message and the original exception kept as the inner
        /// exception.
        /// </summary>
        private static void VerifyStorageAccess(string path)
        {
            try
            {
                Directory.GetDirectories(path);
            }
            catch (Exception e)
            {
                throw new Exception("Cannot access " + path + ": " + e.Message, e);
            }
        }

        private static string GetSitStoragePath(string auditArchivePath)
        {
            return Path.Combine(auditArchivePath, SitFileStructureHelper.StateInTimeFolderName);
        }

        private static string GetRemoteSitStoragePath(string auditArchivePath)
        {
            return Path.Combine(auditArchivePath, SitFileStructureHelper.StateInTimeRemoteFolderName);
        }

        #endregion

        /// <summary>
        /// For example, two calls with ("a", "p") return the same instance. A following call with
        /// ("b", "q") disposes that provider, empties the cache and stores a new one.
        /// </summary>
        public static IImpersonationContextProvider GetImpersonatingContextProviderFromCache(string userName, string password)
        {
            lock (sync)
            {
                LogonCredentials logonCredentials = new LogonCredentials(userName, password);
                if (!ImpersonatingContextProviderCache.ContainsKey(logonCredentials))
                {
                    //dispose old providers
                    ImpersonatingContextProviderCache.Values.ToList().ForEach(p => p.Dispose());

                    // clear cache and add
                    ImpersonatingContextProviderCache.Clear();
                    ImpersonatingContextProviderCache.Add(logonCredentials, new ImpersonationContextProvider(logonCredentials));
                }

                return ImpersonatingContextProviderCache[logonCredentials];
            }
        }

        /// <summary>
        /// Compares with the default ordinal string equality, so both fields are case-sensitive.
        /// Both must be non-null. The hash mixes the two string hashes by multiplying by 397 and
        /// XOR-ing.
        /// </summary>
        private class LogonCredentialsEqualityComparer : IEqualityComparer<LogonCredentials>
        {
            public bool Equals(LogonCredentials x, LogonCredentials y)
            {
                return x.UserName.Equals(y.UserName) && x.Password.Equals(y.Password);
            }

            public int GetHashCode(LogonCredentials obj)
            {
                return (obj.UserName.GetHashCode() * 397) ^ obj.Password.GetHashCode();
            }


        }
    }
}
