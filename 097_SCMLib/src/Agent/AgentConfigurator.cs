/*
 * Central store of the agent's machine-wide settings and on-disk layout. Static members work from
 * one HKLM registry key to get the agent ID, per-client auth tokens and server thumbprints (both
 * cached), the host address and the repository folders. They then build the paths of the agent
 * config, plan and task XML files, which are loaded and saved through the matching loader
 * singletons. The lazily created Instance holds the current AgentConfig as a private copy and
 * writes every non-null assignment to AgentConfigPath. It also holds the CPU throttler and the
 * requested CPU limit engine.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using SCMLib.Agent.Config;
using SCMLib.Agent.Config.Version0;
using SCMLib.Agent.PlanConfig;
using SCMLib.Agent.PlanConfig.Version3;
using SCMLib.Agent.TaskState;
using SCMLib.Agent.TaskState.Version0;
using SCMLib.Agent.PlanState;
using SCMLib.Agent.PlanState.Version0;
using Ellavan.Common.Logger.Client;
using SCMLib.Throttling;

namespace SCMLib.Agent
{
    public class AgentConfigurator
    {
        /// <summary>
        /// Picks the Wow6432Node branch whenever the process is not 32-bit (pointer size other than
        /// 4 bytes) and the plain SOFTWARE\Microsoft branch otherwise. Every other registry lookup
        /// here is relative to this key.
        /// </summary>
        public static string AgentRegistryKey
        {
            get
            {
                if (IntPtr.Size != 4)
                    return Funcs.Combine(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node", VendorRegistryName, AgentName);
                else
                    return Funcs.Combine(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\", VendorRegistryName, AgentName);
            }
        }

        private static string agentId;
        /// <summary>
        /// Resolved once per process. The first read takes the AgentId value from the registry; if
        /// it is absent, a new GUID is made and written back so later processes reuse the same ID.
        /// After that the cached field is returned without touching the registry.
        /// </summary>
        public static string AgentId
        {
            get
            {
                if (agentId == null)
                {
                    agentId = (string)Registry.GetValue(AgentRegistryKey, @"AgentId", null);
                    if (agentId == null)
                    {
                        agentId = Guid.NewGuid().ToString();
                        Registry.SetValue(AgentRegistryKey, @"AgentId", agentId, RegistryValueKind.String);
                    }
                }
                return agentId;
            }
        }

        /// <summary>
        /// Per-client token cache keyed case-insensitively, so "ClientA" and "clienta" share one
        /// entry. It holds decrypted bytes and can hold null for a client whose registry value was
        /// missing.
        /// </summary>
        private static readonly Dictionary<string, byte[]> AgentAuthToken = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the cached token or, on a miss, reads the encrypted value Token_&lt;clientId&gt;
        /// under the Tokens subkey and decrypts it with DPAPI for the current user. A missing value
        /// is cached as null, so later calls throw again without rereading the registry until
        /// SetAgentAuthToken supplies a token. Read or decrypt errors are only traced and leave the
        /// cache untouched, so the next call retries. Every null outcome raises
        /// TokenNotFoundException instead of returning null.
        /// </summary>
        internal static byte[] GetAgentAuthToken(string clientId)
        {
            byte[] res; 
            if (!AgentAuthToken.TryGetValue(clientId, out res))
            {
                try
                {
                    var encryptedToken = (byte[]) Registry.GetValue(Funcs.Combine(AgentRegistryKey, AgentTokens), AgentToken + clientId, null);
                    res = encryptedToken == null ? null : ProtectedData.Unprotect(encryptedToken, null, DataProtectionScope.CurrentUser);
                    AgentAuthToken[clientId] = res;
                }
                catch (Exception e)
                {
                    Tracer.TraceInfo($@"Failed to get agent token for '{clientId}'. {e}");
                }
            }
            if (res == null)
                throw new TokenNotFoundException($"Token for client '{clientId}' is not found. This is not an error and should be handled silently on Agent side.");

            return res;
        }

        /// <summary>
        /// Always replaces the in-memory token. Only with persist set is it DPAPI-encrypted for the
        /// current user and written to the registry, so a token that is not persisted is gone in a
        /// new process, where GetAgentAuthToken falls back to the stored value.
        /// </summary>
        internal static void SetAgentAuthToken(string clientId, byte[] token, bool persist = false)
        {
            AgentAuthToken[clientId] = token;
            if (persist)
            {
                var encryptedToken = ProtectedData.Protect(token, null, DataProtectionScope.CurrentUser);
                Registry.SetValue(Funcs.Combine(AgentRegistryKey, AgentTokens), AgentToken + clientId, encryptedToken);
            }
        }

        /// <summary>
        /// Null when the Communication subkey or its DefaultHostName value is missing.
        /// </summary>
        public static string DefaultHostName
        {
            get { return (string)Registry.GetValue(Funcs.Combine(AgentRegistryKey, CommunicationRegSection), DefaultHostNameKey, null); }
        }

        /// <summary>
        /// Registry.GetValue returns null when the Communication subkey is absent and the supplied
        /// default when only the value is absent, so both cases end at 9011. A stored value must be
        /// a DWORD, since it is unboxed straight to int.
        /// </summary>
        public static int DefaultHostPort
        {
            get 
            {
                var val = Registry.GetValue(Funcs.Combine(AgentRegistryKey, CommunicationRegSection), DefaultHostPortKey, 9011);
                if (val != null)
                    return (int)val;
                return 9011;
            }
        }

        /// <summary>
        /// Process-wide flag that starts true and changes only through SetUseSLL2Host; it is never
        /// read from or written to the registry.
        /// </summary>
        private static bool _useSSL2Host = true;

        public static bool UseSSL2Host
        {
            get { return _useSSL2Host; }
        }

        private static void SetUseSSL2Host(bool useSSL2Host)
        {
            _useSSL2Host = useSSL2Host;
        }

        /// <summary>
        /// Internal entry point that forwards to the private setter; it is the only way code
        /// outside this class changes UseSSL2Host.
        /// </summary>
        internal static void SetUseSLL2Host(bool useSSL2Host)
        {
            SetUseSSL2Host(useSSL2Host);
        }

        /// <summary>
        /// Built from the ProgramData environment variable rather than the special-folder API,
        /// under the vendor binaries root and the agent name.
        /// </summary>
        public static string AgentLocalSharePath
        {
            get { return Funcs.Combine(Environment.GetEnvironmentVariable(PathToCommonAppData), BinariesRootIn11, AgentName); }
        }

        /// <summary>
        /// For serverName "srv01" the result starts with \\srv01\C$\ProgramData, followed by the
        /// same vendor and agent folders used by AgentLocalSharePath.
        /// </summary>
        public static string GetAgentRemoteSharePath(string serverName)
        {
            return Funcs.Combine(@"\\" + serverName, PathToUNCAdminShare, BinariesRootIn11, AgentName);
        }

        /// <summary>
        /// Reads the same LocalRepository override as AgentLocalRepository but falls back to the
        /// vendor binaries folder under common application data. A missing key gives null, and any
        /// read or cast error is swallowed; both end at the default path.
        /// </summary>
        public static string AgentLocalRepositoryAcrux
        {
            get
            {
                var appData = Funcs.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), BinariesRootIn11, AgentName);
                string repositoryPath = null;

                try
                {
                    repositoryPath = (string) Registry.GetValue(AgentRegistryKey,
                        LocalReposRegValueName, appData);
                }
                catch (Exception)
                {
                }
                return repositoryPath ?? appData;
            }
        }

        /// <summary>
        /// The LocalRepository registry value wins when present. Otherwise, or when the key is
        /// missing or the read throws, the result is the CSLocalRepository folder under VendorName
        /// in common application data. Config, plan, task and temp paths below are rooted here.
        /// </summary>
        public static string AgentLocalRepository
        {
            get
            {
                var appData = Funcs.Combine(
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.CommonApplicationData),
                    VendorName,
                    CSLocalRepository);
                string repositoryPath = null;

                try
                {
                    repositoryPath = (string) Registry.GetValue(AgentRegistryKey,
                        LocalReposRegValueName, appData);
                }
                catch
                {
                }
                return repositoryPath ?? appData;
            }
        }

        /// <summary>
        /// Messages live under the share path, not the repository, so the same layout is reached
        /// remotely through GetAgentRemoteMessagesDirectory.
        /// </summary>
        public static string AgentLocalMessagesDirectory { get { return Funcs.Combine(AgentLocalSharePath, MessagesFolderName); } }

        public static string GetAgentRemoteMessagesDirectory(string serverName)
        {
            return Funcs.Combine(GetAgentRemoteSharePath(serverName), MessagesFolderName);
        }

        /// <summary>
        /// PersistentDataPath holds one subfolder per task ID. AgentConfigPath resolves to
        /// &lt;repository&gt;\Config\AgentConfig.xml, the file that the CurrentAgentConfig setter
        /// writes.
        /// </summary>
        public static string OperationDataPath { get { return Funcs.Combine(AgentLocalRepository, OperationDataFolderName); } }
        public static string PersistentDataPathAcrux { get { return Funcs.Combine(AgentLocalRepositoryAcrux, PersistentDataFolderName); } }
        public static string PersistentDataPath { get { return Funcs.Combine(AgentLocalRepository, PersistentDataFolderName); } }
        public static string AgentConfigPath { get { return Funcs.Combine(AgentLocalRepository, ConfigFolderName, ConfigFileName); } }

        /// <summary>
        /// Any load failure, including a missing or malformed file, is swallowed and yields null,
        /// so callers must check the result. GetDefaultAgentConfig builds a fresh object on each
        /// call.
        /// </summary>
        public static AgentConfig LoadAgentConfig(string path)
        {
            AgentConfig res = null;
            try { res = AgentConfigLoader.Instance.LoadFromFileAndUpdate(path); }
            catch { }
            return res;
        }

        public static AgentConfig GetDefaultAgentConfig()
        {
            return new AgentConfig();
        }

        /// <summary>
        /// Task layout is &lt;PersistentData&gt;\&lt;taskId&gt;\ holding TaskState.xml, SitData and
        /// WorkDir. Plan layout is &lt;repository&gt;\Plans\&lt;mpGuid&gt;\ holding PlanConfig.xml,
        /// PlanState.xml, AuditData and HealthData.
        /// </summary>
        internal static string GetTaskSitDataPath(Guid taskId)
        {
            return Funcs.Combine(PersistentDataPath, taskId.ToString(), AgentTaskSitDataDirName);
        }

        internal static string GetPlanAuditDataPath(string mpGuid)
        {
            return Funcs.Combine(AgentLocalRepository, AgentPlansFolderName, mpGuid, AgentPlanAuditDataDirName);
        }

        internal static string GetPlanErrorDataPath(string mpGuid)
        {
            return Funcs.Combine(AgentLocalRepository, AgentPlansFolderName, mpGuid, AgentPlanHealthDataDirName);
        }

        internal static string GetTaskWorkingDir(Guid taskId)
        {
            return Funcs.Combine(PersistentDataPath, taskId.ToString(), AgentTaskWorkingDirName);
        }

        /// <summary>
        /// The Guid overload resolves a task folder under PersistentData and the string overload a
        /// plan folder under Plans, so the folder a call reaches depends on the argument's static
        /// type.
        /// </summary>
        private static string GetPlanDataDir(Guid taskId)
        {
            return Funcs.Combine(PersistentDataPath, taskId.ToString());
        }

        private static string GetPlanDataDir(string mpGuid)
        {
            return Funcs.Combine(AgentLocalRepository, AgentPlansFolderName, mpGuid);
        }

        /// <summary>
        /// Temp folder under the repository; nothing here creates it.
        /// </summary>
        internal static string TempDir { get { return Funcs.Combine(AgentLocalRepository, @"temp"); } }

        /// <summary>
        /// Returns an empty list when the Plans folder is absent. Otherwise it scans only the
        /// immediate subfolders, skipping those without PlanConfig.xml and any config the loader
        /// returns as null. Loader exceptions are not caught and abort the whole scan.
        /// </summary>
        public static ICollection<AgentPlanConfig> LoadPlanConfig()
        {
            var fileContainerMap = new List<AgentPlanConfig>();

            string plansDataDir = Funcs.Combine(AgentLocalRepository, AgentPlansFolderName);
            if (!Directory.Exists(plansDataDir))
                return fileContainerMap;

            foreach (var dir in Directory.GetDirectories(plansDataDir, "*", SearchOption.TopDirectoryOnly))
            {
                string configFile = Funcs.Combine(dir, AgentPlanConfigFileName);
                if (File.Exists(configFile))
                {
                    var atc = AgentPlanConfigLoader.Instance.LoadFromFileAndUpdate(configFile);
                    if (atc != null)
                        fileContainerMap.Add(atc);
                }
            }

            return fileContainerMap;
        }

        /// <summary>
        /// Same scan as LoadPlanConfig, but over PersistentData subfolders and reading
        /// TaskState.xml; a folder holding only WorkDir or SitData is skipped.
        /// </summary>
        public static ICollection<AgentTaskState> LoadTaskState()
        {
            var fileContainerMap = new List<AgentTaskState>();

            if (!Directory.Exists(PersistentDataPath))
                return fileContainerMap;

            foreach (var dir in Directory.GetDirectories(PersistentDataPath, "*", SearchOption.TopDirectoryOnly))
            {
                string stateFile = Funcs.Combine(dir, AgentTaskStateFileName);
                if (File.Exists(stateFile))
                {
                    var atc = AgentTaskStateLoader.Instance.LoadFromFileAndUpdate(stateFile);
                    if (atc != null)
                        fileContainerMap.Add(atc);
                }
            }

            return fileContainerMap;
        }

        /// <summary>
        /// CreateDirectory does nothing when the folder already exists, so repeated saves for one
        /// plan target the same PlanConfig.xml path.
        /// </summary>
        public static void SavePlanConfig(AgentPlanConfig atc)
        {
            Directory.CreateDirectory(GetPlanDataDir(atc.MonitoringPlanId));
            string filePath = Funcs.Combine(GetPlanDataDir(atc.MonitoringPlanId), AgentPlanConfigFileName);
            AgentPlanConfigLoader.Instance.SaveToFile(atc, filePath);
        }

        /// <summary>
        /// Returns null when the plan has no PlanState.xml. Unlike LoadAgentConfig, this does not
        /// catch loader errors.
        /// </summary>
        public static AgentPlanState LoadPlanState(string mpId)
        {
            string filePath = Funcs.Combine(GetPlanDataDir(mpId), AgentPlanStateFileName);
            if (!File.Exists(filePath))
                return null;
            return AgentPlanStateLoader.Instance.LoadFromFileAndUpdate(filePath);
        }

        public static void SavePlanState(AgentPlanState atc)
        {
            Directory.CreateDirectory(GetPlanDataDir(atc.MonitoringPlanId));
            string filePath = Funcs.Combine(GetPlanDataDir(atc.MonitoringPlanId), AgentPlanStateFileName);
            AgentPlanStateLoader.Instance.SaveToFile(atc, filePath);
        }

        /// <summary>
        /// The folder name comes from TaskId, so without one an ArgumentException is thrown before
        /// anything touches the disk.
        /// </summary>
        public static void SaveTaskState(AgentTaskState atc)
        {
            if (!atc.HasTaskId)
                throw new ArgumentException();

            Directory.CreateDirectory(GetPlanDataDir(atc.TaskId));
            string filePath = Funcs.Combine(GetPlanDataDir(atc.TaskId), AgentTaskStateFileName);
            AgentTaskStateLoader.Instance.SaveToFile(atc, filePath);
        }

        /// <summary>
        /// Shrinks log retention to 2 files of 2 MiB each. SetLoggerToDefaultMode restores the file
        /// count and size from the current AgentConfig.
        /// </summary>
        public static void SetLoggerToConstrainedMode()
        {
            Logger.UpdateDirectoryListener(LowDiscSpaceLogFileCount, LowDiscSpaceLogFileSizeMiB);
        }

        /// <summary>
        /// Reads a clone through Instance, so calling this also creates the singleton if it does
        /// not exist yet.
        /// </summary>
        public static void SetLoggerToDefaultMode()
        {
            var agentConfig = Instance.CurrentAgentConfig;
            Logger.UpdateDirectoryListener(agentConfig.LoggerAgentDefaultGroupFileCount, agentConfig.LoggerAgentDefaultGroupFileSizeMB);
        }

        public const int LowDiscSpaceLogFileCount = 2;
        public const int LowDiscSpaceLogFileSizeMiB = 2;

        public const string MessagesFolderName = "Messages";
        public const string ConfigFolderName = "Config";
        public const string OperationDataFolderName = "OperationData";
        public const string PersistentDataFolderName = "PersistentData";
        public const string ConfigFileName = "AgentConfig.xml";
        public const string AuditDataFolderName = "AuditData";
        public const string VendorNameAcrux = "EllaVan";
        public const string VendorName = "Ellavan Auditor";
        public const string VendorRegistryName = "Ellavan Auditor";
        public const string AgentNameAcrux = "Windows Server Change Reporter Agent";
        public const string AgentName = "Windows Server Compression Service";
        public const string LocalReposRegValueName = "LocalRepository";
        public const string CSLocalRepository = "Compression Service";
        /// <summary>
        /// BinariesRootIn11 equals VendorName, so the share folder and the local repository sit
        /// under the same vendor folder.
        /// </summary>
        public const string BinariesRootIn11 = VendorName;
        public const string PathToCommonAppData = "ProgramData";
        public const string PathToUNCAdminShare = @"C$\ProgramData";
        public const string CommunicationRegSection = "Communication";
        public const string DefaultHostNameKey = "DefaultHostName";
        public const string DefaultHostPortKey = "DefaultHostPort";
        /// <summary>
        /// Registry value names under the Tokens subkey are this prefix plus the client ID, e.g.
        /// Token_abc and Thumbprint_abc for client "abc".
        /// </summary>
        public const string AgentTokens = "Tokens";
        public const string AgentToken = "Token_";
        public const string AgentThumbprint = "Thumbprint_";
        public const string AgentPlansFolderName = "Plans";
        public const string AgentPlanConfigFileName = "PlanConfig.xml";
        public const string AgentPlanStateFileName = "PlanState.xml";
        public const string AgentTaskStateFileName = "TaskState.xml";
        public const string AgentTaskWorkingDirName = "WorkDir";
        public const string AgentPlanAuditDataDirName = "AuditData";
        public const string AgentPlanHealthDataDirName = "HealthData";
        public const string AgentTaskSitDataDirName = "SitData";

        /// <summary>
        /// Reads the held config directly, not through the cloning getter.
        /// </summary>
        public bool LowDiskSpaceMode { get { return aaf.LowDiskSpaceMode; } }
        /// <summary>
        /// The getter hands out a clone, so edits to the returned object have no effect until it is
        /// assigned back. A non-null assignment stores its own clone and writes it to
        /// AgentConfigPath; a failed save is only traced and the new value stays in memory.
        /// Assigning null clears the held config without touching the file.
        /// </summary>
        public AgentConfig CurrentAgentConfig
        {
            get { return aaf?.Clone(); }
            set
            {
                if (value != null)
                {
                    this.aaf = value.Clone();

                    try
                    {
                        SaveAgentConfig();
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo("SaveConfig failed. {0}", e);
                        return;
                    }
                }
                else
                    this.aaf = null;
            }
        }
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public CpuThrottler CpuThrottlerInstance => aae ?? (aae = new CpuThrottler());
        public CpuLimitEngine? RequestedCpuRateLimitEngine { get { return aag; } set { aag = value; } }

        /// <summary>
        /// Creates the target folder first, then serializes a fresh clone obtained through
        /// CurrentAgentConfig. Any exception is traced and turned into false, so callers see a
        /// failure only through the return value.
        /// </summary>
        public bool SaveAgentConfig(string path)
        {
            try
            {
                var dirPath = Path.GetDirectoryName(path);
                Funcs.CreateDirectory(dirPath);
                AgentConfigLoader.Instance.SaveToFile(this.CurrentAgentConfig, path);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("SaveConfig failed. {0}", e);
                return false;
            }
            return true;
        }

        public bool SaveAgentConfig()
        {
            return SaveAgentConfig(AgentConfigPath);
        }

        private SCMLib.Throttling.CpuThrottler aae;
        private AgentConfig aaf;
        private CpuLimitEngine? aag;

        /// <summary>
        /// Created on first access. The private constructor starts from GetDefaultAgentConfig and
        /// does not read AgentConfigPath, so a loaded config takes effect only once it is assigned
        /// to CurrentAgentConfig.
        /// </summary>
        public static AgentConfigurator Instance
        {
            get
            {
                return aac ?? (aac = new AgentConfigurator());
            }
        }

        private AgentConfigurator()
        {
            this.aaf = GetDefaultAgentConfig();
        }

        /// <summary>
        /// Updates the cache and writes the thumbprint to the registry under Tokens as plain text,
        /// unlike auth tokens, which are DPAPI-encrypted.
        /// </summary>
        internal static void RegisterThumbprint(string clientId, string thumbprint)
        {
            AgentServerThumbprint[clientId] = thumbprint;
            Registry.SetValue(Funcs.Combine(AgentRegistryKey, AgentTokens), AgentThumbprint + clientId, thumbprint);
        }

        /// <summary>
        /// Checks the case-insensitive cache first. On a miss it reads Thumbprint_&lt;clientId&gt;
        /// from the registry and caches the result, null included, so a thumbprint registered later
        /// by another process is not seen here. Read errors are traced and leave actual null. The
        /// thumbprint is compared ordinally, so a difference in letter case makes the check fail.
        /// </summary>
        internal static bool ValidateThumbprint(string clientId, string thumbprint)
        {
            if (!AgentServerThumbprint.TryGetValue(clientId, out string actual))
            {
                try
                {
                    actual = (string)Registry.GetValue(Funcs.Combine(AgentRegistryKey, AgentTokens), AgentThumbprint + clientId, null);
                    AgentServerThumbprint[clientId] = actual;
                }
                catch (Exception e)
                {
                    Tracer.TraceInfo($"Failed to get agent thumbprint for '{clientId}'. {e}");
                }
            }

            return string.Equals(actual, thumbprint, StringComparison.Ordinal);
        }
        private static AgentConfigurator aac;
        private static readonly Dictionary<string, string> AgentServerThumbprint = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
