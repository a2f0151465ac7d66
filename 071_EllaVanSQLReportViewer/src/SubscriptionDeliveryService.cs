using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;
using EllaVan.SQLReportViewer.Resources;
using PrivaLio.Controls.Scheduler;

namespace EllaVan.SQLReportViewer
{
	/// <summary>
	/// Renders, saves, uploads and mails due subscriptions, then collects the failures in
	/// DeliveryReportErrors. Errors build up across calls on the same instance.
	/// </summary>
	public class SubscriptionDeliveryService
	{
		private static readonly string SERVICE_PREFIX = $@"{((char)0x5c)}{((char)0x5c)}";
		private readonly IEventLogger _eventLogger;
		private List<SubscriptionDeliveryErrorInfo> _deliveryReportErrors = new List<SubscriptionDeliveryErrorInfo>();

		public SubscriptionDeliveryService(IEventLogger logger)
		{
			_eventLogger = logger;
		}

		private IEventLogger EventLogger => _eventLogger;

		/// <summary>
		/// Each entry lists the subscriptions it affects and whether rendering or sending failed.
		/// </summary>
		public IEnumerable<SubscriptionDeliveryErrorInfo> DeliveryReportErrors => _deliveryReportErrors;

		public void DeliverySubscriptions(
			SubscriptionDeliveryParameters deliveryParameters,
			SQLReportingSettings sqlReportsSettings,
			SMTPSettings smtpSettings,
			RenderingSettings renderingSettings,
			SubscriptionsRoot subscriptionsRoot,
			bool hasExceededLicense,
			IReportToFileServerUploader reportToFileServerUploader,
			IReportReader reportReader,
			ISubscriptionDataReader subscriptionDataReader,
			IItemValidatorFactory itemValidatorFactory,
			CancellationToken cancellationToken)
		{
			Dictionary<string, SubscriptionDelivery> deliveries = new Dictionary<string, SubscriptionDelivery>();
			List<string> reportFilesForDelete = new List<string>();

			// The report server is checked once up front. A failure throws out of the whole run
			// before any subscription is touched.
			ReportServerValidator.CheckReportServer(sqlReportsSettings);

			NetworkCredential networkCredential = ConvertNetworkCredential(sqlReportsSettings);

			ISubscriptionReportRenderer reportRenderer = new SubscriptionReportRenderer(
				sqlReportsSettings.SRSReportServer,
				networkCredential,
				renderingSettings,
				deliveryParameters.ProductDisplayName,
				deliveryParameters.ManagedObjectDisplayName,
				subscriptionDataReader,
				itemValidatorFactory,
				cancellationToken);

			IEmailSubjectNameConvertor emailSubjectNameConvertor = new EmailSubjectNameConvertor(deliveryParameters.ProductDisplayName);

			// Each subscription is isolated. A failure is logged and recorded as a render error,
			// and the loop goes on with the rest. Mails are sent only once every subscription has
			// been processed.
			foreach (SubscriptionModel subscriptionModel in subscriptionsRoot.Subscriptions)
			{
				try
				{
					Trace.TraceInformation("Processing subscription: " + subscriptionModel.Name);
					ProcessSubscription(
						subscriptionModel,
						deliveries,
						reportRenderer,
						emailSubjectNameConvertor,
						subscriptionsRoot,
						reportToFileServerUploader,
						reportReader,
						subscriptionDataReader,
						reportFilesForDelete,
						cancellationToken);

					Trace.TraceInformation("Processed subscription: " + subscriptionModel.Name);
				}
				catch (Exception e)
				{
					EventLogger.LogError(e.Message);
					Trace.TraceInformation("Error proccessing subscription: {0}\r\n{1}", subscriptionModel.Name, e.ToString());
					MarkReportDeliveryErrors(new[] { subscriptionModel }, e.Message);
				}
			}

			// Mail failures are caught per recipient inside SendMails, so the cleanup below still
			// runs. An exception thrown before this point, such as from the server check or the
			// credential conversion, leaves nothing to clean up.
			SendMails(smtpSettings, deliveryParameters, deliveries, hasExceededLicense, reportReader);

			foreach (string reportFile in reportFilesForDelete)
			{
				DeleteReport(reportFile);
			}
		}

		/// <summary>
		/// Deletion failures are only traced, so a locked or missing file does not abort cleanup of
		/// the others.
		/// </summary>
		private void DeleteReport(string reportFile)
		{
			try
			{
				File.Delete(reportFile);
				Trace.TraceInformation("Report file deleted: " + reportFile);
			}
			catch (Exception e)
			{
				Trace.TraceWarning("Can't remove file: " + reportFile + "." + Environment.NewLine + e.Message);
			}
		}

