/*
 * Checks SMTP settings entered in a Windows Forms UI and sends a test message to each recipient,
 * reporting every outcome through message boxes. Each public MailVerify overload stores the
 * product name in the shared Caption, validates its inputs with a CheckMailParams overload, shows
 * a wait cursor and calls a matching Verify overload. The Verify overloads build one message, then
 * send it once per address that GetAsArrayList produces from the separator-delimited recipient
 * string, using either SmtpClient or System.Web.Mail. Send failures are caught inside Verify and
 * shown in a box, and the success box is then skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;

namespace PrivaLio
{
	public class VerifyMail
	{
		/// <summary>
		/// Every character of this string acts as a separator when recipient lists are split, and
		/// it is also the text that two MailVerify overloads put in place of commas.
		/// </summary>
		public static string SEPARATOR = ";";

		/// <summary>
		/// Title for validation error boxes. It starts empty and is overwritten by each MailVerify
		/// call before validation, so a CheckMailParams call made on its own shows whatever title
		/// the last MailVerify set.
		/// </summary>
		private static string Caption = string.Empty;

		/// <summary>
		/// Splits on the separator and drops empty pieces without trimming: "a@x;;b@y;" gives the
		/// two items "a@x" and "b@y", while "a@x; b@y" keeps the leading space in " b@y". A null
		/// str throws.
		/// </summary>
		public static ArrayList GetAsArrayList(string str)
		{
			return new ArrayList(str.Split(VerifyMail.SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
		}

		/// <summary>
		/// Same split as GetAsArrayList, returned as a typed list.
		/// </summary>
		public static List<string> GetAsGenericList(string str)
		{
			return new List<string>(str.Split(SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
		}

		/// <summary>
		/// Checks the fields in a fixed order and shows a box only for the first one that fails,
		/// then returns false. A result of true means every field passed, and the port must parse
		/// as an int between 1 and 65535.
		/// </summary>
		public static bool CheckMailParams(string To, string SmtpServer, string SmtpPort, string From)
		{
			if (string.IsNullOrEmpty(To))
			{
                Verify_MessageBox(LocalizedResources.ResourceText067());
                return false;
			}
			else if (string.IsNullOrEmpty(SmtpServer))
			{
                Verify_MessageBox(LocalizedResources.ResourceText069());
                return false;
			}
			else
			{
				int smtpPort;
				// Non-numeric or empty text, such as "abc", fails here before the range check is
				// reached.
				if (!int.TryParse(SmtpPort, out smtpPort))
				{
					Verify_MessageBox(LocalizedResources.ResourceText119());
					return false;
				}
				else
				{
					
					// Worked values: "587" passes, while "0" and "70000" are rejected.
					if (smtpPort < 1 || smtpPort > 65535)
					{
                        Verify_MessageBox(LocalizedResources.ResourceText120());
						return false;
					}
					else
					{
						
						if (string.IsNullOrEmpty(From))
						{
                            Verify_MessageBox(LocalizedResources.ResourceText066());
							return false;
						}
						else
						{
							return true;
						}
					}
				}
			}
		}

        /// <summary>
        /// Shows a blocking error box titled with the shared Caption; the returned result is not
        /// used.
        /// </summary>
        private static void Verify_MessageBox(string Message_Notification)
        {
            DialogResult answer = MessageBox.Show(Message_Notification, Caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

		/// <summary>
		/// Extends the four-field check with the SMTP user and then the password, in that order, so
		/// an empty user is reported even when the password is also empty.
		/// </summary>
		public static bool CheckMailParams(string To, string SmtpServer, string SmtpPort, string From, string SmtpUser, string SmtpPassword)
		{
			if (string.IsNullOrEmpty(To))
			{
                Verify_MessageBox(LocalizedResources.ResourceText067());
                return false;
			}
			else if (string.IsNullOrEmpty(SmtpServer))
			{
                Verify_MessageBox(LocalizedResources.ResourceText069());
                return false;
			}
			else
			{
				int smtpPort;
				if (!int.TryParse(SmtpPort, out smtpPort))
				{
					Verify_MessageBox(LocalizedResources.ResourceText119());
					return false;
				}
				else
				{
					
					if (smtpPort < 1 || smtpPort > 65535)
					{
						Verify_MessageBox(LocalizedResources.ResourceText120());
						return false;
					}
					else
					{
						
						if (string.IsNullOrEmpty(From))
						{
							Verify_MessageBox(LocalizedResources.ResourceText066());
							return false;
						}
						else
						{
							
							if (string.IsNullOrEmpty(SmtpUser))
							{
								Verify_MessageBox(LocalizedResources.ResourceText070());
								return false;
							}
							else
							{
								
								if (string.IsNullOrEmpty(SmtpPassword))
								{
								    Verify_MessageBox(LocalizedResources.ResourceText068());
									return false;
								}
								else
								{
									return true;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sends without credentials, SSL or an explicit timeout. One MailMessage is reused: its To
		/// list is cleared before each send, so every recipient gets a separate message. The first
		/// exception ends the loop, so recipients before it have already been sent and later ones
		/// are skipped. The success box appears only if every send returned.
		/// </summary>
		public static void Verify(string To, string SmtpServer, string SmtpPort, string From, string ProductName)
		{
			bool Success = true;
			string successEmails = string.Empty;

			try
			{
				MailMessage Message = new MailMessage();
				// The subject here uses a literal suffix, while the other overloads take it from
				// StringResources.
				Message.Subject = ProductName + " test";
				Message.IsBodyHtml = false;
				Message.Body = LocalizedResources.ResourceText206();
				Message.SubjectEncoding = Encoding.UTF8;
				Message.BodyEncoding = Encoding.UTF8;
				Message.From = new MailAddress(From);

				SmtpClient Client = new SmtpClient();
				Client.Host = SmtpServer;
				Client.Port = int.Parse(SmtpPort);

				// Entries are not trimmed or checked here, so an entry that
				// MailAddressCollection.Add rejects ends up in the general catch.
				IEnumerator Enumerator = GetAsArrayList(To).GetEnumerator();
				while (Enumerator.MoveNext())
				{
					string email = (string)(Enumerator.Current);
					
					Message.To.Clear();
					Message.To.Add(email);

					Client.Send(Message);

					// Builds the semicolon-terminated list shown in the success box, for example
					// "a@x;b@y;" after two sends.
					successEmails += email + ";";
				}
			}

			catch (SmtpFailedRecipientException ex)
			{
				// SmtpFailedRecipientException derives from SmtpException, so this handler must
				// stay above the SmtpException one to be reached. Its box names the rejected
				// address and appends the inner message when there is one.
				Success = false;
				string failureMessage = ex.Message;
				if (ex.InnerException != null)
					failureMessage += ". " + ex.InnerException.Message;


				MessageBox.Show(StringResources.GetResourceText3() + ex.FailedRecipient + ";\r\n" + failureMessage + ".",
					   ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (SmtpException e)
			{
				// Other SMTP errors show only a fixed resource text; the exception detail is not
				// displayed.
				Success = false;
				MessageBox.Show(StringResources.GetResourceText4(), ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (Exception ex)
			{
				// Catches anything else, including address format errors from MailAddress and
				// int.Parse failures, and shows the message plus one level of inner message.
				Success = false;
				string errorMessage = ex.Message;
				if (ex.InnerException != null)
					errorMessage += ". " + ex.InnerException.Message;

				MessageBox.Show(StringResources.GetResourceText2() + errorMessage + ".",
					ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}

			// Success stays true only when no catch block ran.
			if (Success)
			{
				MessageBox.Show(StringResources.GetResourceText6() + 
					successEmails + 
					StringResources.GetResourceText1(),
					ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

		}

		/// <summary>
		/// Authenticated SmtpClient path. The user name and password are set as given, with no
		/// domain split, SSL follows the flag, and the timeout is 100000 milliseconds, that is 100
		/// seconds.
		/// </summary>
		public static void Verify(string To, string SmtpServer, string SmtpPort, string From, string ProductName, string SmtpUser, string SmtpPassword, bool SSL)
		{
			bool Success = true;
			string successEmails = string.Empty;

			try
			{
				MailMessage Message = new MailMessage();
				Message.Subject = ProductName + " " + StringResources.GetResourceText5();
				Message.IsBodyHtml = false;
				Message.Body = LocalizedResources.ResourceText206();
				Message.SubjectEncoding = Encoding.UTF8;
				Message.BodyEncoding = Encoding.UTF8;
				Message.From = new MailAddress(From);

				SmtpClient Client = new SmtpClient();
				Client.Host = SmtpServer;

				NetworkCredential Credentials = new NetworkCredential();

				Credentials.UserName = SmtpUser;
				Credentials.Password = SmtpPassword;
				Client.Credentials = Credentials;

				Client.EnableSsl = SSL;
				Client.Timeout = 100000;
				Client.Port = int.Parse(SmtpPort);

				IEnumerator Enumerator = GetAsArrayList(To).GetEnumerator();
				while (Enumerator.MoveNext())
				{
					// Entries are trimmed and blank ones skipped, so "a@x; ;b@y" sends twice and
					// lists "a@x;b@y;".
					string email = ((string)(Enumerator.Current)).Trim();
					if (string.IsNullOrEmpty(email))
						continue;

					Message.To.Clear();
					Message.To.Add(email);

					Client.Send(Message);

					successEmails += email + ";";
				}
			}

			catch (SmtpFailedRecipientException ex)
			{
				Success = false;
				string failureMessage = ex.Message;
				if (ex.InnerException != null)
					failureMessage += ". " + ex.InnerException.Message;

				MessageBox.Show(StringResources.GetResourceText3() + ex.FailedRecipient + ";\r\n" + failureMessage + ".",
					   ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (SmtpException e)
			{
				Success = false;
				MessageBox.Show(StringResources.GetResourceText4(), ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (Exception ex)
			{
				Success = false;
				string errorMessage = ex.Message;
				if (ex.InnerException != null)
					errorMessage += ". " + ex.InnerException.Message;

				MessageBox.Show(StringResources.GetResourceText2() + errorMessage + ".",
					ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}

			if (Success)
			{
				MessageBox.Show(StringResources.GetResourceText6() + 
					successEmails + 
					StringResources.GetResourceText1(),
					ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Sends through System.Web.Mail, configured with CDO field entries that are set once on
		/// the message before the loop. SSL use is requested by a field set to true, and the SSL
		/// and Impliced parameters are not read.
		/// </summary>
		public static void Verify(string To, string SmtpServer, string SmtpPort, string From, string ProductName, string SmtpUser, string SmtpPassword, bool SSL, bool Impliced)
		{
			bool Success = true;
			string successEmails = string.Empty;

			try
			{
				System.Web.Mail.MailMessage Message = new System.Web.Mail.MailMessage();

				Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", SmtpServer);
				Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", int.Parse(SmtpPort));
				Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", true);
				Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", 2);
				Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", 1);
				Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", SmtpUser);
				Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", SmtpPassword);

				IEnumerator Enumerator = GetAsArrayList(To).GetEnumerator();
				while (Enumerator.MoveNext())
				{
					string email = (string)(Enumerator.Current);
					string emailTrimed = email.Trim();
					// A whitespace-only entry is listed as successful without being sent, so " "
					// between separators shows up in the success text.
					if (string.IsNullOrEmpty(emailTrimed))
					{
						successEmails += email + ";";
						continue;
					}

					// To, From, subject and body are reassigned on every pass; only To differs
					// between passes.
					Message.To = emailTrimed;
					Message.From = From;
					Message.Subject = ProductName + " " + StringResources.GetResourceText5();
					Message.Body = LocalizedResources.ResourceText206();
					System.Web.Mail.SmtpMail.Send(Message);

					// The untrimmed entry is recorded, so " b@y" keeps its leading space in the
					// success text.
					successEmails += email + ";";
				}
			}

			catch (SmtpFailedRecipientException ex)
			{
				Success = false;
				string failureMessage = ex.Message;
				if (ex.InnerException != null)
					failureMessage += ". " + ex.InnerException.Message;

				MessageBox.Show(StringResources.GetResourceText3() + ex.FailedRecipient + ";\r\n" + failureMessage + ".",
					   ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (SmtpException e)
			{
				Success = false;
				MessageBox.Show(StringResources.GetResourceText4(), ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (Exception ex)
			{
				Success = false;
				string errorMessage = ex.Message;
				if (ex.InnerException != null)
					errorMessage += ". " + ex.InnerException.Message;

				MessageBox.Show(StringResources.GetResourceText2() + errorMessage + ".",
					ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}

			if (Success)
			{
				MessageBox.Show(StringResources.GetResourceText6() + successEmails + StringResources.GetResourceText1(),
					ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Unauthenticated SmtpClient path with the SSL flag and a 100-second timeout. Entries are
		/// sent as split, without trimming.
		/// </summary>
		public static void Verify(string To, string SmtpServer, string SmtpPort, string From, string ProductName, bool SSL)
		{
			bool Success = true;
			string successEmails = string.Empty;

			try
			{
				MailMessage Message = new MailMessage();
				Message.Subject = ProductName + " " + StringResources.GetResourceText5();
				Message.IsBodyHtml = false;
				Message.Body = LocalizedResources.ResourceText206();
				Message.SubjectEncoding = Encoding.UTF8;
				Message.BodyEncoding = Encoding.UTF8;
				Message.From = new MailAddress(From);

				SmtpClient Client = new SmtpClient();
				Client.Host = SmtpServer;

				Client.EnableSsl = SSL;
				Client.Timeout = 100000;
				Client.Port = int.Parse(SmtpPort);

				IEnumerator Enumerator = GetAsArrayList(To).GetEnumerator();
				while (Enumerator.MoveNext())
				{
					string email = ((string)(Enumerator.Current));
					
					Message.To.Clear();
					Message.To.Add(email);

					Client.Send(Message);

					successEmails += email + ";";
				}
			}

			catch (SmtpFailedRecipientException ex)
			{
				Success = false;
				string failureMessage = ex.Message;
				if (ex.InnerException != null)
					failureMessage += ". " + ex.InnerException.Message;

				MessageBox.Show(StringResources.GetResourceText3() + ex.FailedRecipient + ";\r\n" + failureMessage + ".",
					   ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (SmtpException e)
			{
				Success = false;
				MessageBox.Show(StringResources.GetResourceText4(), ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (Exception ex)
			{
				Success = false;
				string errorMessage = ex.Message;
				if (ex.InnerException != null)
					errorMessage += ". " + ex.InnerException.Message;

				MessageBox.Show(StringResources.GetResourceText2() + errorMessage + ".",
					ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}

			if (Success)
			{
				MessageBox.Show(StringResources.GetResourceText6() + successEmails + StringResources.GetResourceText1(),
					ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Unauthenticated System.Web.Mail path. The CDO fields name only the server, the port and
		/// SSL, with SSL requested as true whatever the SSL argument is.
		/// </summary>
		public static void Verify(string To, string SmtpServer, string SmtpPort, string From, string ProductName, bool SSL, bool Impliced)
		{
			bool Success = true;
			string successEmails = string.Empty;

			try
			{
				System.Web.Mail.MailMessage Message = new System.Web.Mail.MailMessage();

				Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", SmtpServer);
				Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", int.Parse(SmtpPort));
				Message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", true);
				// This whole-list assignment is replaced inside the loop before the first send.
				Message.To = To;
				Message.From = From;
				Message.Subject = ProductName + " " + StringResources.GetResourceText5();
				Message.Body = LocalizedResources.ResourceText206();

				IEnumerator Enumerator = GetAsArrayList(To).GetEnumerator();
				while (Enumerator.MoveNext())
				{
					string email = (string)(Enumerator.Current);
					// MailAddress parses the entry and keeps only the bare address, so "Name
					// <a@x>" is sent to "a@x" while the success text keeps the original entry. An
					// unparsable entry throws into the general catch and stops the loop.
					string pureEmail = new MailAddress(email).Address;
					Message.To = pureEmail;
					
					System.Web.Mail.SmtpMail.Send(Message);

					successEmails += email + ";";
				}
			}

			catch (SmtpFailedRecipientException ex)
			{
				Success = false;
				string failureMessage = ex.Message;
				if (ex.InnerException != null)
					failureMessage += ". " + ex.InnerException.Message;

				MessageBox.Show(StringResources.GetResourceText3() + ex.FailedRecipient + ";\r\n" + failureMessage + ".",
					   ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (SmtpException e)
			{
				Success = false;
				MessageBox.Show(StringResources.GetResourceText4(), ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (Exception ex)
			{
				Success = false;
				string errorMessage = ex.Message;
				if (ex.InnerException != null)
					errorMessage += ". " + ex.InnerException.Message;

				MessageBox.Show(StringResources.GetResourceText2() + errorMessage + ".",
					ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}

			if (Success)
			{
				MessageBox.Show(StringResources.GetResourceText6() + successEmails + StringResources.GetResourceText1(),
					ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Authenticated SmtpClient path without SSL or timeout settings; the user may carry a
		/// domain prefix.
		/// </summary>
		public static void Verify(string To, string SmtpServer, string SmtpPort, string From, string ProductName, string SmtpUser, string SmtpPassword)
		{
			bool Success = true;
			string successEmails = string.Empty;

			try
			{
				MailMessage Message = new MailMessage();
				Message.Subject = ProductName + " " + StringResources.GetResourceText5();
				Message.IsBodyHtml = false;
				Message.Body = LocalizedResources.ResourceText206();
				Message.SubjectEncoding = Encoding.UTF8;
				Message.BodyEncoding = Encoding.UTF8;
				Message.From = new MailAddress(From);

				SmtpClient Client = new SmtpClient();
				Client.Host = SmtpServer;

				NetworkCredential Credentials = new NetworkCredential();

				String[] split = SmtpUser.Split('\\');
				if (split.Length == 2)
				{
					Credentials.Domain = split[0];
					Credentials.UserName = split[1];
				}
				else
				{
					Credentials.UserName = split[0];
				}
				Credentials.Password = SmtpPassword;

				Client.Credentials = Credentials;
				Client.Port = int.Parse(SmtpPort);

				IEnumerator Enumerator = GetAsArrayList(To).GetEnumerator();
				while (Enumerator.MoveNext())
				{
					string email = ((string)(Enumerator.Current));
					Message.To.Clear();
					Message.To.Add(email);

					Client.Send(Message);

					successEmails += email + ";";
				}
			}

			catch (SmtpFailedRecipientException ex)
			{
				Success = false;
				string failureMessage = ex.Message;
				if (ex.InnerException != null)
					failureMessage += ". " + ex.InnerException.Message;

				MessageBox.Show(StringResources.GetResourceText3() + ex.FailedRecipient + ";\r\n" + failureMessage + ".",
					   ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (SmtpException e)
			{
				Success = false;
				MessageBox.Show(StringResources.GetResourceText4(), ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (Exception ex)
			{
				Success = false;
				string errorMessage = ex.Message;
				if (ex.InnerException != null)
					errorMessage += ". " + ex.InnerException.Message;

				MessageBox.Show(StringResources.GetResourceText2() + errorMessage + ".",
					ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}

			if (Success)
			{
				MessageBox.Show(StringResources.GetResourceText6() + successEmails + StringResources.GetResourceText1(),
					ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Commas are turned into the separator before validation, so "a@x,b@y" is checked and sent
		/// as "a@x;b@y".
		/// </summary>
		public static void MailVerify(string To, string SmtpServer, string SmtpPort, string From, string ProductName)
		{
			To = To.Replace(",", SEPARATOR);

			// Caption must be set before CheckMailParams so that its error boxes carry the product
			// name.
			Caption = ProductName;
			if (!CheckMailParams(To, SmtpServer, SmtpPort, From))
				return;

			// Verify catches its own exceptions, so control normally reaches the cursor restore
			// below without a finally block.
			Cursor CursorToRestore = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			Verify(To, SmtpServer, SmtpPort, From, ProductName);

			Cursor.Current = CursorToRestore;
		}

		/// <summary>
		/// Sends the test message with the SMTP account when authentication is on, else without one.
		/// </summary>
		public static void SmartMailVerify(string To, string SmtpServer, string SmtpPort, string From, string ProductName, string SmtpUser, string SmtpPassword, bool UseAuth, bool SSL, bool Impliced)
		{
			// The authenticated branch goes to an overload that validates the user and password
			// but does not convert commas; the other branch converts commas first. Both branches
			// end in System.Web.Mail sends, because passing Impliced selects those Verify
			// overloads.
			if (UseAuth)
				MailVerify(To, SmtpServer, SmtpPort, From, ProductName, SmtpUser, SmtpPassword, SSL, Impliced);
			else
				MailVerify(To, SmtpServer, SmtpPort, From, ProductName, SSL, Impliced);
		}

		/// <summary>
		/// Validation without credentials, followed by the System.Web.Mail send that takes the bare
		/// address from each entry.
		/// </summary>
		public static void MailVerify(string To, string SmtpServer, string SmtpPort, string From, string ProductName, bool SSL, bool Impliced)
		{
			To = To.Replace(",", SEPARATOR);

			Caption = ProductName;
			if (!CheckMailParams(To, SmtpServer, SmtpPort, From))
				return;

			Cursor CursorToRestore = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			Verify(To, SmtpServer, SmtpPort, From, ProductName, SSL, Impliced);

			Cursor.Current = CursorToRestore;
		}

		/// <summary>
		/// Splits "domain\name" into its parts and leaves both outputs empty for null or empty
		/// input. With no backslash the whole string becomes the name; with more than one, only the
		/// text before the first backslash is kept, as the name.
		/// </summary>
		public static void SplitUserName(string namedomain, out string name, out string domain)
		{
			name = string.Empty;
			domain = string.Empty;

			if (!string.IsNullOrEmpty(namedomain))
			{
				string[] split = namedomain.Split('\\');
				if (split.Length == 2)
				{
					domain = split[0];
					name = split[1];
				}
				else
					name = split[0];
			}
		}

		/// <summary>
		/// Unlike the comma-converting overloads, To is passed through unchanged, so a comma stays
		/// inside a single entry.
		/// </summary>
		public static void MailVerify(string To, string SmtpServer, string SmtpPort, string From, string ProductName, string SmtpUser, string SmtpPassword)
		{
			Caption = ProductName;
			if (!CheckMailParams(To, SmtpServer, SmtpPort, From, SmtpUser, SmtpPassword))
				return;

			Cursor CursorToRestore = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			Verify(To, SmtpServer, SmtpPort, From, ProductName, SmtpUser, SmtpPassword);

			Cursor.Current = CursorToRestore;
		}
		/// <summary>
		/// Validates all six fields, then sends through SmtpClient with credentials and the SSL
		/// flag.
		/// </summary>
		public static void MailVerify(string To, string SmtpServer, string SmtpPort, string From, string ProductName, string SmtpUser, string SmtpPassword, bool SSL)
		{
			Caption = ProductName;
			if (!CheckMailParams(To, SmtpServer, SmtpPort, From, SmtpUser, SmtpPassword))
				return;

			Cursor CursorToRestore = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			Verify(To, SmtpServer, SmtpPort, From, ProductName, SmtpUser, SmtpPassword, SSL);

			Cursor.Current = CursorToRestore;
		}
		/// <summary>
		/// Validates all six fields, then sends through System.Web.Mail with CDO authentication
		/// fields.
		/// </summary>
		public static void MailVerify(string To, string SmtpServer, string SmtpPort, string From, string ProductName, string SmtpUser, string SmtpPassword, bool SSL, bool Impliced)
		{
			Caption = ProductName;
			if (!CheckMailParams(To, SmtpServer, SmtpPort, From, SmtpUser, SmtpPassword))
				return;

			Cursor CursorToRestore = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			Verify(To, SmtpServer, SmtpPort, From, ProductName, SmtpUser, SmtpPassword, SSL, Impliced);

			Cursor.Current = CursorToRestore;
		}

		/// <summary>
		/// To is not converted here, and the send goes through SmtpClient without credentials,
		/// using the SSL flag.
		/// </summary>
		public static void MailVerify(string To, string SmtpServer, string SmtpPort, string From, string ProductName, bool SSL)
		{
			Caption = ProductName;
			if (!CheckMailParams(To, SmtpServer, SmtpPort, From))
				return;

			Cursor CursorToRestore = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			Verify(To, SmtpServer, SmtpPort, From, ProductName, SSL);

			Cursor.Current = CursorToRestore;
		}
	}
}
