/*
 * Holds the agent's folder layout, its registry location and its single in-memory configuration.
 * Static properties build each path from a few roots: Program Files for the install, the
 * SystemDrive share, and a local repository that a registry value can redirect. Config, operation,
 * persistent and audit data all sit under that repository. The lazily created Instance holds the
 * current AgentConfig, starting from DefaultAgentConfig. Assigning CurrentAgentConfig stores the
 * value and writes it to AgentConfigPath under a lock. LoadAgentConfig reads a file through
 * AgentConfigLoader, which may rewrite that file after converting it.
 */
using System;
using System.IO;
using FSCRLib.ServerSessions;
using FSCRLib.Properties;
using FSCRLib.TaskInfo;
using System.Xml.Serialization;
using FSCRLib;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using FSCRLib.Agent.Driver;
using FSCRLib.Agent.Impl;

namespace FSCRLib.Agent
{
    internal class AgentConfigurator
    {
        private static AgentConfigurator _instance;
        private FSCRLib.Agent.Version0.AgentConfig _currentSettings;
        /// <summary>
        /// Guards only the file write in SaveAgentConfig(string).
        /// </summary>
        private Object _lockObject = new Object();
        #region Members of Agentconfigurator.cs
        public const string MessagesFolderName = @"Messages";
        public const string ConfigFolderName = @"Config";
        public const string OperationDataFolderName = @"OperationData";
        public const string PersistentDataFolderName = @"PersistentData";

        public const string ConfigFileName = @"AgentConfig.xml";
        public const string AuditDataFolderName = @"AuditData";

		public const string RawAuditFolderName = @"RawData";
		public const string ZipAuditFolderName = @"ZipData";


		public const string FSAuditDriverSetupFolder = @"FSDriverSetup";

        public const string FSDriverServiceName = @"nwxfscr";

		public const string VendorName = @"Ellavan";
		public const string VendorRegistryName = @"Ellavan Auditor";

		public const string LocalReposRegValueName = @"LocalRepository";
		#endregion

		private AgentConfigurator()
		{
			// The constructor does not read AgentConfigPath; within this class, loaded settings
			// reach the instance only when they are assigned through CurrentAgentConfig.
			_currentSettings = DefaultAgentConfig;
		}

        #region Members of Agentconfigurator.cs
        public static readonly string AgentName = TechnicalResources.FileServerChangeReporterAgent;
        #endregion