		private NetworkCredential ConvertNetworkCredential(SQLReportingSettings sqlSettings)
		{
			return ConvertNetworkCredential(sqlSettings.ReportServerUserName,
							 sqlSettings.ReportServerPassword);
		}

		/// <summary>
		/// A login containing SERVICE_PREFIX is passed through whole, with no domain. Any other
		/// login is split into user and domain by the NT4 parser. A null login throws here.
		/// </summary>
		private NetworkCredential ConvertNetworkCredential(string login, string password)
		{
			Trace.TraceInformation("UserName for report server logon: " + login);
			NetworkCredential networkCredential = null;
			if (login.Contains(SERVICE_PREFIX))
			{
				networkCredential = new NetworkCredential(login, password);
			}
			else
			{
				Nt4UserNameParser userNameParser = new Nt4UserNameParser();
				userNameParser.Parse(login);
				networkCredential = new NetworkCredential(userNameParser.UserName,
					 password,
					 userNameParser.Domain);
			}

			return networkCredential;
		}

		private void ProcessSubscription(
			SubscriptionModel subscriptionModel,
			Dictionary<string, SubscriptionDelivery> deliveries,
			ISubscriptionReportRenderer subscriptionReportRenderer,
			IEmailSubjectNameConvertor emailSubjectNameConvertor,
			SubscriptionsRoot subscriptionsRoot,
			IReportToFileServerUploader reportToFileServerUploader,
			IReportReader reportReader,
			ISubscriptionDataReader subscriptionDataReader,
			List<string> reportFilesForDelete,
			CancellationToken cancellationToken)
		{
			// Disabled subscriptions and ones whose run is not due return before anything is
			// rendered or recorded.
			if (!subscriptionDataReader.Enabled(subscriptionModel))
			{
				Trace.TraceInformation("Skipped disabled subscription.");
				return;
			}

			Trace.TraceInformation("Subscription enabled.");
			Trace.TraceInformation("Name of processed subscription: {0}", subscriptionModel.Name);
			if (!subscriptionDataReader.RunLosted(subscriptionModel))
			{
				Trace.TraceInformation("Processing of subscription is skiped. Run is not lost");
				return;
			}

			Trace.TraceInformation("Start processing of subscription.");
			CheckReportExtension(subscriptionModel);

			var reportObject = GetReport(subscriptionModel, reportReader);

			subscriptionReportRenderer.Process(subscriptionModel, reportObject);
			// Cancellation is checked between the costly steps, after processing and again before
			// saving. Once a file is saved, the run goes through mailing.
			cancellationToken.ThrowIfCancellationRequested();

			ReportContainsDataResult containsData;
			try
			{
				containsData = subscriptionReportRenderer.ContainsData(subscriptionModel, reportObject);
			}
			catch (Exception e)
			{
				// When the emptiness check fails, the report is treated as having data, so a
				// subscription that skips empty reports still delivers rather than silently
				// dropping a run. Content and extension stay null, so the format test below fails
				// and the report is rendered again.
				containsData = new ReportContainsDataResult() { ContainsData = true };
				Trace.TraceWarning("Unable to calculate ContainsData property value for report '{0}' in scope of subscription '{1}'. Error message: {2}", reportObject.FullPath, subscriptionModel.Name, e.ToString());
			}

			Trace.TraceInformation("report.ContainsData: " + (!containsData.ContainsData).ToString());
			var deliveryTime = DateTime.Now;

			Trace.TraceInformation("subscription.DoNotSendEmptyReports=" + subscriptionModel.DoNotSendEmptyReports.ToString());
			if (!subscriptionModel.DoNotSendEmptyReports || containsData.ContainsData)
			{
				Trace.TraceInformation("Send the report: " + subscriptionModel.Name);

				// This call writes the schedule details to the trace. Its return value is not
				// used.
				GetSubscriptionSchedule(subscriptionModel.Schedule);

				// The emptiness check may already have rendered the report. If that render's
				// extension matches the delivery format, ignoring case, its bytes are reused and
				// the second render is skipped.
				var format = String.Equals(
					containsData.FileNameExtension,
					subscriptionModel.ReportDeliveryFormat,
					StringComparison.OrdinalIgnoreCase);

				byte[] contentOfReport;
				string extension;
				if (format)
				{
					Trace.TraceInformation("Reuse content: " + subscriptionModel.ReportDeliveryFormat);
					contentOfReport = containsData.Content;
					extension = containsData.FileNameExtension;
				}
				else
				{
					contentOfReport = subscriptionReportRenderer.RenderReport(subscriptionModel, reportObject, out extension);
				}

				var reportUploadNameHelper = new ReportUploadNameHelper(subscriptionModel, extension);
				cancellationToken.ThrowIfCancellationRequested();
				// The saved path is queued for deletion before upload and mailing. Attachments
				// read it later in SendMails, so the files are removed only after all mail has
				// been sent.
				string message = ReportFileSaver.SaveReportFile(subscriptionModel, reportObject, contentOfReport, extension);
				reportFilesForDelete.Add(message);

				Trace.TraceInformation("Report file saved: " + message);
				var uncLink = String.Empty;
				Trace.TraceInformation("DeliveryOption: " + subscriptionModel.Delivery.Option.ToString());
				// Only the File option uploads and yields a link. For Email the link stays empty
				// and the saved file is attached instead.
				if (subscriptionModel.Delivery.Option == DeliveryOption.UploadToFileServer)
				{
					uncLink = UploadReport(message, subscriptionModel, reportToFileServerUploader, reportUploadNameHelper);
					Trace.TraceInformation("UNC link: " + uncLink);
				}

				foreach (EmailRecipient emailRecipient in subscriptionModel.EmailRecipients)
				{
					if (emailRecipient.Enabled)
					{
						// Recipients are keyed by address, so one address named in several
						// subscriptions gets a single mail carrying all of them. The subject is
						// overwritten each time, so the last subscription processed for that
						// address sets it.
						if (!deliveries.ContainsKey(emailRecipient.Email))
							deliveries.Add(emailRecipient.Email, new SubscriptionDelivery());

						deliveries[emailRecipient.Email].Subject = emailSubjectNameConvertor.GetEmailSubjectName(subscriptionModel);

						if (subscriptionModel.Delivery.Option == DeliveryOption.AttachToEmail)
						{
							Trace.TraceInformation("Attach report to Email subject: {0}, recipient:{1}", subscriptionModel.Name, emailRecipient.Email);
							deliveries[emailRecipient.Email].Attachments.Add(new SubscriptionAttachment(message, reportUploadNameHelper.GetAttachmentFileName()));
						}

						deliveries[emailRecipient.Email].Subscriptions.Add(subscriptionModel, uncLink);
					}
				}
			}

			// The run is recorded even when an empty report was skipped, so the subscription is
			// not picked up as due again on the next pass. An exception earlier in this method
			// skips the record, leaving the subscription due.
			subscriptionDataReader.Update(
				subscriptionsRoot,
				subscriptionModel,
				deliveryTime);
		}

