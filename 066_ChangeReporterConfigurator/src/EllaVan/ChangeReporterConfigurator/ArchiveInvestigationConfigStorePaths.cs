namespace EllaVan.ChangeReporterConfigurator
{
	using System;

	/// <summary>
	/// Provides constants for investigation's config store structure.
	/// </summary>
	/// <remarks>
	/// <para>
	/// We consider node as a element of report config store. There are nodes and
	/// "attributes". Attribute is a text that can be associated with node.
	/// </para>
	/// </remarks>
	public static class ArchiveInvestigationConfigStorePaths
	{
		// Settings Nodes

		/// <summary>
		/// Investigation settings node name.
		/// investigation objects settings node contains information
		/// about all investigations settings.
		/// </summary>
		public const string MetaInfoInvestigationObjectsSettingsNodeName = "InvestigationObjectsSettings";

		/// <summary>
		/// Investigation objects node name.
		/// </summary>
		public const string InvestigationObjectsNodeName = "InvestigationObjects";

		/// <summary>
		/// Report date time range node type.
		/// </summary>
		public const string DateTimeIsoRangeNodeTypeName = "DateTimeIsoRange";

		// Settings Attributes

		/// <summary>
		/// Investigation name attribute.
		/// </summary>
		public const string NameAttribute = "Name";

		/// <summary>
		/// Invesitagation cookie attribute.
		/// </summary>
		public const string CookieAttribute = "Cookie";

		/// <summary>
		/// Investigation command attribute.
		/// </summary>
		public const string CommandAttribute = "Command";

		/// <summary>
		/// Investigation previous command attribute.
		/// </summary>
		public const string PreviousCommandAttribute = "PreviousCommand";

		/// <summary>
		/// Investigation range start attribute.
		/// </summary>
		public const string FromAttribute = "From";

		/// <summary>
		/// Investigation range end attribute.
		/// </summary>
		public const string ToAttribute = "To";

		/// <summary>
		/// Investigation managed objects attribute.
		/// </summary>
		public const string ManagedObjectsAttribute = "ManagedObjects";

		/// <summary>
		/// Investigation audited systems attribute.
		/// </summary>
		public const string AuditedSystemsAttribute = "AuditSystems";

		// Status Nodes

		/// <summary>
		/// Investigation objects status node path.
		/// </summary>
		public const string InvestigationObjectsStatusNodePath = "\\InvestigationObjectsStatus";

		// Status Attributes

		/// <summary>
		/// Progress attribute.
		/// </summary>
		public const string ProgressAttribute = "Progress";

		/// <summary>
		/// Progress max attribute.
		/// </summary>
		public const string ProgressMaxAttribute = "ProgressMax";

		/// <summary>
		/// State attribute.
		/// </summary>
		public const string StateAttribute = "State";

		/// <summary>
		/// Status date-time attribute.
		/// </summary>
		public const string StatusDateTimeAttribute = "StatusDateTime";

		/// <summary>
		/// Error description.
		/// </summary>
		public const string ErrorDescriptionAttribute = "ErrorDescription";

		/// <summary>
		/// Status description.
		/// </summary>
		public const string DescriptionAttribute = "Description";

		/// <summary>
		/// Investigation's state value in progress.
		/// </summary>
		public const string StateInProgressValue = "InProgress";

		/// <summary>
		/// Investigation's state value completed.
		/// </summary>
		public const string StateCompletedValue = "Completed";

		/// <summary>
		/// Investigation's state value error.
		/// </summary>
		public const string StateFailedValue = "Failed";

		/// <summary>
		/// Investigation's state value CompletedPartially.
		/// </summary>
		public const string StateCompletedPartiallyValue = "CompletedPartially";

		/// <summary>
		/// Investigation status start command value.
		/// </summary>
		public const string StartCommandValue = "Start";

		/// <summary>
		/// Investigation status stop command value.
		/// </summary>
		public const string StopCommandValue = "Stop";

		/// <summary>
		/// Investigation status clear command value.
		/// </summary>
		public const string ClearCommandValue = "Clear";

		/// <summary>
		/// Gets investigation settings Id.
		/// </summary>
		public static readonly Guid InvestigationObjectNodeName = new Guid("{C22DBA8D-BFC0-4A53-B047-87AD48AAF4F1}");
	}
}
