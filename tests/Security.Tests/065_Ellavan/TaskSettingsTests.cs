using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.IUT.Library;
using Security.Tests.PEA;
using Xunit;

namespace Security.Tests.IUT
{
    [Collection("AuditCore store")]
    public class TaskSettingsTests : ProductFoldersTest
    {
        [Fact]
        public void TheScheduledTaskLineLoadsTheSavedTaskAndItsLegacyAccount()
        {
            CTaskInfo task = CTaskInfo.Default();
            task.strDomainName = "corp.local";
            task.bIsOU = true;
            task.strOU = "corp.local/Sales";
            task.nSmtpPort = 2525;
            task.nDayExpPreiodNotify = 45;
            task.lstAdminAddrs = new List<string> { "it@corp.local" };
            StoreLegacyManagedObject("00000000-0000-0000-0000-000000000033", task.moGuid);
            ConfigurationHelper.SaveCredentialsToLegacyRoot(task.moGuid, @"CORP\svc-iut", "pw1");

            string line = CmdLineParser.GenerateCmdLine(task);
            CTaskInfo loaded = CTaskInfo.Default();
            CmdLineParser.ParseParams(line, loaded);

            Assert.Equal("-xmlcfg=" + task.Profile, line);
            Assert.True(File.Exists(Path.Combine(DataPath, "Inactive User Tracker", task.Profile + ".discovery_iut.profile")));
            Assert.Equal(task.moGuid, loaded.moGuid);
            Assert.Equal("corp.local/Sales", loaded.strOU);
            Assert.Equal(2525, loaded.nSmtpPort);
            Assert.Equal(45, loaded.nDayExpPreiodNotify);
            Assert.Equal(new[] { "it@corp.local" }, loaded.lstAdminAddrs);
            Assert.Equal(@"CORP\svc-iut", loaded.AccountInfo.UserName);
            Assert.Equal("pw1", loaded.AccountInfo.Password);
            // No scheduled task of that name yet: the task reads as not scheduled.
            Assert.False(loaded.bTaskScgeduled);
        }

        [Fact]
        public void KeyValueArgumentsSetTheTaskAndFullVersionSwitchesStayOff()
        {
            CTaskInfo task = CTaskInfo.Default();

            Assert.True(CmdLineParser.ParseParams(new[] { "-domain=corp.local", "-smtpport=587", "-addr=a@corp.local;b@corp.local", "-disable=true" }, task));
            Assert.Equal("corp.local", task.strDomainName);
            Assert.Equal(587, task.nSmtpPort);
            Assert.Equal(new[] { "a@corp.local", "b@corp.local" }, task.lstAdminAddrs);
            Assert.False(task.bDisableAccount);

            Assert.False(CmdLineParser.ParseParams(new[] { "-colour=blue" }, task));
            Assert.False(CmdLineParser.ParseParams(new[] { "domain=corp.local" }, task));
        }

        [Fact]
        public void AMalformedProfileLeavesTheTaskAsItWas()
        {
            CTaskInfo task = CTaskInfo.Default();
            string folder = SharedFuncs.GetDataPath(true);
            File.WriteAllText(Path.Combine(folder, "broken.discovery_iut.profile"), "<CTaskInfo><nSmtpPort>x");

            CmdLineParser.ParseParams("-xmlcfg=broken", task);

            Assert.Equal(25, task.nSmtpPort);
            Assert.Equal(30, task.nDayExpPreiodNotify);
            Assert.False(CmdLineParser.ParseParams(new[] { "-xmlcfg=broken" }, task));
        }
    }
}
