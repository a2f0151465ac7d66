using System;
using System.IO;
using ADCRLib;
using ADCRLib.ConfigFileEngine;
using Ellavan.AuditCore;
using EllaVan.ChangeReporterProviderInterfaces;
using ProviderConfigFileLib;
using Security.Tests.ChangeReporterConfigurator;
using sessioninterfaces;
using Xunit;

namespace Security.Tests.ProviderConfigFileLib
{
    [Collection("AuditCore store")]
    public class TaskInfoSettingsManagerTests : ConfiguratorStore
    {
        sealed class ClientProxy : IChangeReporterProviderClientProxy
        {
            public string ManagedObjectName { get; set; }
            public object ChangeReporterConfigurator { get; set; }
        }

        // A domain of its own per test, so its settings file beside ADCRLib is this test's.
        readonly string domain = "corp-" + Guid.NewGuid().ToString("N") + ".test";

        string SettingsFile => String.Format(Constants.CHANGEREPORTER_SAVEINFO_PATH_FORMAT, domain);

        public TaskInfoSettingsManagerTests()
        {
            IACNode smtp = Common("SmtpSettings");
            smtp.SetAttribute("SmtpServer", "mail.corp.test");
            smtp.SetAttribute("SmtpPort", 587);
            smtp.SetAttribute("SmtpFromAddress", "adcr@corp.test");
            smtp.SetAttribute("SmtpUseAuthentication", true);
            smtp.SetAttribute("SmtpUserName", "mailer");
            smtp.SetAttribute("SmtpPassword", "pw");
            smtp.SetAttribute("SmtpUseSsl", true);
            smtp.SetAttribute("SmtpUseImplicitSsl", true);
            IACNode archive = Common("AuditArchiveSettings");
            archive.SetAttribute("AuditArchivePath", @"D:\Repo");
            archive.SetAttribute("AuditArchiveRetention", 36);
            StoreConfiguration();
        }

        string Run()
        {
            using (var configurator = new EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator())
            {
                configurator.LoadConfiguration();
                var proxy = new ClientProxy { ManagedObjectName = domain.ConvertNormalToEncodedManObjName(), ChangeReporterConfigurator = configurator };
                // A null mapper falls back to TaskInfoMapper.
                return new TaskInfoSettingsManager().CreateTaskScheduleCommandLine(null, proxy, string.Empty);
            }
        }

        CTaskInfo Stored()
        {
            CTaskInfo ti = null;
            Assert.True(new TaskInfoXMLManager().LoadTaskInfo(domain, ref ti));
            return ti;
        }

        [Fact]
        public void MapsTheConsoleSettingsIntoTheDomainsTaskFileAndGivesItsPath()
        {
            try
            {
                string commandLine = Run();

                Assert.Equal(SettingsFile, commandLine);
                CTaskInfo ti = Stored();
                Assert.Equal(domain, ti.strDomainName);
                Assert.Equal("mail.corp.test", ti.strSmtpServer);
                Assert.Equal(587, ti.nSmtpPort);
                Assert.Equal("adcr@corp.test", ti.strSmtpUser);
                Assert.Equal(string.Empty, ti.strSmtpPass);
                Assert.True(ti.bUseAuth);
                Assert.Equal("mailer", ti.strUserName);
                Assert.Equal("pw", ti.strUserPassword);
                Assert.True(ti.bUseSSL);
                Assert.True(ti.bUseSSLImplicit);
                Assert.Equal(@"D:\Repo\ADChangeReporter", ti.strSavePath);
                Assert.True(ti.bSaveHistory);
                Assert.Equal(36, ti.iMonthsToSave);
                Assert.False(ti.bSaveToDB);
                Assert.Empty(ti.lstAdminAddrs);
                Assert.Empty(ti.lstExchangeAdminAddrs);
            }
            finally
            {
                File.Delete(SettingsFile);
            }
        }

        [Fact]
        public void AnExistingTaskFileKeepsItsAddressesButNotItsDatabaseSaving()
        {
            try
            {
                CTaskInfo earlier = new CTaskInfo { lstAdminAddrs = new System.Collections.ArrayList { "admin@corp.test" }, bSaveToDB = true, strSmtpServer = "old.corp.test" };
                new TaskInfoXMLManager().SaveTaskInfo(earlier, domain);

                Run();

                CTaskInfo ti = Stored();
                Assert.Equal(new object[] { "admin@corp.test" }, ti.lstAdminAddrs.ToArray());
                Assert.NotNull(ti.lstPolicyAdminAddrs);
                Assert.False(ti.bSaveToDB);
                Assert.Equal("mail.corp.test", ti.strSmtpServer);
            }
            finally
            {
                File.Delete(SettingsFile);
            }
        }
    }
}
