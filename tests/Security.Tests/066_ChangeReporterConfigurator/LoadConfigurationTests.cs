using System;
using System.Linq;
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;
using PrivaLio.Controls.Scheduler;
using Xunit;

namespace Security.Tests.ChangeReporterConfigurator
{
    [Collection("AuditCore store")]
    public class LoadConfigurationTests : ConfiguratorStore
    {
        static void AddSubscription(IACNode root, Guid id, string name, bool withSchedule)
        {
            IACNode s = root.AddChild(id.ToString("B"));
            s.SetAttribute("Name", name);
            s.SetAttribute("Enabled", true);
            s.SetAttribute("ReportID", Guid.NewGuid());
            s.SetAttribute("ReportDeliveryFormat", "PDF");
            s.SetAttribute("DoNotSendEmptyReports", true);
            s.AddChild("ReportParameters");
            IACNode recipient = s.AddChild("EmailRecipients").AddChild(Guid.NewGuid().ToString());
            recipient.SetAttribute("Value", "admin@example.test");
            recipient.SetAttribute("Enabled", true);
            if (withSchedule)
            {
                IACNode schedule = s.AddChild("Schedule");
                schedule.SetAttribute("StartDateTime", new DateTime(2026, 1, 2, 3, 4, 0, DateTimeKind.Utc).ToBinary());
                schedule.AddChild("DailyType").SetAttribute("EveryDays", 3);
            }
            s.AddChild("SubscriptionDelivery").SetAttribute("Option", (int)DeliveryOption.UploadToFileServer);
            s.GetChildByName("SubscriptionDelivery").AddChild("FileServer").SetAttribute("FileServerPath", @"\\files\reports");
        }

        [Fact]
        public void LoadsSettingsAndSubscriptionsAndListsABrokenSubscription()
        {
            IACNode smtp = Common("SmtpSettings");
            smtp.SetAttribute("SmtpServer", "mail.example.test");
            smtp.SetAttribute("SmtpPort", 587);
            smtp.SetAttribute("SmtpFromAddress", "reports@example.test");
            smtp.SetAttribute("SmtpUseSsl", true);
            IACNode archive = Common("AuditArchiveSettings");
            archive.SetAttribute("AuditArchivePath", "/data/archive");
            archive.SetAttribute("AuditArchiveRetention", 120);
            IACNode sql = Common("SQLReportingSettings");
            sql.SetAttribute("Enabled", true);
            sql.SetAttribute("SqlServerInstance", "sqlhost");
            sql.SetAttribute("Database", "Reports");
            sql.SetAttribute("WindowsAuthentication", true);
            sql.SetAttribute("ReportServerUrl", "http://localhost/ReportServer");
            IACNode retention = Common("Retention");
            retention.SetAttribute("Enabled", true);
            retention.SetAttribute("Days", 30);
            StoreConfiguration();

            Guid good = Guid.NewGuid(), broken = Guid.NewGuid();
            using (IACNode subscriptions = Server.RetrieveByPath("Analytics UI/Subscriptions"))
            {
                AddSubscription(subscriptions, good, "Daily changes", true);
                AddSubscription(subscriptions, broken, "No schedule", false);
                Server.Store(subscriptions, EnumStoreMode.esmUpdate);
            }

            using (var configurator = new EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator())
            {
                configurator.LoadConfiguration();
                Settings settings = configurator.Configuration.Settings;

                Assert.Equal("mail.example.test", settings.SMTPSettings.ServerName);
                Assert.Equal(587, settings.SMTPSettings.Port);
                Assert.True(settings.SMTPSettings.UseSSL);
                Assert.Equal("/data/archive", settings.RepositorySettings.StoreDataPath);
                Assert.Equal(120, settings.RepositorySettings.LongTermArchivingPeriod);
                Assert.Equal(60, settings.RepositorySettings.SessionRetension);
                Assert.True(settings.SQLReportingSettings.SQLReportingEnabled);
                Assert.Equal("sqlhost", settings.SQLReportingSettings.SQLServer);
                Assert.Equal("http://localhost/ReportServer", settings.SQLReportingSettings.SRSReportServer);
                Assert.True(settings.RetentionSettings.Enabled);
                Assert.Equal(30, settings.RetentionSettings.StoreDays);

                SubscriptionModel loaded = Assert.Single(configurator.Configuration.Subscriptions.Subscriptions);
                Assert.Equal(good, loaded.Id);
                Assert.Equal("Daily changes", loaded.Name);
                Assert.Equal(DeliveryOption.UploadToFileServer, loaded.Delivery.Option);
                Assert.Equal(@"\\files\reports", loaded.Delivery.FileServerPath);
                Assert.Equal("admin@example.test", Assert.Single(loaded.EmailRecipients).Email);
                Assert.Equal(3, Assert.IsType<DayScheduleInfo>(loaded.Schedule.ScheduleInfo.ScheduleDateInfo).Day);

                NoCriticalError error = Assert.Single(configurator.NoCriticalErrors);
                // The model is not built, so the error is named after the subscription's node.
                Assert.Equal(broken.ToString("B"), Assert.IsType<SubscriptionErrorException>(error.Exception).SubscriptionName);
            }
        }

