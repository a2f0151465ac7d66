/*
 * Imports the changes between a previous and a current session. For each server of the current
 * session, the matching server from the previous session is compared with it, and the differences
 * are written to a temporary accumulator file. After the comparison that file is closed and then
 * read back, with each difference converted and saved as a change row. Every listener is notified
 * after each saved change. Finally the database session is ended and the temporary directory is
 * removed.
 */
using System;
using FSCRLib.DataHelpers;
using FSCRLib.DataCollectors;
using FSCRLib.ServerAnalysis;
using FSCRLib.ShareAnalysis;
using FSCRLib.ActiveDirectory;
using FSCRLib.ServerSessions;

using FSCRLib.Sessions.FSCRSessions.Version2;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;
using FSCRLib.ServerSessions.Version2;
using System.IO;
using sessioninterfaces.SRSConfigurationReporting;

namespace FSCRLib.StaticReports.DataBase
{
	public class IncImportHelper : ImportHelperBase
	{
		/// <summary>
		/// Replays the differences without ACL data, converting each one with only the server name
		/// of its node.
		/// </summary>
		private void ReadIncrementalData(IInputProvider<SnapDiff> conveyer, DateTime date, AccountTable data)
		{
			ConveyerToReader<SnapDiff> reader = new ConveyerToReader<SnapDiff>(conveyer);
			IConfRepObjectChanges cov;
			SnapDiff sd;

			foreach (SnapDiff sdiff in reader)
			{
				sd = sdiff;

				ConfRepObjectChanges newCov = new ConfRepObjectChanges(sd.ChangeType, ConvertFSObjToObjectValue(sd.FSObject, date, data, sd.Node.ServerData.ServerName));

				cov = newCov;
				Manager.SaveChangesToDatabase(cov);

				// Listeners are called once per saved change, not once per batch.
				foreach (IObjectImportListener listener in Listeners)
					listener.OnSave();
			}
		}

		/// <summary>
		/// Replays the differences with ACL data, passing the node and both flags to the
		/// conversion; its last argument is null.
		/// </summary>
		private void ReadIncrementalData(IInputProvider<SnapDiff> conveyer, DateTime date, AccountTable data, bool processDacl, bool processSacl)
		{
			ConveyerToReader<SnapDiff> reader = new ConveyerToReader<SnapDiff>(conveyer);
			IConfRepObjectChanges cov;
			SnapDiff sd;

			foreach (SnapDiff sdiff in reader)
			{
				sd = sdiff;

				ConfRepObjectChanges newCov = new ConfRepObjectChanges(sd.ChangeType, ConvertFSObjToObjectValue2(sd.FSObject, date, data, sd.Node,
					processDacl, processSacl, null));

				cov = newCov;
				Manager.SaveChangesToDatabase(cov);

				foreach (IObjectImportListener listener in Listeners)
					listener.OnSave();
			}
		}

