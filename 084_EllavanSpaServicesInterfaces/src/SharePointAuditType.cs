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
		View = 0x4,
		// The kinds the Spa core filters and selects by.
		Errors = 0x8,
		ItemLevel = 0x10,
		Web = 0x20,
		SiteCollectionViews = View,
		ViewOnly = View,
		All = Content | Security | View | Errors,
		// The kinds 005's configuration synchronizer excludes by.
		AuditEvents = 0x40,
		Omit = 0x80,
		AuditView = 0x100
	}

	public enum SharePointObjectType
	{
		WebApplication,
		SiteCollection,
		WebSite,
		Farm
	}
}
