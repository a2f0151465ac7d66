/*
 * Sends one HTML e-mail through a PrivaLio MailSender. The public SendMail wraps its single
 * recipient in a one-item list and converts the configurator's SMTP settings into PrivaLio's
 * ISMTPSettings with CoversSMTPSettingsType. The private overload then builds a UTF-8 MailMessage,
 * opens each attachment file from disk and hands the message to SmartSendMail. Any failure while
 * building or sending is traced and raised again as an InvalidOperationException, and the message
 * is disposed whether sending succeeds or not.
 */
namespace EllaVan.SQLReportViewer
{
    using EllaVan.ChangeReporterConfigurator;
    using PrivaLio;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Mail;

    public static class MailController
    {
        public static void SendMail(EllaVan.ChangeReporterConfigurator.SMTPSettings smtpSettings, string sender, string body, string subject, string recipient, IEnumerable<SubscriptionAttachment> attachments)
        {
            IEnumerable<string> enumerable = new string[] { recipient };
            SendMail(CoversSMTPSettingsType(smtpSettings), sender, body, subject, enumerable, attachments);
        }

        /// <summary>
        /// Anything raised in the try block comes out as InvalidOperationException, including a
        /// malformed sender address, an unreadable attachment path or a null attachments sequence.
        /// </summary>
        private static void SendMail(ISMTPSettings _SMTPSettings, string _sender, string _body, string _subject, IEnumerable<string> _recipients, IEnumerable<SubscriptionAttachment> attachments)
        {
            MailSender sender = null;
            Trace.TraceInformation("Begin sending e-mail. Sender='{0}', Subject='{1}'", new object[] { _sender, _subject });
            MailMessage message = new MailMessage();
            try
            {
                sender = new MailSender(_SMTPSettings);
                message.SubjectEncoding = System.Text.Encoding.UTF8;
                message.BodyEncoding = System.Text.Encoding.UTF8;
                message.Subject = _subject;
                message.Body = _body;
                message.IsBodyHtml = true;
                message.From = new MailAddress(_sender);
                foreach (string str in _recipients)
                {
                    message.To.Add(str);
                }
                foreach (SubscriptionAttachment attachment in attachments)
                {
                    // Each stream stays open until the message is disposed in the finally block,
                    // because disposing a MailMessage also disposes its attachments and their
                    // streams.
                    FileStream contentStream = File.OpenRead(attachment.Path);
                    message.Attachments.Add(new System.Net.Mail.Attachment(contentStream, attachment.UploadName));
                }
                sender.SmartSendMail(message);
            }
            catch (Exception exception)
            {
                Trace.TraceError("{0}{1}" + exception.ToString());
                // The outer and inner messages are joined with no separator, so "A" and "B" become
                // "AB", and the caught exception is not kept as InnerException.
                throw new InvalidOperationException(exception.Message + ((exception.InnerException != null) ? exception.InnerException.Message : string.Empty));
            }
            finally
            {
                message.Dispose();
            }
        }

        /// <summary>
        /// Copies each configurator field onto a new PrivaLio.SMTPSettings one to one, taking the
        /// password in its unencrypted form.
        /// </summary>
        private static ISMTPSettings CoversSMTPSettingsType(EllaVan.ChangeReporterConfigurator.SMTPSettings smtpSettings)
        {
            return new PrivaLio.SMTPSettings { 
                SmtpServer = smtpSettings.ServerName, 
                SmtpPort = smtpSettings.Port, 
                SmtpUserFrom = smtpSettings.FromAddress, 
                SmtpAuth = smtpSettings.UseSmtpAuthChecked, 
                SmtpUseSSL = smtpSettings.UseSSL, 
                UseSSLImplicit = smtpSettings.UseSSLImpliced, 
                SmtpUserName = smtpSettings.UserName, 
                SmtpPass = smtpSettings.UnencryptedUserPassword
            };
        }
    }
}
