namespace Ellavan.SQLA.Library.VegaConfiguration {
	/// <summary>
	/// Configuration server paths of the SQL auditing settings. Paths that start with SolutionsPath
	/// are followed by a managed object's id and one of the "/..." sections; the others are global.
	/// </summary>
	public static class ConfigPath {
		public const string SolutionsPath = "monitoringobjects/";

		public const string SQLA_ConnectionPath = "/ConnectionConfiguration";
		// The section is named as DataClassificationConfig requires its node to be named.
		public static readonly string SQLA_DataClassification = "/" + ResourceStrings2.GetString(-49761021);
		public const string SQLA_Notifications_EmailsPath = "/Notifications/Emails";
		public const string SQLA_SummaryNotification = "/Notifications/CollectionComparisionNotification";

		public const string SQLA_Counters = "/SQLAnalyzer/SQLAnalyzer/Counters";
		public const string SQLA_Counters_CollectCounters = "CollectCounters";
		public const string SQLA_Counters_CollectInterval = "CollectInterval";

		public const string Services_DataClassification = "/Services/DataClassification";
		public const string Services_DataClassification_Enabled = "Enabled";
	}
}
