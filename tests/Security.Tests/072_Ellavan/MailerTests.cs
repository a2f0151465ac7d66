using System;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;
using Ellavan.PEA.Library;
using Ellavan.PEA.Library.Events;
using Xunit;

namespace Security.Tests.PEA
{
    /// <summary>
    /// Template markers are hidden strings and run as their ids (a line starting with 1030556568
    /// is the subject, 1030556521/1030556532 give the admin columns); the report texts read
    /// through ResourceStrings are their ids too.
    /// </summary>
    [Collection("AuditCore store")]
    public class MailerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pea-mail-" + Guid.NewGuid().ToString("N"));
        private readonly SmtpListener smtp = new SmtpListener();

        public MailerTests()
        {
            Directory.CreateDirectory(dir);
            // The program sets this once its licence check has passed.
            Ellavan.PEA.Library.Program.MbFullVersion = true;
        }

        public void Dispose()
        {
            Ellavan.PEA.Library.Program.MbFullVersion = false;
            smtp.Dispose();
            Directory.Delete(dir, true);
        }

        private string Template(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, string.Join(Environment.NewLine, lines));
            return path;
        }

        private CTaskInfo Task()
        {
            var task = new CTaskInfo
            {
                StrDomainName = "corp.local",
                MPName = "corp.local",
                SmtpServer = "127.0.0.1",
                SmtpPort = smtp.Port,
                SmtpUserFrom = "pea@corp.local",
                BNotifyUser = true,
                SendSms = true,
                BNotifyAdmins = true,
                IsUseCSV = true,
                TrackExpiringUsers = false,
            };
            task.LstAdminAddrs.Add("it@corp.local");
            task.NDayExpPeriodNotify[0] = 14;
            task.NSmsDayExpPeriodNotify[0] = 14;
            task.UserReportTemplates[0] = Template("user.html", "1030556568Password of #USERNAME# expires", "<p>Dear #TXTADDR(displayName)#, change your password.</p>");
            task.UserSmsReportTemplates[0] = Template("user.sms", "1030556568Password of #USERNAME#", "<b>#TXTADDR(displayName)#</b>, your password expires soon.");
            task.AdminReportTemplate = Template("admin.txt", "1030556568Expiring passwords on #DOMAIN#", "1030556521xxxxAccount,Mail,Days left", "1030556532xxxsAMAccountName,mail,passwordExpiration");
            return task;
        }

        private static SUserInfo User(string account, int daysLeft)
        {
            var user = new SUserInfo { SAmAccountName = account, SEmail = new[] { account + "@corp.local" }, EmailNameFromProperty = account + "@sms.corp.local", NDaysToExp = daysLeft };
            user.MProps["displayName"] = account.ToUpperInvariant();
            user.CustomProperties = new System.Collections.Generic.Dictionary<string, string> { { "sAMAccountName", account } };
            return user;
        }

        private SmtpListener.Message MailTo(string address) => smtp.Messages.Single(m => m.To.Contains(address));

        [Fact]
        public void UsersWithinTheWindowGetTheirNoticeAndSmsAndAdminsTheCsvReport()
        {
            CTaskInfo task = Task();
            var users = new ArrayList { User("alee", 5), User("bmoss", 20) };
            var mailer = new CMailer(new EmptyEventWriter());

            Assert.True(mailer.SendMailToUsers(task, users, null));
            Assert.True(mailer.SendMailToAdmins(task, users, string.Empty));

            // bmoss has 20 days left, outside the 14-day window: only the admin report names him.
            Assert.Equal(3, smtp.Messages.Count);
            SmtpListener.Message sms = MailTo("alee@sms.corp.local");
            Assert.Contains("Subject: 68Password of alee", sms.Data);
            // The template's lines end with the hidden line break id.
            Assert.Equal("ALEE, your password expires soon.1030569522", Base64Part(sms.Data, "Content-Transfer-Encoding: base64"));
            SmtpListener.Message notice = MailTo("alee@corp.local");
            Assert.Contains("Subject: 68Password of alee expires", notice.Data);
            Assert.Contains("Content-Type: text/html", notice.Data);
            SmtpListener.Message report = MailTo("it@corp.local");
            Assert.Contains("Subject: 68Expiring passwords on corp.local", report.Data);
            string d = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            Assert.Equal(
                string.Join("\n", "Account" + d + "Mail" + d + "Days left", "alee" + d + "alee@corp.local" + d + "5", "bmoss" + d + "bmoss@corp.local" + d + "20", ""),
                Base64Part(report.Data, "content-disposition: attachment").Replace(Environment.NewLine, "\n"));
        }

        [Fact]
        public void TheManagerDigestIsBuiltFromTheUsersOfThatManager()
        {
            CTaskInfo task = Task();
            task.BNotifyManagers = true;
            task.ManagerReportTemplate = task.AdminReportTemplate;

            string digest = CReport.CreateReportBodyForManager(task, new ArrayList { User("alee", 5), User("bmoss", 20) }, new EmptyEventWriter());

            Assert.StartsWith("<html><body>", digest);
            Assert.Contains("<table border=\"1\"", digest);
            // A row opens with the hidden row tag 1030555096: the caption row and one per user.
            Assert.Equal(3, digest.Split(new[] { "1030555096" }, StringSplitOptions.None).Length - 1);
        }

        /// <summary>
        /// The base64 part of a message whose headers hold the given line, decoded.
        /// </summary>
        private static string Base64Part(string data, string header)
        {
            string[] lines = data.Replace("\r", string.Empty).Split('\n');
            int start = Array.FindIndex(lines, l => l.StartsWith(header, StringComparison.OrdinalIgnoreCase));
            Assert.True(start >= 0);
            while (lines[start].Length > 0)
                start++;
            var base64 = new StringBuilder();
            for (int i = start + 1; i < lines.Length && lines[i].Length > 0 && !lines[i].StartsWith("--"); i++)
                base64.Append(lines[i]);
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64.ToString()));
        }
    }
}
