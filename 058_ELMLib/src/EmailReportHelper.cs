/*
 * Builds HTML email notifications for one managed object and sends them to each configured
 * recipient. Each model is serialized to XML in memory, and an XSLT stylesheet turns that XML into
 * HTML. The collection-state report takes its state from the health provider's event summaries,
 * while the license-expired notice carries only metadata. Sending tries every recipient, records
 * each failure as a warning with the health provider, and then throws one exception that lists all
 * failures. Nothing is built or sent when the recipient list is empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ELMLib.License;
using Ellavan.UAVR.Common.EventLog;
using PrivaLio;
using Ellavan.Common.Reports.Email;
using sessioninterfaces;

namespace ELMLib
{
	public class EmailReportHelper
	{
		private readonly List<string> recipients;
		private readonly IEmailSender emailSender;
		private readonly string sender;
		private readonly string managedObjectName;
		private readonly string computerName;
		private readonly ILicenseManager licenseManager;

		/// <summary>
		/// Used as the mail encoding and to decode the transformed bytes; XmlTextWriter writes
		/// UTF-8 when given a null encoding, so the two match.
		/// </summary>
		private static readonly Encoding SubjectEncoding = Encoding.UTF8;

		public EmailReportHelper(string sender, IEmailSender emailSender, IEnumerable<string> recipients, string managedObjectName, string computerName, ILicenseManager licenseManager)
		{
			// The sequence is copied once, and a null sequence throws here.
			this.recipients = recipients.ToList();
			this.emailSender = emailSender;
			this.sender = sender;
			this.managedObjectName = managedObjectName;
			this.computerName = computerName;
			this.licenseManager = licenseManager;
		}

		public void SendReport(IHealthDataProvider healthProvider)
		{
			if (!this.CanSend())
				return;

			string report = BuildReport(new Ellavan.Common.Reports.Email.Models.ReportModel
			{
				Metadata = this.GetMetadata(),
				State = GetCollectionState(healthProvider)
			});
			var encoding = SubjectEncoding;
			this.Send(report, encoding, healthProvider);
		}

		public void SendLicenseExpired(IHealthDataProvider healthProvider)
		{
			if (!this.CanSend())
				return;

			var model = new Ellavan.Common.Reports.Email.Models.LicenseExpiredModel
			{
				Metadata = this.GetMetadata()
			};
			string buildResult = this.BuildReport(model);
			var encoding = SubjectEncoding;
			this.Send(buildResult, encoding, healthProvider);
		}

		private bool CanSend()
		{
			if (!this.recipients.HasElements())
			{
				Tracer.TraceWarning(0u, "Email recipients are not defined at Site level, email notifications cannot be sent.");
				return false;
			}

			return true;
		}

		private string BuildReport(Ellavan.Common.Reports.Email.Models.LicenseExpiredModel model)
		{
			string htmlEmail;
			XmlSerializer ser = new XmlSerializer(typeof(Ellavan.Common.Reports.Email.Models.LicenseExpiredModel));
			using (var memoryStream = new MemoryStream())
			{
				ser.Serialize(memoryStream, model);
				// Rewinds so the reader starts at the beginning of the XML just written.
				memoryStream.Position = 0;
				using (var reader = XmlReader.Create(memoryStream))
				{
					var doc = new System.Xml.XPath.XPathDocument(reader);
					using (var writer = new XmlTextWriter(new MemoryStream(), null))
					{
						new LicenseExpiredXsltBuilder().Build().Transform(doc, writer);
						// The HTML is decoded from the writer's inner MemoryStream, not from the
						// source stream.
						htmlEmail = SubjectEncoding.GetString(((MemoryStream)writer.BaseStream).ToArray());
					}
				}
			}
			return htmlEmail;
		}

		/// <summary>
		/// Same pipeline as the license overload, with the report model and the stylesheet from
		/// ReportXsltBuilder.
		/// </summary>
		private static string BuildReport(Ellavan.Common.Reports.Email.Models.ReportModel model)
		{
			string htmlEmail;
			var ser = new XmlSerializer(typeof(Ellavan.Common.Reports.Email.Models.ReportModel));
			using (var memoryStream = new MemoryStream())
			{
				ser.Serialize(memoryStream, model);
				memoryStream.Position = 0;
				using (var reader = XmlReader.Create(memoryStream))
				{
					var doc = new System.Xml.XPath.XPathDocument(reader);
					using (var writer = new XmlTextWriter(new MemoryStream(), null))
					{
						new ReportXsltBuilder().Build().Transform(doc, writer);
						htmlEmail = SubjectEncoding.GetString(((MemoryStream)writer.BaseStream).ToArray());
					}
				}
			}
			return htmlEmail;
		}

		private void Send(string message, Encoding encoding, IHealthDataProvider healthProvider)
		{
			string subject = string.Format(CultureInfo.CurrentCulture, resources.Email_Subject, Constants.ModuleName, Shared_Methods.ConvertEncodedManObjNameToNormal(this.managedObjectName));

			var errors = new StringBuilder();
			// Recipients are tried one at a time, so one failure does not stop the rest; failure
			// texts collect in errors.
			this.recipients.ForEach(recepient =>
			{
				try
				{
					Tracer.TraceInfo(0u, "Sending email notification to " + recepient);
					emailSender.Send(this.sender, recepient, subject, message, true, encoding);
				}
				catch (Exception exception)
				{
					string send_email_failed_error = string.Format(CultureInfo.CurrentCulture, resources.ERR_EMAIL_COLLECTSTATE_FAIL_001, recepient, exception.Message);
					Tracer.TraceError(0u, send_email_failed_error);
					errors.AppendLine(send_email_failed_error);
					healthProvider.AppendRecord(EventsHelper.GetCommonWarningWithoutTargetEvent(send_email_failed_error));
				}
			});
			// Throws only after every recipient was tried; e.g. with 3 recipients and 1 failing, 2
			// mails go out, one warning is recorded, and the exception holds one line.
			if (!string.IsNullOrEmpty(errors.ToString()))
			{
				throw new CommonWarningException(errors.ToString());
			}
		}

		private static Ellavan.Common.Reports.Email.Models.CollectionState GetCollectionState(IHealthDataProvider healthProvider)
		{
			// Error wins if the daily or the overall summary has Error entries. Warning needs a
			// Warn entry in the overall summary, so a warning found only in the daily summary
			// yields None.
			if (healthProvider.GetDailyLogEventsSummary().ContainsKey(LogEventLevel.Error) ||
				healthProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Error))
			{
				return Ellavan.Common.Reports.Email.Models.CollectionState.Error;
			}

			if (healthProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Error) ||
				healthProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Warn))
			{
				return Ellavan.Common.Reports.Email.Models.CollectionState.Warning;
			}

			return Ellavan.Common.Reports.Email.Models.CollectionState.None;
		}

		/// <summary>
		/// The collector identity is fixed, and the license details are read from the license
		/// manager on each call.
		/// </summary>
		private Ellavan.Common.Reports.Email.Models.Metadata GetMetadata() =>
			new Ellavan.Common.Reports.Email.Models.Metadata
			{
				CollectorName = "Ellavan Event Log Manager",
				CollectorSiteCode = "ELM",
				DisplayWorkstation = false,
				Computer = this.computerName,
				License = ELMLib.License.LicenseHelper.GetEmailModelLicense(licenseManager)
			};
	}
}
