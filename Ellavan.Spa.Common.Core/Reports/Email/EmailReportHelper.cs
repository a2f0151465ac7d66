using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Common.Reports.Email;
using Ellavan.Common.Reports.Email.Models;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;

// The SPA host's mail reports (001): a container's change summary and the licence-expired notice,
// built from 054's models through its XSLT builders and mailed through the SMTP settings of the
// configuration store (/_CONFIGURATION/Common/SmtpSettings). Written from the host's calls.

namespace Ellavan.Spa.Common.Core.Reports.Email
{
    public class EmailSendedEventArgs : EventArgs
    {
        public EmailSendedEventArgs(string recipient, Exception error)
        {
            Recipient = recipient;
            Error = error;
        }

        public string Recipient { get; private set; }

        /// <summary>
        /// Null when the mail went out.
        /// </summary>
        public Exception Error { get; private set; }
    }

    /// <summary>
    /// Logs each recipient the mail could not reach to the container's health.
    /// </summary>
    public class SendEmailHandler
    {
        private readonly IEmailSenderLogEventFactory logEventFactory;
        private readonly Ellavan.Spa.Common.Data.IDataSetWriter<LogEventInfo> healthWriter;

        public SendEmailHandler(IEmailSenderLogEventFactory logEventFactory, Ellavan.Spa.Common.Data.IDataSetWriter<LogEventInfo> healthWriter)
        {
            this.logEventFactory = logEventFactory;
            this.healthWriter = healthWriter;
        }

        public void OnEmailSended(object sender, EmailSendedEventArgs e)
        {
            if (e.Error != null)
            {
                LogUtils.LogEvent(healthWriter, logEventFactory.GetSendEmailError(e.Recipient, e.Error.Message));
            }
        }
    }

    public class EmailReportHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EmailReportHelper));
        private const string SmtpSettingsPath = "/_CONFIGURATION/Common/SmtpSettings";
        private readonly HashSet<string> recipients;
        private readonly string containerId;
        private readonly string computerName;
        private readonly string emailDataFolder;
        private readonly ILicenseManager licenseManager;
        private readonly IProductInfo productInfo;
        private readonly string subject;
        private readonly CancellationToken cancellationToken;

        public EmailReportHelper(HashSet<string> recipients, string containerId, string computerName, string emailDataFolder,
            ILicenseManager licenseManager, IProductInfo productInfo, string subject, CancellationToken cancellationToken)
        {
            this.recipients = recipients ?? new HashSet<string>();
            this.containerId = containerId;
            this.computerName = computerName;
            this.emailDataFolder = emailDataFolder;
            this.licenseManager = licenseManager;
            this.productInfo = productInfo;
            this.subject = subject;
            this.cancellationToken = cancellationToken;
        }

        public event EventHandler<EmailSendedEventArgs> EmailSended;

        /// <summary>
        /// Mails the change summary of the nodes (the changes of the container's items); a
        /// limited mode report leaves the workstations out. The reported levels set its state.
        /// </summary>
        public void SendReport(ICreationPolicy<IEnumerable<IACNode>> changes, bool isLimitedMode, EmailReportType emailReportType, HashSet<LogEventLevel> reportedLevels)
        {
            var model = new ReportModel { Metadata = GetMetadata(!isLimitedMode), State = GetState(reportedLevels) };
            foreach (IACNode node in changes.Create())
            {
                cancellationToken.ThrowIfCancellationRequested();
                using (node)
                {
                    model.Changes.Add(new ChangeItem { ChangeType = node.NodeType, ObjectPath = node.Name, Time = DateTime.UtcNow });
                }
            }
            foreach (var group in model.Changes.GroupBy(x => x.ChangeType))
            {
                model.Summary.Items.Add(new SummaryItem { ChangeType = group.Key, Count = group.Count() });
            }
            Send(Build(model, new ReportXsltBuilder().Build()));
        }

        public void SendExpiredLicenseReport()
        {
            Send(Build(new LicenseExpiredModel { Metadata = GetMetadata(false) }, new LicenseExpiredXsltBuilder().Build()));
        }

        private Metadata GetMetadata(bool displayWorkstation)
        {
            LicenseData license = licenseManager == null ? null : licenseManager.GetLicense();
            var metadata = new Metadata
            {
                CollectorName = productInfo == null ? null : productInfo.SubProductName,
                CollectorSiteCode = containerId,
                DisplayWorkstation = displayWorkstation,
                Computer = computerName
            };
            if (license != null)
            {
                metadata.License = new Ellavan.Common.Reports.Email.Models.License
                {
                    IsEvaluation = string.Equals(license.LicenseType, "Trial", StringComparison.OrdinalIgnoreCase),
                    DaysLeft = (int)license.DaysLeft,
                    IsOutOfCompliance = license.IsOutOfComplience
                };
            }
            return metadata;
        }

        private static CollectionState GetState(HashSet<LogEventLevel> levels)
        {
            if (levels != null && levels.Any(l => l == LogEventLevel.Error || l == LogEventLevel.Exception || l == LogEventLevel.Fatal))
                return CollectionState.Error;
            if (levels != null && levels.Contains(LogEventLevel.Warning))
                return CollectionState.Warning;
            return CollectionState.None;
        }

        /// <summary>
        /// The model serialized and transformed to the mail's HTML; a copy is kept in the e-mail
        /// data folder.
        /// </summary>
        private string Build<T>(T model, XslCompiledTransform transform)
        {
            var serializer = new XmlSerializer(typeof(T));
            string html;
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, model);
                stream.Position = 0;
                using (XmlReader reader = XmlReader.Create(stream))
                using (var output = new StringWriter(CultureInfo.InvariantCulture))
                {
                    transform.Transform(reader, null, output);
                    html = output.ToString();
                }
            }
            if (!string.IsNullOrEmpty(emailDataFolder))
            {
                Directory.CreateDirectory(emailDataFolder);
                File.WriteAllText(Path.Combine(emailDataFolder, typeof(T).Name + ".html"), html, Encoding.UTF8);
            }
            return html;
        }

        private void Send(string html)
        {
            using (IACNode smtp = ConfigServerFactory.GetInstance().RetrieveByPath(SmtpSettingsPath))
            using (var client = new SmtpClient(smtp.GetAttributeString("SmtpServer"), smtp.GetAttributeInt32("SmtpPort", 25)))
            {
                string from = smtp.GetAttributeString("SmtpFromAddress");
                foreach (string recipient in recipients)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    Exception error = null;
                    try
                    {
                        using (var message = new MailMessage(from, recipient, subject, html) { IsBodyHtml = true, BodyEncoding = Encoding.UTF8, SubjectEncoding = Encoding.UTF8 })
                        {
                            client.Send(message);
                        }
                        Log.InfoFormat(CultureInfo.InvariantCulture, "Report mailed to {0}", recipient);
                    }
                    catch (SmtpException ex)
                    {
                        error = ex;
                        Log.Error("Report mail to " + recipient + " failed", ex);
                    }
                    EmailSended?.Invoke(this, new EmailSendedEventArgs(recipient, error));
                }
            }
        }
    }
}

namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// The host's texts (their table was not shipped).
    /// </summary>
    public static class Catalog
    {
        public static string ServiceUnavailable
        {
            get { return "The item's service is unavailable"; }
        }

        public static string OperationCanceled
        {
            get { return "The operation has been canceled"; }
        }

        public static string PasswordExpirationAlertSubject
        {
            get { return "SharePoint auditing: change summary"; }
        }
    }
}
