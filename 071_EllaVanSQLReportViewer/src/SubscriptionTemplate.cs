using System.Collections.Generic;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// The HTML mail a recipient gets for the subscriptions delivered to it.
    /// </summary>
    public class SubscriptionTemplate
    {
        /// <summary>
        /// Reports attached to the mail are named by the body's header; uploaded ones are linked.
        /// </summary>
        public string GetSubscriptionTemplate(Dictionary<SubscriptionModel, string> subscriptions, int attachmentCount, bool hasExceededLicense, IReportReader reportReader)
        {
            var hostName = SubscriptionBodyTemplate.GetHostName();
            var licenseExcedeedTemplateHtml = hasExceededLicense
                ? string.Format(Resources.Subscription.LicenseExcedeedTemplate, Resources.Subscription.LicenseExcedeed)
                : string.Empty;
            var body = SubscriptionBodyTemplate.GetSubscriptionBody(subscriptions, true, reportReader);
            if (attachmentCount > 0)
            {
                body = string.Format(Resources.Subscription.MailHtmlAttachedReports, attachmentCount) + body;
            }

            return string.Format(Resources.Subscription.MailHtmlTemplate, SubscriptionBodyTemplate.GetCssStyles(), body, hostName, licenseExcedeedTemplateHtml);
        }
    }
}
