using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCore;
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
    }
}
