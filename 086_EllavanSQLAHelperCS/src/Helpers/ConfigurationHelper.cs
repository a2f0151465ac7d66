/*
 * Loads a monitoring object's scope, streams and omit nodes from the config server by id-based
 * paths, returning objects built from clones of them. It also derives local archive folder paths
 * and tests node type strings against the SQL server item type constants.
 */
#region

using System;
using System.IO;

using Ellavan.AuditCore;
using Ellavan.SQLA.Helper.CS.Configuration;

#endregion

namespace Ellavan.SQLA.Helper.CS.Helpers {
	public static class ConfigurationHelper {
		#region Public methods

		/// <summary>
		///     Loads data from watching scope tree
		/// </summary>
		/// <param name="configServer">AuditCore config server</param>
		/// <returns>Object with current configuration</returns>
		public static ScopeProvider LoadScopeConfiguration(IConfigServer configServer, string moId) {
			// Clones are taken inside the using blocks because both retrieved nodes are disposed
			// as soon as the method returns.
			using (IACNode scope = configServer.RetrieveByPath("monitoringobjects/" + moId + "/scope"))
			using (IACNode streams = configServer.RetrieveByPath("monitoringobjects/" + moId + "/streams")) {
				return new ScopeProvider(scope.CloneNode(true), streams.CloneNode(true));
			}
		}

		/// <summary>
		/// Loads data from omit node if there is any, otherwise returns new empty list.
		/// </summary>
		/// <param name="configServer">AuditCore config server</param>
		/// <returns>List of omits read from the omit node</returns>
		public static OmitInfoList LoadUIOmits(IConfigServer configServer, string moId) {
			// Unlike scope and streams, the omit node is optional, so a missing one gives null
			// here.
			IACNode omitNode = configServer.RetrieveByPathIfExists("monitoringobjects/" + moId + "/omit");

			if (omitNode != null) {
				using (omitNode) {
					var omitList = new OmitInfoList(omitNode.CloneNode(true));
					return omitList;
				}
			}
			return new OmitInfoList(null);
		}

		public static string GetLocalSavePath(ShortTermArchive shortTerm) {
			return Environment.ExpandEnvironmentVariables(shortTerm.Path);
		}

		public static string GetBuffersPath(ShortTermArchive shortTerm, string moId) {
			string localSavePath = GetLocalSavePath(shortTerm);

			// The id is appended with no separator: Path "C:\Arch" and moId "42" give
			// "C:\Arch\buffers42"; GetCommonPath does the same with "common".
			return Path.Combine(localSavePath, "buffers" + moId);
		}

		public static string GetCommonPath(ShortTermArchive shortTerm, string moId) {
			string localSavePath = GetLocalSavePath(shortTerm);

			return Path.Combine(localSavePath, "common" + moId);
		}

		public static bool CheckSqlaItemTypes(IACNode itemNode) {
			string itemNodeType = itemNode.GetNodeType();

			// Ordinal compare is exact and case-sensitive, so "SqlServer" matches neither
			// constant; both "sqlserver" and "sqlserver_ag" return true.
			StringComparer stringComparer = StringComparer.Ordinal;
			if (stringComparer.Compare(itemNodeType, Constants.SqlaServerItemType) == 0) {
				return true;
			}
			if (stringComparer.Compare(itemNodeType, Constants.SqlaAgItemType) == 0) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Narrower than CheckSqlaItemTypes: takes the type string directly and accepts only
		/// "sqlserver", not "sqlserver_ag".
		/// </summary>
		public static bool CheckSqlaSitItemTypes(string itemNodeType) {
			StringComparer stringComparer = StringComparer.Ordinal;
			if (stringComparer.Compare(itemNodeType, Constants.SqlaServerItemType) == 0) {
				return true;
			}
			return false;
		}

		#endregion
	}
}
