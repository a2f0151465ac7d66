/*
 * Imports a full snapshot session into the snapshot database, one server session at a time. The
 * import first merges the account tables from every server's AD user snapshots, then builds the
 * converter and opens the database session. It then streams the first file system snapshot of each
 * server through impersonated reading, converts every unfiltered object and saves it under its
 * parent's id. When any of the DACL, SACL or share-level flags is set, each object is also given
 * the ACL of the deepest share that contains it. After each server the rows are flushed and
 * listeners receive the manager's row counters.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DataHelpers;
using FSCRLib.DataCollectors;
using FSCRLib.ServerAnalysis;

using FSCRLib.Sessions.FSCRSessions.Version2;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;
using FSCRLib.ServerSessions.Version2;
using FSCRLib.ShareAnalysis;
using FSCRLib.ActiveDirectory;
using FSCRLib.ServerSessions;
using sessioninterfaces.SRSConfigurationReporting;
using System.Security.AccessControl;

namespace FSCRLib.StaticReports.DataBase
{
	/// <summary>
	/// Owns the import converter and the impersonation provider and disposes them; the database
	/// manager is passed in and is not disposed here.
	/// </summary>
	public class ImportHelper2 : IDisposable
	{
		public ImportHelper2(SnapshotDatabaseManager2 manager, LogonCredentials cred, SitImportOptions opt)
		{
			if (manager == null)
				throw new ArgumentNullException("manager");
			_manager = manager;
		    // The unknown-account listener is bound to the same manager and is passed to the
		    // ACL-aware conversion for every object.
		    listener = new UnknownAccountListener(manager);

		    provider = new ImpersonationContextProvider(cred);
			_sitImportOptions = opt;
			// Bulk limits are pushed to the manager here, so they apply to every save made through
			// this helper.
			manager.BulkLimits = opt.BulkLimits;
			pathChain = new PathChain();
		}

		/// <summary>
		/// The listener is subscribed twice: to the manager's bulk-insert event and to this class's
		/// end-of-server event. With ObjectImportTracer, the first path traces only after its
		/// interval has passed, and the second always traces.
		/// </summary>
		public void AddListener(IObjectImportListener2 ioil)
		{
			_manager.BulkInsertEvent += ioil.OnSave;
            RaiseSnapshotImportedEvent += ioil.OnSave;
		}

        private event SnapshotImportedEventHandler RaiseSnapshotImportedEvent;
        protected virtual void RaiseSnapshotImportedEventEvent(IDictionary<string, long> counters)
        {
            // The delegate is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var localEvent = RaiseSnapshotImportedEvent;
            if (localEvent != null)
            {
                localEvent(counters);
            }
        }

        /// <summary>
        /// The account table has to be complete before the SID provider and converter are built,
        /// which is why all servers' AD snapshots are read in a first pass before any objects are
        /// imported.
        /// </summary>
        public void ImportFscrSession(string reposPath, Guid moId, FscrSession session, bool processDacl, bool processSacl, bool processDaclWithShareLevel)
		{
			if (session == null)
			{
				throw new ArgumentNullException("session");
			}

			ImportInfo ii;

			AccountTable accounts = new AccountTable();

			var helper = new ServerSessionHelper(true, new ServerAnalysis.ErrorTracer());

			foreach (var ss in session.ServerSessions)
			{
				var sessionDir = helper.GetServerSessionDir(reposPath, Funcs.MoIdToString(moId), ss.ServerName, EditionType.FullEdition);
				if (processDacl || processSacl || processDaclWithShareLevel)
				{
					// Account files are only read when some ACL flag is set; otherwise the table
					// stays empty and objects are converted without accounts.
					foreach (string file in ss.AdUsersSnapshots)
						using (provider.GetImpersonationContext())
						{
							var path = Funcs.Combine(sessionDir, file);
							// Each file is read under the impersonation context, and its keys go
							// to accounts.Replace in server order.
							accounts.Replace(AccountTableIo.ReadAccountTable(path).Keys);
						};
				}
			}

			HashSet20<BaseNode> processed;

			SurrogateSidProvider sidProvider = new SurrogateSidProvider(accounts);
			// A new converter is created on every call and replaces the field, so the ACL
			// processor set up next belongs to this session only.
			_importConverter = new ImportConverter(sidProvider);
			_importConverter.InitAclProcessor(_sitImportOptions.DaclOptions);

			Tracer.TraceFormatInfo("ProcessDacl {0} StartTime {1}", processDacl || processSacl || processDaclWithShareLevel, session.StartTime);

			// With any ACL flag set, the session is opened with the security names of all
			// collected accounts; otherwise only with the start time.
			if (processDacl || processSacl || processDaclWithShareLevel)
			{
				var securityInfo = ImportConverter.ConvertToSecurityNames(accounts.Keys);

				_manager.InitializeSession(securityInfo, session.StartTime);
			}
			else
				_manager.InitializeSession(session.StartTime);

			Tracer.TraceInfo("ReadingServerSessions");

			foreach (var ss in session.ServerSessions)
			{
				// Each server gets a fresh set seeded with its own node, which is passed to the
				// converter as ServerNodes.
				processed = new HashSet20<BaseNode>();
				processed.Put(ss.Node);
				string snapshotDir = helper.GetServerSessionDir(reposPath, Funcs.MoIdToString(moId), ss.ServerName, EditionType.FullEdition);
				if (ss.FileSystemSnapshots.Count > 0)
				{
					// Only the first file system snapshot of a server session is imported; servers
					// with none are only traced.
					var fileSystemSnapshot = ss.FileSystemSnapshots[0];

					Tracer.TraceFormatInfo("Processing {0} ({1} snapshot objects)", ss.ServerName, fileSystemSnapshot.Count);

					var snapshotHelper = new SnapshotReader(snapshotDir, fileSystemSnapshot);

					// The flags choose the overload: the ACL-aware one also needs the share paths
					// and the full ImportInfo.
					if (processDacl || processSacl || processDaclWithShareLevel)
					{
						ii = new ImportInfo();
						ii.Accounts = accounts;
						ii.Node = ss.Node;
						ii.ProcessDacl = processDacl;
						ii.ProcessSacl = processSacl;
						ii.ProcessDaclWithShareLevel = processDaclWithShareLevel;
						ii.ServerNodes = processed;
						ii.SessionDate = session.StartTime;
						ProcessSessionData(snapshotHelper, ss.SharePaths, ii);
					}
					else
						ProcessSessionData(snapshotHelper, session.StartTime, accounts, ss.Node);
				}
				else
				{
					Tracer.TraceFormatInfo("Server session {0} has no snapshot files", ss.ServerName);
				}
				// The ACL processor is cleared after every server, including servers that had no
				// snapshot.
				_importConverter.ClearAclProcessor();
			}
		}


		/// <summary>
		/// Imports one server without ACL data. An object whose conversion throws is traced and
		/// skipped, so one bad entry does not stop the server. Each saved object's new id is added
		/// to pathChain under its path, and the same pathChain supplies the parent id for the
		/// objects that follow.
		/// </summary>
		private void ProcessSessionData(SnapshotReader snap, DateTime sessionDate, AccountTable sessionData, BaseNode baseNode)
		{
			FSObject obj;

			ConveyerToReader<FSObject> reader = new ConveyerToReader<FSObject>(new ImpersonatedInput<FSObject>(snap, provider));

			foreach (FSObject fsObj in reader)
			{
				obj = fsObj;

				// Objects whose filtering mark has the Filtered bit set are never converted or
				// saved.
				if (((obj.FilteringMark & Filtering.Filtered) == Filtering.Filtered))
					continue;

				IConfRepObjectValue2 cov = null;
				try
				{
					cov = _importConverter.ConvertFSObjToObjectValue(obj, sessionDate, sessionData, baseNode.ServerData.ServerName);
				}
				catch(Exception e)
				{
					Tracer.TraceFormatInfo(TraceLevel.Level100, e.Message);
					continue;
				}
				int parentObjectId = pathChain.GetParentObjectIdByPath(obj.ObjectPath);

				int newObjectId = _manager.SaveSnapshotToDatabase(cov, parentObjectId);

				pathChain.AddObject(obj.ObjectPath, newObjectId);
			}
            // Flushing before the event is raised means listeners see counters that include the
            // last partial batch.
            _manager.Flush();
            RaiseSnapshotImportedEventEvent(_manager.TableRows);
		}

		/// <summary>
		/// Imports one server with ACL data. A ResourceManagerException is rethrown and ends the
		/// whole import, while any other conversion error skips just that object. An object that
		/// lies under no share also falls into that second case, because GetShareAcl throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private void ProcessSessionData(SnapshotReader snap, ICollection<SharePath> shares, ImportInfo imInfo)
		{
			FileSystemSecurity xAcl;
			// Share paths are keyed with a path comparer; when two shares have the same UNC path,
			// the one enumerated later wins.
			var sharePermissions = new Dictionary<string, FileSystemSecurity>(new FSObjectPathEqualityComparer());

			//create DACLs for the shares
			foreach (var sharePath in shares)
			{
				xAcl = sharePath.Share.SharePermissions;
				//if there are no share permissions create dummy acl so all the access
				//will be removed from inherited objects (which may have permissions derived from share permissions)
				if (xAcl == null)
				{
					xAcl = new DirectorySecurity();
					xAcl.SetSecurityDescriptorSddlForm(string.Empty, AccessControlSections.All);
				}
				sharePermissions[sharePath.Share.ConstructUncPath()] = xAcl;
			}

			ConveyerToReader<FSObject> reader = new ConveyerToReader<FSObject>(new ImpersonatedInput<FSObject>(snap, provider));

			foreach (FSObject fso in reader)
			{
				if ((fso.FilteringMark & Filtering.Filtered) == Filtering.Filtered)
					continue;

				ConfRepObjectValue2 cov = null;
				try
				{
					cov = _importConverter.ConvertFSObjToObjectValue(fso, GetShareAcl(sharePermissions, fso.ObjectPath), imInfo, listener);
				}
				catch (ResourceManagerException)
				{
					throw;
				}
				catch (Exception e)
				{
					Tracer.TraceInfo(TraceLevel.Level100, e);
					continue;
				}
				int parentObjectId = pathChain.GetParentObjectIdByPath(fso.ObjectPath);

				int newObjectId = _manager.SaveSnapshotToDatabase(cov, parentObjectId);

				pathChain.AddObject(fso.ObjectPath, newObjectId);
			}

			_manager.Flush();
			RaiseSnapshotImportedEventEvent(_manager.TableRows);
		}

		/// <summary>
		/// Returns the ACL of the longest share path that nests the given path, with trailing
		/// slashes ignored when lengths are compared. For example, with shares \\srv\data and
		/// \\srv\data\hr, the path \\srv\data\hr\a.txt gets the \\srv\data\hr entry. On equal
		/// lengths, the share found first is kept.
		/// </summary>
		static FileSystemSecurity GetShareAcl(IDictionary<string, FileSystemSecurity> shares, string path)
		{
			string share = null;
			foreach (string sharePath in shares.Keys)
			{
				if (ShareHelper.CheckDereferencedPathNesting(sharePath, path, false))
				{
					if (share == null || Funcs.RemoveTrailingSlash(share).Length < Funcs.RemoveTrailingSlash(sharePath).Length)
					{
						share = sharePath;
					}
				}
			}

			if (share == null)
			{
				throw new ArgumentOutOfRangeException("path", path, null);
			}
			return shares[share];
		}

        private delegate void SnapshotImportedEventHandler(IDictionary<string, long> counters);

		#region IDisposable Members

		public void Dispose()
		{
		    // Dispose(bool dispose) below.
		    Dispose(true);
		    // Take yourself off of the GC queue, we don't need to finalize anymore.
		    GC.SuppressFinalize(this);
		}

		// Dispose(bool dispose) executes in two distinct scenarios.
		// If dispose parameter equals true then it will clean up
		// all managed and unmanaged resources. 
		// If disposing equals false then the method
		// has been called by the runtime from inside the finalizer
		// and so dont reference managed resource
		protected virtual void Dispose(bool disposing)
		{
			// Managed members are released only when called from Dispose; the finalizer path does
			// nothing.
			if (disposing)
			{
				if (_importConverter != null)
				{
					_importConverter.Dispose();
				}
	            if (provider != null)
	                provider.Dispose();
			}
		}

		#endregion

		private ImportConverter _importConverter;
		private readonly SnapshotDatabaseManager2 _manager;
		private readonly SitImportOptions _sitImportOptions;
		/// <summary>
		/// The path chain is created once and shared by every server and every ImportFscrSession
		/// call on this instance.
		/// </summary>
		private readonly PathChain pathChain;
		private IUnknownAccountListener listener;
        readonly private ImpersonationContextProvider provider;
	}

	/// <summary>
	/// Carries the per-server settings for the ACL-aware conversion; ImportFscrSession fills in a
	/// new instance for each server that has a snapshot.
	/// </summary>
	class ImportInfo
	{
		public DateTime SessionDate
		{
			get
			{
				return sessionDate;
			}
			set
			{
				sessionDate = value;
			}
		}

		public AccountTable Accounts
		{
			get
			{
				return accounts;
			}
			set
			{
				accounts = value;
			}
		}

		public ServerAnalysis.BaseNode Node
		{
			get
			{
				return node;
			}
			set
			{
				node = value;
			}
		}

		public HashSet20<ServerAnalysis.BaseNode> ServerNodes
		{
			get
			{
				return serverNodes;
			}
			set
			{
				serverNodes = value;
			}
		}

		public bool ProcessDacl
		{
			get
			{
				return processDacl;
			}
			set
			{
				processDacl = value;
			}
		}

		public bool ProcessSacl
		{
			get
			{
				return processSacl;
			}
			set
			{
				processSacl = value;
			}
		}

		/// <summary>
		/// True if DACL requested and effective permissions need to be processed using share DACL
		/// </summary>
		public bool ProcessDaclWithShareLevel
		{
			get
			{
				return processDaclWithShareLevel;
			}
			set
			{
				processDaclWithShareLevel = value;
			}
		}

		private DateTime sessionDate;
		private AccountTable accounts;
		private ServerAnalysis.BaseNode node;
		private HashSet20<ServerAnalysis.BaseNode> serverNodes;
		private bool processDacl;
		private bool processSacl;
		private bool processDaclWithShareLevel;
	}
}
