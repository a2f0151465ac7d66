using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELMLib;
using LogonSessionManagement.Events;
using Xunit;

namespace Security.Tests.ELMLib
{
    public class RuleTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "i16rules-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void RuleCollectionWithFiltersSavesToXmlAndLoadsBack()
        {
            var filter = new Filter
            {
                Name = "Logon failures",
                EventLog = "Security",
                Source = "Microsoft-Windows-Security-Auditing",
                User = @"CORP\alice",
                EventType = EventType.EVENTLOG_AUDIT_FAILURE,
                FullEventType = NewEventLogRecord.EventTypeList.AuditFaulire,
                Level = "16",
                Flags = FilterFlags.FILTER_USE_EVENT_ID | FilterFlags.FILTER_USE_SOURCE | FilterFlags.FILTER_USE_USER
                        | FilterFlags.FILTER_USE_LEVEL | FilterFlags.FILTER_USE_STRINGS,
            };
            filter.EventID.AddRange(new[] { 4625, 4771 });
            filter.InsertionStrings.Add(new InsertionString("admin*", 6));
            var rule = new Rule { Name = "Failed logons", Type = RuleType.RealTimeAlerts, SendAlerts = true, AdminEmails = new List<string> { "ops@corp.example" } };
            rule.IncludingFilters.Add(filter);
            rule.ExcludingFilters.Add(new Filter { Name = "Service accounts", User = "svc_*", Flags = FilterFlags.FILTER_USE_USER });

            var rules = new RuleCollection(folder) { rule, new Rule { Name = "Second", Type = RuleType.Archiving } };
            Assert.True(rules.SaveAll());
            Assert.Equal(2, Directory.GetFiles(folder, "*.rule").Length);

            var loaded = new RuleCollection();
            loaded.Load(folder);
            Assert.Equal(2, loaded.Count);
            Rule back = loaded.Single(r => r.Name == "Failed logons");
            Assert.Same(loaded, back.RuleCollection);
            Assert.Equal(RuleType.RealTimeAlerts, back.Type);
            Assert.Equal(new[] { "ops@corp.example" }, back.AdminEmails);
            Filter f = back.IncludingFilters.Single();
            Assert.Equal(new[] { 4625, 4771 }, f.EventID);
            Assert.Equal("Microsoft-Windows-Security-Auditing", f.Source);
            Assert.Equal(@"CORP\alice", f.User);
            Assert.Equal(filter.Flags, f.Flags);
            Assert.Equal(EventType.EVENTLOG_AUDIT_FAILURE, f.EventType);
            Assert.Equal(NewEventLogRecord.EventTypeList.AuditFaulire, f.FullEventType);
            Assert.Equal("admin*", f.InsertionStrings.Single().String);
            Assert.Equal(6, f.InsertionStrings.Single().Index);
            Assert.Equal("svc_*", back.ExcludingFilters.Single().User);
        }

        [Fact]
        public void SaveAllDropsFilesOfRemovedRulesAndLoadSkipsBrokenFiles()
        {
            var rules = new RuleCollection(folder) { new Rule { Name = "Keep" }, new Rule { Name = "Drop" } };
            rules.SaveAll();
            rules.Remove(rules.Single(r => r.Name == "Drop"));
            rules.SaveAll();
            File.WriteAllText(Path.Combine(folder, "broken.rule"), "<Rule>");

            var loaded = new RuleCollection();
            loaded.Load(folder);
            Assert.Equal(new[] { "Keep" }, loaded.Select(r => r.Name).ToArray());
        }

        [Fact]
        public void DefaultAlertAndArchivingRules()
        {
            var recipients = new List<string> { "ops@corp.example" };
            List<Rule> alerts = Rule.GetDefaultAlertRules(recipients);
            Assert.Equal(2, alerts.Count);
            foreach (Rule alert in alerts)
            {
                Assert.Equal(RuleType.RealTimeAlerts, alert.Type);
                Assert.True(alert.SendAlerts);
                Assert.False(alert.Enabled);
                Assert.Same(recipients, alert.AdminEmails);
                Filter f = alert.IncludingFilters.Single();
                Assert.Equal(FilterFlags.FILTER_USE_EVENT_TYPE | FilterFlags.FILTER_USE_LEVEL, f.Flags);
                Assert.Equal(EventType.EVENTLOG_ERROR_TYPE, f.EventType);
                Assert.Equal(NewEventLogRecord.EventTypeList.Critical | NewEventLogRecord.EventTypeList.Error, f.FullEventType);
            }
            // The log names are hidden strings: the two rules watch two different logs.
            Assert.NotEqual(alerts[0].IncludingFilters[0].EventLog, alerts[1].IncludingFilters[0].EventLog);

            Rule archiving = Rule.GetDefaultArchivingRule();
            Assert.Equal(RuleType.Archiving, archiving.Type);
            Assert.False(archiving.SendAlerts);
            Assert.True(archiving.Enabled);
            // The full edition: the include filters wait to be switched on, the exclude filters are on.
            Assert.NotEmpty(archiving.IncludingFilters);
            Assert.All(archiving.IncludingFilters, f => Assert.False(f.Enabled));
            Assert.NotEmpty(archiving.ExcludingFilters);
            Assert.All(archiving.ExcludingFilters, f => Assert.True(f.Enabled));
            Assert.Contains(archiving.IncludingFilters, f => (f.Flags & FilterFlags.FILTER_USE_EVENT_ID) != 0 && f.EventID.Count > 0);
        }
    }
}
