/*
 * Identifies a path on a particular server and optionally links it to its node. Equality ignores
 * case and trailing slashes and does not depend on Node, so equal paths can come from different
 * node objects.
 */
using System;

using FSCRLib.ServerSessions.Version1.ServerAnalysis;

namespace FSCRLib.ServerSessions.Version1.ShareAnalysis
{
	[Serializable]
	public class LocalPath
	{
		BaseNode node;
			
		string serverName;

		string pathOnServer;

		public LocalPath(BaseNode node) {
			this.node = node;
		}

		[System.Xml.Serialization.XmlIgnore]
		public BaseNode Node {
			get {
				return this.node;
			}
			set {
				this.node = value;
			}
		}

		public string ServerName {
			get {
				return this.serverName;
			}
			set {
				this.serverName = value;
			}
		}

		public string PathOnServer {
			get {
				return this.pathOnServer;
			}
			set {
				this.pathOnServer = value;
			}
		}

		public override bool Equals(object obj) {
			LocalPath local = obj as LocalPath;
			if (local == null)
			{
				return false;
			}
			// For example, server "SRV" with path "C:\Data\" equals server "srv" with path
			// "c:\data", because both paths are compared after trailing slash removal.
			return StringComparer.OrdinalIgnoreCase.Equals(Funcs.RemoveTrailingSlash(local.PathOnServer), Funcs.RemoveTrailingSlash(this.PathOnServer))
			       && StringComparer.OrdinalIgnoreCase.Equals(local.serverName, this.ServerName);
		}

		public override int GetHashCode() {
			// Normalises the same way Equals does, with null treated as empty, so equal instances
			// hash alike.
			var first = Funcs.RemoveTrailingSlash(this.PathOnServer) ?? string.Empty;
			var second = this.ServerName != null ? this.ServerName : string.Empty;

			return StringComparer.OrdinalIgnoreCase.GetHashCode(first) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(second);
		}
	}
}
