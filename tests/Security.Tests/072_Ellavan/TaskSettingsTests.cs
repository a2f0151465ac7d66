using System;
using System.IO;
using Ellavan.PEA.Library;
using Xunit;

namespace Security.Tests.PEA
{
    [Collection("AuditCore store")]
    public class TaskSettingsTests : ProductFoldersTest
    {
        private const string AuditedSystem = "33049cf6-6925-d7bd-ab7e-9cf82eed22e0";

        [Fact]
        public void TheScheduledTaskLineLoadsTheStoredTaskAndItsLegacyAccount()
        {
            CTaskInfo task = CTaskInfo.GetDefault();
            task.Profile = "corp:weekly";
            task.StrDomainName = "corp.local";
            task.SmtpServer = "mail.corp.local";
            task.SmtpPort = 2525;
            task.NDayExpPeriodNotify = new[] { 10, 10, 5, 1 };
            task.LstAdminAddrs.Clear();
            task.LstAdminAddrs.Add("it@corp.local");
            StoreLegacyManagedObject(AuditedSystem, task.MoGuid);
            ConfigurationHelper.SaveCredentialsToLegacyRoot(task.MoGuid, @"CORP\svc-pea", "pw2");
            string file = HelperFunc.GetTaskinfoFilePath("corp%3Aweekly");
            task.StoreTaskInfo(file);

            string line = CmdLineParser.GenerateCmdLine(task);
            // The task scheduler hands the line to the engine as its arguments, quotes removed.
            CTaskInfo loaded = null;
            Assert.True(CmdLineParser.ParseParams(line.Replace("\"", string.Empty), ref loaded));

            Assert.Equal("-LoadTaskInfo=\"corp%3Aweekly\"", line);
            Assert.Equal(Path.Combine(DataPath, Ellavan.PEA.Library.Program.RootRegKeyName, "corp%3Aweekly.xml"), file);
            Assert.Equal("corp:weekly", loaded.Profile);
            Assert.Equal(task.MoGuid, loaded.MoGuid);
            Assert.Equal("mail.corp.local", loaded.SmtpServer);
            Assert.Equal(2525, loaded.SmtpPort);
            Assert.Equal(new[] { 10, 10, 5, 1 }, loaded.NDayExpPeriodNotify);
            Assert.Equal(new object[] { "it@corp.local" }, loaded.LstAdminAddrs.ToArray());
            Assert.Equal(@"CORP\svc-pea", loaded.Credentials.Login);
            Assert.Equal("pw2", loaded.Credentials.Password);
        }

        [Fact]
        public void AMalformedOrMissingTaskFileGivesTheDefaultTask()
        {
            string file = HelperFunc.GetTaskinfoFilePath("broken");
            File.WriteAllText(file, "<CTaskInfo><SmtpPort>x");

            foreach (CTaskInfo task in new[] { CTaskInfo.LoadTaskInfo(file), CTaskInfo.LoadTaskInfo(file + ".missing") })
            {
                Assert.Equal(new object[] { "*" }, task.LstUsersWildcards.ToArray());
                Assert.Equal(new[] { 14, 14, 7, 3 }, task.NDayExpPeriodNotify);
                Assert.Equal(task.MoGuid.ToString("N"), task.Profile);
                Assert.Equal(25, task.SmtpPort);
            }
        }

        [Fact]
        public void ParametersMustBeNamedSwitches()
        {
            CTaskInfo task = CTaskInfo.GetDefault();

            Assert.True(CmdLineParser.ParseParams("-DomainName=corp.local -smtpPort=587", ref task));
            Assert.Equal("corp.local", task.StrDomainName);
            Assert.Equal(587, task.SmtpPort);
            Assert.False(CmdLineParser.ParseParams("DomainName=other.local", ref task));
            Assert.False(CmdLineParser.ParseParams("-Colour=blue", ref task));
        }
    }
}
