using System;
using System.Net;
using EllaVan.SQLReportViewer.ReportingService;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// The execution service proxy that asks the report server to render in the language of the
    /// rendering settings: every request carries it as its Accept-Language header, unless empty.
    /// </summary>
    internal class ReportExecutionServiceAdvanced : ReportExecutionService
    {
        private readonly string _acceptLanguage;

        public ReportExecutionServiceAdvanced(string acceptLanguage)
        {
            _acceptLanguage = acceptLanguage;
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            if (!string.IsNullOrEmpty(_acceptLanguage))
            {
                request.Headers.Add(HttpRequestHeader.AcceptLanguage, _acceptLanguage);
            }
            return request;
        }
    }
}