		/// <summary>
		/// A report that cannot be read throws. The caller turns this into a render error for that
		/// subscription alone.
		/// </summary>
		private static Report GetReport(SubscriptionModel subscriptionModel, IReportReader reportReader)
		{
			var report = reportReader.TryRead(subscriptionModel);
			if (report == null)
			{
				throw new ArgumentException(string.Format(Resources.Subscription.UnableToLoadReport, subscriptionModel.Id));
			}

			return report;
		}

		private string UploadReport(
			string fileName,
			SubscriptionModel subscriptionModel,
			IReportToFileServerUploader reportToFileServerUploader,
			IReportUploadNameHelper reportUploadNameHelper)
		{
			return reportToFileServerUploader.UploadReport(fileName, subscriptionModel, reportUploadNameHelper);
		}

		private void CheckReportExtension(SubscriptionModel subscriptionModel)
		{
			ReportRenderer.CheckReportExtension(subscriptionModel.ReportDeliveryFormat);
		}

		private void SendMails(
			SMTPSettings smtpSettings,
			SubscriptionDeliveryParameters properties,
			Dictionary<string, SubscriptionDelivery> deliveries,
			bool hasExceededLicense,
			IReportReader reportReader)
		{
			foreach (KeyValuePair<string, SubscriptionDelivery> delivery in deliveries)
			{
				string email = delivery.Key;
				SubscriptionDelivery subscriptionDelivery = delivery.Value;
				// Each recipient is tried on its own. A send failure marks every subscription in
				// that mail as a send error and does not stop mail to other recipients.
				try
				{
					Trace.TraceInformation("Sending e-mail to: " + email + " with subscriptions:");
					foreach (SubscriptionModel subscriptionModel in subscriptionDelivery.Subscriptions.Keys)
					{
						Trace.TraceInformation("- " + subscriptionModel.Name);
					}
					var subscriptionTemplate = new SubscriptionTemplate();
					// The attachment count is passed to the body template, so the body can reflect
					// whether reports are attached or linked.
					var subscriptionAttachmentCount = subscriptionDelivery.Attachments.Count;
					subscriptionDelivery.Body = subscriptionTemplate.GetSubscriptionTemplate(delivery.Value.Subscriptions, subscriptionAttachmentCount, hasExceededLicense, reportReader);
					MailController.SendMail(smtpSettings, properties.Sender, subscriptionDelivery.Body, subscriptionDelivery.Subject, email, subscriptionDelivery.Attachments);
					Trace.TraceInformation("Sended e-mail to: " + email);
				}
				catch (Exception e)
				{
					var subscriptionNames = new StringBuilder();
					foreach (SubscriptionModel subscriptionModel in subscriptionDelivery.Subscriptions.Keys)
					{
						subscriptionNames.Append(Environment.NewLine);
						subscriptionNames.Append(subscriptionModel.Name);
					}

					this.EventLogger.LogError(Resources.Subscription.ErrorReportSending, email, subscriptionNames.ToString(), e.Message);
					Trace.TraceInformation("Error sending e-mail to: {0}\r\n{1}", email, e.ToString());
					MarkReportSendingErrors(subscriptionDelivery.Subscriptions.Keys, e.Message);
				}
			}
		}

