using System;

namespace Ellavan.Spa.Services.Interfaces
{
	public enum DeploymentState
	{
		NotDeployed,
		Deployed
	}

	public enum DeploymentMethod
	{
		Automatic = 0,
		Manual
	}

	/// <summary>
	/// Marked [Flags], yet the values are 0, 1 and 2, so Html is 0 and cannot be tested as a bit.
	/// </summary>
	[Flags]
	public enum EmailReportType
	{
		Html,
		Csv,
		Zip,
		// The report kinds the Spa core converts and mails.
		UnknownType = 0x0,
		CanceledAccessRules = 0x4,
		DailyAuditError = 0x8,
		Summary = 0x10,
		Attachment = 0x20
	}
}
