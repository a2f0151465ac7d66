using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;
using EmailReportType = Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType;
using LogEventLevel = Ellavan.Spa.Common.Core.Logging.LogEventLevel;

namespace Ellavan.Spa.Services.SpaServiceHost.Services
{
	internal sealed partial class TaskService
	{
		/// <summary>
		/// The container's change summary: the items' report data (GetChangeItems) mailed to the
		/// recipients (SendEmailReport); returns the levels reported.
		/// </summary>
		private HashSet<LogEventLevel> GenerateReportAsync(
			IDictionary<HostItemKey, ChangeSummaryReportParameters> serviceCache,
			EmailReportType emailReportType,
			HashSet<string> recipients,
			bool isLicenseExpired,
			string emailDataFolder)
		{
			var changeItems = GetChangeItems(serviceCache);
			try
			{
				return SendEmailReport(changeItems, isLicenseExpired, recipients, emailReportType, emailDataFolder);
			}
			finally
			{
				Utils.Dispose(changeItems, false);
			}
		}
	}
}
