/*
 * Refreshes the stored task settings for one managed domain and returns a domain-specific string
 * built from a format constant. TaskInfoSettingsManager loads the domain's CTaskInfo through a
 * TaskInfoXMLManager. It hands that object to an ITaskInfoMapper, which overwrites fields with
 * values from the client proxy's ChangeReporterConfigurator. It then saves the result back under
 * the same domain name, so loading, mapping and saving always run in that order.
 */
using ADCRLib.ConfigFileEngine;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using sessioninterfaces;
using System;
using System.Diagnostics;

namespace ProviderConfigFileLib
{
    /// <summary>
    /// Implementations fill a loaded CTaskInfo in place from the client proxy's configuration, and
    /// are called between the load and the save.
    /// </summary>
    public interface ITaskInfoMapper
    {
        void ParseConsoleXML(ADCRLib.CTaskInfo ti, bool settingsFileExists, IChangeReporterProviderClientProxy clientProxy);
    }

    public class TaskInfoMapper : ITaskInfoMapper
    {
        /// <summary>
        /// Appended to StoreDataPath before formatting, so a StoreDataPath of D:\Data becomes
        /// D:\Data\ADChangeReporter inside AD_REPO_STORAGE_PATH_FORMAT.
        /// </summary>
        protected static readonly string _strADChangeReporterRepositorySubPath = @"\ADChangeReporter";
        /// <summary>
        /// Overwrites the domain, SMTP, archiving and storage fields on ti. The admin lists are
        /// only created when null, so entries loaded from the settings file are kept.
        /// </summary>
        public virtual void ParseConsoleXML(ADCRLib.CTaskInfo ti, bool settingsFileExists, IChangeReporterProviderClientProxy clientProxy)
        {
            // The cast throws InvalidCastException if the proxy's configurator is another type.
            ChangeReporterConfigurator configInfo = (ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator;
            ti.strDomainName = sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName);
            ti.strSmtpServer = configInfo.Configuration.Settings.SMTPSettings.ServerName;
            ti.nSmtpPort = configInfo.Configuration.Settings.SMTPSettings.Port;
            ti.strSmtpUser = configInfo.Configuration.Settings.SMTPSettings.FromAddress;
            // The SMTP password field is always cleared; credentials travel in strUserName and
            // strUserPassword instead.
            ti.strSmtpPass = string.Empty;

            if (ti.lstAdminAddrs == null)
            {
                ti.lstAdminAddrs = new System.Collections.ArrayList();
            }
            if (ti.lstPolicyAdminAddrs == null)
            {
                ti.lstPolicyAdminAddrs = new System.Collections.ArrayList();
            }
            if (ti.lstExchangeAdminAddrs == null)
            {
                ti.lstExchangeAdminAddrs = new System.Collections.ArrayList();
            }
            ti.strSavePath = GetStoreDataPath(configInfo);

            
            ti.bSaveHistory = configInfo.Configuration.Settings.RepositorySettings.LongTermArchivingPeriodEnabled;
            ti.iMonthsToSave = configInfo.Configuration.Settings.RepositorySettings.LongTermArchivingPeriod;

            // Database saving is forced off whatever value was loaded.
            ti.bSaveToDB = false;

            ti.bUseAuth = configInfo.Configuration.Settings.SMTPSettings.UseSmtpAuthChecked;
            ti.strUserName = configInfo.Configuration.Settings.SMTPSettings.UserName;
            ti.strUserPassword = configInfo.Configuration.Settings.SMTPSettings.UnencryptedUserPassword;
            ti.bUseSSL = configInfo.Configuration.Settings.SMTPSettings.UseSSL;
            ti.bUseSSLImplicit = configInfo.Configuration.Settings.SMTPSettings.UseSSLImpliced;
        }

        /// <summary>
        /// Returns the string form of checked addresses only, in list order. An empty list gives an
        /// empty result, and a null list throws at the foreach.
        /// </summary>
        protected System.Collections.ArrayList GetAdmins(System.Collections.Generic.List<MailAddress> mailAddresses)
        {
            System.Collections.ArrayList result = new System.Collections.ArrayList();
            foreach (MailAddress m in mailAddresses)
            {
                if (m.Checked)
                {
                    result.Add(m.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Traces the raw and combined paths, then returns the same formatted value.
        /// </summary>
        protected string GetStoreDataPath(ChangeReporterConfigurator configurator)
        {
            Trace.TraceInformation("CChangeReporterPlugin::GetStoreDataPath - start");
	        Trace.TraceInformation("CChangeReporterPlugin::GetStoreDataPath - serialized value of configurator.Configuration.Settings.RepositorySettings.StoreDataPath is {0}", configurator.Configuration.Settings.RepositorySettings.StoreDataPath);
            Trace.TraceInformation("CChangeReporterPlugin::GetStoreDataPath - ADCRepo Storage path is {0}", String.Format(ADCRLib.Constants.AD_REPO_STORAGE_PATH_FORMAT, configurator.Configuration.Settings.RepositorySettings.StoreDataPath + _strADChangeReporterRepositorySubPath));
            return String.Format(ADCRLib.Constants.AD_REPO_STORAGE_PATH_FORMAT, configurator.Configuration.Settings.RepositorySettings.StoreDataPath + _strADChangeReporterRepositorySubPath);
        }
    }

    public class TaskInfoSettingsManager
    {
        /// <summary>
        /// Set in the constructor; loading and saving both go through it, keyed by domain name.
        /// </summary>
        protected ITaskInfoStorageManager taskInfoManager; 

        public TaskInfoSettingsManager()
        {
            taskInfoManager = new TaskInfoXMLManager();
        }

        /// <summary>
        /// A null mapper falls back to TaskInfoMapper, but a null clientProxy throws. The returned
        /// string depends only on the domain name, not on the task info contents.
        /// </summary>
        public string CreateTaskScheduleCommandLine(ITaskInfoMapper mapper, IChangeReporterProviderClientProxy clientProxy, string strTaskParameters)
        {
            if (mapper == null)
            {
                Trace.TraceWarning("TaskInfoSettingsManager::CreateTaskScheduleCommandLine - ITaskInfoMapper parameter is null. Falling back to TaskInfoMapper");
                mapper = new TaskInfoMapper();
            }
            string domainName = sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName);
            ADCRLib.CTaskInfo ti = new ADCRLib.CTaskInfo();
            // ti is passed by ref so the loader may replace it; the returned flag is forwarded to
            // the mapper.
            bool settingsFileExists = taskInfoManager.LoadTaskInfo(domainName, ref ti);
            mapper.ParseConsoleXML(ti, settingsFileExists, clientProxy);
            taskInfoManager.SaveTaskInfo(ti, domainName);
            return String.Format(ADCRLib.Constants.CHANGEREPORTER_SAVEINFO_PATH_FORMAT, domainName);
        }
    }
}
