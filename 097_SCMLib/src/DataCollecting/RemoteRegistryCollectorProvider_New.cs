/*
 * Base for collectors that read a server's registry. Init opens the local-machine and users hives,
 * either directly or through the remote registry, and then creates a randomly named temp
 * subdirectory managed by a cleaner. To work on a copy of a key, the key is saved into a Temp
 * folder under the server's ADMIN$ path and copied into that subdirectory. The copy is then
 * reopened, either as an offline hive file or by loading it as a hive under a GUID name. The copy
 * methods use the cleaner's directory, so Init must run first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using Ellavan.Registry;
using Ellavan.RegistryKey;
using Ellavan.Utils;
using Ellavan.WSA;
using Ellavan.WSA.Common;
using SCMLib.DataCollecting;
using SCMLib.DataCollecting.FileShares;
using SCMLib.Omits;
using SCMLib.StateInTime.Library.Common.Retry;
using RegistryHive = Microsoft.Win32.RegistryHive;
namespace SCMLib.DataCollecting
{
    public abstract class RemoteRegistryCollectorProvider_New : ServerInfoProvider
    {
        /// <summary>
        /// Init reads this when opening the hives, so it must hold its final value before Init is
        /// called.
        /// </summary>
        protected bool _usePrivileges;
        /// <summary>
        /// Chooses local or remote opening in Init and is passed as the localhost flag when
        /// reopened hive copies look up platform info.
        /// </summary>
        protected bool _local;
        protected ErrorHandler _autoAuditErrorHandler;
        private readonly string tempPath;
        private TempPathCleaner _tempCleaner;

        protected RemoteRegistryCollectorProvider_New(string serverName, ErrorHandler errorHandler, ErrorHandler autoAuditErrorHandler, OmitCollectList omitStore, string tempPath, ICancellationToken ict)
            : base(serverName, errorHandler, omitStore, ict)
        {

            this.tempPath = tempPath;
            _autoAuditErrorHandler = autoAuditErrorHandler;
        }
        protected WinAPIRegistryKeyBase Users { get; private set; }

        protected WinAPIRegistryKeyBase HKLM { get; private set; }

        protected bool IsServerLocalhost => _local;

        public override void Init()
        {
            if (IsServerLocalhost)
            {
                HKLM = OpenLocalRegistry(RegistryHive.LocalMachine, _usePrivileges, _serverName);
                Users = OpenLocalRegistry(RegistryHive.Users, _usePrivileges, _serverName);
            }
            else
            {
                // On a Win32 error the RemoteRegistry service state is checked: if it is not
                // running, a clearer resource message is thrown; otherwise the original exception
                // is rethrown with its stack intact.
                try
                {
                    HKLM = OpenRemoteRegistry(RegistryHive.LocalMachine, _usePrivileges, _serverName);
                    Users = OpenRemoteRegistry(RegistryHive.Users, _usePrivileges, _serverName);
                }
                catch (Win32Exception)
                {
                    using (var sc = new ServiceController("RemoteRegistry", _serverName))
                    {
                        if (sc.Status != ServiceControllerStatus.Running)
                            throw new Exception(Properties.Resources.ErrRemoteRegistryService);
                    }

                    throw;
                }
            }
            // This runs only after both hives open, so a failed Init leaves the cleaner null;
            // Dispose allows for that.
            _tempCleaner = new TempPathCleaner(Funcs.Combine(tempPath, Path.GetRandomFileName()));
            Directory.CreateDirectory(_tempCleaner.TempDirectoryPath);
        }

        protected static WinAPIRegistryKeyBase OpenLocalRegistry(RegistryHive hive, bool useBackupPrivilege, string machineName)
        {
            var localRegistryKey = AdvapiRegistryFactory.OpenLocalRegistry(hive);
            return new WinAPIRegistryKey_New(hive, useBackupPrivilege, localRegistryKey, Funcs.GetPlatformInfo(machineName, true),
                useBackupPrivilege);
        }

        protected static WinAPIRegistryKeyBase OpenRemoteRegistry(RegistryHive hive, bool useBackupPrivilege, string machineName)
        {
            var remoteRegistryKey = AdvapiRegistryFactory.OpenRemoteMachineRegistry(hive, machineName);
            return new WinAPIRegistryKey_New(hive, useBackupPrivilege, remoteRegistryKey, Funcs.GetPlatformInfo(machineName, false),
                useBackupPrivilege);
        }


        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // These checks cover Init never having run or having failed partway.
                if (HKLM != null)
                {
                    HKLM.Dispose();
                }

                if (Users != null)
                {
                    Users.Dispose();
                }
                _tempCleaner?.Dispose();
            }

            base.Dispose(isDisposing);
        }


        /// <summary>
        /// Opens the subkey with ACCESS_SYSTEM_SECURITY added to the key's default rights. That
        /// handle is disposed once the saved copy has been reopened, and the returned key is built
        /// from the copy, not from this handle.
        /// </summary>
        protected WinAPIRegistryKeyBase SaveToFileRemoteSubkeyAndReopenItLocally(WinAPIRegistryKeyBase remoteKey, string subkey, bool useBackupPrivilege, string server, bool offline)
        {
            using (var wrappedSubKey = remoteKey.OpenSubKeyBase(subkey, REGSAM.ACCESS_SYSTEM_SECURITY | remoteKey.DefaultREGSAM, false))
            {
                return SaveToFileRemoteKeyAndReopenItLocally(wrappedSubKey, useBackupPrivilege, server, offline);
            }
        }

        protected WinAPIRegistryKeyBase SaveToFileRemoteKeyAndReopenItLocally(
            WinAPIRegistryKeyBase remoteKey,
            bool useBackupPrivilege,
            string server,
            bool offline)
        {
            string tempfilename = Path.GetRandomFileName() + IDASConsts.FILE_EXT;
            var shareInfo = NetApiHelper.GetShareInfo(server, "ADMIN$");

            // The save target is a Temp folder under the server's ADMIN$ path, built from
            // IDASConsts.upath, and the key is written there by the server's registry.
            string localTempPath = IDASConsts.upath + Funcs.Combine(server, "ADMIN$", "Temp");

            string tempFilePathForSave = Funcs.Combine(localTempPath, tempfilename);

            Directory.CreateDirectory(localTempPath);
            // Saving happens once, outside the retry; only the copy and reopen steps below are
            // repeated.
            remoteKey.SaveKey(tempFilePathForSave);

            WinAPIRegistryKeyBase __returnedVal = null;
            
            try
            {
                // Runs in a periodic retry on FileNotFoundException, with 1000 and 60000 as timing
                // arguments and the shared cancel token. The lambda passes its result out through
                // the captured local.
                RetryHelper.ExecuteWithPeriodicRetryOnException(() => { __returnedVal = CopyHiveFileToLocalTempAndOpenItLocally(remoteKey.HiveBase, useBackupPrivilege, tempFilePathForSave, offline, server); }, "Запись ключа реестра в файл на ", 1000, 60000, _cancel ,new[] { typeof(FileNotFoundException) });
            }
            finally
            {
                // The saved file on the share is removed whether or not the copy succeeded,
                // because only the local copy is opened.
                File.Delete(tempFilePathForSave);
            }
            return __returnedVal;

        }

        protected WinAPIRegistryKeyBase CopyHiveFileToLocalTempAndOpenItLocally(RegistryHive hive, bool useBackupPrivilege, string remoteHiveFilePath, bool offline, string serverName)
        {
            string randomFileName = Path.GetRandomFileName() + IDASConsts.FILE_EXT;

            // Places the copy in the per-instance directory made by Init, under a fresh random
            // name so repeated calls do not collide.
            string temporaryHivePath = Funcs.Combine(_tempCleaner.TempDirectoryPath, randomFileName);
            File.Copy(remoteHiveFilePath, temporaryHivePath);

            // Offline opens the copied file directly; online loads it into the live registry under
            // the given hive.
            var localHiveRegistryKey = offline
                ? OpenHiveFileForOfflineAccess(hive, useBackupPrivilege, temporaryHivePath, serverName, _local)
                : LoadHiveFileAndOpenItForOnlineAccess(hive, useBackupPrivilege, temporaryHivePath, serverName, _local);

            // Bundles a FileRemoverOnDispose for the local copy with the returned key, so
            // disposing the key also disposes the remover.
            return new WinAPIRegistry.WinAPIRegistryKeySatteliteDisposablesWrapper(localHiveRegistryKey, new IDisposable[] { new FileRemoverOnDispose(temporaryHivePath) });
        }

        private static WinAPIRegistryKeyBase OpenHiveFileForOfflineAccess(RegistryHive hive, bool useBackupPrivilege, string temporaryHivePath, string serverName, bool isServerLocalhost)
        {
            var offlineRegKey = OfflineRegistryFactory.GetHiveRootRegistryKey(temporaryHivePath);
            return new WinAPIRegistryKey_New(hive, useBackupPrivilege, offlineRegKey,
                Funcs.GetPlatformInfo(serverName, isServerLocalhost), useBackupPrivilege);
        }

        private static WinAPIRegistryKeyBase LoadHiveFileAndOpenItForOnlineAccess(RegistryHive hive, bool useBackupPrivilege, string temporaryHivePath, string serverName, bool isServerLocalhost)
        {
            // A GUID name keeps this loaded hive apart from any other hive loaded under the same
            // root.
            string tempkeyRandomName = Guid.NewGuid().ToString();
            var loadedHiveKey =
                AdvapiRegistryFactory.LoadFromFileAndOpenHive(hive, tempkeyRandomName,
                    temporaryHivePath, useBackupPrivilege);
            // The root wrapper is disposed on return, and the caller gets only the subkey opened
            // under the GUID name.
            using (var tempKey = new WinAPIRegistryKey_New(hive, useBackupPrivilege, loadedHiveKey,
                Funcs.GetPlatformInfo(serverName, isServerLocalhost), useBackupPrivilege))
            {
                return tempKey.OpenSubKeyBase(tempkeyRandomName, false);
            }
        }        
    }
}