		public void ImportIncFscrSession(string reposPath, string managedObjectName, string tempPath, FscrSession prevSession, FscrSession session, bool processDacl, bool processSacl)
		{
			if (prevSession == null || session == null)
			{
				throw new ArgumentException(Resources.SR.GetsPreviousAndCurrentSessionsMustNotAE);
			}

			Accumulator<SnapDiff> acc = null;
			// A random file name under tempPath keeps separate imports from sharing a scratch
			// directory.
			string tempDir = Funcs.Combine(tempPath, Path.GetRandomFileName());
			Funcs.CreateDirectory(tempDir);

			AccountTable sessionData = new AccountTable();
			try
			{
				acc = new Accumulator<SnapDiff>(Funcs.Combine(tempDir, Resources.SR.ChangesTmp), false);

				SnapshotComparer comparer = new SnapshotComparer(processDacl, processSacl);
				var helper = new ServerSessionHelper(true, new ServerAnalysis.ErrorTracer());
				FscrSession prevSessionCopy = prevSession;
				foreach (ServerSession ss in session.ServerSessions)
				{
					ServerSession correspondingCacheSs = prevSessionCopy.FindServerSessionByServer(ss.ServerName);
					AccountTable accountChanges = null;
					if (correspondingCacheSs != null && correspondingCacheSs.FileSystemSnapshots.Count > 0)
						Tracer.TraceFormatInfo("Comparing {0}", ss.ServerName);
					else
						Tracer.TraceFormatInfo("No earlier snapshot found for {0}", ss.ServerName);
					// Account changes are worked out only when both sessions of the server have AD
					// snapshots, and only the first snapshot file of each is used. Both files are
					// read from the directory of the current server session.
					if (correspondingCacheSs != null && ss.AdUsersSnapshots.Count > 0 && correspondingCacheSs.AdUsersSnapshots.Count > 0)
					{
						string tempSnapshotDir = helper.GetServerSessionDir(reposPath, managedObjectName, ss.ServerName, EditionType.FullEdition);
						AccountTable prevAccounts = AccountTableIo.ReadAccountTable(Funcs.Combine(tempSnapshotDir, correspondingCacheSs.AdUsersSnapshots[0]));
						// sessionData is overwritten for every qualifying server, so after the
						// loop it holds the table of the last such server. That table sizes the
						// cache and supplies the security names below.
						sessionData = AccountTableIo.ReadAccountTable(Funcs.Combine(tempSnapshotDir, ss.AdUsersSnapshots[0]));
						accountChanges = AccountTableIo.FindModifiedAccounts(prevAccounts, sessionData);
					}

					string snapshotDir = Funcs.Combine(helper.GetServerSessionDir(reposPath, managedObjectName, ss.ServerName, EditionType.FullEdition));
					try
					{
						// A failed comparison is traced and the loop moves on, so the other
						// servers' differences are still collected.
						comparer.CompareSnapshots(correspondingCacheSs, ss, snapshotDir, accountChanges, acc);
					}
					catch (Exception e)
					{
						Tracer.TraceFormatInfo(Resources.SR.CouldNotDetectPermissionsOnServerDueToFollowingErrorSStillS_Errors, e);
					}
				}
				Tracer.TraceFormatInfo("Collected {0} differences", acc.Count);
			}
			finally
			{
				if (acc != null)
				{
					// Closing in finally completes the accumulator file before it is opened for
					// reading below.
					acc.Close();
				}
			}

			// The cache is five times the larger of the default and the account count; for
			// example, 20,000 accounts above the default give 100,000.
			ObjSecurityCacheSize = 5 * Math.Max(DefaultObjSecurityCacheSize, sessionData.Count);
			InitAclProcessor(ObjSecurityCacheSize, processDacl, processSacl);

			if (processDacl || processSacl)
			{
				var securityInfo = ImportHelperBase.ConvertToSecurityNames(sessionData.Keys);
				Manager.InitializeSession(securityInfo, session.StartTime);
			}
			else
			{
				Manager.InitializeSession(session.StartTime);
			}

			IInputProvider<SnapDiff> conveyer = new ReaderToConveyer<SnapDiff>(new ZipReader2<SnapDiff>(acc.FullFileName, new BinarySerializer2<SnapDiff>(false)));

			if (processDacl || processSacl)
				ReadIncrementalData(conveyer, session.StartTime, sessionData, processDacl, processSacl);
			else
				ReadIncrementalData(conveyer, session.StartTime, sessionData);

			// The session is ended before cleanup, so failing to delete the temporary directory
			// only leads to a trace.
			Manager.EndSession();
			try
			{
				if (Directory.Exists(tempDir))
					Directory.Delete(tempDir, true);
			}
			catch (Exception e)
			{
				Tracer.TraceFormatInfo("Directory '{0}' is not deleted due to error\n {1}", tempDir, e);
			}
		}
	}
}
