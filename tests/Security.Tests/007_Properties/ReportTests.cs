extern alias IUTExe;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.IUT.Library;
using Ellavan.IUT.Library.ADInactUserTracker;
using Ellavan.IUT.Library.Events;
using PrivaLio.ADInactUserTracker;
using Security.Tests.PEA;
using Xunit;
using ReportBuilder2 = IUTExe::ReportBuilder2;

namespace Security.Tests.IUTUI
{
    [Collection("WinForms")]
    public class ReportTests : ProductFoldersTest, IDisposable
    {
        private readonly SmtpListener smtp = new SmtpListener();

        public ReportTests()
        {
            using (IACNode licenses = ACNodeFactory.CreateNode("LicenseCounters"))
            {
                IACNode info = licenses.AddChild(ConfigurationManager.auditedSystemGuid).AddChild("LicenseInfo");
                info.SetAttribute("Type", "Enterprise");
                info.SetAttribute("ExpirationDate", "INT_MAX");
                Server.Store(licenses, EnumStoreMode.esmUpdate);
            }
            Globals.License = new Ellavan.IUT.Library.License.LicenseManager(Server);
        }

        public new void Dispose()
        {
            smtp.Dispose();
            base.Dispose();
        }

        private static SUserInfo User(string name, string account, int daysAgo)
        {
            return new SUserInfo
            {
                Enabled = true,
                AccType = sAMAccountType.User,
                nlastLogon = DateTime.Now.AddDays(-daysAgo).ToFileTime(),
                whenCreated = DateTime.Now.AddDays(-400),
                sError = string.Empty,
                Props = new Hashtable { { "name", name }, { "sAMAccountName", account } }
            };
        }

        private CTaskInfo Task()
        {
            CTaskInfo task = CTaskInfo.Default();
            task.MPName = "Nightly";
            task.strDomainName = "corp.local";
            task.strSmtpServer = "127.0.0.1";
            task.nSmtpPort = smtp.Port;
            task.strSmtpUser = "iut@corp.local";
            task.lstAdminAddrs = new List<string> { "it@corp.local" };
            return task;
        }

        [Fact]
        public void TheHtmlReportHasARowForEachUserAndTheSummaryNone()
        {
            string template = Path.Combine(Dir, "template.txt");
            File.WriteAllLines(template, new[]
            {
                "%subject%Inactive users",
                "%parse column%#,Name,Account,Last logon",
                "%parse column row%<#>,<Name>,<sAMAccountName>,<LastLogonTime>",
            });
            var users = new ArrayList { User("Ann Lee", "alee", 100), User("Bo Chan", "bchan", 70) };

            string report = ReportBuilder2.GenerateReport(Task(), users, new CustomMailReportIUT(template, true), "Inactive users",
                SharedFuncs.TemplateType.TemplateReport, new EventWriter());
            string summary = ReportBuilder2.GenerateSummaryReport(Task(), new EventWriter(), ReportBuilder2.OutputMode.Error);

            // The cells' markup is the string table's (not shipped): the rows are counted: the page's, the header and one a user.
            Assert.StartsWith("<HTML>", report);
            Assert.Equal(4, report.Split(new[] { "<TR>" }, StringSplitOptions.None).Length - 1);
            Assert.StartsWith("<HTML>", summary);
            Assert.DoesNotContain("lorvera_report_table", summary);
        }

        [Fact]
        public void TheMailerSendsTheSummaryAndTheBatchedReportWithItsCsvToTheAdministrators()
        {
            CTaskInfo task = Task();
            var mailer = new IUTExe::ReportMailer(new EventWriter());

            mailer.SendSingleReport(task);
            task.IsUseCSV = true;
            mailer.SendBatchedReports(task, new ArrayList { User("Ann Lee", "alee", 100) });

            Assert.Equal(string.Empty, mailer.LastError);
            Assert.True(smtp.Messages.Count == 2, string.Join("\n---\n", smtp.Messages.Select(m => m.Data.Substring(0, Math.Min(900, m.Data.Length)))));
            Assert.All(smtp.Messages, m => Assert.Equal(new[] { "it@corp.local" }, m.To));
            Assert.DoesNotContain("content-disposition: attachment", smtp.Messages[0].Data, StringComparison.OrdinalIgnoreCase);
            Assert.Contains("content-disposition: attachment", smtp.Messages[1].Data, StringComparison.OrdinalIgnoreCase);
        }
    }
}
