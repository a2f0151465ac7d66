/*
 * Decides whether a report rendered by the report server actually holds data. ReportContainsData
 * renders through the ReportRenderer built in the constructor. It uses CSV when the report has at
 * most one report section and the server offers a CSV extension, and HTML otherwise, then inspects
 * the returned bytes. CSV output counts as data when more than one line is left after trailing
 * newlines and commas are trimmed. HTML output counts as data when fewer empty-report markers are
 * found than there are reports. The server's list of rendering extensions is fetched once and kept
 * in _extensions for every later call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using EllaVan.ChangeReporterConfigurator;
using ResourcesReporting = EllaVan.SQLReportViewer.Resources.Resources;
using Extension = EllaVan.SQLReportViewer.ReportingService.Extension;
namespace EllaVan.SQLReportViewer
{
    public class ReportDataHelper
    {
        // Fields
        private static readonly string HtmlRendererName = "HTML4.0";

        /// <summary>
        /// Compared with both Name and LocalizedName when the CSV extension is looked up.
        /// </summary>
        private static readonly string CsvRendererName = "CSV";

        /// <summary>
        /// Spelling with a space, tried alongside HtmlRendererName so that an extension whose
        /// LocalizedName uses either spelling is accepted.
        /// </summary>
        private const string HtmlRendererLocalizedName = "HTML 4.0";

        private readonly string _reportServerUrl;

        private readonly ReportRenderer _reportRenderer;

        private readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Null until Extensions is first read; from then on it holds the server's list for the
        /// lifetime of the helper.
        /// </summary>
        private List<Extension> _extensions;

        // Methods
        public ReportDataHelper(string reportServerUrl, ICredentials credentials, RenderingSettings renderingSettings, CancellationToken cancellationToken)
        {
            this._reportServerUrl = reportServerUrl;
            this._cancellationToken = cancellationToken;
            // The renderer gets the same token the caller passed in, so one token covers both this
            // helper and its rendering requests.
            this._reportRenderer = new ReportRenderer(reportServerUrl, credentials, renderingSettings, this.Cancellation);
        }

        private CancellationToken Cancellation => this._cancellationToken;

        public IEnumerable<Extension> Extensions
        {
            get
            {
                // Lazy load: the first read asks the server and traces every extension it
                // returned, and later reads return the cached list without another request.
                if (this._extensions == null)
                {
                    this._extensions = this._reportRenderer.ListRenderingExtensions();
                    System.Diagnostics.Trace.TraceInformation($"Got {this._extensions.Count} report extensions from {this._reportServerUrl}:");
                    foreach (Extension extension in this._extensions)
                    {
                        System.Diagnostics.Trace.TraceInformation("\t* " + RenderingExtensionServices.ToString(extension));
                    }
                }
                return this._extensions;
            }
        }

        public ReportContainsDataResult ReportContainsData(Report report, IEnumerable<ReportParameter> parametersSet)
        {
            ReportContainsDataResult reportContainsDataResult = new ReportContainsDataResult();
            // A single report, or a report whose XML shows no sub-reports, may take the CSV path.
            // Several sub-reports go straight to HTML, where the count is compared with the number
            // of empty-report markers.
            int numberOfReports = GetNumberOfReports(report);
            if (numberOfReports <= 1)
            {
                // ToList makes a list that Find can search. A null result means the server offers
                // no CSV renderer, and control falls through to the HTML attempt below.
                Extension csvExtension = this.Extensions.ToList().Find(e => e.LocalizedName == CsvRendererName || e.Name == CsvRendererName);
                if (csvExtension != null)
                {
                    System.Diagnostics.Trace.TraceInformation("Trying to render in CSV format: " + RenderingExtensionServices.ToString(csvExtension) + ResourcesReporting.FALLBACK);
                    string fileNameExtension;
                    byte[] csvResult = _reportRenderer.RenderReport(report.SrsRelativePath, csvExtension.Name, parametersSet, out fileNameExtension, deviceInfo: null);
                    // Format, file extension and content are recorded even when the output turns
                    // out empty, so the caller always receives what was rendered.
                    reportContainsDataResult.RenderingFormat = csvExtension.Name;
                    reportContainsDataResult.FileNameExtension = fileNameExtension;
                    reportContainsDataResult.Content = csvResult;
                    // Null or zero-length output is treated as no data without any parsing.
                    if (!CheckNotEmptyBytes(csvResult))
                    {
                        reportContainsDataResult.ContainsData = false;
                        return reportContainsDataResult;
                    }
                    reportContainsDataResult.ContainsData = CsvReportContainsData(reportContainsDataResult.Content);
                    return reportContainsDataResult;
                }
                System.Diagnostics.Trace.TraceInformation("CSV extension is unavailable for this report, trying to render in HTML format...");
            }
            // Reached when there are several reports or when CSV was unavailable. The three checks
            // accept the internal name or either localized spelling.
            Extension htmlExtension = this.Extensions.ToList().Find(e => e.LocalizedName == HtmlRendererLocalizedName || e.LocalizedName == HtmlRendererName || e.Name == HtmlRendererName);
            if (htmlExtension == null)
            {
                System.Diagnostics.Trace.TraceInformation("HTML extension is unavailable for this report too. No more options available. Throwing...");
                // With neither renderer available there is nothing to inspect, so the call fails
                // with a message that includes the server URL.
                throw new Exception(string.Format(ResourcesReporting.REMOVED_EXTENSIONS_DETECTED, this._reportServerUrl));
            }
            System.Diagnostics.Trace.TraceInformation("Trying to render in HTML format: " + RenderingExtensionServices.ToString(htmlExtension) + ResourcesReporting.FALLBACK);
            string currentFileNameExtension;
            byte[] htmlResult = this._reportRenderer.RenderReport(report.SrsRelativePath, htmlExtension.Name, parametersSet, out currentFileNameExtension, deviceInfo: null);
            reportContainsDataResult.RenderingFormat = htmlExtension.Name;
            reportContainsDataResult.FileNameExtension = currentFileNameExtension;
            reportContainsDataResult.Content = htmlResult;
            if (!CheckNotEmptyBytes(htmlResult))
            {
                reportContainsDataResult.ContainsData = false;
                return reportContainsDataResult;
            }
            // The report count from GetNumberOfReports is the threshold that the empty-marker
            // count must stay below.
            reportContainsDataResult.ContainsData = HtmlReportContainsData(reportContainsDataResult.Content, numberOfReports);
            return reportContainsDataResult;
        }

        /// <summary>
        /// Always returns at least 1, because a zero or negative sub-report count is treated as one
        /// report. For example, 3 sub-reports give 3 and none give 1.
        /// </summary>
        private static int GetNumberOfReports(Report report)
        {
            ReportXML reportXml = new ReportXML(report);
            if (reportXml.GetSubReportsCount() <= 0)
            {
                return 1;
            }
            return reportXml.GetSubReportsCount();
        }

        /// <summary>
        /// Returns false for null as well as for a zero-length array, so callers need only this one
        /// check.
        /// </summary>
        public static bool CheckNotEmptyBytes(byte[] contents)
        {
            if (contents == null)
            {
                return false;
            }
            return contents.Length != 0;
        }

        public static bool CsvReportContainsData(byte[] contents)
        {
            if (!CheckNotEmptyBytes(contents))
            {
                return false;
            }
            // Decoded as UTF-8; the string overload does the line counting.
            return CsvReportContainsData(Encoding.UTF8.GetString(contents));
        }

        /// <summary>
        /// Trims trailing newline characters and commas, then requires at least two lines, meaning
        /// a header plus one row. With CRLF newlines, "Name,Count\r\nA,1\r\n" trims to two lines
        /// and returns true, while "Name,Count\r\n,\r\n" trims to "Name,Count", one line, and
        /// returns false.
        /// </summary>
        public static bool CsvReportContainsData(string contents)
        {
            List<char> trimChars = new List<char>();
            trimChars.AddRange(Environment.NewLine.ToCharArray());
            trimChars.Add(',');
            long _numberOfInstances = LinesCount(contents.TrimEnd(trimChars.ToArray()));
            return _numberOfInstances > 1;
        }

        /// <summary>
        /// Counts lines as occurrences of Environment.NewLine, matched ordinally, plus one. Null or
        /// empty text gives 0, text without a newline gives 1, and "a\r\nb" gives 2.
        /// </summary>
        public static long LinesCount(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }
            int position = 0;
            long num = 1L;
            while ((position = s.IndexOf(Environment.NewLine, position, StringComparison.Ordinal)) != -1)
            {
                ++num;
                // Moving one character past the start of the match is enough to keep the same
                // newline from being found again.
                position++;
            }
            return num;
        }

        public static bool HtmlReportContainsData(byte[] contents, int numberOfReports)
        {
            if (!CheckNotEmptyBytes(contents))
            {
                return false;
            }
            string contentsInString = Encoding.UTF8.GetString(contents);

            return HtmlReportContainsData(contentsInString, numberOfReports);
        }

        /// <summary>
        /// Counts every occurrence of each of the eleven empty-report masks and reports data only
        /// when the number of reports exceeds that total. With 3 reports, 2 markers give true and 3
        /// markers give false.
        /// </summary>
        private static bool HtmlReportContainsData(string contentsInString, int numberOfReports)
        {
            if (string.IsNullOrEmpty(contentsInString))
            {
                return false;
            }

            int emptyReportsCount = new string[]
                                        {
                                            ResourcesReporting.STR_EMPTY_REPORT_MASK,
                                            ResourcesReporting.STR_EMPTY_REPORT_MASK_2,
                                            ResourcesReporting.STR_EMPTY_REPORT_MASK_3,
                                            ResourcesReporting.STR_EMPTY_REPORT_MASK_4,
                                            ResourcesReporting.STR_EMPTY_REPORT_MASK_5,
                                            ResourcesReporting.STR_EMPTY_REPORT_MASK_6,
                                            ResourcesReporting.STR_EMPTY_REPORT_MASK_7,
                                            ResourcesReporting.STR_EMPTY_REPORT_MASK_8,
                                            ResourcesReporting.STR_EMPTY_REPORT_MASK_9,
                                            ResourcesReporting.STR_EMPTY_REPORT_MASK_10,
                                            ResourcesReporting.STR_EMPTY_REPORT_MASK_11
                                        }.Sum(e => IndexesOf(contentsInString, e).Count());
            return numberOfReports > emptyReportsCount;
        }

        /// <summary>
        /// Lazily yields the start positions of non-overlapping occurrences, resuming after each
        /// match. For example, "aaaa" searched for "aa" yields 0 and 2.
        /// </summary>
        private static IEnumerable<int> IndexesOf(string s, string substring)
        {
            int position = 0;
            while ((position = s.IndexOf(substring, position)) != -1)
            {
                yield return position;
                position += substring.Length;
            }
        }
    }
}
