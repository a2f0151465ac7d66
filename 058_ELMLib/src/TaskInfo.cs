/*
 * Describes the audit task of one profile: whether it is enabled, the agent and long-term
 * archiving options, the daily report time, the discovery sources, the rules and the mail
 * settings. Default builds a complete task from the environment and the common configuration. Load
 * starts from that default and overlays the values stored in the profile's settings.xml, falling
 * back to a plain default when the file is absent or any step throws. Save writes only the
 * TaskInfoState subset, so the repository path, archiving period and rules come from configuration
 * or the rule directory on every load.
 */
using System;
using System.Collections.Generic;
using PrivaLio;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using ELMLib.Helpers;
using sessioninterfaces;
using System.Text;
using ELMLib.Configuration;
using sessioninterfaces.ComputerCollectionTypes;

namespace ELMLib
{
    public class TaskInfo: ISMTPSettings
    {
        /// <summary>
        /// Only Default calls this constructor, so every instance, including those returned by
        /// Load, is built there.
        /// </summary>
        private TaskInfo()
        {
        }
        string repath = string.Empty; //repository path
        TimeSpan dailyReportTime = new TimeSpan();
        bool enabled = false;
        int longArchivingPeriod = 0;
        string profile = string.Empty;
        RuleCollection _ruleCollection = null;
        List<DiscoverySharedObject> _sharedObjectList;
        SmtpSettings smtp_settings = new SmtpSettings();
        bool use_agents = false;
        bool use_long = true;
        private Guid moGuid = Guid.Empty;

        /// <summary>
        /// Kept in the encoded managed-object name form, the same form that Load turns back into a
        /// plain name with ConvertEncodedManObjNameToNormal.
        /// </summary>
        public static string DefaultProfileName = Shared_Methods.ConvertNormalToEncodedManObjName("\"Default\"");
        /// <summary>
        /// Lies under the common application data folder; Default takes its repository path from
        /// configuration instead.
        /// </summary>
        public static string DefaultRepositoryPath = Path.Combine(
             System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
            "Ellavan_Auditor");

        public string Profile
        {
            get { return profile; }
            set { profile = value; }
        }

        public bool UseAgents
        {
            get { return use_agents; }
            set { use_agents = value; }
        }

        /// <summary>
        /// Has no setter: Default fills it from the common configuration, and Save does not persist
        /// it.
        /// </summary>
        public int LongArchivingPeriod
        {
            get { return longArchivingPeriod; }
        }