		/// <summary>
		/// Failures while processing a subscription are classed as render errors, even when the
		/// cause is saving or uploading.
		/// </summary>
		private void MarkReportDeliveryErrors(IEnumerable<SubscriptionModel> subscriptions, string errorMessage)
		{
			MarkReportDeliveryErrors(subscriptions, errorMessage, SubscriptionDeliveryErrorInfo.DeliveryErrorType.RenderReport);
		}

		private void MarkReportSendingErrors(IEnumerable<SubscriptionModel> subscriptions, string errorMessage)
		{
			MarkReportDeliveryErrors(subscriptions, errorMessage, SubscriptionDeliveryErrorInfo.DeliveryErrorType.SendReport);
		}

		private void MarkReportDeliveryErrors(IEnumerable<SubscriptionModel> subscriptions, string errorMessage, SubscriptionDeliveryErrorInfo.DeliveryErrorType errorType)
		{
			SubscriptionDeliveryErrorInfo reportDeliveryErrorInfo = new SubscriptionDeliveryErrorInfo(subscriptions, errorMessage, errorType);
			_deliveryReportErrors.Add(reportDeliveryErrorInfo);
		}

		private string GetSubscriptionSchedule(SubscriptionSchedule schedule)
		{
			var logMessageTemplate = "Schedule: {0}\r\nDelivery time: {1}\r\nLast run: {2}\r\nStart date/time: {3}\r\nRun losted: {4}\r\nNextRun: {5}";
			var logMessage = string.Format(logMessageTemplate,
					 schedule.ScheduleInfo.ToString(),
					 DateTime.Now.ToUniversalTime(),
					 schedule.ScheduleInfo.LastRun.ToUniversalTime(),
					 DateInfoConverter.UniteDateTime(schedule.ScheduleInfo.StartDate,
													 schedule.ScheduleInfo.StartTime).ToUniversalTime(),
					 schedule.ScheduleInfo.RunLosted(),
					 schedule.ScheduleInfo.NextRun().ToUniversalTime());
			Trace.TraceInformation(logMessage);
			return logMessage;
		}

		private static void TraceFilesDelete(IList<string> reportFilesForDelete)
		{
			if (reportFilesForDelete.Count == 0)
			{
				return;
			}

			Trace.TraceInformation("Delete files :\r\n{0}", string.Join(Environment.NewLine, reportFilesForDelete.ToArray()));
		}
	}

	/// <summary>
	/// represent a template for Subscription error notification.
	/// </summary>
	public static class SubscriptionErrorBodyTemplate
	{
		public static string GetSubscriptionErrorBody(IEnumerable<KeyValuePair<string, SubscriptionModel>> subscriptionErrors, bool hasExceededLicense)
		{
			var hostName = SubscriptionBodyTemplate.GetHostName();

			var licenseExcedeedTemplateHtml = hasExceededLicense
				 ? string.Format(Resources.Subscription.LicenseExcedeedTemplate, Resources.Subscription.LicenseExcedeed)
				 : string.Empty;

			return string.Format(Resources.Subscription.MailHtmlTemplate, SubscriptionBodyTemplate.GetCssStyles(), GetErrorSubscriptionBody(subscriptionErrors, hostName), hostName, licenseExcedeedTemplateHtml);
		}

