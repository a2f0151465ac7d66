/*
 * Locates a path inside a share and converts it to a UNC form for nesting checks or to a LocalPath
 * on the share's server. It relies on Share being set for every conversion.
 */
using System;

using Lorvera.NetSharing;
using FSCRLib.ShareAnalysis;

namespace FSCRLib.ServerSessions.Version1.ShareAnalysis
{
	[Serializable]
	public class SharePath
	{
		ShareInfo share;

		string pathOnShare;
		
		public SharePath(ShareInfo si) {
			this.share = si;
		}

		public ShareInfo Share {
			get {
				return this.share;
			}
			set {
				this.share = value;
			}
		}

		public string PathOnShare	{
			get {
				return this.pathOnShare;
			}
			set {
				this.pathOnShare = value;
			}
		}

		public string ConstructUncPath() {
			return share.GetShareUncPath(this.pathOnShare);
		}

		public LocalPath ConstructLocalPath() {
			var localPath = new LocalPath(this.share.Node);
            localPath.ServerName = Share.ServerName;
            // Joins the share's local folder with the path inside the share and strips the
            // trailing slash, matching how LocalPath compares paths.
            localPath.PathOnServer = Funcs.RemoveTrailingSlash(Funcs.Combine(share.LocalPath, new string[] { pathOnShare }));
			return localPath;
		}

		public bool CheckNesting(SharePath subPath, bool strict) {
			if (subPath == null)
				throw new ArgumentNullException("subPath");
			// Both paths are compared in UNC form, so nesting is judged across share and server
			// names.
			return ShareHelper.CheckDereferencedPathNesting(
					this.ConstructUncPath(),
					subPath.ConstructUncPath(),
					strict);
		}

		public SharePath Clone() {
			// The clone is shallow, so it refers to the same ShareInfo object as the original.
			return (SharePath)this.MemberwiseClone();
		}
	}
}