        /// <summary>
        /// Derived rather than stored, from the repository root, the product data folder and the
        /// profile; for example, root D:\Arch, data folder Data and profile P give D:\Arch\Data\P.
        /// </summary>
        [XmlIgnore]
        public string FullRepositoryPath
        {
            get
            {
                return Path.Combine(repath, ProductInfo.GetProductInfo().DataRootName, profile);
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public bool UseLongArchiving
        {
            get { return use_long; }
            set { use_long = value; }
        }

        public SmtpSettings SmtpSettings 
        {
            get { return smtp_settings; }
            set { smtp_settings = value; }
        }

        public TimeSpan DailyReportTime
        {
            get { return dailyReportTime; }
            set { dailyReportTime = value; }
        }

        public List<DiscoverySharedObject> SharedObjectList
        {
            get { return _sharedObjectList; }
            set { _sharedObjectList = value; }
        }

        /// <summary>
        /// Excluded from XML; Load rebuilds it from the profile's rule directory.
        /// </summary>
        [XmlIgnore]
        public RuleCollection RuleCollection
        {
            get { return _ruleCollection; }
            set { _ruleCollection = value; }
        }

        /// <summary>
        /// Load also derives the scheduled task name from this identifier.
        /// </summary>
        public Guid MoGuid
        {
            get { return moGuid; }
            set { moGuid = value; }
        }

        public static TaskInfo Default(ConfigServerCommonConfiguration commonConfiguration)
        {
            // A set USERDOMAIN variable overrides the domain name, and the lower-cased result
            // serves as both the mail domain and the SMTP server name.
            string host = System.Environment.UserDomainName;
            var userdomain = System.Environment.GetEnvironmentVariable("USERDOMAIN");
            if (userdomain != null)
                host = userdomain;
            host = host.ToLower();

            // Without USERDOMAIN a fixed placeholder address is used; otherwise user Ann in domain
            // CORP gives Ann@corp, because only the host part is lower-cased.
            string email = !String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("USERDOMAIN"))
                               ? System.Environment.UserName + "@" + host
                               : "administrator@company.example";
            // longArchivingPeriod has no setter, so the initializer assigns the field directly.
            TaskInfo info = new TaskInfo
                                {
                                    enabled = true,
                                    Profile = DefaultProfileName,
                                    UseAgents = true,
                                    longArchivingPeriod = commonConfiguration.RetentionPeriodForLongTerm,
                                    UseLongArchiving = true,
                                    SmtpSettings = new SmtpSettings(),
                                };
            // The same address becomes both the only recipient and the sender, and the host
            // doubles as the SMTP server on port 25.
            info.SmtpSettings.Emails = new List<String>();
            info.SmtpSettings.Emails.Add(email);
            info.SmtpSettings.From = email;
            info.SmtpSettings.Server = host;
            info.SmtpSettings.Port = 25;

            info.repath = commonConfiguration.LongTermPath;
            // The daily report defaults to 03:00, and each call creates a fresh task identifier.
            info.dailyReportTime = new TimeSpan(3, 0, 0);
            info.RuleCollection = new RuleCollection();
            info._sharedObjectList = new List<DiscoverySharedObject>();
            info.moGuid = Guid.NewGuid();
            return info;
        }

        [XmlIgnore]
        public bool SmtpAuth
        {
            get
            {
                return this.smtp_settings.UseAuthentication;
            }
            set
            {
                // All ISMTPSettings setters throw; mail settings change only through the
                // SmtpSettings property.
                throw new Exception("Not Supported");
            }
        }

        [XmlIgnore]
        public string SmtpPass
        {
            get
            {
                // Goes through EncryptedPassword and the single-argument Decrypt instead of
                // reading Password directly, so this getter throws if that decryption fails.
                return EllaVanEncription.Decrypt(this.SmtpSettings.EncryptedPassword);
            }
            set
            {
                throw new Exception("Not Supported");
            }
        }

        [XmlIgnore]
        public int SmtpPort
        {
            get
            {
                return this.smtp_settings.Port;
            }
            set
            {
                throw new Exception("Not Supported");
            }
        }

        [XmlIgnore]
        public string SmtpServer
        {
            get
            {
                return this.smtp_settings.Server;
            }
            set
            {
                throw new Exception("Not Supported");
            }
        }

        [XmlIgnore]
        public bool SmtpUseSSL
        {
            get
            {
                return this.smtp_settings.UseSSL;
            }
            set
            {
                throw new Exception("Not Supported");
            }
        }

        [XmlIgnore]
        public string SmtpUserFrom
        {
            get
            {
                return this.smtp_settings.From;
            }
            set
            {
                throw new Exception("Not Supported");
            }
        }

        [XmlIgnore]
        public string SmtpUserName
        {
            get
            {
                return this.smtp_settings.Login;
            }
            set
            {
                throw new Exception("Not Supported");
            }
        }

        [XmlIgnore]
        public bool UseSSLImplicit
        {
            get
            {
                return this.smtp_settings.UseSSLImplicit;
            }
            set
            {
                throw new Exception("Not Supported");
            }
        }

        public static TaskInfo Load(string profile, ConfigServerCommonConfiguration commonConfiguration)
        {
            // A missing file leads straight to a default task carrying the requested profile name.
            var settingsFilePath = GetSettingsFilePath(profile);
            if (File.Exists(settingsFilePath))
            {
                try
                {
                    // A parse failure, a bad time string or any later lookup failure all reach the
                    // catch below, which discards every stored value.
                    var ti = XmlUtility.XmlStr2Obj<TaskInfoState>(File.ReadAllText(settingsFilePath));

                    // Starting from Default keeps values the file does not hold, such as the
                    // repository path and the archiving period.
                    var taskInfo = Default(commonConfiguration);

                    taskInfo.Profile = profile;
                    taskInfo.use_agents = ti.UseAgents;
                    // The stored settings object replaces the default one entirely, including its
                    // recipient list.
                    taskInfo.smtp_settings = ti.SmtpSettings;
                    // Save writes the time with TimeSpan.ToString, so 03:00 is stored as 03:00:00
                    // and parsed back here.
                    taskInfo.dailyReportTime = TimeSpan.Parse(ti.DailyReportTimeXml);
                    taskInfo._sharedObjectList = ti.SharedObjectList;
                    taskInfo.use_long = ti.UseLongArchiving;
                    // Rules are not in the file; they load from a directory named after the
                    // profile.
                    taskInfo._ruleCollection = GetRuleCollection(taskInfo.Profile);
                    // A file without an identifier gets one looked up by the profile's plain name
                    // in the legacy configuration.
                    taskInfo.MoGuid = ti.MoGuid.Equals(Guid.Empty) ? ConfigurationHelper.GetMoGuidByNameFromLegacy(Shared_Methods.ConvertEncodedManObjNameToNormal(profile)) : ti.MoGuid;
                    // The enabled flag follows the scheduled task's state, not the Enable value
                    // written to the file.
                    taskInfo.enabled = !ScheduledTasksWraper.IsTaskDisabled(Helper.GetScheduledTaskName(taskInfo.MoGuid), true);

                    return taskInfo;
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("exception loadTaskInf from: " + settingsFilePath);
                    Trace.TraceWarning(string.Format("exception: {0}", ex));
                    Trace.TraceWarning("Task load with default values");
                }
            }

            var defaultTask = Default(commonConfiguration);
            defaultTask.Profile = profile;
            return defaultTask;
        }

        private static RuleCollection GetRuleCollection(string profile)
        {
            // The rule path is local storage, then the rule folder name, then the profile.
            var settingPath = Path.Combine(ProductInfo.GetProductInfo().LocalStorage,
                                            ProductInfo.GetProductInfo().RuleDirName);
            var combine = Path.Combine(settingPath, profile);
            return new RuleCollection(combine);
        }

        public void Save()
        {
            string dir = "";
            string fullPath = GetSettingsFilePath(Profile);
            try
            {
                dir = Path.GetDirectoryName(fullPath);
                // The profile folder is created on the first save.
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // Enable is written here, but Load reads the enabled state from the scheduled task
                // instead.
                var tis = new TaskInfoState
                              {
                                  Enable = enabled,
                                  UseAgents = use_agents,
                                  SmtpSettings = smtp_settings,
                                  DailyReportTimeXml = dailyReportTime.ToString(),
                                  SharedObjectList = _sharedObjectList,
                                  UseLongArchiving = use_long,
                                  MoGuid = moGuid,
                              };
                XmlUtility.WriteToFile( XmlUtility.Obj2XmlStr(tis), fullPath);
            }
            catch
            {
                // Any failure while creating the folder or writing the file is only traced as a
                // warning, and Save does not throw.
                Trace.TraceWarning("Can't create " + fullPath);
            }
        }

        public override string ToString()
        {
            // Requires SharedObjectList to be set, because the list is enumerated below without a
            // null check.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("--Task settings--");
            builder.Append("Enabled = ");
            builder.AppendLine(enabled.ToString());
            builder.Append("id = ");
            builder.AppendLine(moGuid.ToString("D"));
            builder.Append("repath = ");
            builder.AppendLine(repath);
            builder.Append("UseAgents = ");
            builder.AppendLine(use_agents.ToString());
            builder.Append("UseLongArchiving = ");
            builder.AppendLine(use_long.ToString());
            builder.Append("longArchivingPeriod = ");
            builder.AppendLine(longArchivingPeriod.ToString());
            builder.Append("Daily report time = ");
            builder.AppendLine(dailyReportTime.ToString());
            builder.AppendLine("Sharedobject list:");
            _sharedObjectList.ForEach(
                (Action<DiscoverySharedObject>) (x =>
                                                     {
                                                         // IP range sources list their include range and each
                                                         // excluded range; any other source is written
                                                         // through its own ToString.
                                                         var source = x.Source as IPRangeSource;
                                                         if (source != null)
                                                         {
                                                             builder.AppendLine("IP adress source range: " +
                                                                                string.Format("({0} - {1})",
                                                                                              source.IncludeRange.StartIP,
                                                                                              source.IncludeRange.EndIP) +
                                                                                " Exception list:");
                                                             foreach (var range in source.ExcludeRanges)
                                                                 builder.AppendLine("Exception: " +
                                                                                    string.Format("({0} - {1})",
                                                                                                  range.StartIP,
                                                                                                  range.EndIP));
                                                             builder.AppendLine("Computer platform: " +
                                                                                x.Platform + " comment: default");
                                                         }
                                                         else
                                                             builder.AppendLine("computer domain source/name: " + x);
                                                     }));
            return builder.ToString();
        }

        public static string GetSettingsFilePath( string profile )
        {
            // For example, configuration storage C:\Cfg and profile P give C:\Cfg\P\settings.xml.
            var path = ProductInfo.GetProductInfo().ConfigurationStorage;
            return Path.Combine(Path.Combine(path, profile), "settings.xml");
        }

        public class EML_Params
        {
            public DateTime MergingTime;
            public string bStore;
            public string bUseAuth;
            public string bUseSSL;
            public string bUseSSLImplicit;
            public string _strSavePath;
            public string admin_email_to;
            public string nMonths;
            public string nSmtpPort;
            public string strDomainName;
            public string strSmtpServer;
            public string strSmtpUser;
            public string strUserName;
            public string strUserPassword;
            public string useagent;
        }

        //actual serialized state
        public class TaskInfoState
        {
            /// <summary>
            /// Kept as text because it is written with TimeSpan.ToString and read back with
            /// TimeSpan.Parse.
            /// </summary>
            public string DailyReportTimeXml;
            public bool Enable;
            public List<DiscoverySharedObject> SharedObjectList;
            public SmtpSettings SmtpSettings;
            public bool UseAgents;
            public bool UseLongArchiving;
            public Guid MoGuid;
        }

        public static bool IsLongAndShortTermEquals(TaskInfo taskInfo, string shortTermRoot)
        {
            // Builds the short-term path the same way FullRepositoryPath builds the long-term one,
            // then compares them ignoring case, so the roots C:\A and c:\a match for the same
            // profile.
            var path = Path.Combine(Path.Combine(shortTermRoot, ProductInfo.GetProductInfo().DataRootName), taskInfo.Profile);
            var result = taskInfo.FullRepositoryPath.Equals(path, StringComparison.OrdinalIgnoreCase);
            Trace.TraceInformation(string.Format("Long Term Path and Short Term Path are equal: {0}", result));
            return result;
        }
    }
}