		private static string GetErrorSubscriptionBody(IEnumerable<KeyValuePair<string, SubscriptionModel>> subscriptionErrors, string reportServer)
		{
			StringBuilder resultHtmlBuilder = new StringBuilder();
			resultHtmlBuilder.Append(string.Format(Resources.Subscription.MailHtmlErrorHeader, reportServer));

			// One error gets the singular header, and zero or many get the plural. The sequence is
			// enumerated twice, here and at the ToList below.
			if (subscriptionErrors.Count() == 1)
			{
				resultHtmlBuilder.Append(Resources.Subscription.STR_SUBSCRIPTION_MAIL_BODY_HEADER_ONE);
			}
			else
			{
				resultHtmlBuilder.Append(Resources.Subscription.STR_SUBSCRIPTION_MAIL_BODY_HEADER_MTONE);
			}

			resultHtmlBuilder.Append(SubscriptionBodyTemplate.BR);
			resultHtmlBuilder.Append(SubscriptionBodyTemplate.BR);
			resultHtmlBuilder.Append(SubscriptionBodyTemplate.TABLE);

			var subscriptions = subscriptionErrors.ToList();
			for (int i = 0; i < subscriptions.Count; i++)
			{
				resultHtmlBuilder.Append(SubscriptionBodyTemplate.GetSubscriptionDetails(subscriptions[i].Value, false, null));

				// The separator goes only between entries, not after the last. For three errors
				// that gives two separators.
				if (i < subscriptions.Count - 1)
				{
					resultHtmlBuilder.Append(SubscriptionBodyTemplate.HR);
					resultHtmlBuilder.Append(SubscriptionBodyTemplate.TD_NEW_LINE);
					resultHtmlBuilder.Append(SubscriptionBodyTemplate.SPACER);
				}
			}

			resultHtmlBuilder.Append(SubscriptionBodyTemplate.TABLE_END);

			return resultHtmlBuilder.ToString();
		}
	}

	/// <summary>
	/// Wraps rendering and the data check for one server and credential, shared by all
	/// subscriptions in a run.
	/// </summary>
	internal class SubscriptionReportRenderer : ISubscriptionReportRenderer
	{
		/// <summary>
		/// These values are static, so they are fixed when the class is first used and are not read
		/// again.
		/// </summary>
		private static readonly DateTime DefaultTimeTo = DateTime.Now.Date;
		private static readonly DateTime DefaultTimeFrom = DateTime.Now.Date;
		private readonly ReportDataHelper _helper;
		private readonly RenderingSettings _renderingSettings;
		private readonly ISubscriptionDataReader _subscriptionDataReader;
		private readonly CancellationToken _cancellationToken;
		private readonly IItemValidatorFactory _itemValidatorFactory;
		private string _reportServer;
		private string _managedObjectDisplayName;
		private string _productDisplayName;
		private ICredentials _netCredential;

		public SubscriptionReportRenderer(
			string reportServer,
			ICredentials netCredential,
			RenderingSettings renderingSettings,
			string productDisplayName,
			string managedObjectDisplayName,
			ISubscriptionDataReader subscriptionDataReader,
			IItemValidatorFactory itemValidatorFactory,
			CancellationToken cancellationToken)
		{
			this.ReportServer = reportServer;
			this.NetCredential = netCredential;
			this.ProductDisplayName = productDisplayName;
			this.ManagedObjectDisplayName = managedObjectDisplayName;
			_renderingSettings = renderingSettings;
			_subscriptionDataReader = subscriptionDataReader;
			_cancellationToken = cancellationToken;
			_itemValidatorFactory = itemValidatorFactory;
			_helper = new ReportDataHelper(ReportServer, NetCredential, renderingSettings, CancellationToken);
		}

		private ISubscriptionDataReader SubscriptionDataReader => _subscriptionDataReader;

		private CancellationToken CancellationToken => _cancellationToken;

		private IItemValidatorFactory ItemValidatorFactory => _itemValidatorFactory;

