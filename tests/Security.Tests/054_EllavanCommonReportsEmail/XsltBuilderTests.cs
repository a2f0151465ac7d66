using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using Ellavan.Common.Reports.Email;
using Ellavan.Common.Reports.Email.Models;
using Ellavan.Common.Reports.Email.Models.Details;
using Xunit;

namespace Security.Tests.ReportsEmail
{
    public class XsltBuilderTests
    {
        // The same steps as ELMLib's EmailReportHelper.BuildReport: serialize, transform, decode.
        private static string Render<TModel>(TModel model, XsltBuilder builder)
        {
            var ser = new XmlSerializer(typeof(TModel));
            using (var memoryStream = new MemoryStream())
            {
                ser.Serialize(memoryStream, model);
                memoryStream.Position = 0;
                using (var reader = XmlReader.Create(memoryStream))
                using (var writer = new XmlTextWriter(new MemoryStream(), null))
                {
                    builder.Build().Transform(new XPathDocument(reader), writer);
                    writer.Flush();
                    return Encoding.UTF8.GetString(((MemoryStream)writer.BaseStream).ToArray());
                }
            }
        }

        private static ReportModel Model()
        {
            var model = new ReportModel();
            model.Metadata.CollectorName = "Event Log Collector";
            model.Metadata.CollectorSiteCode = "ELC";
            model.Metadata.Computer = "host-a";
            model.State = CollectionState.Warning;
            return model;
        }

        [Fact]
        public void ReportShowsChangesDetailsSummaryAndWorkstations()
        {
            var model = Model();
            model.Metadata.DisplayWorkstation = true;
            var item = new ChangeItem
            {
                ChangeType = "Modified", ObjectType = "File", ObjectPath = @"\share\a.txt",
                Who = @"DOM\alice", Where = "fs01", Time = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc),
                Workstations = new Collection<Workstation> { new Workstation { Name = "ws-7", Mac = "00-11-22" } },
                Details = new Collection<DetailItem>
                {
                    new PropertyChange { Name = "Size", OldValue = "10", NewValue = "20" },
                    new PropertyMultipleChange { Name = "Members", AddedValues = "bob", RemovedValues = "eve" },
                    new PropertyValue { Name = "Owner", Value = "carol" },
                    new AttemptPropertyChange { Name = "Path", NewValue = @"\share\b.txt" },
                }
            };
            model.Changes.Add(item);
            model.Summary.Items.Add(new SummaryItem { ChangeType = "Modified", Count = 42 });

            string html = Render(model, new ReportXsltBuilder());

            foreach (var value in new[] { "<title>Event Log Collector - host-a</title>", "ELC", "Warning",
                "<td>Modified</td>", "<td>File</td>", @"<td>\share\a.txt</td>", @"<td>DOM\alice</td>", "<td>fs01</td>",
                "<td>" + item.TimeString + "</td>", "<th>Workstation</th>", "ws-7 (00-11-22)",
                "Size: 10 -&gt; 20", "Members: added bob; removed eve", "Owner: carol", @"Path: attempted \share\b.txt",
                "<td>42</td>" })
                Assert.Contains(value, html);
            Assert.DoesNotContain("No changes were detected.", html);
        }

        [Fact]
        public void EmptyChangeListGivesNoChangesAndAttachmentGivesEmptyTable()
        {
            var model = Model();
            string html = Render(model, new ReportXsltBuilder());
            Assert.Contains("No changes were detected.", html);
            Assert.DoesNotContain("<th>Who</th>", html);

            model.ContainsChangesInAttachment = true;
            model.Changes.Add(new ChangeItem { ChangeType = "Added", ObjectPath = "x" });
            html = Render(model, new ReportXsltBuilder());
            Assert.Contains("The changes are listed in the attached file.", html);
            Assert.DoesNotContain("<td>x</td>", html);
        }

        // FSCRLib's FsaXsltBuilder replaces single fragments this way.
        private class NumberedChangeTypes : ReportXsltBuilder
        {
            protected override string GetChangeTypeTemplate() =>
                "<xsl:template match=\"ChangeType | @ChangeType\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">type-<xsl:value-of select=\".\"/></xsl:template>";
        }

        [Fact]
        public void OverriddenFragmentReplacesTheBaseOneInItemsAndSummary()
        {
            var model = Model();
            model.Changes.Add(new ChangeItem { ChangeType = "3" });
            model.Summary.Items.Add(new SummaryItem { ChangeType = "3", Count = 1 });

            string html = Render(model, new NumberedChangeTypes());

            Assert.Equal(2, html.Split(new[] { "<td>type-3</td>" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void LicenseExpiredShowsCollectorAndColorsTheHead()
        {
            var model = new LicenseExpiredModel();
            model.Metadata.CollectorName = "Event Log Collector";
            model.Metadata.CollectorSiteCode = "ELC";
            model.Metadata.Computer = "host-a";
            model.Metadata.License.IsOutOfCompliance = true;

            string html = Render(model, new LicenseExpiredXsltBuilder());
            Assert.Contains("<div class=\"head expired\">Event Log Collector (ELC)</div>", html);
            Assert.Contains("The license of Event Log Collector on host-a has expired.", html);
            Assert.Contains("out of compliance", html);

            model.Metadata.License.IsEvaluation = true;
            html = Render(model, new LicenseExpiredXsltBuilder());
            Assert.Contains("<div class=\"head evaluation\">", html);
            Assert.Contains("The evaluation license of Event Log Collector", html);
        }
    }
}
