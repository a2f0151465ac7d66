/*
 * Turns file-system change events into a report string produced by an XSLT transform. Build maps
 * the events to ChangeItem objects and a per-type summary, fills an FsaReportModel with metadata,
 * status and flags, serializes it to an XML file in a fresh temporary folder, and runs that file
 * through the stylesheet from FsaXsltBuilder. BuildInMemory does the same serialize-and-transform
 * in a memory stream, for any model type and a stylesheet the caller supplies. CreateMetaData
 * gathers the collector, machine and license values that Build puts in the model.
 */
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Reporting.Mappers;
using FSCRLib.ServerSessions;
using FSCRLib.ShareAnalysis;
using FSCRLib.TaskInfo;
using Ellavan.Common.Reports.Email.Models;
using Ellavan.Common.Reports.Email.Models.Details;
using Ellavan.Common.Reports.Email.Models.Statistics;
using Ellavan.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using Aucore = Ellavan.AuditCore;

namespace FSCRLib.Reporting
{
    using ReportConstants = Ellavan.Common.Reports.Email.Models.Constants;

    internal class HtmlReport3
    {
        /// <summary>
        /// Parent directory for the random per-call subfolders that Build creates.
        /// </summary>
        private string reportsTmpDir;

        internal HtmlReport3(string tmpDir)
        {
            this.reportsTmpDir = tmpDir;
        }

        /// <summary>
        /// LicenseHelper is called twice, once for the evaluation flag and once for the days left,
        /// and DisplayWorkstation is always false.
        /// </summary>
        internal static Metadata CreateMetaData()
        {
            Metadata metaData = new Metadata
            {
                CollectorName = Collector3.Name,
                Computer = Funcs.MachineName,
                CollectorSiteCode = Collector3.subscriptionSiteCode,
                DisplayWorkstation = false,
                License = new License
                {
                    IsEvaluation = Globals.LicenseHelper(false).IsEval(),
                    DaysLeft = Globals.LicenseHelper(false).GetDaysLicenseLeft()
                }
            };

            return metaData;
        }

