/*
 * Sends one prepared HTML report to each address in a separated list, one SMTP message per
 * address, using the task's SMTP settings. The report text is fixed when the sender is built, and
 * the addresses come with each call. A failed address is traced and logged to the health provider
 * as a warning. It is also recorded once in the static SendMailErrors list, whose entries are
 * checked through SendMailErrorsMap; both statics are shared by every instance and nothing here
 * clears them.
 */
namespace EventManager { using ELMLib; using PrivaLio; using System; using System.Collections.Generic; using System.Linq; using System.Net; using System.Text; using System.Text.RegularExpressions; using ELMLib;  public class EmailSender
 {
	    #region Protected Members
	    readonly string mBody;
	    readonly TaskInfo mTask;
		readonly IHealthDataProvider mHealthProvider;
	    #endregion Protected Members    
	    #region Public Properties
	    public static List<string> SendMailErrors = new List<string> ();
		public static Dictionary<string,bool> SendMailErrorsMap = new Dictionary<string, bool> ();
		public string Attach { get; set; }
	    public string ReportPolicy { get; set; }
	    public string AddSubject { get; set; }
	    #endregion // Public Properties
 #region Constructors
	    /// <summary>
	    /// The report becomes the message body for every send. The ti argument also serves as the
	    /// ISMTPSettings handed to the mailer.
	    /// </summary>
	    public EmailSender(  IHealthDataProvider healthProvider , TaskInfo ti, string report )
            {
			this.mTask = ti;
			mBody = report;
			mHealthProvider = healthProvider;
		}
	    #endregion // Constructors
 #region Public Methods
	    /// <summary>
	    /// The body parameter holds the recipient list, not the message text. ';' is treated like
	    /// ',' and empty entries are dropped, so "a@x;b@y,,c@z" gives three sends. Returns how many
	    /// sends finished without throwing; each message carries the report given to the
	    /// constructor.
	    /// </summary>
	    public int RealTimeMailing(string body, string subject, string from, Encoding encoding )
	    {
	        var result = 0;
	        string[] emails = body.Replace(';', ',').Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

	        foreach (string email in emails)
	        {
	            try
	            {
					var message = new System.Net.Mail.MailMessage(from, email)
					                {
					                    Subject = subject,
					                    IsBodyHtml = true,
					                    Body = mBody,
					                    BodyEncoding = encoding
					                };


					Tracer.TraceInfo((uint)OurTraces.TraceMain, string.Format("Sending report to {0}",email));
					
					SendMail( this.mTask, message );

					// Counted only after SendMail returns, so a send that throws leaves result
					// unchanged.
					result++;
					Tracer.TraceInfo((uint)OurTraces.TraceMain, string.Format("Report has been sent to {0}",email));
				} 
	            catch (Exception ex)
	            {
	                Tracer.TraceWarning((uint)OurTraces.TraceMain, string.Format("Cannot send email to {0}! Error message: {1}", email, ex.Message));
					mHealthProvider.AppendRecord ( ELMLib.EventsHelper.GetCommonWarningWithoutTargetEvent ( string.Format("Cannot send email to {0}! Error message: {1}",email, ex.Message) ) );

					// The map makes each failing address enter SendMailErrors once, however many
					// times it fails.
					if ( !SendMailErrorsMap.ContainsKey ( "Email too " + email ) )
		            {
						SendMailErrorsMap.Add ( "Email too " + email , true );
						SendMailErrors.Add ( "Email too " + email );
		            }
	            }
	        }

	        return result;
	    }
	    #endregion // Public Methods

	    #region Private Methods
		private void SendMail( ISMTPSettings settings , System.Net.Mail.MailMessage message )
		{
			// A new mailer is built for each message from the settings object.
			var mailer = new ELMLib.SmtpMailer(settings);
			mailer.Send(message);
		}
	    #endregion // Private Methods
}
}
