/*
 * Records one server collection session: its timing, edition and version, the snapshot, changes,
 * event log and error files it produced, and the analysed server nodes. Node is the session's own
 * server; NodeList holds every node, including that one after conversion. ConvertFrom, from
 * IConverter, builds a session of this shape from a Version0 session. It maps the older file type
 * enums to integer codes and splits each old node's server data into separate ServerData and
 * VolumeData objects. File names come from StartTime, so StartTime must be set before FileName or
 * GenerateChangesFileName is used.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using FSCRLib.ConfigVersion;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions.Version1.ShareAnalysis;
using FSCRLib.ServerSessions.Version1.ServerAnalysis;

namespace FSCRLib.ServerSessions.Version1
{
	[Serializable]
	public class ServerSession : IConverter
	{
		List<string> adUsersSnapshots = new List<string>();

		List<FileSystemSnapshotFile> fileSystemSnapshots =	new List<FileSystemSnapshotFile>();

		List<ChangesFile> changes = new List<ChangesFile>();

		List<Version0.EventLogFile> eventLogs = new List<Version0.EventLogFile>();

		List<string> errorFiles = new List<string>();

		List<Error> errors = new List<Error>();

		/// <summary>
		/// Defaults to the construction time in UTC; FileName and the instance
		/// GenerateChangesFileName derive from it, so changing StartTime changes both names.
		/// </summary>
		DateTime startTime = DateTime.UtcNow;

		/// <summary>
		/// Stays DateTime.MaxValue until EndTime is assigned; ConvertFrom overwrites it with the
		/// old session's value.
		/// </summary>
		DateTime endTime = DateTime.MaxValue;

		EditionType edition;

		Version version;

		List<ShareInfo> serverShares = new List<ShareInfo>();

		List<SharePath> sharePaths = new List<SharePath>();

		/// <summary>
		/// The session's own server node, chosen from NodeList by server name in ConvertFrom.
		/// </summary>
		BaseNode node;

		List<BaseNode> nodeList = new List<BaseNode>();

		bool collectAllServerShares;

		public ServerSession(){}

		/// <summary>
		/// Session server type
		/// </summary>
		public EditionType Edition {
			get {
				return this.edition;
			}
			set {
				this.edition = value;
			}
		}

		/// <summary>
		/// XmlSerializer skips this property; VersionString is the form of the same field that gets
		/// written and read back.
		/// </summary>
		[XmlIgnore]
		public Version Version {
			get {
				return this.version;
			}
			set {
				this.version = value;
			}
		}

		/// <summary>
		/// Session server version string
		/// </summary>
		public string VersionString {
			get {
				return this.version != null? this.version.ToString() : null;
			}
			set {
				// A null string stores new Version(), which is 0.0, so reading VersionString
				// afterwards gives "0.0", not null. A malformed string makes the Version
				// constructor throw.
				this.version = value != null? new Version(value) : new Version();
			}
		}

		public string ServerName {
			get {
				// Null when no node is set or the node has no ServerData.
				return this.node != null && this.node.ServerData != null ? this.node.ServerData.ServerName : null;
			}
		}

		public BaseNode Node {
			get {
				return this.node;
			}
			set {
				this.node = value;
			}
		}

		public List<FileSystemSnapshotFile> FileSystemSnapshots {
			get {
				return this.fileSystemSnapshots;
			}
		}

		public List<string> AdUsersSnapshots {
			get {
				return this.adUsersSnapshots;
			}		
		}

		public List<ChangesFile> Changes {
			get {
				return this.changes;
			}
		}

		public List<Version0.EventLogFile> EventLogs {
			get {
				return this.eventLogs;
			}
		}

		public List<string> ErrorFiles {
			get {
				return this.errorFiles;
			}
		}

		public List<Error> Errors {
			get {
				return this.errors;
			}
		}

		/// <summary>
		/// Behaviour session start time
		/// </summary>
		public DateTime StartTime{
			get{
				return this.startTime;
			}
			set{
				this.startTime = value;
			}
		}

		/// <summary>
		/// Behaviour session end time
		/// </summary>
		public DateTime EndTime{
			get{
				return this.endTime;
			}
			set {
				this.endTime = value;
			}
		}

		public string FileName {
			get {
				return FSSnapFunctions.GetSnapshotFileNameWOExt(this.startTime) + Globals.SessionFileExtension;
			}
		}

		public List<ShareInfo> ServerShares{
			get{
				return this.serverShares;
			}
		}

		public List<SharePath> SharePaths {
			get {
				return sharePaths;
			}
		}

		public List<BaseNode> NodeList {
			get {
				return this.nodeList; 
			}
		}

		public bool CollectAllServerShares {
			get {
				return this.collectAllServerShares;
			}
			set {
				this.collectAllServerShares = value; 
			}
		}

		/// <summary>
		/// Uses this session's StartTime, so the changes file name shares its time-based stem with
		/// FileName.
		/// </summary>
		public string GenerateChangesFileName(EditionType edition) {
			return GenerateChangesFileName(this.StartTime, edition);
		}

		public static string GenerateChangesFileName(DateTime date, EditionType edition) {
			return FSSnapFunctions.GetSnapshotFileNameWOExt(date) + Globals.ChangesFileExtension(edition);
		}

		/// <summary>
		/// Find event log files for the server
		/// </summary>
		public ICollection<Version0.EventLogFile> FindEventLogsByServerName(string serverName) {
			List<Version0.EventLogFile> selectedLogs = new List<Version0.EventLogFile>();
			// Matching is ordinal and case-insensitive, and a null serverName matches logs whose
			// ServerName is null. The result is a new list, empty when nothing matches.
			foreach(Version0.EventLogFile log in this.EventLogs) {
				if (0 != string.Compare(log.ServerName, serverName, StringComparison.OrdinalIgnoreCase))
					continue;
				selectedLogs.Add(log);
			}
			return selectedLogs;
		}

		#region IConverter Members

		public ICollection<Type> CanConvertFrom() {
			return new Type[] {typeof(Version0.ServerSession)};
		}

		/// <summary>
		/// Builds a fresh Version1 session and copies the old one into it, field group by field
		/// group. Lists are copied element by element, so both sessions share the same element
		/// objects. StartTime is copied at the end and Version is set to the legacy marker.
		/// </summary>
		public object ConvertFrom(object config) {
			if (config == null)
				throw new ArgumentNullException("config");
			// The type check is exact, so a subclass of Version0.ServerSession is rejected as
			// well.
			if (config.GetType() != typeof(Version0.ServerSession))
				throw new ArgumentOutOfRangeException(Funcs.Formatter("Can not create item {0} from item {1}", new object[] { config.GetType() }));
			Version0.ServerSession oldSession = (Version0.ServerSession)config;
			ServerSession newSession = new ServerSession();

			newSession.AdUsersSnapshots.Clear();
			newSession.AdUsersSnapshots.AddRange(oldSession.AdUsersSnapshots);
			
			newSession.Changes.Clear();
			foreach(Version0.ChangesFile file in oldSession.Changes) {
				int t;
				// Maps the old enum to ChangesFile's integer type code: Raw gives 0, ZipContainer
				// gives 1, any other value gives 2. For example, a ZipContainer file becomes new
				// ChangesFile(name, 1, changes, accesses).
				switch(file.FileType) {
					case Version0.ChangesFileType.Raw:
						t = 0;
						break;
					case Version0.ChangesFileType.ZipContainer:
						t = 1;
						break;
					default:
						t = 2;
						break;
				}
				ChangesFile newFile = new ChangesFile(file.FileName, t, file.ChangesCount, file.AccessesCount);
				newSession.Changes.Add(newFile);
			}

			newSession.CollectAllServerShares = oldSession.CollectAllServerShares;

			newSession.Edition = oldSession.Edition;
			newSession.EndTime = oldSession.EndTime;

			newSession.ErrorFiles.Clear();
			newSession.ErrorFiles.AddRange(oldSession.ErrorFiles);

			newSession.Errors.Clear();
			newSession.Errors.AddRange(oldSession.Errors);

			newSession.EventLogs.Clear();
			newSession.EventLogs.AddRange(oldSession.EventLogs);

			newSession.FileSystemSnapshots.Clear();
			FileSystemSnapshotFile nfsF;
			foreach(var fsF in oldSession.FileSystemSnapshots) {
				nfsF = null;
				// GZip snapshots get type code 0 and Zip snapshots get 1.
				switch (fsF.FileType) {
					case Version0.FileSystemSnapshotFileType.GZip:
						nfsF = new FileSystemSnapshotFile(fsF.FileName, 0);
						break;
					case Version0.FileSystemSnapshotFileType.Zip:
						nfsF = new FileSystemSnapshotFile(fsF.FileName, 1);
						break;
				}
				newSession.fileSystemSnapshots.Add(nfsF);								
			}

			newSession.NodeList.Clear();
			Version1.ServerAnalysis.BaseNode newServerNode;
			// Each old node is split in two. The identity fields go into a new ServerData, while
			// the path links and volumes map, which the old node kept in its server data, move
			// into a new VolumeData.
			foreach(var serNode in oldSession.NodeList) {
				
				//<------------------------ node00.Data stuff
				newServerNode = new Version1.ServerAnalysis.BaseNode();
				newServerNode.ServerData = new ServerData();

				newServerNode.ServerData.AccountDomainSid = serNode.ServerData.AccountDomainSid;
				newServerNode.ServerData.DomainDnsName = serNode.ServerData.DomainDnsName;
				newServerNode.ServerData.NetBiosName = serNode.ServerData.NetBiosName;
				newServerNode.ServerData.PrimaryDomainSid = serNode.ServerData.PrimaryDomainSid;
				newServerNode.ServerData.ServerName = serNode.ServerData.ServerName;
				newServerNode.ServerData.ServerSid = serNode.ServerData.ServerSid;

				//<------------------------ node01.Data.Volume stuff
				newServerNode.VolumeData = new VolumeData();
				newServerNode.VolumeData.PathLinks.Clear();
				// The new list holds the same PathLink objects as the old node.
				newServerNode.VolumeData.PathLinks.AddRange(serNode.ServerData.PathLinks);
				newServerNode.VolumeData.VolumesMap = serNode.ServerData.VolumesMap;

				//<------------------------ node01.ShareData stuff

				newServerNode.ShareData = serNode.ShareData;

				newSession.NodeList.Add(newServerNode);
				
				// Node becomes the converted node whose server name equals the old session's
				// ServerName, compared case-insensitively. If nothing matches, Node stays null,
				// and if several nodes match, the last one wins.
				if (StringComparer.OrdinalIgnoreCase.Equals(
				    serNode.ServerData.ServerName,
				    oldSession.ServerName))
				    newSession.Node = newServerNode;
			}
			newSession.StartTime = oldSession.StartTime;

			// The version is not taken from the old session; every converted session is marked
			// with the legacy version.
			newSession.Version = ServerSessionHelper.legacyVersion;
			return newSession;
		}

		#endregion
	}
}
