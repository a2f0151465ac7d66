using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Ellavan.IUT.Library;
using Ellavan.IUT.Library.ADInactUserTracker;
using PrivaLio.ADInactUserTracker;
using Xunit;

namespace Security.Tests.IUT
{
    public class ReportTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "iut-report-" + Guid.NewGuid().ToString("N"));

        public ReportTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        private static SUserInfo User(string name, string account, bool enabled, DateTime? lastLogon, string outOfOffice = null)
        {
            return new SUserInfo
            {
                Enabled = enabled,
                AccType = sAMAccountType.User,
                nlastLogon = lastLogon?.ToFileTime() ?? 0,
                whenCreated = DateTime.Now.AddDays(-400).AddHours(-1),
                userOutReportInfo = outOfOffice,
                Props = new Hashtable { { "name", name }, { "sAMAccountName", account }, { "department", "Sales" } }
            };
        }

        [Fact]
        public void TheCsvReportListsTheInactiveUsersInTheTemplatesColumns()
        {
            // The row tag's first column is read from inside the tag itself ("row%..."), so the
            // template starts both lines with a spare column.
            string template = Path.Combine(dir, "template.txt");
            File.WriteAllLines(template, new[]
            {
                "%subject%Inactive users",
                "%parse column%#,Name,Account,Last logon,Created,Department",
                "%parse column row%<#>,<Name>,<sAMAccountName>,<LastLogonTime>,<AccountCreationTime>,<department>",
                "End of report"
            });
            var users = new ArrayList
            {
                User("Never Seen", "nseen", true, null),
                User("Gone Away", "gaway", false, DateTime.Now.AddDays(-50)),
                User("Ann Lee", "alee", true, DateTime.Now.AddDays(-100).AddHours(-1)),
                User("Out Office", "ooffice", false, DateTime.Now.AddDays(-70).AddHours(-1), "Back in May"),
            };

            string csv = Path.Combine(dir, "report.csv");
            string report;
            using (var file = new CsvFile(csv))
            {
                var builder = new CsvReportBuilder(file);
                ReportDirector.Construct(builder, users, new CustomMailReportIUT(template, true));
                report = builder.GetReport();
            }

            string d = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            if (d == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                d = ";";
            Assert.Equal(csv, report);
            Assert.Equal(new[]
            {
                string.Join(d, "#", "Name", "Account", "Last logon", "Created", "Department"),
                string.Join(d, "", "Ann Lee", "alee", "100 days ago", "400 days ago", "Sales"),
                string.Join(d, "", "Out Office", "ooffice", "70 days ago", "400 days ago", "Sales"),
                string.Join(d, "", "Never Seen", "nseen", "Never logged on", "400 days ago", "Sales"),
            }, File.ReadAllLines(csv));
        }
    }
}
