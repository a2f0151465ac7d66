using System;
using System.IO;
using System.Linq;
using System.Text;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SQLReportViewer;
using Xunit;
using ReportTexts = EllaVan.SQLReportViewer.Resources.Resources;

namespace Security.Tests.SQLReportViewer
{
    public class RulesTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "reportviewer-" + Guid.NewGuid().ToString("N"));

        public RulesTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose() => Directory.Delete(dir, true);

        string Rdl(string folder, string name, params string[] properties)
        {
            Directory.CreateDirectory(Path.Combine(dir, folder));
            string path = Path.Combine(dir, folder, name + ".rdl");
            File.WriteAllText(path, "<Report><CustomProperties>" + string.Concat(properties.Select((p, i) => i % 2 == 0
                ? "<CustomProperty><Name>" + p + "</Name>"
                : "<Value>" + System.Security.SecurityElement.Escape(p) + "</Value></CustomProperty>")) + "</CustomProperties></Report>");
            return path;
        }

        [Fact]
        public void ReportReaderFindsReportsByIdWithTheirServerPathsAndTheLinkedReportsOnDisk()
        {
            Guid id = Guid.NewGuid();
            Rdl("Changes", "All Changes", "ReportId", id.ToString(), "LinkedReports",
                "<LinkedReportList><LinkedReport Path=\"/Changes/Details\" /><LinkedReport Path=\"/Changes/Gone\" /></LinkedReportList>");
            Rdl("Changes", "Details", "ReportId", Guid.NewGuid().ToString());
            Rdl("Changes", "No Id");

            var reader = new ReportReader(dir);
            Report report = reader.TryRead(new SubscriptionModel { ReportId = id });
            Assert.Equal("/Ellavan Auditor/Changes/All Changes", report.SrsRelativePath);
            Assert.Equal("Details", ((Report)Assert.Single(report.LinkedReports)).Name);
            Assert.Null(reader.TryRead(new SubscriptionModel { ReportId = Guid.NewGuid() }));
        }

        [Fact]
        public void AReportHoldsDataWhenItsCsvHasRowsOrItsHtmlHasFewerEmptyMarkersThanSubreports()
        {
            Assert.False(ReportDataHelper.CsvReportContainsData(Encoding.UTF8.GetBytes("Who,What\r\n")));
            Assert.True(ReportDataHelper.CsvReportContainsData(Encoding.UTF8.GetBytes("Who,What\r\nalice,added user\r\n")));
            Assert.False(ReportDataHelper.CsvReportContainsData(new byte[0]));

            byte[] oneEmpty = Encoding.UTF8.GetBytes("<p>" + ReportTexts.STR_EMPTY_REPORT_MASK + "</p><table><tr><td>x</td></tr></table>");
            Assert.True(ReportDataHelper.HtmlReportContainsData(oneEmpty, 2));
            Assert.False(ReportDataHelper.HtmlReportContainsData(oneEmpty, 1));
        }

        [Fact]
        public void UploadNumbersTheNameWhenTheShareAlreadyHoldsIt()
        {
            string share = Path.Combine(dir, "share");
            Directory.CreateDirectory(share);
            string rendered = Path.Combine(dir, "rendered.csv");
            File.WriteAllText(rendered, "Who\r\nalice\r\n");
            File.WriteAllText(Path.Combine(share, "Daily.csv"), "older");
            var subscription = new SubscriptionModel { Name = "Daily", Delivery = new EllaVan.ChangeReporterConfigurator.SubscriptionDelivery { FileServerPath = share } };
            var uploader = new ReportToFileServerUploader(new AuditArchiveAccount { UseCustomAccount = false, AccountPassword = string.Empty });

            string uploaded = uploader.UploadReport(rendered, subscription, new FixedName());

            Assert.Equal(Path.Combine(share, "Daily - 1.csv"), uploaded);
            Assert.Equal("Who\r\nalice\r\n", File.ReadAllText(uploaded));
            Assert.Equal("older", File.ReadAllText(Path.Combine(share, "Daily.csv")));
        }

        sealed class FixedName : IReportUploadNameHelper
        {
            public string GetAttachmentFileName() => "Daily";

            public string GetUploadFileName() => "Daily";
        }
    }
}
