/*
 * Runs one file-system collection session from start to finish. First a license gate runs, then
 * every configured entry is mapped to UNC paths with an impersonation token per distinct account,
 * and the servers are scanned by a thread-limited monitor. The scan output goes to an uploader
 * backed by an audit-archive bulk writer, while an optional user processor gathers account data.
 * After that the session is optionally imported to SQL, an email report is sent, and the session
 * is saved, copied to long-term storage (LTS) and saved again. Every error goes through one
 * filtered listener into a shared list and the SCOM output, and the finish status comes from that
 * SCOM output.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Ellavan.Common.SDVisualizer;
using Ellavan.Common.SDVisualizer.Resolvers;
using Ellavan.AuditCore.ComponentsLib.ActivityRecord;
using FSCRLib.ActivityRecord;
using FSCRLib.AuditArchive;
using FSCRLib.ConfServer;
using FSCRLib.Omits;
using FSCRLib.Properties;
using FSCRLib.Reporting;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.Sessions;
using FSCRLib.Sessions.FSCRSessions.Version2;
using FSCRLib.ShareAnalysis;
using FSCRLib.SnapshotObject;
using FSCRLib.StaticReports.DataBase;
using FSCRLib.StaticReports.DataBase.CollectorBasedAlerts;
using FSCRLib.Streams.AuditArchive;
using FSCRLib.Streams.SnapshotObject.Records;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.Streams.Util.Writers;
using FSCRLib.TaskInfo;
using FSCRLib.TaskInfo.Version2;
using FSCRLib.UFunctions;
using Microsoft.Win32;
using Ellavan.AuditCore.ComponentsLib.NMC;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.Common.Compression;
using Ellavan.FSSweepCollectors.Core;
using Ellavan.Utils;
using sessioninterfaces;
using sessioninterfaces.ComputerCollectionTypes;
using System.Linq;
using Ellavan.Common.Reports.Email;
using Ellavan.Common.PrivaLio;
using FSCRLib.SCOM;

namespace FSCRLib.Impl
{
	/// <summary>
	/// Each instance holds the task and edition for a Run call. Every other member is a static
	/// helper that Run calls in a fixed order.
	/// </summary>
	public class DataProcessor
	{
		private CTaskInfo taskinfo;
		private EditionType edition;
		/// <summary>
		/// Created in Run from the task's main account. Used only for the impersonation scope that
		/// creates and starts the user processor.
		/// </summary>
		private ImpersonationToken token;
		/// <summary>
		/// Stays 0 unless the license lookup in Run succeeds, so a failed lookup never raises the
		/// over-license error.
		/// </summary>
		private int licensedUsersCountForCollections;
		/// <summary>
		/// Only stores its arguments; all work happens in Run.
		/// </summary>
		public DataProcessor(CTaskInfo taskInfo, EditionType edition)
		{
			this.taskinfo = taskInfo;
			this.edition = edition;
		}

		/// <summary>
		/// Both the early license exit and the normal path return
		/// errorToScom.ComputeFinishStatus(), so the result reflects whatever errors reached the
		/// SCOM output. Exceptions inside the main try are turned into errors rather than thrown.
		/// </summary>
		public HealthEventType Run()
		{
			Tracer.TraceFormatInfo("File System Collector session has been started");
			ErrorToScom errorToScom = new ErrorToScom(this.taskinfo.UnescapedProfileName, DateTime.UtcNow);
			List<Error> errors = new List<Error>();
			// Errors raised by the omit provider go straight to the SCOM output, bypassing the
			// filter and the shared errors list built on the next line.
			IOmitListProvider omits = new OmitListProvider(this.taskinfo.UnescapedProfileName, this.taskinfo.DoNotFollowDfsLinks, new ErrorsToList5(errorToScom.GetOutputForErrorWoTarget()));
			// Each error added here passes Deduplicator2 and the omit filter, then lands both in
			// errors (later stored in the session) and in the SCOM output.
			ErrorsToList5 errorListener = new ErrorsToList5(CreateErrorOutput(errors, errorToScom.GetOutputForErrorWoTarget(), omits));

			// A true result means the license check failed, so the run ends before any server is
			// contacted.
			if (ShouldShowToUser(errorListener))
			{
				Tracer.TraceFormatInfo("Check Edition - ShowToUser = false");
				return errorToScom.ComputeFinishStatus();
			}

			Tracer.TraceFormatInfo("UseAgent = {0}", this.taskinfo.UseAgent);
			Tracer.TraceFormatInfo("ProcMode = {0}", (int)this.taskinfo.ProcMode);
			Tracer.TraceFormatInfo("SessionImport = {0}", this.taskinfo.SessionImport);
			Tracer.TraceFormatInfo("DaclReporting = {0}", this.taskinfo.DaclReporting);
			Tracer.TraceFormatInfo("SaclReporting = {0}", this.taskinfo.SaclReporting);
			Tracer.TraceFormatInfo("DaclWithShareLevelReporting = {0}", this.taskinfo.DaclWithShareLevelReporting);
			Tracer.TraceFormatInfo("SitZeroSessionUpdateInterval = {0}", this.taskinfo.SitZeroSessionUpdateInterval);
			Tracer.TraceFormatInfo("RawAuditedSystemConfiguration = {0}", this.taskinfo.RawAuditedSystemConfiguration);
			Tracer.TraceInfo("GetServerList");
			new ServerHelper();
			List<DataSaver> savers = new List<DataSaver>();
			AuditArchiveBulkWriter archiveWriter = null;
			FsEventUploader uploader = null;
			// This runs before the try below, so exceptions from building the server tables are
			// not caught by Run's handler. Entries whose token or path setup fails are reported
			// and skipped.
			InitServers(this.taskinfo.EntryList, errorListener, out var credentialTable, out var uncPathList);
			ICollection<string> serverList = new List<string>();
			serverList = ShareHelper.GetServerList(ShareHelper.ConvertToUncPath(credentialTable.Keys));
			// An empty server list only adds a warning; the run still goes on and saves a session.
			if (serverList.Count == 0)
			{
				errorListener.Add(new ReportError(SeverityLevel.Warning, Environment.MachineName, ResourcesEx.STR_ERROR_NO_SUITABLE_OBJ_IN_MO));
			}

			try
			{
				// Task-specific limits override the defaults. MaxThreads bounds how many servers
				// the monitor handles at once.
				ThreadLimits limits = ThreadLimits.DefaultThreadLimits;
				if (this.taskinfo.ThreadLimits != null)
				{
					limits = this.taskinfo.ThreadLimits;
				}
				int maxConcurrenceLevel = limits.MaxThreads;

				// Created before the uploader because the uploader writes into it. The finally
				// block disposes them in reverse order.
				archiveWriter = new AuditArchiveBulkWriter(4, CollectorConfigLoader.CollectorGuid, this.taskinfo.UnescapedProfileName, this.taskinfo.ProfileId, omits.GetOmitReportList(), new DummyItemInfoProvider());
				// The buffer folder is built with FullEdition whatever this.edition holds.
				// Uploader errors reach the shared listener tagged with this machine's name.
				uploader = new FsEventUploader(Funcs.Combine(FSSnapFunctions.GetManagedObjectOutDir(taskinfo.LocalSavePath, taskinfo.ProfileIdString, EditionType.FullEdition), "\\sit_snapshots\\"), this.taskinfo.AcOutputOptions, archiveWriter, new ServerErrorListener(Funcs.MachineName, errorListener));

				Tracer.TraceFormatInfo("Uploader: QueueSize = {0}, FullSize = {1}, ReaderOffset = {2}, ReaderFile = {3}", uploader.Uploader.QueueSize, uploader.Uploader.FullSize, uploader.Uploader.ReaderOffset, uploader.Uploader.ReaderFile);
				Tracer.TraceFormatInfo("AuditArchive: BulkSize = {0}, RetryOnBusyDelayMs = {1}, RetryOnBusyMaxCount = {2}, RetryOnBusyMultiplier = {3}", this.taskinfo.AcOutputOptions.BulkSize, this.taskinfo.AcOutputOptions.RetryOnBusyDelayMs, this.taskinfo.AcOutputOptions.RetryOnBusyMaxCount, this.taskinfo.AcOutputOptions.RetryOnBusyMultiplier);
				// Started before the scan so the queue drains while the provider is still
				// producing output.
				uploader.Uploader.Start();
				UserProcessor uProcessor = null;
				// The savers list is handed to the monitor. Later steps read whichever DataSavers
				// it holds after monitor.Run returns.
				ServerMonitor monitor = new ServerMonitor(maxConcurrenceLevel, savers, errorListener);

				INodeServerInfoProvider _serverInfoProvider = new NodeServerInfoProvider(uncPathList, credentialTable);
				INodeInfoCollectorFactory _infoCollectorFactory = new NodeInfoCollectorFactory(_serverInfoProvider);
				ServerProvider provider = null;

				NetworkCredential margetcred = new NetworkCredential(taskinfo.UserAccount, taskinfo.UserPassword);
				this.token = CreateToken(margetcred);
				try
				{
					provider = new ServerProvider(serverList, this.taskinfo, uploader.GetOutput(), errorToScom, omits, _infoCollectorFactory, _serverInfoProvider, errorListener);

					// Only the creation and start of the user processor run under the main account
					// token. monitor.Run is outside this using block.
					using (ImpersonationContext value = new ImpersonationContext(token))
					{
						if (this.taskinfo.SessionImport)
						{
							// The user processor exists only when sessions are imported and at
							// least one of DACL, SACL or share-level DACL reporting is enabled.
							if (this.taskinfo.DaclReporting || this.taskinfo.SaclReporting || this.taskinfo.DaclWithShareLevelReporting)
							{
								uProcessor = new UserProcessor(_serverInfoProvider.GetServerTypeProvider(margetcred), errorListener);
								// Registered before monitor.Run so it receives resource nodes
								// while the scan is running.
								provider.AddResourceNodeListener(uProcessor);
								Tracer.TraceFormatInfo("STARTING users processor");
								uProcessor.Start();
							}
						}
					}
					monitor.Run(provider);
				}
				finally
				{
					// Runs even if the monitor throws. The exception then reaches the outer catch
					// and becomes an error.
					provider?.Dispose();
				}
				Tracer.TraceFormatInfo("FINISHED Snapshot creation");
				// Stop and Join must finish before the account table is read. The same table is
				// then written into every saver's directory, under a name derived from that
				// session's start time. A write failure for one saver is only traced, and that
				// session does not record the snapshot.
				if (uProcessor != null)
				{
					Tracer.TraceFormatInfo("STARTING waiting of UserProcessor");
					uProcessor.Stop();
					uProcessor.Join();
					Tracer.TraceFormatInfo("FINISHED waiting of UserProcessor");
					Tracer.TraceFormatInfo("UserProcessor.AccountTableSize = {0}", uProcessor.AccountTableSize);
					foreach (DataSaver ds in savers)
					{
						string adUserFileName = ServerSessionData.ConstructAdUserSnapshotName(ds.Session.StartTime);
						string text = Funcs.Combine(ds.SaveToDir, adUserFileName);
						try
						{
							uProcessor.WriteUsersToFile(text);
							ds.SessionData.AddAdUsersSnapshot(adUserFileName);
						}
						catch (Exception writeException)
						{
							Tracer.TraceFormatInfo("Could not write AD user and group table to {0} for computer {1}: {2}", text, ds.ServerName, writeException);
						}
					}
				}
				if (Globals.Edition == EditionType.FullEdition)
				{
					List<LicensedItem> licensedItems = new List<LicensedItem>();
					try
					{
						// licensedItems is passed empty. If either call throws, the count keeps
						// its earlier value and the check below compares that instead.
						LicEnforcementHelper.UpdateActualItemsCount(Globals.ProductCode, this.taskinfo.ProfileName, licensedItems);
						licensedUsersCountForCollections = LicEnforcementHelper.GetActualItemsForCompCollections(Globals.ProductCode, LicHelper.ItemsCounter);
					}
					catch (Exception licenseException)
					{
						Tracer.TraceFormatInfo("ERROR: failed to update actual items count for this collector: {0}.", licenseException);
					}

					// Example: with 100 licensed users and 120 counted, an error whose message
					// carries 100 is added to the listener.
					if (licensedUsersCountForCollections > Globals.LicensedUsers)
					{
						string message = string.Format(Globals.LicenseHelper(useCalcLicCounter: false).STR_ERR_CANT_ALL_USER_ABOVE_LICENSE_COUNT, Globals.LicensedUsers);
						Tracer.TraceFormatInfo(message);
						errorListener.Add(new Error(SeverityLevel.Error, Environment.MachineName, message));
					}
				}

				if (Globals.Edition == EditionType.FullEdition)
				{
					// ReadOnlyCollection wraps the live errors list rather than copying it, so the
					// session sees errors added up to the point it is read.
					FscrSession session = SessionHelper.CreateFscrSession(savers, this.taskinfo, new ReadOnlyCollection<Error>(errors));
					if (this.taskinfo.SessionImport)
					{
						ImportToDb(session, this.taskinfo, omits, errorListener);
					}
				}
				Tracer.TraceFormatInfo($"STARTING end of processing. UploadFiles to LTS: {uploader.Uploader.FullSize}");
				// Polls once a second while bytes are pending and the upload thread is alive.
				// There is no overall time limit on this wait.
				while (uploader.Uploader.FullSize != 0L && uploader.Uploader.IsAlive)
				{
					Thread.CurrentThread.Join(1000);
				}
				uploader.Uploader.CheckCounters();
				Tracer.TraceFormatInfo("END processing. Counters: Queue.Size: {0}; Queue.FullSize: {1}; offset: {2}, filename: {3}; o.UploadCounter: {4}", uploader.Uploader.QueueSize, uploader.Uploader.FullSize, uploader.Uploader.ReaderOffset, uploader.Uploader.ReaderFile, uploader.Uploader.UploadCounter);
				// If pending data never drained, the thread is asked to stop and given at most 30
				// seconds to finish.
				if (uploader.Uploader.IsAlive)
				{
					uploader.Uploader.Stop();
					uploader.Uploader.Join(30000);
				}

				// Send changes report to users if need

				if (this.taskinfo.ChangesReportAddressList.Count > 0)
				{
					Tracer.TraceFormatInfo("BEGIN Create and send email report");
					bool first_time = false;
					SessionHelper helper = new SessionHelper(deleteEmptySessions: true, errorListener);
					var localSessions = helper.GetFscrSessions(taskinfo.LocalSavePath, taskinfo.ProfileIdString);

                    // Report files are built in a fresh randomly named directory under the system
                    // temp path, scoped to the TempPathCleaner.
                    using (TempPathCleaner tempPathCleaner = new TempPathCleaner(Funcs.Combine(Path.GetTempPath(), Path.GetRandomFileName())))
                    {
                        Funcs.CreateDirectory(tempPathCleaner.TempDir);

                        ReportBuilder rbuilder = new ReportBuilder(taskinfo, tempPathCleaner.TempDir, edition);
                        CNotifier cnotifier = new CNotifier(taskinfo, edition);
                        BuildReport2(rbuilder, cnotifier, savers, new ReadOnlyCollection<Error>(errors), localSessions.Count == 0, first_time, errorListener);
                    }
				}
				else
				{
					Tracer.TraceFormatInfo("Email report will not be created");
				}

				// The session is saved, then zipped and copied to LTS, then rebuilt and saved
				// again. The second save picks up errors added by ZipSessions through the shared
				// list. If the first save fails, zipping is skipped entirely.
				FscrSession fscrSession = SessionHelper.CreateFscrSession(savers, this.taskinfo, new ReadOnlyCollection<Error>(errors));
				if (SaveSession(fscrSession, this.taskinfo, errorListener))
				{
					ZipSessions(fscrSession, this.taskinfo, errorListener);
					fscrSession = SessionHelper.CreateFscrSession(savers, this.taskinfo, new ReadOnlyCollection<Error>(errors));
					SaveSession(fscrSession, this.taskinfo, errorListener);
				}
				// Joins the text of every error that passed the filter, one per line, into the
				// final trace message.
				if (errors.Count > 0)
				{
					string str = string.Empty;
					foreach (Error error in errors)
					{
						str = str + error.Text + Environment.NewLine;
					}

					Tracer.TraceFormatInfo(string.Format(Resources36.STR_ERR_FINISHED, str));
				}
				else
				{
					Trace.TraceInformation(Resources36.STR_INFO_FINISHED);
				}
				Tracer.TraceFormatInfo(" FINISHED FS collector session. Sweep Engine quits.");
			}
			catch (Exception e)
			{
				// Any failure in the main body becomes an Error with the exception message, so it
				// still affects the finish status.
				Tracer.TraceFormatInfo("DataProcessor.Run(): {0}", e);
				errorListener.Add(new Error(SeverityLevel.Error, Funcs.MachineName, e.Message));
			}
			finally
			{
				// Disposes the uploader before the archive writer it feeds, then every saver, even
				// after a failure.
				if (uploader != null)
				{
					uploader.Dispose();
				}
				if (archiveWriter != null)
				{
					archiveWriter.Dispose();
				}
				foreach (DataSaver saver in savers)
				{
					saver.Dispose();
				}
			}
			return errorToScom.ComputeFinishStatus();
		}

		/// <summary>
		/// Two credentials match when the user names are equal ignoring case and the passwords are
		/// equal ordinally. The hash combines the same two comparers, so matching credentials
		/// always hash alike. InitServers uses this to create one token per distinct account.
		/// </summary>
		private sealed class CredentialEqualityComparer : IEqualityComparer<NetworkCredential>
		{
			public bool Equals(NetworkCredential a, NetworkCredential b)
			{
				if (StringComparer.OrdinalIgnoreCase.Equals(a.UserName, b.UserName))
				{
					return StringComparer.Ordinal.Equals(a.Password, b.Password);
				}
				return false;
			}

			public int GetHashCode(NetworkCredential obj)
			{
				return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.UserName) ^ StringComparer.Ordinal.GetHashCode(obj.Password);
			}
		}

		/// <summary>
		/// Splits the domain out of the user name and creates the token. It then enables two
		/// privileges while impersonating it. A privilege that cannot be set is only traced, and
		/// the token is returned anyway.
		/// </summary>
		internal static ImpersonationToken CreateToken(NetworkCredential credential)
		{
			NetworkCredential networkCredential = TokenProvider.SplitDomain(credential.UserName, credential.Password);
			ImpersonationToken impersonationToken = ImpersonateHelper.CreateImpersonationToken(networkCredential.UserName, networkCredential.Domain, networkCredential.Password, 9);
			using (ImpersonationContext impersonationContext = new ImpersonationContext(impersonationToken))
			{
				string[] array = new string[2] { "SeSystemProfilePrivilege", "SeBackupPrivilege" };
				foreach (string text in array)
				{
					bool flag = true;
					PrivilegeCounter.SetThreadPrivileges(text, ref flag);
					if (!flag)
					{
						Tracer.TraceFormatInfo("FAILED to set temporary thread privileges {0}", text);
					}
				}
			}

			return impersonationToken;
		}

		/// <summary>
		/// For each entry it reuses a cached CredentialInfo for an equal credential or creates a
		/// new token. Each of the entry's UNC paths is then mapped to that credential and to the
		/// entry. Both dictionaries use FSObjectPathEqualityComparer, so a path it judges equal to
		/// one already added makes Add throw. That entry is reported, and any paths it added before
		/// the duplicate stay in the tables.
		/// </summary>
		internal static void InitServers(IDictionary<BaseEntry, NetworkCredential> entryList, IErrorListener errorListener, out Dictionary<string, CredentialInfo> credentialTable, out Dictionary<string, BaseEntry> uncPathList)
		{
			ImpersonationToken token = null;
		 
			credentialTable = new Dictionary<string, CredentialInfo>(new FSObjectPathEqualityComparer());
			uncPathList = new Dictionary<string, BaseEntry>(new FSObjectPathEqualityComparer());
			CredentialInfo credentialInfo;
			Dictionary<NetworkCredential, CredentialInfo> cache = new Dictionary<NetworkCredential, CredentialInfo>(new CredentialEqualityComparer());
			foreach (KeyValuePair<BaseEntry, NetworkCredential> item in entryList)
			{
				try
				{
					credentialInfo = null;

					if (!cache.TryGetValue(item.Value, out credentialInfo))
					{
						token = null;
						try
						{
							token = CreateToken(item.Value);
							credentialInfo = new CredentialInfo(item.Value, token);
							// Cached only after the token is created. On failure the token is
							// disposed and nothing is cached, so a later entry with the same
							// credential tries again.
							cache.Add(item.Value, credentialInfo);
						}
						catch (Exception tokenException)
						{
							Tracer.TraceFormatInfo("Failed to create impersonation token: {0}", tokenException);
							if (token != null)
							{
								token.Dispose();
							}
							throw;
						}
					}
					// The entry's UncPathList is enumerated while impersonating that entry's
					// credential.
					using (ImpersonationContext _ = new ImpersonationContext(credentialInfo.Token))
					{
						foreach (string uncPath in item.Key.UncPathList)
						{
							credentialTable.Add(uncPath, credentialInfo);
							uncPathList.Add(uncPath, item.Key);
							Tracer.TraceFormatInfo("Adding Server: {0} with user {1}", uncPath, item.Value.UserName);
						}
					}
				}
				catch (Exception ex)
				{
					// Falls back to the machine name when the entry's source cannot be turned into
					// text.
					string text = Environment.MachineName;
					try
					{
						text = item.Key.ObjectSource.ToStringEx();
					}
					catch
					{
						// do nothing 
					}

					// File-path sources get a message naming the path, attributed to the source
					// text. Other sources get the generic message, attributed to this machine.
					if (item.Key.ObjectSource is FilePathSource filePathSource)
					{
						string dsoSourceFilePathError = Resources.FilePathDsoSourceError;
						errorListener.Add(new Error(SeverityLevel.Error, text, Funcs.CurrentCultureFormatter(dsoSourceFilePathError, new object[2] { filePathSource.Path, ex.Message })));
					}
					else
					{
						string dsoSourceError = Resources.DsoSourceError;
						errorListener.Add(new Error(SeverityLevel.Error, Funcs.MachineName, Funcs.CurrentCultureFormatter(dsoSourceError, new object[2] { text, ex.Message })));
					}

					Tracer.TraceFormatInfo("DataProcessor.InitServers(): ServerName = {0}, {1}", text, ex);
				}
			}
			// Disposes cached credentials that no UNC path references, for example an account
			// whose only entries failed on their first path or listed no paths.
			foreach (CredentialInfo value in cache.Values)
			{
				if (!credentialTable.ContainsValue(value))
				{
					value.Dispose();
				}
			}
		}

		/// <summary>
		/// Returns the highest severity among all saver session errors and diffErrors, relying on
		/// the enum order. With no errors at all it returns None.
		/// </summary>
		internal static SeverityLevel ComputeStatus(IEnumerable<DataSaver> saver, ReadOnlyCollection<Error> diffErrors)
		{
			SeverityLevel severityLevel = SeverityLevel.None;
			foreach (DataSaver item in saver)
			{
				foreach (Error error in item.Session.Errors)
				{
					if (error.Severity > severityLevel)
					{
						severityLevel = error.Severity;
					}
				}
			}
			foreach (Error diffError in diffErrors)
			{
				if (diffError.Severity > severityLevel)
				{
					severityLevel = diffError.Severity;
				}
			}
			return severityLevel;
		}

		internal static IFilter<Error> CreateErrorFilter(IOmitListProvider o)
		{
			// Duplicates are removed first, then errors matching the omit list are dropped.
			return new FilterChain<Error>(new List<IFilter<Error>> { new Deduplicator2(50), o.GetOmitErrorFilter() });
		}

		internal static IOutputConveyer<Error> CreateErrorOutput(ICollection<Error> errors, IOutputConveyer<Error> writer, IOmitListProvider o)
		{
			// Each error that passes the filter is written both to the collection and to the given
			// writer.
			return CreateErrorFilter(o).CreateOutputConveyer(new CompositeOutput<Error>(new List<IOutputConveyer<Error>>
			{
				new CollectionOutput<Error>(errors),
				writer
			}));
		}

		/// <summary>
		/// Returns true, which ends Run early, only when the license check fails. With no report
		/// recipients it returns without mailing. Otherwise it sends one of three mails: an
		/// old-generation license that has not expired gets the build-newer mail, an expired
		/// license gets the commercial-finished mail, and any other case gets the
		/// evaluation-finished mail.
		/// </summary>
		private bool ShouldShowToUser(IErrorListener errorCounter)
		{
			MailHelper mailHelper = new MailHelper(this.taskinfo, Globals.Edition);
			if (!Globals.LicenseHelper(useCalcLicCounter: false).CheckLicense())
			{
				if (this.taskinfo.ChangesReportAddressList.Count == 0)
				{
					return true;
				}
				if (Globals.LicenseHelper(useCalcLicCounter: false).IsOldLicenseGeneration && !Globals.LicenseHelper(useCalcLicCounter: false).IsLicenseExpiredSQLCR)
				{
					mailHelper.SendMailBuildNewerThanSupport2("BuildNewerThanSupport", errorCounter);
				}
				else if (Globals.LicenseHelper(useCalcLicCounter: false).IsLicenseExpiredSQLCR)
				{
					mailHelper.SendMailCommercFinished2(errorCounter);
				}
				else
				{
					mailHelper.SendMailEvalFinished2(errorCounter);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// A save failure is recorded as an error and returns false, which tells Run to skip
		/// zipping and the second save.
		/// </summary>
		private static bool SaveSession(FscrSession session, CTaskInfo task, IErrorListener errorListener)
		{
			Tracer.TraceFormatInfo("BEGIN Saving new FSCR session");
			string fscrSessionPath = SessionHelper.GetFscrSessionPath(task);
			try
			{
				SessionHelper.SaveFscrSession(session, fscrSessionPath);
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo("Exception in Saving new FSCR session in {0}: {1}", fscrSessionPath, ex);
				errorListener.Add(new Error(SeverityLevel.Error, Funcs.MachineName, ex.Message));
				return false;
			}
			Tracer.TraceFormatInfo("END Saving new FSCR session");
			return true;
		}

		/// <summary>
		/// Any exception from zipping or copying becomes an activity-record write error instead of
		/// stopping Run.
		/// </summary>
		private static void ZipSessions(FscrSession session, CTaskInfo task, IErrorListener errorListener)
		{
			Tracer.TraceFormatInfo("BEGIN Call the procedure to read the activity records");
			try
			{
				DoZipSessions(session, task, errorListener);
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo("Exception in zipping session in {0}: {1}", task.LtsSavePath, ex);
				errorListener.Add(new Error(SeverityLevel.Error, Funcs.MachineName, Funcs.CurrentCultureFormatter(Resources.AuditCoreWriteActivityRecordsError, new object[] { ex.Message })));
			}
		}

		private static void DoZipSessions(FscrSession session, CTaskInfo task, IErrorListener errorListener)
		{
			string fscrSessionPath = SessionHelper.GetFscrSessionPath(task.LocalSavePath, task.ProfileIdString);
			string fscrSessionPath2 = SessionHelper.GetFscrSessionPath(task.LtsSavePath, task.ProfileIdString);
			LogonCredentials credential = null;
			// Explicit LTS credentials are used only when an LTS user name is set; otherwise the
			// provider gets null.
			if (!string.IsNullOrEmpty(task.LtsUserName))
			{
				credential = new LogonCredentials(task.LtsUserName, task.LtsPassword);
			}
			Tracer.TraceFormatInfo("LocalSessionPath = {0}", task.LocalSavePath);
			Tracer.TraceFormatInfo("LtsSessionPath = {0}", task.LtsSavePath);
			Tracer.TraceFormatInfo("LtsUserName = {0}", task.LtsUserName);
		 
			ImpersonationContextProvider impersonationContextProvider = null;

			try
			{
				impersonationContextProvider = new ImpersonationContextProvider(credential);
				string checkFileName = "path_check.tmp";
				Guid checkGuid = Guid.NewGuid();
				string checkContent = checkGuid.ToString();
				string localCheckFile = Funcs.Combine(fscrSessionPath, checkFileName);
				string ltsCheckFile = Funcs.Combine(fscrSessionPath2, checkFileName);
				// If the dereferenced paths differ, a GUID is written to a local check file and
				// read back through the LTS path under LTS credentials. A matching read means both
				// paths reach the same storage. The check file is deleted either way.
				bool samePath = ShareHelper.CheckDereferencedPathEquality(task.LocalSavePath, task.LtsSavePath);
				if (!samePath)
				{
					try
					{
						File.WriteAllText(localCheckFile, checkContent, Encoding.ASCII);
						using (ImpersonationContext context = impersonationContextProvider.GetImpersonationContext())
						{
							samePath = File.Exists(ltsCheckFile) && File.ReadAllText(ltsCheckFile, Encoding.ASCII) == checkContent;
						}
					}
					finally
					{
						File.Delete(localCheckFile);
					}
				}
				Tracer.TraceFormatInfo("Local and LTS paths are the same: {0}", samePath);
				Tracer.TraceFormatInfo("NumberOfMonthsToSaveHistory = {0}", task.NumberOfMonthsToSaveHistory);
				SessionHelper helper = new SessionHelper(true, errorListener);
				// Example: with SaveHistory on and 6 months, the cutoff is six months ago. With
				// SaveHistory off, the cutoff is now.
				DateTime deleteBefore = DateTime.UtcNow.AddMonths(task.SaveHistory ? -task.NumberOfMonthsToSaveHistory : 0);
				// When local and LTS paths are the same storage, nothing is copied; the single
				// location is pruned with the history cutoff and the method returns.
				if (samePath)
				{
					helper.DeleteOldSessionsExceptTwo(task.LocalSavePath, task.ProfileIdString, deleteBefore);
					return;
				}
				ICollection<FscrSession> localSessions = helper.GetFscrSessions(fscrSessionPath);
				List<FscrSession> ltsSessions = null;
				using (ImpersonationContext context = impersonationContextProvider.GetImpersonationContext())
				{
					ltsSessions = new List<FscrSession>(helper.GetFscrSessions(fscrSessionPath2));
				}
				NmcSessionComparer comparer = new NmcSessionComparer();
				// Sorting with the same comparer makes BinarySearch valid. A negative result means
				// the local session is missing on LTS, and its SIT data is copied only if that
				// session had SessionImport enabled.
				ltsSessions.Sort(comparer);
				foreach (FscrSession localSession in localSessions)
				{
					if (localSession.TaskInfo.SessionImport && ltsSessions.BinarySearch(localSession, comparer) < 0)
					{
						helper.CopySitData(task.LocalSavePath, task.LtsSavePath, localSession, task.ProfileIdString, impersonationContextProvider);
					}
				}
				using (ImpersonationContext context = impersonationContextProvider.GetImpersonationContext())
				{
					// LTS keeps history up to the cutoff, while the local folder is pruned with a
					// cutoff of now.
					helper.DeleteOldSessionsExceptTwo(task.LtsSavePath, task.ProfileIdString, deleteBefore);
				}
				helper.DeleteOldSessionsExceptTwo(task.LocalSavePath, task.ProfileIdString, DateTime.UtcNow);
			}
			finally
			{
				if (impersonationContextProvider != null)
				{
					impersonationContextProvider.Dispose();
				}
			}
		}

		/// <summary>
		/// If building fails, a warning is added and the notifier is still called with an empty
		/// report list. A sending failure also adds only a warning.
		/// </summary>
		private static void BuildReport2(ReportBuilder rbuilder, CNotifier notifier, List<DataSaver> saver, ReadOnlyCollection<Error> diffErrors, bool hasFirstScan, bool first_time, IErrorListener eCounter)
		{
			ICollection<EmailReport> reports = new List<EmailReport>();
			try
			{
				reports = rbuilder.BuildReport2(saver, diffErrors, hasFirstScan, first_time);
			}
			catch (Exception ex)
			{
				eCounter.Add(new ReportError(SeverityLevel.Warning, Funcs.MachineName, string.Format(Resources.STR_ERR_BUILD_REPORT, ex.Message)));
				Tracer.TraceFormatInfo(Resources.STR_ERR_BUILD_REPORT, ex);
			}
			Tracer.TraceFormatInfo("BEGIN Sending email report");
			try
			{
				notifier.Notify(saver, reports, eCounter);
			}
			catch (Exception ex2)
			{
				eCounter.Add(new ReportError(SeverityLevel.Warning, Funcs.MachineName, string.Format(Resources.STR_ERR_SEND_EMAIL, ex2.Message)));
				Tracer.TraceFormatInfo(Resources.STR_ERR_SEND_EMAIL, ex2);
			}
		}

		private static void ImportToDb(FscrSession session, CTaskInfo task, IOmitListProvider omits, IErrorListener errorListener)
		{
			SitImportOptions sitOptions = default(SitImportOptions);
			SnapshotDatabaseManager2 dbManager = null;
			ImportHelper2 importHelper = null;
			try
			{
				Tracer.TraceFormatInfo("BEGIN Importing of session info to sql database");
				Tracer.TraceFormatInfo("SqlServerInstance {0}, SqlAuthenticationType {1}, SqlDbUserName {2}, SqlDbName {3}", task.SqlServerInstance, task.SqlAuthenticationType, task.SqlDbUserName, task.SqlDbName);
				Tracer.TraceFormatInfo("SqlDbVersion {0}", task.SqlDbVersion);
				Tracer.TraceFormatInfo("SitSqlOperationTimeout {0}", task.SitSqlOperationTimeout);
				Tracer.TraceFormatInfo("SitStoreNullMask {0}", task.SitStoreNullMask);
				Tracer.TraceFormatInfo("SitIncludeOwnership {0}", task.SitIncludeOwnership);
				Tracer.TraceFormatInfo("SitEnableS4uDebugMode {0}", task.SitEnableS4uDebugMode);
				Tracer.TraceFormatInfo("SitBulkLimits {0}, {1}, {2}, {3}, {4}", task.SitBulkLimits.ConfObjectsBulkCount, task.SitBulkLimits.ConfObjectsMaxBulkSize, task.SitBulkLimits.ConfSecurityAclBulkCount, task.SitBulkLimits.ConfSecurityAclMaxBulkSize, task.SitBulkLimits.ConfSecurityBulkCount);
				// SQL login is used unless authentication is done by the collector account.
				// Explicit Windows credentials are supplied only for WinAuthWithCred.
				SqlConnectionStringBuilder connection = SnapshotDatabaseManager.CreateSqlConnectionBuilder(task.SqlServerInstance, task.SqlAuthenticationType != TaskInfo.SqlAuthType.WinAuthByCollector, task.SqlDbUserName, task.SqlDbPassword, task.SqlDbName);
				LogonCredentials credentials = null;
				if (task.SqlAuthenticationType == TaskInfo.SqlAuthType.WinAuthWithCred)
				{
					credentials = new LogonCredentials(task.SqlDbUserName, task.SqlDbPassword);
				}
				dbManager = new SnapshotDatabaseManager2(task.ProfileName, task.ProfileId, 4, connection, readOnly: true, credentials, task.SitSqlOperationTimeout);
				// Checks the database against the configured version before any import work
				// starts.
				dbManager.CheckToPossibleOperation(task.SqlDbVersion);
				sitOptions = new SitImportOptions();
				sitOptions.DaclOptions.EnableS4uDebugMode = task.SitEnableS4uDebugMode;
				// Token groups on the profile's omit list are passed to the import as a SID list.
				sitOptions.DaclOptions.OmitTokenGroups = omits.GetOmitTokeGroupsList().GetSidList(task.UnescapedProfileName);
				sitOptions.DaclOptions.StoreNullMask = task.SitStoreNullMask;
				sitOptions.DaclOptions.IncludeOwnership = task.SitIncludeOwnership;
				sitOptions.BulkLimits = task.SitBulkLimits;
				importHelper = new ImportHelper2(dbManager, null, sitOptions);
				importHelper.AddListener(new ObjectImportTracer(TimeSpan.FromMinutes(2.0)));
				// A MinValue result means this collector has no zero session yet, so the import
				// always runs. Otherwise a zero session older than the interval is deleted and
				// imported again. Example: with an interval of 1440, a zero session 2000 minutes
				// old is rebuilt, while one 600 minutes old makes the method return without
				// importing.
				DateTime zeroSessionDateTime = dbManager.ZeroSessionDateTime;
				if (zeroSessionDateTime != DateTime.MinValue)
				{
					TimeSpan timeSpan = DateTime.UtcNow - zeroSessionDateTime;
					Tracer.TraceFormatInfo("Current session: last SessionScopeAnalysis will be done at {0}, {1} minutes ago. Interval to refresh zero session: {2}.", zeroSessionDateTime.ToLocalTime(), timeSpan.TotalMinutes, task.SitZeroSessionUpdateInterval);
					if (timeSpan.TotalMinutes > task.SitZeroSessionUpdateInterval)
					{
						Tracer.TraceFormatInfo("Deleting old zero-session to update it.");
						dbManager.DeleteZeroSession();
					}
					else
					{
						Tracer.TraceFormatInfo("Zero-session will be updated at next scan.");
						return;
					}
				}
				else
				{
					Tracer.TraceFormatInfo("Its first time scan for current collector, creating new zero-session.");
				}
				Tracer.TraceFormatInfo("BEGIN Import fscr session to db");
				importHelper.ImportFscrSession(task.LocalSavePath, task.ProfileId, session, task.DaclReporting, task.SaclReporting, task.DaclWithShareLevelReporting);
				Tracer.TraceFormatInfo("END Import fscr session to db");
				// The database session is ended only after a successful import. Any failure is
				// reported as an Error, and the helper and manager are disposed in the finally
				// block either way.
				dbManager.EndSession();
				Tracer.TraceFormatInfo("END Importing of session info to sql database");
			}
			catch (Exception ex)
			{
				errorListener.Add(new ReportError(SeverityLevel.Error, Environment.MachineName, string.Format(Resources.STR_ERR_STORING_SNAPSHOT_TO_DB, ex.Message)));
				Tracer.TraceFormatInfo(Resources.STR_ERR_STORING_SNAPSHOT_TO_DB, ex);
			}
			finally
			{
				importHelper?.Dispose();
				dbManager?.Dispose();
			}
		}
	}
}
