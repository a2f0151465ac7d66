/*
 * Builds the file names used to attach or upload a subscription's report. Each name is the
 * subscription name plus either the report extension or the current local time.
 */
using System;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    internal class ReportUploadNameHelper : IReportUploadNameHelper
    {
        private readonly SubscriptionModel _subscription;
        private readonly string _reportExtension;

        public ReportUploadNameHelper(SubscriptionModel subscription, string reportExtension)
        {
            _subscription = subscription;
            _reportExtension = reportExtension;
        }

        public string GetAttachmentFileName()
        {
            return _subscription.Name + " by " + _reportExtension;
        }

        public string GetUploadFileName()
        {
            // The timestamp has one-second precision, so two uploads in the same second get the
            // same name. The uploader's suffix loop then tells them apart.
            return _subscription.Name + "-" + DateTime.Now.ToString("yyMMdd-HHmmss");
        }
    }
}
