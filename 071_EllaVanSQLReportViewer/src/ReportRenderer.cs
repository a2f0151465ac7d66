using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using EllaVan.SQLReportViewer.Subscription;
using EllaVan.SQLReportViewer.ReportingService;
using EllaVan.SQLReportViewer.Resources;

namespace EllaVan.SQLReportViewer
{
    public class ReportRenderer
    {
        public const string NOT_RECOGNIZED_EXTENSION = "NOT_DEFINED";

        private readonly RenderingSettings _renderingSettings;
        private string _reportServerUrl;
        private ICredentials _credentials;
        private ReportExecution _reportExecution;
        private readonly CancellationToken _cancellationToken;

        private bool _isReportExtensionsCached;

        public ReportRenderer(string reportServerUrl, ICredentials credentials, RenderingSettings renderingSettings, CancellationToken cancellationToken)
        {
            _reportServerUrl = reportServerUrl;
            _credentials = credentials;
            _renderingSettings = renderingSettings;
            _cancellationToken = cancellationToken;
        }

        private CancellationToken Token
        {
            get { return _cancellationToken; }
        }

        /// <summary>
        /// Created lazily so that the timeout is read and a connection is made only when extensions
        /// are first needed.
        /// </summary>
        private ReportExecution ReportExecutionTier
        {
            get
            {
                if (_reportExecution == null)
                {
                    var timeout = SubscriptionTimeoutHelper.GetReportExecutionTimeout();
                    _reportExecution = new ReportExecution(_reportServerUrl, _credentials, _renderingSettings, timeout, Token);
                }
                return _reportExecution;
            }
        }

        /// <summary>
        /// Return a list of all rendering extensions, including the XML, for the specified report.
        /// </summary>
        /// <param name="report">The report properties.</param>
        /// <returns>List of Rendering extensions</returns>
        public List<AvailableReportExtension> GetRenderingExtensions(Report report)
        {
            return GetRenderingExtensions(report, false);
        }

        /// <summary>
        /// Return a list of rendering extensions, including the XML.
        /// </summary>
        /// <returns>List of Rendering extensions</returns>
        public List<AvailableReportExtension> GetRenderingExtensions()
        {
            return GetRenderingExtensions(false);
        }

        /// <summary>
        /// Return a list of rendering extensions, including the XML, for the specified report. 
        /// If the visibleOnly argument is true, return only those renderers which are visible to the client.
        /// If visibleOnly is false, return all export extensions.
        /// </summary>
        /// <param name="report">The report properties.</param>
        /// <param name="visibleOnly">Indicates whether to return only those renderers which are visible to the client.</param>
        /// <returns>List of Rendering extensions</returns>
        public List<AvailableReportExtension> GetRenderingExtensions(Report report, bool visibleOnly)
        {
            // The report argument is ignored; the extension list is the same for every report.
            return GetRenderingExtensions(visibleOnly);
        }

        /// <summary>
        /// Gets the List of Rendering extensions, including the XML, to specify which rendered files must be saved in the report.
        /// If the visibleOnly argument is true, return only those renderers which are visible to the client.
        /// If visibleOnly is false, return all export extensions.
        /// </summary>
        /// <param name="visibleOnly">Indicates whether to return only those renderers which are visible to the client.</param>
        /// <returns>List of Rendering extensions</returns>
        public List<AvailableReportExtension> GetRenderingExtensions(bool visibleOnly)
        {
            // Gets the List of Rendering extensions, including the XML, to specify which rendered files must be saved in the report.
            List<AvailableReportExtension> ret = new List<AvailableReportExtension>();
            // Each call queries the server again; _isReportExtensionsCached is never read or set.
            Extension[] extensions = ReportExecutionTier.GetRenderingExtensions();
            foreach (Extension extension in extensions)
            {
                AvailableReportExtension e = new AvailableReportExtension
                {
                    Name = extension.LocalizedName,
                    Extension = extension.Name,
                    RenderingExtensionFormat = extension.Name
                };

                // Checks the localized name rather than the technical name for the sentinel value.
                if (e.Name == NOT_RECOGNIZED_EXTENSION)
                {
                    continue;
                }

                // When visibleOnly is false, hidden extensions are included as well.
                if (!visibleOnly || extension.Visible)
                {
                    ret.Add(e);
                }
            }
            return ret;
        }

        /// <summary>
        /// Renders the report at the report server path in the given format, with the parameters
        /// set; extension gets the file extension the server gives the output.
        /// </summary>
        public byte[] RenderReport(string reportPath, string format, IEnumerable<EllaVan.ChangeReporterConfigurator.ReportParameter> parameters, out string extension, string deviceInfo = null)
        {
            Warning[] warnings;
            return ReportExecutionTier.RenderReport(reportPath, parameters, format, out extension, out warnings, deviceInfo);
        }

        /// <summary>
        /// Returns all rendering extensions in report execution service
        /// </summary>
        /// <returns></returns>
        public List<Extension> ListRenderingExtensions()
        {
            return ReportExecutionTier.GetRenderingExtensions().ToList();
        }

        /// <summary>
        /// Rejects only null or empty formats, and passes an empty string into the error message;
        /// any other text is accepted without checking whether it is supported.
        /// </summary>
        public static void CheckReportExtension(string reportDeliveryFormat)
        {
            var extension = reportDeliveryFormat;
            if (string.IsNullOrEmpty(extension))
                throw new ArgumentException(string.Format(Resources.Subscription.NotSupportedRenderingFormatError, string.Empty));
        }

        public static string GetExtensionListHashCode(List<AvailableReportExtension> extensionList)
        {
            var extensionListHashCode = 0;
            foreach (var availableReportExtension in extensionList)
            {
                // XOR makes the result independent of order, but equal entries cancel in pairs, so
                // [A, A] hashes the same as an empty list. For example, 0x1F ^ 0x0A = 0x15 gives
                // "15".
                extensionListHashCode = extensionListHashCode ^ availableReportExtension.GetHashCode();
            }
            // The padding only affects 0 to F, for example 0x5 gives "05"; negative values give
            // eight hex digits.
            return extensionListHashCode.ToString("X").PadLeft(2, '0');
        }

        /// <summary>
        /// Walks the whole inner-exception chain and joins the messages by newlines, outermost
        /// first.
        /// </summary>
        public static string GetReportRenderingError(Exception exc)
        {
            string errorText = exc.Message;
            if (exc.InnerException != null)
            {
                errorText = string.Format("{0}{1}{2}", errorText, Environment.NewLine, GetReportRenderingError(exc.InnerException));
            }

            return errorText;
        }
    }
}
