using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;
using Microsoft.Win32;
using ReportServerStub;
using Security.Tests.ChangeReporterConfigurator;
using Security.Tests.PEA;

namespace Security.Tests.NotificationSender
{
    /// <summary>
    /// What the subscription sender meets at its start, in a new folder: the configuration store
    /// (066's nodes) with SMTP settings for a loopback listener and the report server settings for
    /// the stand-in, a reports folder named in the registry, the stand-in's catalog, an event log
    /// and a data folder. Reports are added by AddReport, subscriptions by AddSubscription.
    /// </summary>
    public abstract class SenderStore : ConfiguratorStore, IDisposable
    {
        protected const string ReportsKey = @"SOFTWARE\Ellavan";
        protected readonly string Reports, Catalog, Events, Share;
        protected readonly SmtpListener Smtp = new SmtpListener();
        protected readonly ReportServer ReportServer;

        protected SenderStore()
        {
            Reports = Folder("reports");
            Catalog = Folder("catalog");
            Events = Folder("events");
            Share = Folder("share");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Events);
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", Folder("data"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ReportsKey))
                key.SetValue("ReportsPath", Reports);
            ReportServer = new ReportServer(Catalog);

            IACNode smtp = Common("SmtpSettings");
            smtp.SetAttribute("SmtpServer", "127.0.0.1");
            smtp.SetAttribute("SmtpPort", Smtp.Port);
            smtp.SetAttribute("SmtpFromAddress", "reports@example.test");
            IACNode sql = Common("SQLReportingSettings");
            sql.SetAttribute("Enabled", true);
            sql.SetAttribute("ReportServerUrl", ReportServer.Url);
            sql.SetAttribute("ReportServerUserName", @"REPORTS\reporter");
            sql.SetAttribute("ReportServerPassword", "secret");
            Configuration.AddChild("NotificationSender");
            StoreConfiguration();
        }

        private string Folder(string name)
        {
            string path = Path.Combine(Dir, name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// A report definition in the reports folder and its rows in the report server's catalog.
        /// </summary>
        protected Guid AddReport(string folder, string name, params string[] rows)
        {
            Guid id = Guid.NewGuid();
            Directory.CreateDirectory(Path.Combine(Reports, folder));
            File.WriteAllText(Path.Combine(Reports, folder, name + ".rdl"),
                "<Report><Description>" + name + " of the audited systems</Description><CustomProperties>" +
                "<CustomProperty><Name>ReportId</Name><Value>" + id + "</Value></CustomProperty>" +
                "</CustomProperties></Report>");
            string served = Path.Combine(Catalog, "Ellavan Auditor", folder);
            Directory.CreateDirectory(served);
            File.WriteAllLines(Path.Combine(served, name + ".csv"), rows);
            return id;
        }

        /// <summary>
        /// A daily subscription that started startDaysAgo days ago and has not run yet.
        /// </summary>
        protected IACNode AddSubscription(string name, Guid reportId, string format, int startDaysAgo, params string[] recipients)
        {
            using (IACNode subscriptions = Server.RetrieveByPath("Analytics UI/Subscriptions"))
            {
                Guid id = Guid.NewGuid();
                IACNode s = subscriptions.AddChild(id.ToString("B"));
                s.SetAttribute("Name", name);
                s.SetAttribute("Enabled", true);
                s.SetAttribute("ReportID", reportId);
                s.SetAttribute("ReportDeliveryFormat", format);
                s.SetAttribute("DoNotSendEmptyReports", true);
                s.AddChild("ReportParameters");
                IACNode emails = s.AddChild("EmailRecipients");
                foreach (string email in recipients)
                {
                    IACNode recipient = emails.AddChild(Guid.NewGuid().ToString());
                    recipient.SetAttribute("Value", email);
                    recipient.SetAttribute("Enabled", true);
                }
                IACNode schedule = s.AddChild("Schedule");
                schedule.SetAttribute("StartDateTime", DateTime.Now.Date.AddDays(-startDaysAgo).ToUniversalTime().ToBinary());
                schedule.AddChild("DailyType").SetAttribute("EveryDays", 1);
                s.AddChild("SubscriptionDelivery").SetAttribute("Option", (int)DeliveryOption.AttachToEmail);
                Server.Store(subscriptions, EnumStoreMode.esmUpdate);
                return subscriptions.GetChildByName(id.ToString("B"));
            }
        }

        /// <summary>
        /// The HTML text of a mail without attachments (its one part is base64 encoded).
        /// </summary>
        protected static string Body(SmtpListener.Message message)
        {
            string data = message.Data.Replace("\r", string.Empty);
            string encoded = data.Substring(data.IndexOf("\n\n", StringComparison.Ordinal));
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(encoded.Replace("\n", string.Empty)));
        }

        protected IACNode Stored(string path)
        {
            return Server.RetrieveByPathIfExists(path);
        }

        /// <summary>
        /// Runs the sender program's Main as its scheduled task starts it, without arguments.
        /// </summary>
        protected static void RunSender()
        {
            Type startup = Assembly.Load("EllaVan.NotificationSender").GetType("ServiceStartup", true);
            startup.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
        }

        public new void Dispose()
        {
            ReportServer.Dispose();
            Smtp.Dispose();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ReportsKey, true))
                key?.DeleteValue("ReportsPath", false);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", null);
            base.Dispose();
        }
    }
}
