using System;
using System.IO;
using ELMLib;
using ELMLib.Configuration;
using Ellavan.AuditCore;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.ELMLib
{
    [Collection("AuditCore store")]
    public class TaskInfoTests : StoreFolderTest
    {
        private ConfigServerCommonConfiguration StoreArchiveSettings()
        {
            using (IACNode system = ACNodeFactory.CreateNode("System"))
            {
                system.AddChild("LongTermStorage").AddChild("ActiveStorage").SetAttribute("Username", "CORP\\archiver");
                IACNode archive = system.AddChild("Ellavan_Auditor").AddChild("Common Settings").AddChild("AuditArchive");
                archive.SetAttribute("Path", Path.Combine(Dir, "LongTerm"));
                archive.SetAttribute("RetentionPeriodForAuditedData", 120);
                ConfigServerFactory.GetInstance().Store(system, EnumStoreMode.esmUpdate);
            }
            return new ConfigServerCommonConfiguration();
        }

        [Fact]
        public void TaskInfoSavesAndLoadsAndItsCommandLineRoundTrips()
        {
            ConfigServerCommonConfiguration common = StoreArchiveSettings();
            TaskInfo task = TaskInfo.Default(common);
            Assert.Equal(120, task.LongArchivingPeriod);
            Assert.Equal(new TimeSpan(3, 0, 0), task.DailyReportTime);

            task.Profile = "i16-" + Guid.NewGuid().ToString("N");
            task.UseAgents = false;
            task.UseLongArchiving = false;
            task.DailyReportTime = new TimeSpan(22, 15, 0);
            task.SmtpSettings.Server = "mail.corp.example";
            task.SmtpSettings.Port = 2525;
            task.SmtpSettings.Login = "CORP\\mailer";
            task.SmtpSettings.Password = "s3cret";
            string settingsFolder = Path.GetDirectoryName(TaskInfo.GetSettingsFilePath(task.Profile));
            try
            {
                task.Save();
                Assert.DoesNotContain("s3cret", File.ReadAllText(TaskInfo.GetSettingsFilePath(task.Profile)));

                TaskInfo loaded = TaskInfo.Load(task.Profile, common);
                Assert.Equal(task.Profile, loaded.Profile);
                Assert.Equal(task.MoGuid, loaded.MoGuid);
                Assert.False(loaded.UseAgents);
                Assert.False(loaded.UseLongArchiving);
                Assert.Equal(new TimeSpan(22, 15, 0), loaded.DailyReportTime);
                Assert.Equal("mail.corp.example", loaded.SmtpServer);
                Assert.Equal(2525, loaded.SmtpPort);
                Assert.Equal("s3cret", loaded.SmtpPass);
                Assert.Equal(120, loaded.LongArchivingPeriod);

                string cmdLine = CmdLineParser.GenerateCmdLine(loaded);
                Assert.Equal("-profile=\"" + task.Profile + "\"", cmdLine);
                Assert.Equal(task.Profile, CmdLineParser.GetProfileName(cmdLine));
                var parsed = TaskInfo.Default(common);
                Assert.True(CmdLineParser.ParseParams(cmdLine, parsed));
                // The quotes stay on the parsed value.
                Assert.Equal("\"" + task.Profile + "\"", parsed.Profile);
            }
            finally
            {
                if (Directory.Exists(settingsFolder))
                    Directory.Delete(settingsFolder, true);
            }
        }

        [Fact]
        public void CmdLineParserRejectsUnknownOptionsAndBareWords()
        {
            ConfigServerCommonConfiguration common = StoreArchiveSettings();
            var task = TaskInfo.Default(common);
            Assert.False(CmdLineParser.ParseParams("-profile=A -mode=fast", task));
            Assert.Equal("A", task.Profile);
            Assert.False(CmdLineParser.ParseParams("profile=B", task));
            Assert.False(CmdLineParser.ParseParams("-profile", task));
            Assert.Equal(string.Empty, CmdLineParser.GetProfileName("-other=\"x\""));
        }

        [Fact]
        public void MissingSettingsFileGivesTheDefaults()
        {
            ConfigServerCommonConfiguration common = StoreArchiveSettings();
            string profile = "i16-missing-" + Guid.NewGuid().ToString("N");
            TaskInfo loaded = TaskInfo.Load(profile, common);
            Assert.True(loaded.UseAgents);
            Assert.Equal(new TimeSpan(3, 0, 0), loaded.DailyReportTime);
            Assert.Equal(Path.Combine(Dir, "LongTerm"), common.LongTermPath);
        }
    }
}
