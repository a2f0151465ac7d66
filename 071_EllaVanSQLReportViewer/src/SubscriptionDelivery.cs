/*
 * Builds the HTML summary mailed for report subscriptions and holds what one delivery carries.
 * SubscriptionDelivery collects a subject, a body, attachments and a map from each subscription to
 * a string. SubscriptionBodyTemplate turns that map into a header line plus an HTML table with one
 * block of rows per subscription. For file-server uploads the mapped string is the uploaded path
 * and becomes a link; optional report descriptions are read through an IReportReader and the
 * report XML.
 */
using EllaVan.ChangeReporterConfigurator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// Pairs an attachment's path with the name it is uploaded under; both are stored as given.
    /// </summary>
    public class SubscriptionAttachment
    {
        private string m_Path;
        private string m_UploadName;

        public SubscriptionAttachment(string path, string uploadName)
        {
            Path = path;
            UploadName = uploadName;
        }

        public string Path
        {
            get { return m_Path; }
            set { m_Path = value; }
        }

        public string UploadName
        {
            get { return m_UploadName; }
            set { m_UploadName = value; }
        }
    }

    public static partial class SubscriptionBodyTemplate
    {
        /// <summary>
        /// Exactly one subscription selects the singular header resource; zero or several select
        /// the plural one. Two line breaks then separate the header from the table.
        /// </summary>
        public static string GetSubscriptionBody(Dictionary<SubscriptionModel, string> subscriptions, bool addReportDescription, IReportReader reportReader)
        {
            StringBuilder body = new StringBuilder();

            if (subscriptions.Count() == 1)
            {
                body.Append(Resources.Subscription.STR_SUBSCRIPTION_MAIL_BODY_HEADER_ONE);
            }
            else
            {
                body.Append(Resources.Subscription.STR_SUBSCRIPTION_MAIL_BODY_HEADER_MTONE);
            }

            body.Append(Environment.NewLine);
            body.Append(Environment.NewLine);
            body.Append(GetSummaryDoc(subscriptions, addReportDescription, reportReader));

            return body.ToString();
        }

        private static string GetSummaryDoc(Dictionary<SubscriptionModel, string> subscriptions, bool addReportDescription, IReportReader reportReader)
        {
            var summary = new StringBuilder("<table class=\"table-row\">");
            var editedSubscription = subscriptions.LastOrDefault();

            // Each subscription gets its name rows, a link row when it was uploaded to a file
            // server, and a spacer row unless it is the key LastOrDefault returned, so that entry
            // gets no spacer. With an empty map the loop never runs.
            foreach (var subscription in subscriptions.Keys)
            {
                summary.Append(GetSubscriptionDetails(subscription, addReportDescription, reportReader));

                if (subscription.Delivery.Option == DeliveryOption.UploadToFileServer)
                {
                    summary.Append("<tr>");
                    summary.Append("<td class=\"tHeader\">");

                    // The mapped string must parse as an absolute URI or the Uri constructor
                    // throws. The href uses the escaped AbsoluteUri, while the visible text is the
                    // raw string cut to 78 characters plus an ellipsis, so a 100-character path
                    // shows as 81 characters.
                    var uri = new Uri(subscriptions[subscription], true);
                    var uriAbsoluteUri = uri.AbsoluteUri;
                    var subscriptionPath = subscriptions[subscription].Length > 78
                        ? subscriptions[subscription].Substring(0, 78) + "..."
                        : subscriptions[subscription];

                    var link = $"<a href=\"{uriAbsoluteUri}\">{subscriptionPath}</a>";
                    summary.Append($"<b>{link}</b></td>");
                    summary.Append("</tr>");
                }

                if (subscription != editedSubscription.Key)
                {
                    summary.Append("<tr>");
                    summary.Append("<td class=\"tBorder\">&nbsp;</td>");
                    summary.Append("</tr>");
                }
            }

            summary.Append("</table>");
            summary.Append(Environment.NewLine);

            return summary.ToString();
        }

        /// <summary>
        /// Returns two or three table rows with HTML-converted subscription and report names. The
        /// description row appears only when addReportDescription is true and a reader is supplied;
        /// that reader opens the report at the path TryRead returns, and the description is read
        /// from the report XML.
        /// </summary>
        public static string GetSubscriptionDetails(SubscriptionModel subscription, bool addReportDescription, IReportReader reportReader = null)
        {
            var subscriptionDetails = new StringBuilder("<tr>");
            subscriptionDetails.Append("<td class=\"tHeader\">Subscription Name: ");
            subscriptionDetails.Append($"<b>{HtmlUtils.ConvertToHtmlName(subscription.Name)}</b></td>");
            subscriptionDetails.Append("</tr>");

            subscriptionDetails.Append("<tr>");
            subscriptionDetails.Append("<td class=\"tHeader\">Report Name: ");
            subscriptionDetails.Append($"<b>{HtmlUtils.ConvertToHtmlName(subscription.ReportName)}</b></td>");
            subscriptionDetails.Append("</tr>");

            if (addReportDescription)
            {
                if (reportReader != null)
                {
                    var report = ReportFactory.Create(subscription.ReportsFolderPath, reportReader.TryRead(subscription).FullPath);
                    subscriptionDetails.Append("<tr>");
                    subscriptionDetails.Append("<td class=\"tHeader\">Report Description: ");
                    subscriptionDetails.Append($"<b>{GetReportDescription(report)}</b></td>");
                    subscriptionDetails.Append("</tr>");
                }
            }

            return subscriptionDetails.ToString();
        }

        /// <summary>
        /// The mail style sheet comes from the Subscription resources rather than from Styles.CSS.
        /// </summary>
        public static string GetCssStyles()
        {
            return Resources.Subscription.MailHtmlCSS;
        }

        private static string GetReportDescription(Report report)
        {
            var xml = new ReportXML(report);

            return xml.Description;
        }

        /// <summary>
        /// Resolves the name LocalHost through DNS, so the result depends on the resolver, and the
        /// call throws when resolution fails.
        /// </summary>
        public static string GetHostName()
        {
            return System.Net.Dns.GetHostEntry("LocalHost").HostName;
        }
    }

    /// <summary>
    /// Mutable container for one outgoing delivery. Attachments and Subscriptions are created with
    /// the object and have no setters, so callers fill the same non-null collections; Subject and
    /// Body stay null until set.
    /// </summary>
    public class SubscriptionDelivery
    {
        private string m_Subject;
        private string m_Body;

        private List<SubscriptionAttachment> m_Attachments = new List<SubscriptionAttachment>();
        /// <summary>
        /// Keys are subscriptions and values are the strings GetSubscriptionBody renders, which are
        /// the upload paths for file-server deliveries.
        /// </summary>
        private Dictionary<SubscriptionModel, string> m_Subscriptions = new Dictionary<SubscriptionModel, string>();

        public SubscriptionDelivery()
        {
        }

        public string Subject
        {
            get { return m_Subject; }
            set { m_Subject = value; }
        }

        public string Body
        {
            get { return m_Body; }
            set { m_Body = value; }
        }

        public List<SubscriptionAttachment> Attachments
        {
            get { return m_Attachments; }
        }

        public Dictionary<SubscriptionModel, string> Subscriptions
        {
            get { return m_Subscriptions; }
        }
    }
}
