using System;

namespace EllaVan.SQLReportViewer
{
    public class ReportRenderException : Exception
    {
        public ReportRenderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
