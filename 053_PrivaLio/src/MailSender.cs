/*
 * Sends a System.Net.Mail message with ISMTPSettings along the same two paths as MailHandler: CDO,
 * once per recipient, when SSL and implicit SSL are both set, and SmtpClient otherwise. It also
 * exposes a static COM entry point that returns an IDispatch pointer for a new instance.
 * SmartSendMailForNative builds a message from plain strings and sets the settings' sender before
 * sending.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace PrivaLio
{
	/// <summary>
	/// Summary description for MailSender.
	/// </summary>
	public class MailSender
	{
		private ISMTPSettings m_SMTPSettings;
		public ISMTPSettings SMTPSettings
		{
			get {return m_SMTPSettings;}
		}
		private System.Net.Mail.MailMessage m_Message;

		/// <summary>
		/// The default is 1000000 ms, ten times MailHandler's default; the CDO path turns it into
		/// 100 after dividing by 10000.
		/// </summary>
		private int private_CustomTimeout=1000000;

		#region constructors/desatructors
		
		public MailSender(ISMTPSettings SMTPSet, System.Net.Mail.MailMessage message)
		{
			m_SMTPSettings=SMTPSet;
			m_Message=message;
		}

		public MailSender(ISMTPSettings SMTPSet, System.Net.Mail.MailMessage message,int CustomTimeOut):this(SMTPSet,message)
		{
			private_CustomTimeout=CustomTimeOut;

		}

		public MailSender(ISMTPSettings SMTPSet)
		{
			m_SMTPSettings=SMTPSet;
		}

		public MailSender()
		{
			m_SMTPSettings= new SMTPSettings();
		}

		public MailSender(ISMTPSettings SMTPSet,int CustomTimeOut):this(SMTPSet)
		{
			private_CustomTimeout=CustomTimeOut;

		}
		//needed for COM to obtain a DLL handler
		public static int CreateInstance(string param)
		{
			// Returns the IDispatch pointer for a fresh instance with default settings, converted
			// by ToInt32, which throws OverflowException if the value does not fit in 32 bits.
			return System.Runtime.InteropServices.Marshal.GetIDispatchForObject(new MailSender()).ToInt32();
		}
		
		#endregion

		#region CDO methods
		private void CdoSmtpSend()
		{
			System.Web.Mail.MailMessage cdomessage = new System.Web.Mail.MailMessage ();

			//must have these fields to send through authentication
			// http://support.microsoft.com/default.aspx?scid=kb;EN-US;q206594

			cdomessage.Fields.Add(StringLookup.hg(284440142),m_SMTPSettings.SmtpServer);
			cdomessage.Fields.Add(StringLookup.hg(284440078),m_SMTPSettings.SmtpPort);
			// Unlike MailHandler.CdoSendMail, no field set to 2 is added after this one; the other
			// fields match.
			cdomessage.Fields.Add(StringLookup.hg(284440522),1);
			if	(m_SMTPSettings.SmtpAuth)
			{
				cdomessage.Fields.Add(StringLookup.hg(284440385),m_SMTPSettings.SmtpUserName);
				cdomessage.Fields.Add(StringLookup.hg(284440323),m_SMTPSettings.SmtpPass);
			}
			cdomessage.Fields.Add(StringLookup.hg(284444861),m_SMTPSettings.UseSSLImplicit);
			cdomessage.Fields.Add(StringLookup.hg(284444797),private_CustomTimeout/10000);
			try	
			{
				cdomessage.From=(new System.Net.Mail.MailAddress(m_SMTPSettings.SmtpUserFrom)).ToString();
				cdomessage.Subject = m_Message.Subject;

				cdomessage.BodyEncoding=Encoding.UTF8;

                cdomessage.Body = m_Message.Body;
				if	(m_Message.IsBodyHtml) 
					cdomessage.BodyFormat=System.Web.Mail.MailFormat.Html;
				else 
					cdomessage.BodyFormat=System.Web.Mail.MailFormat.Text;

				if	(m_Message.Attachments != null && m_Message.Attachments.Count > 0 )
					foreach (System.Net.Mail.Attachment attch in m_Message.Attachments)
					{
						System.Web.Mail.MailAttachment AttachFile=new System.Web.Mail.MailAttachment(((FileStream)attch.ContentStream).Name);
						cdomessage.Attachments.Add(AttachFile);
					}

				foreach ( System.Net.Mail.MailAddress tomailaddress in m_Message.To)
				{
					cdomessage.To =tomailaddress.Address;
					System.Web.Mail.SmtpMail.Send(cdomessage); 
				}
			}
			catch (System.Runtime.InteropServices.COMException ce)
			{
				// COM errors become InvalidOperationException with the inner message when present;
				// other exceptions propagate here without being logged.
				string sMessage=ce.InnerException==null?ce.Message:ce.InnerException.Message;
				Trace.TraceInformation(ce.ToString());
				throw new InvalidOperationException(sMessage);
			}
			
		}
		#endregion

		private void InternalSmtpSend()
		{
			System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
			smtp.Host=m_SMTPSettings.SmtpServer;
			smtp.Port=m_SMTPSettings.SmtpPort;
			
			if	(m_SMTPSettings.SmtpAuth)
			{
				if	(!string.IsNullOrEmpty(m_SMTPSettings.SmtpUserName) && !string.IsNullOrEmpty(m_SMTPSettings.SmtpPass) )
				{
                    VerifyMail.SplitUserName(m_SMTPSettings.SmtpUserName, out string user, out string domain);
                    // The domain from the split is always passed, whether or not one was found.
                    smtp.Credentials = new System.Net.NetworkCredential(user, m_SMTPSettings.SmtpPass, domain);
                }
			}

			
			
			smtp.EnableSsl=m_SMTPSettings.SmtpUseSSL;

			//in ms
			smtp.Timeout=private_CustomTimeout;
			
			m_Message.SubjectEncoding=Encoding.UTF8;
			m_Message.BodyEncoding=Encoding.UTF8;

			// The sender comes from the settings, which is why SmartSendMailForNative writes its
			// from argument there first.
			m_Message.From=new System.Net.Mail.MailAddress(m_SMTPSettings.SmtpUserFrom);

			try
			{
				smtp.Send(m_Message);
			}
			catch (Exception e)
			{
				Trace.TraceWarning(StringLookup.hg(284444698)+e.Message);
				throw;
			}
		}

		public void SmartSendMail()
		{
			if	(m_SMTPSettings.SmtpUseSSL && m_SMTPSettings.UseSSLImplicit)
				CdoSmtpSend();
			else
				InternalSmtpSend();
		}

		/// <summary>
		/// The MailMessage constructor parses from and to, and cc is added when non-empty. When cp
		/// is given, it is an encoding name handed to Encoding.GetEncoding, which throws for an
		/// unknown name.
		/// </summary>
		public void SmartSendMailForNative(string from, string to, string cc, string subj, string body,string cp)
		{
			System.Net.Mail.MailMessage m = new System.Net.Mail.MailMessage(from, to, subj, body);

			if	(!string.IsNullOrEmpty(cc))
				m.CC.Add(cc);
			if(!string.IsNullOrEmpty(cp))
				m.BodyEncoding = System.Text.Encoding.GetEncoding(cp);

			// Both send paths take From from the settings, so from is written there; the change
			// stays in the settings object for later sends.
			m_SMTPSettings.SmtpUserFrom=from;

			this.SmartSendMail(m);
		}

		public void SmartSendMail(System.Net.Mail.MailMessage message)
		{
			// Replaces the stored message, so later parameterless calls resend this one.
			m_Message=message;
			this.SmartSendMail();
		}
	}
}