		public void Process(SubscriptionModel subscription, Report report)
		{
			// The data interval comes from the subscription and fills the report's time parameters
			// before the items are validated.
			var interval = this.SubscriptionDataReader.ReadDataInterval(subscription);
			var timeFrom = interval.From;
			var timeTo = interval.To;
			ReportProcessor reportProcessor = report.Processor;
			string str = string.Format("Before processing subscription '{0}'. TimeFrom = '{1}', TimeTo = '{2}'", (object)subscription.Name, (object)timeFrom.ToString(), (object)timeTo.ToString());
			Trace.TraceInformation(str);
			reportProcessor.ProcessReportParameters(timeFrom, timeTo, this.ManagedObjectDisplayName, subscription.ReportParameters);

			// Validation runs on parameters that have already been processed, so it checks the
			// final values sent to the report server.
			ItemValidatorFactory.GetValidator(report.Type, report.HasAuditedSystem).ValidateItems(
				subscription.ReportParameters,
				report.AuditedSystemId);
		}

		public ReportContainsDataResult ContainsData(SubscriptionModel subscription, Report report)
		{
			System.Diagnostics.Trace.TraceInformation(string.Format("report.ContainsData (Report: {0}, Subscription: {1})", (object)report.Name, (object)subscription.Name));
			return _helper.ReportContainsData(report, subscription.ReportParameters);
		}

		public string RenderReport(SubscriptionModel subscription, Report report)
		{
			string extension;
			var render = RenderReport(subscription, report, out extension);
			// A null render becomes an empty string instead of throwing.
			return System.Text.Encoding.UTF8.GetString(render ?? new byte[0]);
		}

		public byte[] RenderReport(SubscriptionModel subscription, Report report, out string extension)
		{
			Trace.TraceInformation("Rendering report data. Subscription name: {0}, RenderingFormat: {1}", subscription.Name, subscription.ReportDeliveryFormat);

			// A new renderer is built for each call, using the same server, credential, settings
			// and token as the data helper.
			var reportRenderer = new ReportRenderer(ReportServer, NetCredential, _renderingSettings, CancellationToken);

			var result = reportRenderer.RenderReport(
			  report.SrsRelativePath,
			  subscription.ReportDeliveryFormat,
			  subscription.ReportParameters,
			  out extension);
			return result;
		}

		private string ReportServer
		{
			get { return _reportServer; }
			set { _reportServer = value; }
		}

		private string ManagedObjectDisplayName
		{
			get { return _managedObjectDisplayName; }
			set { _managedObjectDisplayName = value; }
		}

		private string ProductDisplayName
		{
			get { return _productDisplayName; }
			set { _productDisplayName = value; }
		}

		private ICredentials NetCredential
		{
			get { return _netCredential; }
			set { _netCredential = value; }
		}
	}

	internal class SubscriptionStyles
	{
		public static string CSS
		{
			get
			{
				StringBuilder styleResult = new StringBuilder(
						  ".txt{   font-family: Verdana,Arial,Helvetica,Sans-Serif;   text-align: left;   color:#000;   font-size:12px; }"
							  + ".tmp{ font-family: Verdana,Arial,Helvetica,Sans-Serif; text-align: left; color:#000; font-size:12px; }"
							  + ".brd{ border: 0; }");
				return styleResult.ToString();
			}
		}
	}

	/// <summary>
	/// Holds the target identifiers and subscription root for a system. SqlReportsSettings is not
	/// set by the constructor and stays null until assigned.
	/// </summary>
	public class SubscriptionTargetSystem
	{
		private Guid _managedObjectID;
		private Guid _auditedSystemID;
		private SQLReportingSettings _sqlReportsSettings;
		private SubscriptionsRoot _subscriptionsRoot;

		public SubscriptionTargetSystem(Guid managedObjectID, Guid auditedSystemID, SubscriptionsRoot subscriptionsRoot)
		{
			this.ManagedObjectID = managedObjectID;
			this.AuditedSystemID = auditedSystemID;
			this.SubscriptionsRoot = subscriptionsRoot;
		}

		public Guid ManagedObjectID
		{
			get { return _managedObjectID; }
			set { _managedObjectID = value; }
		}

		public Guid AuditedSystemID
		{
			get { return _auditedSystemID; }
			set { _auditedSystemID = value; }
		}

		public SQLReportingSettings SqlReportsSettings
		{
			get { return _sqlReportsSettings; }
			set { _sqlReportsSettings = value; }
		}

		public SubscriptionsRoot SubscriptionsRoot
		{
			get { return _subscriptionsRoot; }
			set { _subscriptionsRoot = value; }
		}
	}
}
