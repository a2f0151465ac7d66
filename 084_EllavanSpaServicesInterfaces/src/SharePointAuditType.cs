using System;

namespace Ellavan.Spa.Services.Interfaces
{
	[Flags]
	public enum SharePointAuditType
	{
		/// <summary>
		/// Flags enum, so one object can combine Content, Security and View.
		/// </summary>
		None = 0,
		Content = 0x1,
		Security = 0x2,
		View = 0x4
	}

	public enum SharePointObjectType
	{
		WebApplication,
		SiteCollection,
		WebSite
	}
}
