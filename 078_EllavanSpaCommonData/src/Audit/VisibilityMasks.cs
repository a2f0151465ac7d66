using System;

namespace Ellavan.Spa.Common.Data.Audit
{
	/// <summary>
	/// Flag values that can be combined; FullMask is the same as Email and Database set together.
	/// </summary>
	[Flags]
	public enum VisibilityMasks
	{
		None = 0x0,
		Email = 0x1,
		Database = 0x2,
		FullMask = Email|Database,
		// The visibility the Spa core gives changes and properties.
		SharePoint = 0x4,
		Common = 0x8,
		DetailedReportVisible = 0x10,
		NonReadOnlyPropertyVisible = 0x20,
		Filtered = 0x40,
		Visible = Email | Database | SharePoint | Common | DetailedReportVisible | NonReadOnlyPropertyVisible
	}
}
