using System;

namespace Ellavan.SQLA.Helper.CS.Configuration {
	/// <summary>
	///     Defines a list of omit actions.
	/// </summary>
	[Flags]
	public enum OmitActionType : byte {
		/// <summary> Nothing to omit. </summary>
		None = 0,

		/// <summary> Omit config changes actions. </summary>
		Changes = 1,

		/// <summary> Omit dml</summary>
		Dml = 2,

		/// <summary> Omit backup changes actions. </summary>
		Backup = 4,

		/// <summary> Omit logons </summary>
		Logons = 8,

		/// <summary> Omit reads </summary>
		Reads = 16,

		/// <summary> Omit everything </summary>
		All = 255
	}
}
