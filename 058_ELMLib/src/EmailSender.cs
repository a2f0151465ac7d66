/*
 * Sends one email per call through the supplied SmtpMailer, building a MailMessage whose subject
 * and body share the given encoding.
 */
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;

namespace ELMLib
{
	public class EmailSender : IEmailSender
	{
		private SmtpMailer mailer;

		public EmailSender(SmtpMailer mailer)
		{
			this.mailer = mailer;
		}

		public void Send(string @from,
			string recipient,
			string subject,
			string message,
			bool isBodyHtml,
			Encoding encoding)
		{
			// The shorter overload sends without attachments.
			this.Send(from, recipient, subject, message, isBodyHtml, encoding, null);
		}

		public void Send(
			string @from,
			string recipient,
			string subject,
			string message,
			bool isBodyHtml,
			Encoding encoding,
			IEnumerable<Attachment> attachments)
		{
			// Disposing the message after sending also disposes every attachment added to it, so
			// callers must not reuse those attachments.
			using (var mailMessage = CreateMailMessage(from, recipient, subject, message, isBodyHtml, encoding, attachments))
			{
				mailer.Send(mailMessage);
			}
		}
		private static MailMessage CreateMailMessage(
			string from,
			string recipient,
			string subject,
			string message,
			bool isBodyHtml,
			Encoding encoding,
			IEnumerable<Attachment> attachments)
		{
			var mailMessage = new MailMessage(from, recipient, subject, message);
			mailMessage.SubjectEncoding = encoding;
			mailMessage.BodyEncoding = encoding;
			mailMessage.IsBodyHtml = isBodyHtml;

			// A null attachments sequence is allowed and adds nothing.
			if (attachments != null)
				foreach (var attachment in attachments)
					mailMessage.Attachments.Add(attachment);

			return mailMessage;
		}
	}
}
