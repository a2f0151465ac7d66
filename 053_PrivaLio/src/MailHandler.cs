/*
 * Sends a System.Net.Mail message using ISMTPSettings along one of two paths. When both SSL and
 * implicit SSL are set, SmartSendMail copies the message into a System.Web.Mail (CDO) message and
 * sends it once per To address; otherwise it sends through SmtpClient. The static helpers split
 * separator-delimited address lists and validate mail settings, showing an error box and returning
 * false on the first failed check. They also send a test message and report its outcome in message
 * boxes. MailVerify ties these together and stores the product name as the title used by later
 * error boxes.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PrivaLio
{
	/// <summary>
	/// Summary description for MailHandler.
	/// </summary>
	public class MailHandler
	{
		/// <summary>
		/// Each character of this string acts as a separator for GetAsArrayList and
		/// GetAsGenericList; the string is not matched as a whole.
		/// </summary>
		public static string SEPARATOR=StringLookup.hg(284473545);
		/// <summary>
		/// Static, so the title set by the last MailVerify call is shared by every later error box;
		/// it stays empty until then.
		/// </summary>
		static private string private_FormTitle=string.Empty;
		private ISMTPSettings m_SMTPSettings;
		public ISMTPSettings SMTPSettings
		{
			get {return m_SMTPSettings;}
		}
		private System.Net.Mail.MailMessage m_Message;
		private static void errMessage_show(string sData)
		{
			System.Windows.Forms.MessageBox.Show(sData,private_FormTitle,System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Hand);
		}

		#region constructors & destructors

		/// <summary>
		/// Milliseconds for SmtpClient. The CDO path divides it by 10000, so the default 100000
		/// becomes 10, and any value below 10000 becomes 0.
		/// </summary>
		private int private_CustomTimeout=100000;
		public MailHandler(ISMTPSettings SMTPSet, System.Net.Mail.MailMessage message)
		{
			m_SMTPSettings=SMTPSet;
			m_Message=message;
		}

		public MailHandler(ISMTPSettings SMTPSet, System.Net.Mail.MailMessage message,int CustomTimeOut):this(SMTPSet,message)
		{
			private_CustomTimeout=CustomTimeOut;
		}

		/// <summary>
		/// This and the following constructors leave the message null, so the parameterless
		/// SmartSendMail needs a message first; pass one to SmartSendMail(message).
		/// </summary>
		public MailHandler(ISMTPSettings SMTPSet)
		{
			m_SMTPSettings=SMTPSet;
		}

		public MailHandler()
		{
			m_SMTPSettings= new SMTPSettings();
		}

		public MailHandler(ISMTPSettings SMTPSet,int CustomTimeOut):this(SMTPSet)
		{
			private_CustomTimeout=CustomTimeOut;
		}

		#endregion

		#region CDO methods
		/// <summary>
		/// Builds a CDO message from m_Message. Configuration fields carry the server, port,
		/// optional user and password, implicit SSL flag and timeout; then the sender, subject,
		/// UTF-8 body, body format and attachments are copied.
		/// </summary>
		private void CdoSendMail()
		{
			System.Web.Mail.MailMessage cdomessage = new System.Web.Mail.MailMessage ();

			//must have these fields to send through authentication
			// http://support.microsoft.com/default.aspx?scid=kb;EN-US;q206594

			cdomessage.Fields.Add(StringLookup.hg(284440142),m_SMTPSettings.SmtpServer);
			cdomessage.Fields.Add(StringLookup.hg(284440078),m_SMTPSettings.SmtpPort);
			cdomessage.Fields.Add(StringLookup.hg(284440522),1);
			cdomessage.Fields.Add(StringLookup.hg(284440448),2);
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
						// Attachments are re-added by file name, so each content stream must be a
						// FileStream; any other stream type fails the cast and reaches the general
						// handler below.
						System.Web.Mail.MailAttachment AttachFile=new System.Web.Mail.MailAttachment(((FileStream)attch.ContentStream).Name);
						cdomessage.Attachments.Add(AttachFile);
					}

				foreach ( System.Net.Mail.MailAddress tomailaddress in m_Message.To)
				{
					// Every recipient gets a separate send of the same message object, with To
					// replaced each time. A failure part-way leaves the earlier recipients already
					// sent.
					cdomessage.To =tomailaddress.Address;

					System.Web.Mail.SmtpMail.Send(cdomessage); 
				}
			}
			catch (System.Runtime.InteropServices.COMException ce)
			{
				// COM errors are rethrown as InvalidOperationException, carrying the inner
				// exception's message when there is one.
				string sMessage=ce.InnerException==null?ce.Message:ce.InnerException.Message;
				Trace.TraceInformation(ce.Message + ce.InnerException);
				throw new InvalidOperationException(sMessage);
			}
			catch (Exception e)
			{
				// Any other exception is logged and rethrown unchanged.
				Trace.TraceWarning(StringLookup.hg(284444726)+e.Message);
				throw;
			}
		}
		#endregion

		private void InternalSmtpSend()
		{ 
			System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
			smtp.Host=m_SMTPSettings.SmtpServer;
			smtp.Port=m_SMTPSettings.SmtpPort;
			
            if (m_SMTPSettings.SmtpAuth)
			{
				// Credentials are set only when authentication is on and both the name and the
				// password are non-empty; otherwise none are assigned.
				if	(!string.IsNullOrEmpty(m_SMTPSettings.SmtpUserName) && !string.IsNullOrEmpty(m_SMTPSettings.SmtpPass) )
				{
                    VerifyMail.SplitUserName(m_SMTPSettings.SmtpUserName, out string user, out string domain);
                    // The user name is split by VerifyMail.SplitUserName, and a domain is passed
                    // only when the split returns one.
                    if (string.IsNullOrEmpty(domain))
                        smtp.Credentials = new System.Net.NetworkCredential(user, m_SMTPSettings.SmtpPass);
                    else
                        smtp.Credentials = new System.Net.NetworkCredential(user, m_SMTPSettings.SmtpPass, domain);
                }
			}
			
			smtp.EnableSsl=m_SMTPSettings.SmtpUseSSL;

			//in ms
			smtp.Timeout=private_CustomTimeout;
			
			m_Message.SubjectEncoding=Encoding.UTF8;
			m_Message.BodyEncoding=Encoding.UTF8;

			// The sender always comes from the settings and replaces any From already on the
			// message.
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

		/// <summary>
		/// The CDO path needs both flags; SSL alone goes through SmtpClient with EnableSsl set.
		/// </summary>
		public void SmartSendMail()
		{
			if	(m_SMTPSettings.SmtpUseSSL && m_SMTPSettings.UseSSLImplicit)
				CdoSendMail();
			else
				InternalSmtpSend();
		}

		public void SmartSendMail(System.Net.Mail.MailMessage message)
		{
			m_Message=message;
			SmartSendMail();
		}

		public static ArrayList GetAsArrayList(string str)
		{
			// Empty pieces are dropped, so adjacent or trailing separators add no entry; "a;;b"
			// style input yields two items if ';' is among the separators.
			string[] astr = str.Split(SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			return new ArrayList(astr);
		}
		public static List<string> GetAsGenericList(string str)
		{
			string[] astr = str.Split(SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			return new List<string>(astr);
		}
		
		/// <summary>
		/// Checks run in order: recipient, server, a port that parses as an int within 1 to 65535,
		/// then sender. Only the first failure is shown to the user.
		/// </summary>
		public static bool CheckMailParams(string To,string SmtpServer, string SmtpPort, string From)
		{
			if	(string.IsNullOrEmpty(To))
			{
				errMessage_show(LocalizedResources.ResourceText067());
				return false;
			}

			if	(string.IsNullOrEmpty(SmtpServer))
			{
 				errMessage_show(LocalizedResources.ResourceText069());
				return false;
			}

			int nPortNumber;
			if	(!int.TryParse(SmtpPort,out nPortNumber))
			{
 				errMessage_show(LocalizedResources.ResourceText119());
				return false;
			}

			if	(nPortNumber<1  || nPortNumber>65535)
			{
 				errMessage_show(LocalizedResources.ResourceText120());
				return false;
			}


			if	(string.IsNullOrEmpty(From))
			{
 				errMessage_show(LocalizedResources.ResourceText066());
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs the same checks as the shorter overload, then also requires a user name and a
		/// password when bAuth is true.
		/// </summary>
		public static bool CheckMailParams(string To,string SmtpServer, string SmtpPort, string From, bool bAuth, string SmtpUser, string SmtpPassword)
		{
			if	(string.IsNullOrEmpty(To))
			{
				errMessage_show(LocalizedResources.ResourceText067());
				return false;
			}

			if	(string.IsNullOrEmpty(SmtpServer))
			{
				errMessage_show(LocalizedResources.ResourceText069());
				return false;
			}

			int nPortNumber;
			if	(!int.TryParse(SmtpPort,out nPortNumber))
			{
				errMessage_show(LocalizedResources.ResourceText119());
				return false;
			}

			if	(nPortNumber<1  || nPortNumber>65535)
			{
				errMessage_show(LocalizedResources.ResourceText120());
				return false;
			}

			if	(string.IsNullOrEmpty(From))
			{
				errMessage_show(LocalizedResources.ResourceText066());
				return false;
			}

			if	(bAuth && string.IsNullOrEmpty(SmtpUser))
			{
				errMessage_show(LocalizedResources.ResourceText070());
				return false;
			}

			//if an administrator do not want to use password he/she has to indicate this
			if	(bAuth && string.IsNullOrEmpty(SmtpPassword))
			{
				errMessage_show(LocalizedResources.ResourceText068());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sends a fixed test message to every address in To and reports the outcome in a message
		/// box. Recipient failures, other SMTP errors and any other exception each get their own
		/// text, and success lists the addresses.
		/// </summary>
		public static void Verify(string To,string SmtpServer, string SmtpPort, 
			string From, string ProductName, string SmtpUser, string SmtpPassword, bool SSL,bool Impliced)
		{
			bool bRet = true;
			
			string sDestinationAddresses = string.Empty;

			try
			{
				SMTPSettings oSMTPSettings = new SMTPSettings();
				// Authentication follows from both credentials being non-empty rather than from a
				// separate flag; MailVerify blanks them when auth is off.
				oSMTPSettings.SmtpAuth = !string.IsNullOrEmpty (SmtpUser) && !string.IsNullOrEmpty (SmtpPassword);
				oSMTPSettings.SmtpPass = SmtpPassword;
				// int.Parse throws on a bad port, and the catch-all below turns that into an error
				// box.
				oSMTPSettings.SmtpPort = int.Parse (SmtpPort);
				oSMTPSettings.SmtpServer = SmtpServer;
				oSMTPSettings.SmtpUserFrom = From;
				oSMTPSettings.SmtpUserName = SmtpUser;
				oSMTPSettings.SmtpUseSSL = SSL;
				oSMTPSettings.UseSSLImplicit=Impliced;

				using (System.Net.Mail.MailMessage oMessage = new System.Net.Mail.MailMessage ())
				{
					MailHandler oMHandler = new MailHandler (oSMTPSettings);
					oMessage.SubjectEncoding=Encoding.UTF8;
					oMessage.BodyEncoding=Encoding.UTF8;
					
					oMessage.Subject = ProductName + StringLookup.hg(284465191) + StringResources.GetResourceText5();
					oMessage.Body = LocalizedResources.ResourceText206();
					oMessage.IsBodyHtml=false;

					oMessage.From=new System.Net.Mail.MailAddress (oSMTPSettings.SmtpUserFrom);

					foreach	(string sAdd in GetAsArrayList(To))
					{
						oMessage.To.Add (sAdd);
						// Each address is followed by a fixed suffix, building the list shown in
						// the success message.
						sDestinationAddresses += sAdd + StringLookup.hg(284465182);
					}

					oMHandler.SmartSendMail (oMessage);
				}
			
			}
			catch	(System.Net.Mail.SmtpFailedRecipientException se)
			{
				// Each handler clears bRet so that the success box at the end is skipped.
				bRet=false;
				string sOriginalMessage = se.Message;
				if (se.InnerException != null)
					sOriginalMessage += StringLookup.hg(284460232) + se.InnerException.Message;

				MessageBox.Show(StringResources.GetResourceText3() + se.FailedRecipient + StringLookup.hg(284465191) + sOriginalMessage + StringLookup.hg(284463886),
					ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
			catch (System.Net.Mail.SmtpException)
			{
				bRet=false;
				MessageBox.Show( StringResources.GetResourceText4(), ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
			catch (Exception e)
			{
				bRet=false;
				string sOriginalMessage = e.Message;
				if (e.InnerException != null)
					sOriginalMessage += StringLookup.hg(284460232) + e.InnerException.Message;
				MessageBox.Show(StringResources.GetResourceText2() + sOriginalMessage + StringLookup.hg(284463886), ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}

			if	(bRet)
				System.Windows.Forms.MessageBox.Show(StringResources.GetResourceText6()+sDestinationAddresses+StringResources.GetResourceText1(),ProductName,MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Asterisk);
		}

		public static void MailVerify(string To,string SmtpServer, string SmtpPort, 
			string From, string ProductName,
			bool bAuth, string SmtpUser, string SmtpPassword, bool SSL,bool Impliced)
		{
			// The title is stored before validation, so CheckMailParams error boxes already carry
			// the product name.
			private_FormTitle=ProductName;

			if	(!CheckMailParams(To,SmtpServer,SmtpPort,From,bAuth,SmtpUser,SmtpPassword))
				return;

			System.Windows.Forms.Cursor oCurrCursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			// When auth is off, the user and password are passed as empty, so Verify disables
			// authentication for the test.
			Verify(To, SmtpServer, SmtpPort, From, ProductName, bAuth?SmtpUser:string.Empty, bAuth?SmtpPassword:string.Empty, SSL, Impliced);
			// The cursor is restored once Verify returns; Verify catches its own exceptions and
			// shows them in message boxes.
			System.Windows.Forms.Cursor.Current = oCurrCursor;
		}
	}
}
