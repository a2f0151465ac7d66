/*
 * Describes one shared folder on a server: its name, the local folder it exposes, its permission
 * SDDL and its user limit, plus the node it belongs to. It builds UNC paths from the server and
 * share names, and SharePath uses it for both UNC and local path construction.
 */
using System;

using Lorvera.NetSharing;
using FSCRLib.ServerSessions.Version1.ServerAnalysis;

namespace FSCRLib.ServerSessions.Version1.ShareAnalysis
{
	[Serializable]
	public class ShareInfo
	{
		string serverName;

		//
		// shared folder name
		//
		string shareName;

		//
		// path of the folder being shared
		//
		string localPath;

		//
		// security descriptor sddl that defines share permissions
		// http://technet.microsoft.com/en-us/library/cc961992.aspx
		// http://technet.microsoft.com/en-us/library/cc957097.aspx
		// http://technet.microsoft.com/en-us/library/cc961980.aspx
		//
		string sharePermissionsSddl;

		//
		// maximum number of concurrent connections that the share 
		// can support
		//
		int userLimit;

		/// <summary>
		/// Node is excluded from XML serialization, so a deserialized share has no node until one
		/// is assigned.
		/// </summary>
		BaseNode node;

		public ShareInfo(BaseNode node) {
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

		public string ServerName{
			get { 
				return this.serverName;
			}
			set {
				this.serverName = value; 
			}
		}

		public string ShareName{
			get{
				return this.shareName;
			}
			set{
				this.shareName = value;
			}
		}

		public string LocalPath{
			get {
				return this.localPath;
			}
			set {
				this.localPath = value;
			}
		}

		public string SharePermissionsSddl	{
			get{
				return this.sharePermissionsSddl;
			}
			set{
				this.sharePermissionsSddl = value;
			}
		}

		public int UserLimit{
			get{
				return this.userLimit;
			}
			set{
				this.userLimit = value;
			}
		}

		/// <summary>
		/// Gives the UNC path of the share root by passing an empty folder path.
		/// </summary>
		public string GetShareUncPath() {
			return GetShareUncPath(string.Empty);
		}

		/// <summary>
		/// Starts from two backslashes plus the server name, then lets Funcs.Combine append the
		/// share name and folderPath. A null serverName yields just the two-backslash prefix.
		/// </summary>
		public string GetShareUncPath(string folderPath) {
            return Funcs.Combine(
                "\\\\" + serverName, 
                new string[] {
                    shareName, folderPath});
        }
	}
}
