namespace EllaVan.ChangeReporterConfigurator
{
	using System;

	/// <summary>
	/// Represents investigation status.
	/// </summary>
	public class ArchiveInvestigationStatus
	{
		#region "State" enumeration

		/// <summary>
		/// Investigation State.
		/// </summary>
		public enum State
		{
			/// <summary>
			/// Investigation has in-progress state.
			/// </summary>
			InProgress,

			/// <summary>
			/// Investigation has completed state.
			/// </summary>
			Completed,

			/// <summary>
			/// Investigation has Failed state.
			/// </summary>
			Failed,

			/// <summary>
			/// Investigation has Completed partially state - when some specified managed objects were missed.
			/// </summary>
			PartialCompleted
		}

		#endregion

		/// <summary>
		/// Gets or sets progress.
		/// </summary>
		public int Progress { get; set; }

		/// <summary>
		/// Gets or sets progress max.
		/// </summary>
		public int ProgressMax { get; set; }

		/// <summary>
		/// Gets or sets state.
		/// </summary>
		public State Status { get; set; }

		/// <summary>
		/// Gets or sets investigation cookie.
		/// </summary>
		public Guid Cookie { get; set; }

		/// <summary>
		/// Gets or sets status date and time.
		/// </summary>
		public DateTime? StatusDateTime { get; set; }

		/// <summary>
		/// Gets or sets error description.
		/// </summary>
		public string ErrorDescription { get; set; }

		/// <summary>
		/// Gets or sets investigation status description.
		/// </summary>
		public string Description { get; set; }
	}
}