        public static AgentConfigurator Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new AgentConfigurator();
                return _instance;
            }
        }

        private static AgentStorageManager _storageManager = new AgentStorageManager();

        #region Members of Agentconfigurator.cs
         public static string AgentLocalInstallPath
         {
             get
             {
                 return Funcs.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), VendorName, AgentName);
             }
         }
         public static string AgentRegistryKey
         {
             get
             {
				 // Hive-prefixed key name, the form that Registry.GetValue takes in
				 // AgentLocalRepository.
				 return Funcs.Combine(@"HKEY_LOCAL_MACHINE\SOFTWARE", VendorRegistryName, AgentName);
             }
         }

         public static string AgentLocalSharePath
         {
             get
             {
                 // Rooted at the SystemDrive environment variable, while GetAgentRemoteSharePath
                 // always uses the C$ administrative share, so the two agree only when the system
                 // drive is C:.
                 return Funcs.Combine(Environment.GetEnvironmentVariable("SystemDrive"), VendorName,AgentName);
             }
         }
         public static string GetAgentRemoteSharePath(string computerName)
         {
             return Funcs.Combine(@"\\" + computerName, "C$", VendorName, AgentName);
         }

        public static string AgentLocalRepository
         {
             get
             {
                 // Fallback location under CommonApplicationData, which is also passed as the
                 // default to Registry.GetValue.
                 string keyName = 
                     Funcs.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), VendorName, AgentName);
                 string regValue = null;

                 try
                 {
                     // Registry.GetValue returns the default when the value is missing but the key
                     // exists, and null when the key itself is missing; a non-string value makes
                     // the cast throw, which is swallowed. In all three cases keyName is the
                     // result.
                     string rv = (string)Registry.GetValue(AgentRegistryKey, LocalReposRegValueName, keyName);
                     regValue = rv;
                 }
                 catch (Exception ) // any exception..
                 {
                     
                 }

                 if (regValue != null)
                     return regValue;
                 return keyName;
             }
         }
        public static string AgentLocalMessagesDirectory
         {
             get
             {
                 return Funcs.Combine(AgentLocalSharePath,AgentConfigurator.MessagesFolderName);
             }
         }


        public static string GetAgentRemoteMessagesDirectory(string computerName)
		{
			return Funcs.Combine(GetAgentRemoteSharePath(computerName), AgentConfigurator.MessagesFolderName);
         }

         public static string AgentTracingFolder
         {
			 get
			 {
                 // Follows the folder of the trace helper's log file rather than the repository.
                 return Path.GetDirectoryName(PrivaLio.TraceHelper.TraceFileName);
			 }
         }

        public static string OperationDataPath
        {
            get
            {
                return Funcs.Combine(AgentLocalRepository, AgentConfigurator.OperationDataFolderName);
            }
        }

        public static string PersistentDataPath
        {
            get
            {
                return Funcs.Combine(AgentLocalRepository, AgentConfigurator.PersistentDataFolderName);
            }
        }
		public static string RawAuditDataPath
		{
			get { return Funcs.Combine(AgentLocalRepository, AgentConfigurator.AuditDataFolderName, AgentConfigurator.RawAuditFolderName); }
        }
		public static string ZipAuditDataPath
		{
			get { return Funcs.Combine(AgentLocalRepository, AgentConfigurator.AuditDataFolderName,AgentConfigurator.ZipAuditFolderName); }
		}
           
        public static string AuditDriverSetupPath
        {
            get
            {
                return Funcs.Combine(AgentLocalInstallPath, AgentConfigurator.FSAuditDriverSetupFolder);
            }
        }
		#endregion

		/// <summary>
		/// current agent configuration
		/// </summary>
		public FSCRLib.Agent.Version0.AgentConfig CurrentAgentConfig
		{
			get
			{
				// Callers receive the result of Clone, or null if the settings were cleared.
				return _currentSettings != null ? _currentSettings.Clone() : null;
			}
			set
			{
				// A non-null value is stored via Clone and written to AgentConfigPath at once;
				// null only clears memory and leaves the file as it was.
				if (value != null)
				{
					_currentSettings = value.Clone();
					try
					{
						// The bool result is ignored, so a failed write leaves the new settings in
						// memory while the file keeps the old ones.
						SaveAgentConfig();
					}
					catch (Exception ex)
					{
						Tracer.TraceFormatInfo("CurrentAgentConfig_Set: {0}",ex);
					}
				}
				else
					_currentSettings = null;

			}

		}

        #region Members of Agentconfigurator.cs
        public static string AgentConfigPath
        {
            get { return Funcs.Combine(AgentConfigurator.AgentLocalRepository, AgentConfigurator.ConfigFolderName, AgentConfigurator.ConfigFileName); }
        }
        #endregion

		public static FSCRLib.Agent.Version0.AgentConfig LoadAgentConfig(string fileName)
		{
			FSCRLib.Agent.Version0.AgentConfig res = null;
			try
			{
				// The loader may also rewrite the file when it reports a converted format; any
				// exception gives null instead of propagating.
				res = AgentConfigLoader.LoadFromFileAndUpdate(fileName);
			}
			catch(Exception)
			{
			}
			return res;
		}

        #region Members of Agentconfigurator.cs
        public static FSCRLib.Agent.Version0.AgentConfig LoadAgentConfig()
        {
            return LoadAgentConfig(AgentConfigurator.AgentConfigPath);
        }
        #endregion

		/// <summary>
		/// save agent config to specific file
		/// </summary>
        public bool SaveAgentConfig(string fileName)
        {
			object o = _lockObject;
			bool _lockTaken = false;
			// Monitor.Enter with a lockTaken flag is the expanded form of lock; the flag lets
			// finally release only a lock that was actually acquired.
			Monitor.Enter(o, ref _lockTaken);
			try
            {
                // The target directory is created before writing so that saving into a new
                // repository works.
                FSCRLib.Funcs.CreateDirectory(Path.GetDirectoryName(fileName));
                // Saves the Clone returned by the CurrentAgentConfig getter; when the current
                // settings are null, null is passed on as is.
                AgentConfigLoader.SaveToFile(CurrentAgentConfig, fileName);
            }
            catch (Exception ex)
            {
				System.Diagnostics.Trace.TraceInformation("AgentConfigurator.SaveAgentConfig: Exception: " + ex.ToString());
				// Failures are traced and reported to the caller only through the false result.
				return false;
            }
            finally
            {
				if (_lockTaken) Monitor.Exit(o);
			}
            return true;
        }

        #region Members of Agentconfigurator.cs
        public bool SaveAgentConfig()
        {
            return SaveAgentConfig(AgentConfigurator.AgentConfigPath);
		}
		#endregion

		/// <summary>
		/// creates default agent configuration
		/// </summary>
		public static FSCRLib.Agent.Version0.AgentConfig DefaultAgentConfig
		{
			get
			{
				// Each read builds a new object with new driver settings, so callers never share
				// one default instance.
				FSCRLib.Agent.Version0.AgentConfig config = new FSCRLib.Agent.Version0.AgentConfig();
				config.DriverSettings = new FSAuditDriverSettings();
				return config;

			}
		}

        public static AgentStorageManager StorageManager
        {
            get
            {
                return _storageManager;
            }
        }

        private RecurrentTaskMonitor _recurrentTaskMonitor;

        public RecurrentTaskMonitor RecurrentTaskMonitor
        {
            get
            {
                // Created on first access and then reused for the life of the configurator.
                if (_recurrentTaskMonitor == null)
                    _recurrentTaskMonitor = new RecurrentTaskMonitor();
                return _recurrentTaskMonitor;
            }
        }

    }
}
