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
		FullMask = Email|Database
	}
}
