/*
 * Wraps SMTP settings for sending mail. Send hands the message, the settings and the shared
 * SMTPTimeout value to MailSender.SmartSendMail. getSmtp builds a configured SmtpClient from the
 * same settings: host and port, optional domain-qualified credentials and optional SSL.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace ELMLib
{
    public class SmtpMailer
    {
        /// <summary>
        /// Static and public, so a change applies to every instance's later Send calls.
        /// </summary>
        public static int SMTPTimeout = 100000;

        private readonly PrivaLio.ISMTPSettings smtpSettings;

        public SmtpMailer(PrivaLio.ISMTPSettings smtpSettings)
        {
            this.smtpSettings = smtpSettings;
        }

        private struct SmtpUser
        {
            public string Domain, UserName;
        }

        /// <summary>
        /// "CORP\jane" gives domain "CORP" and user "jane"; "jane" gives an empty domain; "a\b\c"
        /// throws ArgumentException.
        /// </summary>
        private static SmtpUser ParseSmtpUser(string name)
        {
            SmtpUser user;
            string[] parts = name.Split('\\');
            if (parts.Length > 2)
                throw new ArgumentException(PrivaLio.Resources.Messages.SmtpInvalidUserFormat, "SMTP_USER");
            if (parts.Length == 2)
            {
                user.Domain = parts[0];
                user.UserName = parts[1];
            }
            else
            {
                user.Domain = string.Empty;
                user.UserName = parts[0];
            }
            return user;
        }

        private SmtpClient getSmtp()
        {
            SmtpClient smtp = new SmtpClient();

            smtp.Host = smtpSettings.SmtpServer;
            smtp.Port = smtpSettings.SmtpPort;

            // Credentials are set only when SmtpAuth is on and both user name and password are
            // non-null; an empty user name still passes.
            if (NeedsAuthentication())
            {
                NetworkCredential credentials = new NetworkCredential();
                SmtpUser u = ParseSmtpUser(smtpSettings.SmtpUserName);
                credentials.Domain = u.Domain;
                credentials.UserName = u.UserName;
                credentials.Password = smtpSettings.SmtpPass;
                smtp.Credentials = credentials;
            }
            if (smtpSettings.SmtpUseSSL)
            {
                smtp.EnableSsl = true;
                // ServicePointManager's callback is process-wide, so this also governs certificate
                // checks for other connections made through it; it accepts a certificate only when
                // there are no policy errors.
                ServicePointManager.ServerCertificateValidationCallback = delegate(object s,
                                                                      X509Certificate certificate,
                                                                      X509Chain chain,
                                                                      SslPolicyErrors sslPolicyErrors)
                                                                      { return sslPolicyErrors == SslPolicyErrors.None; };
            }
            // SmtpClient.Timeout is in milliseconds.
            smtp.Timeout = 1000000;
            return smtp;
        }

        private bool NeedsAuthentication()
        {
            return smtpSettings.SmtpAuth &&
                smtpSettings.SmtpUserName != null &&
                smtpSettings.SmtpPass != null;
        }

        public void Send(MailMessage message)
        {
            new PrivaLio.MailSender(this.smtpSettings, message, SMTPTimeout).SmartSendMail();
        }

    }
}
