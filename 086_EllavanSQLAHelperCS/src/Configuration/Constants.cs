/*
 * Item node type names that ConfigurationHelper matches ordinally and case-sensitively.
 */
namespace Ellavan.SQLA.Helper.CS.Configuration {
	public static class Constants {
		public const string SqlaServerItemType = "sqlserver";
		public const string SqlaAgItemType = "sqlserver_ag";
	}
}
