using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SQLReportViewer;
using Xunit;

namespace Security.Tests.NotificationSender
{
    [Collection("AuditCore store")]
    public class SenderTests : SenderStore
    {
        [Fact]
        public void MailsTheDueSubscriptionsReportToEachRecipientAndStoresItsLastRun()
        {
            Guid changes = AddReport("Changes", "All Changes", "Who,What", "alice,added user", "bob,removed group");
            AddSubscription("Daily changes", changes, "CSV", 2, "admin@example.test", "audit@example.test");
            AddSubscription("Starts tomorrow", changes, "CSV", -1, "other@example.test");

            RunSender();

            var mails = Smtp.Messages.OrderBy(m => m.To.Single()).ToList();
            Assert.Equal(new[] { "admin@example.test", "audit@example.test" }, mails.Select(m => m.To.Single()));
            Assert.All(mails, m => Assert.Contains("Daily changes by csv", m.Data));
            string attached = mails[0].Data;
            Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Who,What\r\nalice,added user\r\nbob,removed group\r\n")), attached.Replace("\r\n", string.Empty));

            var subscriptions = Stored("Analytics UI/Subscriptions").ChildrenDict.Values.ToDictionary(s => s.GetAttributeString("Name", null));
            Assert.NotEqual(0L, subscriptions["Daily changes"].GetChildByName("Schedule").GetAttributeInt64("LastRun", 0L));
            Assert.Equal(0L, subscriptions["Starts tomorrow"].GetChildByName("Schedule").GetAttributeInt64("LastRun", 0L));

            using (var log = new EventLog("Application"))
                Assert.Equal(new long[] { 2220, 2221 }, log.Entries.Cast<EventLogEntry>().Select(e => e.InstanceId));
            Assert.False(string.IsNullOrEmpty(Stored("/Configuration/NotificationSender").GetAttributeString("LastKeepAlive", null)));
        }

        [Fact]
        public void SendsNothingForAnEmptyReportOfASubscriptionThatSkipsThem()
        {
            Guid empty = AddReport("Changes", "No Changes", "Who,What");
            AddSubscription("Quiet day", empty, "CSV", 2, "admin@example.test");

            RunSender();

            Assert.Empty(Smtp.Messages);
            IACNode schedule = Stored("Analytics UI/Subscriptions").ChildrenDict.Values.Single().GetChildByName("Schedule");
            Assert.NotEqual(0L, schedule.GetAttributeInt64("LastRun", 0L));
        }

        [Fact]
        public void UploadsTheRenderedReportToTheShare()
        {
            Guid changes = AddReport("Changes", "All Changes", "Who,What", "alice,added user");
            IACNode subscription = AddSubscription("To the share", changes, "HTML4.0", 1, "admin@example.test");
            IACNode delivery = subscription.GetChildByName("SubscriptionDelivery");
            delivery.SetAttribute("Option", (int)DeliveryOption.UploadToFileServer);
            delivery.AddChild("FileServer").SetAttribute("FileServerPath", Share);
            Server.Store(subscription, EnumStoreMode.esmUpdate);

            RunSender();

            string uploaded = Assert.Single(Directory.GetFiles(Share));
            Assert.StartsWith("To the share-", Path.GetFileName(uploaded));
            Assert.EndsWith(".html", uploaded);
            Assert.Contains("<td>alice</td><td>added user</td>", File.ReadAllText(uploaded));
            Assert.Contains(Path.GetFileName(uploaded), Body(Assert.Single(Smtp.Messages)));
        }

        [Fact]
        public void MailsTheErrorNoticeWhenNoReportServerAnswersAndDeliveryErrorsOtherwise()
        {
            AddSubscription("Lost report", Guid.NewGuid(), "CSV", 1, "admin@example.test");
            var traced = new StringWriter();
            var listener = new TextWriterTraceListener(traced);
            Trace.Listeners.Add(listener);
            try
            {
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                int silent = ((IPEndPoint)tcp.LocalEndpoint).Port;
                tcp.Stop();
                Common("SQLReportingSettings").SetAttribute("ReportServerUrl", "http://127.0.0.1:" + silent + "/ReportServer");
                StoreConfiguration();

                RunSender();

                listener.Flush();
                Assert.Contains(typeof(InvalidReportServerException).FullName, traced.ToString());
                Assert.Equal("admin@example.test", Assert.Single(Smtp.Messages).To.Single());
                Assert.Contains("Lost report", Body(Smtp.Messages[0]));

                Common("SQLReportingSettings").SetAttribute("ReportServerUrl", ReportServer.Url);
                StoreConfiguration();
                Smtp.Messages.Clear();

                RunSender();

                string notice = Body(Assert.Single(Smtp.Messages));
                Assert.Contains("Errors occurred while delivering subscriptions", notice);
                Assert.Contains("Lost report", notice);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
