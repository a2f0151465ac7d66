/*
 * Constant XML element names, attribute names and the root namespace used when audit configuration
 * is serialized. Because these are const, referencing assemblies compile the values in, so
 * changing a value changes the XML only after those assemblies are rebuilt.
 */
namespace Ellavan.Spa.Services.Interfaces
{
	public static class SerializeProperties
	{
		public const string AuditConfigurationElementName = "AuditConfiguration";

		public const string MonitoredConfigurationElementName = "MonitoredConfiguration";

		public const string FarmElementName = "Farm";

		public const string WebAppsElementName = "WebApps";

		public const string WebAppAuditItemElementName = "WebAppAuditItem";

		public const string SitesElementName = "Sites";

		public const string SiteAuditItemElementName = "SiteAuditItem";

		public const string SiteAuditOperationsElementName = "SiteAuditOperations";

		public const string WebAuditOperationsElementName = "WebAuditOperations";

		public const string ListAuditOperationsElementName = "ListAuditOperations";

		public const string ItemAuditOperationsElementName = "ItemAuditOperations";

		/// <summary>
		/// Element name for each entry in a serialized array.
		/// </summary>
		public const string ArrayItemElementName = "Item";

		public const string StatusElementName = "Status";

		public const string FilterAttributeName = "Filter";

		/// <summary>
		/// The strings "1", "2" and "4" equal the numeric bits of AuditOperationFilters, so the XML
		/// shows each scope as its bit value.
		/// </summary>
		public const string ThisObjectElementName = "1";

		public const string ThisObjectChildsOnlyElementName = "2";

		public const string AllChildObjectsElementName = "4";

		/// <summary>
		/// XML namespace shared by the serialized configuration elements.
		/// </summary>
		public const string RootNamespace = "http://ellavan.com/SharePoint/schemas";
	}
}
