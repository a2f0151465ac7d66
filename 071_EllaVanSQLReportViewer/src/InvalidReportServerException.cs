using System;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// The report server could not be reached or refused the credentials.
    /// </summary>
    public class InvalidReportServerException : Exception
    {
        public InvalidReportServerException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
