namespace Ellavan.SQLA.Helper.CS.License {
	/// <summary>
	/// Implemented by the config-server provider and by a fixed test license.
	/// </summary>
	public interface ILicenseInfoProvider {
		bool IsEvaluation { get; }
		bool IsExpired { get; }
		/// <summary>
		///     Returns Int64.MaxValue, if license is not limited in time.
		/// </summary>
		long DaysLeft { get; }

		/// <summary>
		/// May query the config server on each read, unlike the other members.
		/// </summary>
		bool IsOutOfCompliance { get; }
		bool IsFreeware { get; }
		bool IsUnavailable { get; }
		string Type { get; }
	}
}