        /// <summary>
        /// Serializes Model as type T into memory, then transforms it with xslt and collects the
        /// output in a StringBuilder, so Model must be serializable as T.
        /// </summary>
        internal static string BuildInMemory<T>(object Model, XslCompiledTransform xslt)
        {
            StringBuilder sb = new StringBuilder();

            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (StreamWriter streamWriter = new StreamWriter(memoryStream))
                {
                    serializer.Serialize(streamWriter, Model);
                    // Flush pushes the buffered writer output into the memory stream, and the seek
                    // back to 0 makes the reader start at the document root rather than at the
                    // end.
                    streamWriter.Flush();
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    // The transform runs while streamWriter is still open, because disposing that
                    // writer also closes memoryStream.
                    using (StringWriter stringWriter = new StringWriter(sb))
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
                    using (XmlTextReader xmlReader = new XmlTextReader(memoryStream))
                    {
                        xslt.Transform(xmlReader, xmlWriter);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Severity, disposition and the three flags only shape the model, and the string returned
        /// is whatever the stylesheet produces from the serialized model.
        /// </summary>
        internal string Build(IEnumerable<FsEvent> events, SeverityLevel status, EmailReportDisposition emailReportDisposition, bool isFirstCollection, bool auditAutoConfigState, bool isOutOfCompliance)
        {
            StringBuilder sb = new StringBuilder();
            
            // MapEvents is an iterator, so events is not read until the model is serialized below.
            // Since MapEventsSummary also walks events, it is enumerated twice in all and must
            // yield the same items both times.
            var reportModel = new FsaReportModel(this.MapEvents(events));
            reportModel.ReportMetadata = HtmlReport3.CreateMetaData();
            reportModel.ReportStatus = CollectionState.Success;

            // Error and Warning carry over to the report state, and any other severity leaves
            // Success.
            if (status == SeverityLevel.Error)
            {
                reportModel.ReportStatus = CollectionState.Error;
            }
            else if (status == SeverityLevel.Warning)
            {
                reportModel.ReportStatus = CollectionState.Warning;
            }

            reportModel.IsFirstCollection = isFirstCollection;
            reportModel.AuditAutoConfigState = auditAutoConfigState;
            // License here is the object CreateMetaData just created, so it is not null at this
            // point.
            reportModel.ReportMetadata.License.IsOutOfCompliance = isOutOfCompliance;

            reportModel.ReportSummary = new Summary();
            reportModel.ReportSummary = this.MapEventsSummary(events);

            // The flag is true only when changes go to a CSV attachment and some change type has a
            // count above zero. With zero events every count is 0, so it stays false.
            reportModel.ContainsChangesInAttachment = emailReportDisposition == EmailReportDisposition.CsvAttachment && this.HasChangeType(reportModel.ReportSummary);

            XmlSerializer serializer = new XmlSerializer(typeof(FsaReportModel));
            // Each call writes into its own random subfolder of reportsTmpDir, wrapped in a
            // TempPathCleaner that is disposed when the block ends.
            using (var tempDir = new TempPathCleaner(Funcs.Combine(this.reportsTmpDir, Path.GetRandomFileName())))
            {
                Funcs.CreateDirectory(tempDir.TempDir);

                string fileName = Funcs.Combine(tempDir.TempDir, Constants.ReportInputFileName);
                // CreateNew throws if the file already exists, which the fresh random folder rules
                // out. The writer is closed before the same file is reopened for reading below.
                using (FileStream stream = new FileStream(fileName, FileMode.CreateNew))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    serializer.Serialize(writer, reportModel);
                }

                var xslBuilder = new FsaXsltBuilder();
                // The stylesheet is built anew on every call.
                var xsl = xslBuilder.Build();

                using (StringWriter stringWriter = new StringWriter(sb))
                using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
                using (FileStream stream = new System.IO.FileStream(fileName, FileMode.Open))
                using (XmlTextReader xmlReader = new XmlTextReader(stream))
                {
                    xsl.Transform(xmlReader, xmlWriter);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts each event lazily: Where takes the server part of the path and ObjectPath the
        /// rest, an empty path or object type becomes the Unknown resource text, and ChangeType is
        /// stored as the enum's integer written as a string.
        /// </summary>
        private IEnumerable<ChangeItem> MapEvents(IEnumerable<FsEvent> events)
        {
            foreach (FsEvent evt in events)
            {
                var item = new ChangeItem();
                item.ChangeType = ((int)evt.ChangeType).ToString();

                item.Where = ShareHelper.GetServerPart(evt.ObjectPath);
                item.ObjectPath = Properties.TechnicalResources.Unknown;

                if (string.IsNullOrEmpty(evt.ObjectPath) == false)
                {
                    item.ObjectPath = FsEvent.GetPathWithoutServerName(evt.ObjectPath, item.Where);
                }

                item.ObjectType = Properties.TechnicalResources.Unknown;
                if (string.IsNullOrEmpty(evt.ObjectType) == false)
                {
                    item.ObjectType = evt.ObjectType;
                }

                item.Time = evt.When;
                item.Who = evt.Who;

                item.Details = new Collection<Ellavan.Common.Reports.Email.Models.Details.DetailItem>();

                // Each event detail adds one entry, and change types that ToDetailItem does not
                // handle add a null entry.
                foreach(var detail in evt.Details)
                {
                    item.Details.Add(this.ToDetailItem(evt.ChangeType, detail));
                }

                yield return item;
            }
        }

        /// <summary>
        /// Picks the detail shape from the change type. Modify, Rename and Move keep both values,
        /// as removed/added lists when the detail is multi-valued. Add keeps only the new value,
        /// Remove only the old, and a failed rename or move becomes an attempt with just the new
        /// value. Any other type returns null.
        /// </summary>
        private Ellavan.Common.Reports.Email.Models.Details.DetailItem ToDetailItem(ChangeType type, FsDetail detail)
        {
            var output = (Ellavan.Common.Reports.Email.Models.Details.DetailItem)null;
            var before = detail.OldVal;
            var after = detail.NewVal;

            if (type == ChangeType.Modify || type == ChangeType.Rename || type == ChangeType.Move)
            {
                // if detail.IsMulti parse Added and Removed items
                if (detail.IsMulti)
                {
                    var item = new PropertyMultipleChange();
                    item.Name = detail.PropName;
                    item.RemovedValues = before;
                    item.AddedValues = after;
                    output = item;
                }
                else // single value
                {
                    var item = new PropertyChange();
                    item.Name = detail.PropName;
                    item.OldValue = before;
                    item.NewValue = after;
                    output = item;
                }
            }
            else if (type == ChangeType.Add)
            {
                var item = new PropertyChange();
                item.Name = detail.PropName;
                item.NewValue = after;
                output = item;
            }
            else if (type == ChangeType.Remove)
            {
                var item = new PropertyChange();
                item.Name = detail.PropName;
                item.OldValue = before;
                output = item;
            }
            else if (type == ChangeType.RenameFailed || type == ChangeType.MoveFailed)
            {
                var item = new AttemptPropertyChange();
                item.Name = detail.PropName;
                item.OldValue = null;
                item.NewValue = after;
                output = item;
            }

            return output;
        }

        /// <summary>
        /// Counts events per change type. All twelve types are seeded with 0 so each one appears in
        /// the summary even when unused, and an event whose type is not seeded throws
        /// KeyNotFoundException on the read. For example, two Add events and one Remove give counts
        /// of 2 and 1, with 0 for the other ten types.
        /// </summary>
        private Summary MapEventsSummary(IEnumerable<FsEvent> events)
        {
            Summary rVal = new Summary();
            rVal.Items = new Collection<SummaryItem>();

            Dictionary<ChangeType, int> temp = new Dictionary<ChangeType, int>();
            temp[ChangeType.Add] = 0;
            temp[ChangeType.AddFailed] = 0;
            temp[ChangeType.Modify] = 0;
            temp[ChangeType.ModifyFailed] = 0;
            temp[ChangeType.Remove] = 0;
            temp[ChangeType.RemoveFailed] = 0;
            temp[ChangeType.Read] = 0;
            temp[ChangeType.ReadFailed] = 0;
            temp[ChangeType.Rename] = 0;
            temp[ChangeType.RenameFailed] = 0;
            temp[ChangeType.Move] = 0;
            temp[ChangeType.MoveFailed] = 0;

            foreach (var evt in events)
            {
                temp[evt.ChangeType] = temp[evt.ChangeType] + 1;
            }

            foreach (var type in temp.Keys)
            {
                var item = new SummaryItem();
                item.ChangeType = ((int)type).ToString();
                item.Count = temp[type];

                rVal.Items.Add(item);
            }

            return rVal;
        }

        /// <summary>
        /// Returns true at the first positive count, so an empty Items collection or all-zero
        /// counts give false.
        /// </summary>
        private bool HasChangeType(Summary summary)
        {
            foreach (SummaryItem summaryItem in summary.Items)
            {
                if (summaryItem.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