        [Fact]
        public void LoadsOneSubscriptionByIdAndListsAnUnknownId()
        {
            Guid id = Guid.NewGuid();
            using (IACNode subscriptions = Server.RetrieveByPath("Analytics UI/Subscriptions"))
            {
                AddSubscription(subscriptions, id, "Weekly", true);
                AddSubscription(subscriptions, Guid.NewGuid(), "Other", true);
                Server.Store(subscriptions, EnumStoreMode.esmUpdate);
            }

            using (var configurator = new EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator())
            {
                configurator.LoadConfiguration(id);
                Assert.Equal("Weekly", Assert.Single(configurator.Configuration.Subscriptions.Subscriptions).Name);
                Assert.Empty(configurator.NoCriticalErrors);

                configurator.LoadConfiguration(Guid.NewGuid());
                Assert.Empty(configurator.Configuration.Subscriptions.Subscriptions);
                Assert.Single(configurator.NoCriticalErrors);
            }
        }
    
        [Fact]
        public void ReadsWeeklyAndMonthlySchedulesMergesRecipientsAndFallsBackToEmailDelivery()
        {
            Guid weekly = Guid.NewGuid(), monthly = Guid.NewGuid();
            using (IACNode subscriptions = Server.RetrieveByPath("Analytics UI/Subscriptions"))
            {
                AddSubscription(subscriptions, weekly, "Weekly", false);
                IACNode w = subscriptions.GetChildByName(weekly.ToString("B"));
                w.AddChild("Schedule").AddChild("WeeklyType").SetAttribute("DayOfWeek", new[] { (int)DayOfWeek.Monday, (int)DayOfWeek.Friday });
                IACNode twice = w.GetChildByName("EmailRecipients").AddChild(Guid.NewGuid().ToString());
                twice.SetAttribute("Value", "ADMIN@example.test");
                twice.SetAttribute("Enabled", false);
                w.GetChildByName("SubscriptionDelivery").SetAttribute("Option", 7);

                AddSubscription(subscriptions, monthly, "Monthly", false);
                IACNode m = subscriptions.GetChildByName(monthly.ToString("B")).AddChild("Schedule").AddChild("MonthlyType");
                m.SetAttribute("DayOfMonth", 15);
                m.SetAttribute("Month", new[] { 3, 9 });
                Server.Store(subscriptions, EnumStoreMode.esmUpdate);
            }

            using (var configurator = new EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator())
            {
                configurator.LoadConfiguration();
                Assert.Empty(configurator.NoCriticalErrors);
                var loaded = configurator.Configuration.Subscriptions.Subscriptions.ToDictionary(s => s.Id);

                SubscriptionModel w = loaded[weekly];
                var days = Assert.IsType<WeekScheduleInfo>(w.Schedule.ScheduleInfo.ScheduleDateInfo).Days;
                Assert.Equal("Monday Friday", string.Join(" ", days.Where(d => d.Value).Select(d => d.Key)));
                Assert.Equal(7, days.Count);
                EmailRecipient recipient = Assert.Single(w.EmailRecipients);
                Assert.True(recipient.Enabled);
                Assert.Equal(DeliveryOption.AttachToEmail, w.Delivery.Option);

                var month = Assert.IsType<MonthScheduleInfo>(loaded[monthly].Schedule.ScheduleInfo.ScheduleDateInfo);
                Assert.Equal(15, month.DayOfMonth);
                Assert.Equal("March September", string.Join(" ", month.Months.Where(d => d.Value).Select(d => d.Key)));
            }
        }
    }
}
