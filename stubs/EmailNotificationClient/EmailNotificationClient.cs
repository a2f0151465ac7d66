// Stands in for the product's e-mail notification component, which the collectors create
// through Ellavan.Interop.ComponentsFactory (register it in the program's appSettings under the
// component's name as "EmailNotificationClient.EmailNotificationClient, EmailNotificationClient").
// Written from its callers in 094 (EmailClient, EmailSender, EmailSenderArgsFactory, the
// result read by EmailSenderHelper): it takes the options, recipients and changes nodes under
// the attribute names the collector sends, and on Send mails one plain-text message through the
// SMTP server of the configuration server's /_CONFIGURATION/Common/SmtpSettings node (SmtpServer,
// SmtpPort, SmtpFromAddress), answering with a result node (status "success" or "error",
// status_code).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using Ellavan.AuditCore;
using Ellavan.Interop.Interfaces;

namespace EmailNotificationClient
{
    public sealed class EmailNotificationClient : IEmailNotificationClient
    {
        private readonly List<string> recipients = new List<string>();
        private readonly List<string> changes = new List<string>();
        private string subject;
        private string body;

        public uint MaxChangesPerProcessingChunk()
        {
            return 100;
        }

        public void SetEmailSendingOptions(IACNode collectorData, IACNode summaryData)
        {
            // The nodes are disposed by the caller once this returns, so their text is kept.
            subject = summaryData.GetAttributeString("Utils_EmailClient_EmailSubject", string.Empty);
            body = "Collector data:\r\n" + collectorData.ToStringPresentation(true) + "\r\nSummary data:\r\n" + summaryData.ToStringPresentation(true);
        }

        public void ReadEmailsFromConfigServer()
        {
            // The collector passes its recipients through AddEmails.
        }

        public void AddEmails(IACNode email)
        {
            foreach (IACNode recipient in email.ChildrenDict.Values)
            {
                if (recipient.GetAttributeBool("Common_EmailClient_IsEnable", false))
                    recipients.Add(recipient.GetAttributeString("Common_EmailClient_Address"));
            }
        }

        public void AddChanges(IACNode changesNode)
        {
            for (uint i = 0; i < changesNode.ChildCount; i++)
            {
                using (IACNode change = changesNode.GetChildByIndex(i))
                    changes.Add(change.ToStringPresentation(true));
            }
        }

        public void Send(out IACNode result)
        {
            result = ACNodeFactory.CreateNode("result");
            try
            {
                using (IACNode smtp = ConfigServerFactory.GetInstance().RetrieveByPath("/_CONFIGURATION/Common/SmtpSettings"))
                using (var client = new SmtpClient(smtp.GetAttributeString("SmtpServer"), smtp.GetAttributeInt32("SmtpPort", 25)))
                using (var message = new MailMessage())
                {
                    message.From = new MailAddress(smtp.GetAttributeString("SmtpFromAddress"));
                    foreach (string address in recipients)
                        message.To.Add(address);
                    message.Subject = subject;
                    var text = new StringBuilder(body);
                    text.Append("\r\nChanges: ").Append(changes.Count).Append("\r\n");
                    foreach (string change in changes)
                        text.Append(change).Append("\r\n");
                    message.Body = text.ToString();
                    client.Send(message);
                }
                result.SetAttribute("status", "success");
                result.SetAttribute("status_code", 0);
            }
            catch (SmtpException e)
            {
                result.SetAttribute("status", "error");
                result.SetAttribute("status_code", (int)e.StatusCode);
            }
        }

        public void SendAsync(out IACNode result)
        {
            Send(out result);
        }

        public void Clear()
        {
            recipients.Clear();
            changes.Clear();
            subject = null;
            body = null;
        }

        /// <summary>
        /// Nothing is held open between sends; what was gathered is dropped.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }
    }
}
