/*
 * Event data for a failed operation on a report server item: the item details from the base class
 * plus the exception that was raised.
 */
using System;
using Microsoft.SqlServer.ReportingServices2005;

namespace EllaVan.SQLReportViewer
{
    public class ReportServerErrorEventArgs : ReportServerEventArgs
    {
        private Exception _error;

        public ReportServerErrorEventArgs(string itemName, string itemPath, ReportSource source, ItemTypeEnum type, Exception error)
            : base(itemName, itemPath, source, type)
        {
            _error = error;
        }

        public Exception Error
        {
            get
            {
                return _error;
            }
        }
    }
}
