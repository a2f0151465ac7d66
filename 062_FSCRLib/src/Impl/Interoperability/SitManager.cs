/*
 * Lists, deletes and converts import snapshots stored for managed objects on one server, reading
 * session data through two session keepers built for the full edition. Every file-system and
 * keeper read runs inside an impersonation context from a provider built from the optional
 * credentials, and results are copied into lists inside that scope. Callers identify a snapshot by
 * its start time cut to whole seconds in UTC. Removal and conversion find the session again by
 * comparing its cut start time with the time the caller passes back. Disposing the manager
 * disposes the impersonation provider when it is disposable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Principal;
using FSCRLib.Omits;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.ServerSessions.Version2;
using FSCRLib.Sessions;
using FSCRLib.Sessions.FSCRSessions;
using FSCRLib.Sessions.FSCRSessions.Version2;
using FSCRLib.StaticReports.DataBase;
using FSCRLib.StaticReports.Interoperability;
using FSCRLib.Storage;

namespace FSCRLib.Impl.Interoperability
{
	internal class SitManager : IDisposable
	{
		/// <summary>
		/// Null credentials leave mLogonCredentials null. That null is still passed to the
		/// impersonation provider and later to the import helper.
		/// </summary>
		public SitManager(string lts, NetworkCredential ltsCredentials)
		{
			mLts = lts;
			mFscrSessionKeeper = new FscrSessionKeeper(lts, true, new ErrorTracer());
			mServerSessionKeeper = new ServerSessionKeeper(lts, EditionType.FullEdition, true, new ErrorTracer());
			if (ltsCredentials != null) mLogonCredentials = new LogonCredentials(ltsCredentials.UserName, ltsCredentials.Password);
			mTempAccessor = new ImpersonationContextProvider(mLogonCredentials);
		}

		/// <summary>
		/// Builds one entry per managed object directory under the server's data folder, keyed by
		/// the directory name, each holding that object's qualifying snapshot times; a missing data
		/// folder gives an empty dictionary.
		/// </summary>
		internal IDictionary<string, ICollection<DateTime>> EnumerateSnapshots()
		{
			IDictionary<string, ICollection<DateTime>> o = new Dictionary<string, ICollection<DateTime>>();
			foreach (var domain in EnumerateDomainsAsync(mLts))
			{
				o.Add(domain, EnumerateSnapshots(domain));
			}
			return o;
		}
		
		private ICollection<string> EnumerateDomainsAsync(string aLts)
		{
			ICollection<string> o;
			using(mTempAccessor.GetImpersonationContext())
			{
			    // EnumerateDomainsInternal is a lazy iterator, so copying it into a list here
			    // makes the directory scan run while the impersonation context is still active.
			    o = new List<string>(EnumerateDomainsInternal(aLts));
			}
			return o;
		}

		/// <summary>
		/// Keeps only sessions whose TaskInfo is present with SessionImport set and that
		/// IsFullDomain confirms; domain must be a GUID string or DomainToMoId throws
		/// FormatException.
		/// </summary>
		internal ICollection<DateTime> EnumerateSnapshots(string domain)
		{
			string managedObjectId = DomainToMoId(domain);
			
			List<FscrSession> fscrSessions;
			
			using(mTempAccessor.GetImpersonationContext())
			{
			    fscrSessions = new List<FscrSession>(mFscrSessionKeeper.Get(managedObjectId));
			}

			List<DateTime> o = new List<DateTime>();
			foreach (var fscrSession in fscrSessions)
			{
				if ((fscrSession.TaskInfo != null) && fscrSession.TaskInfo.SessionImport)
					if (IsFullDomain(fscrSession, managedObjectId)) o.Add(CutToSeconds(fscrSession.StartTime));
			}
			return o;
		}

		private static IEnumerable<string> EnumerateDomainsInternal(string aLts)
		{
			string dataDir = FSSnapFunctions.GetManagedObjectDataDir(aLts, string.Empty, EditionType.FullEdition);
			if (Directory.Exists(dataDir))
			{
				var sessionhelper = new ServerSessionHelper(true, new ErrorTracer());
				foreach (var directory in new DirectoryInfo(dataDir).GetDirectories())
				{
					var managedObjectID = directory.Name;
					// A directory counts as a managed object only when at least one server
					// directory exists for it.
					if (sessionhelper.GetServerDirs(aLts, managedObjectID, EditionType.FullEdition).Count > 0) yield return managedObjectID;
				}
			}
		}

		/// <summary>
		/// Returns true as soon as any server session of the snapshot has a file name that matches,
		/// ignoring case, one of the sessions the server keeper holds for that server; a snapshot
		/// with no server sessions gives false.
		/// </summary>
		private bool IsFullDomain(FscrSession fscrSession, string managedObjectId)
		{
			foreach (ServerSession serverSession in fscrSession.ServerSessions)
			{
				ServerSession sampleSession = serverSession;
				using(mTempAccessor.GetImpersonationContext())
				{
				    var sessions = new List<ServerSession>(mServerSessionKeeper.Get(managedObjectId, sampleSession.ServerName));
				    if (sessions.Exists(x => StringComparer.OrdinalIgnoreCase.Equals(x.FileName, sampleSession.FileName)))
					    return true;
				}
			}
			return false;
		}

		private static string DomainToMoId(string domain)
		{
			return Funcs.MoIdToString(new Guid(domain));
		}

		/// <summary>
		/// Integer division drops sub-second ticks, so 12,345,678 ticks become 1 × 10,000,000 =
		/// 10,000,000. The result is always marked UTC whatever the input kind.
		/// </summary>
		private DateTime CutToSeconds(DateTime dateTime)
		{
			return new DateTime(dateTime.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
		}

		internal void RemoveSnapshots(string aLts, string domain, DateTime aStartTime)
		{
			var managedObjectId = DomainToMoId(domain);
			
			FscrSession mySession = null;
			using(mTempAccessor.GetImpersonationContext())
			{
			    foreach (var fscrSession in mFscrSessionKeeper.Get(managedObjectId))
				    if (CutToSeconds(fscrSession.StartTime) == aStartTime)
				    {
					    mySession = fscrSession;
					    break;
				    }
			}

			// No session has that cut start time.
			if (mySession == null)
				throw new ArgumentOutOfRangeException();
            
			using(mTempAccessor.GetImpersonationContext())
			{
			    SessionHelper.DeleteSession2(aLts, domain, mySession);
			}
		}

		internal void ConvertSnapshot(string aLts, string domain, DateTime aStartTime, string aResultDir)
		{
			var managedObjectId = DomainToMoId(domain);
			
			FscrSession mySession = null;
			using (mTempAccessor.GetImpersonationContext())
			{
			    foreach (FscrSession fscrSession in mFscrSessionKeeper.Get(managedObjectId))
				    if (CutToSeconds(fscrSession.StartTime) == aStartTime)
				    {
					    mySession = fscrSession;
					    break;
				    }
			}

			if (mySession == null)
				throw new ArgumentOutOfRangeException();

			// The scratch directory gets a random name under aResultDir. The finally block
			// disposes its cleaner whether the import succeeds or throws.
			var tempCleaner = new TempPathCleaner(Funcs.Combine(aResultDir, Path.GetRandomFileName()));
			try
			{
				Directory.CreateDirectory(tempCleaner.TempDir);
				var importOptions = new SitImportOptions();
				importOptions.DaclOptions.EnableS4uDebugMode = false;

				// Ownership, null mask and omitted token groups come from the snapshot's task
				// settings; without task settings they default to off and an empty group list.
				if (mySession.TaskInfo != null)
				{
					importOptions.DaclOptions.IncludeOwnership = mySession.TaskInfo.SitIncludeOwnership;
					importOptions.DaclOptions.StoreNullMask = mySession.TaskInfo.SitStoreNullMask;
					var omitListProvider = new OmitListProvider(mySession.TaskInfo.UnescapedProfileName, mySession.TaskInfo.DoNotFollowDfsLinks, new ErrorTracer());
					importOptions.DaclOptions.OmitTokenGroups = omitListProvider.GetOmitTokeGroupsList().GetSidList(mySession.TaskInfo.UnescapedProfileName);
				}
				else
				{
					importOptions.DaclOptions.IncludeOwnership = false;
					importOptions.DaclOptions.StoreNullMask = false;
					importOptions.DaclOptions.OmitTokenGroups = new List<SecurityIdentifier>();
				}
				var importHelper = new ImportHelper3(mLogonCredentials, importOptions, tempCleaner.TempDir);
				var fscrLtsDataDir = FSSnapFunctions.GetManagedObjectDataDir(aLts, managedObjectId, EditionType.FullEdition);
				importHelper.ImportFscrSession(fscrLtsDataDir, mySession, mySession.TaskInfo.DaclReporting, false, mySession.TaskInfo.DaclWithShareLevelReporting, null, string.Empty, aResultDir);
			}
			finally
			{
				tempCleaner.Dispose();
			}
		}

		#region IDisposable implementation
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			IDisposable iOwnTempAccessor = mTempAccessor as IDisposable;
			if (iOwnTempAccessor != null) iOwnTempAccessor.Dispose();
		}
		#endregion IDisposable implementation

		private string mLts;
		private FscrSessionKeeper mFscrSessionKeeper;
		private ServerSessionKeeper mServerSessionKeeper;
		private IImpersonationContextProvider mTempAccessor;
		private LogonCredentials mLogonCredentials;
	}
}
