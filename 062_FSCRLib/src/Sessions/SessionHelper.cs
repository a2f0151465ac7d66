namespace FSCRLib.Sessions
{
	using System;
	using System.Collections.Generic;	
	using System.IO;

	using FSCRLib.CopyHelper;
	using FSCRLib.ServerAnalysis;
	using FSCRLib.ServerSessions;
	using FSCRLib.ServerSessions.Version2;
	using FSCRLib.Sessions.FSCRSessions.Version2;
	using System.Collections.ObjectModel;
	using FSCRLib.StaticReports.DataBase;

	/// <summary>A helper for saving and deleting sessions</summary>
	public class SessionHelper	
	{
		public const string SessionsSubDirName = "Sessions";
		private IErrorListener m_errorListener;
		private bool m_upgradeFromPrev = true;

		public SessionHelper(bool upgradeOnRead, IErrorListener iel)
		{
			m_upgradeFromPrev = upgradeOnRead;
			m_errorListener = iel;
		}

		
		internal static FscrSession CreateFscrSession(IEnumerable<DataSaver> sessions, FSCRLib.TaskInfo.Version2.CTaskInfo ti, ReadOnlyCollection<FSCRLib.ServerSessions.Error> commonErrors)
		{
			List<ServerSession> list = new List<ServerSession>();
			foreach (DataSaver ds in sessions)
				list.Add(ds.Session);

			return CreateFscrSession(list, ti, commonErrors);
		}

		/// <summary>
		/// Creates FSCR session from sorted list of server sessions. 
		/// </summary>
		/// <param name="serverSessionList">the list of server sessions.</param>
		/// <returns>server heath session.</returns>
		public static FscrSession CreateFscrSession(
			IEnumerable<ServerSession> serverSessionList,
			FSCRLib.TaskInfo.Version2.CTaskInfo ti, 
			ReadOnlyCollection<FSCRLib.ServerSessions.Error> commonErrors)
		{
			FscrSession fscrSession = new FscrSession();

			// Copies the input into a new list so that sorting never reorders the caller's
			// collection.
			List<ServerSession> tmp = new List<ServerSession>(serverSessionList);

			// The combined session takes its StartTime from the first entry after this sort, so
			// the comparer decides which server session counts as earliest.
			tmp.Sort(new ServerSessionComparer());

			fscrSession.ServerSessions.Clear();
				foreach (ServerSession ss in tmp)
				{
					fscrSession.ServerSessions.Add(ss);
				}



			// With no server sessions, start and end are both set to the same current UTC time, so
			// the session has zero length.
			if (fscrSession.ServerSessions.Count > 0)
			{
				fscrSession.StartTime = fscrSession.ServerSessions[0].StartTime;
				// EndTime is the time of combining, not the end of any server session.
				fscrSession.EndTime = DateTime.UtcNow;
			}
			else
			{
				fscrSession.StartTime = DateTime.UtcNow;
				fscrSession.EndTime = fscrSession.StartTime;
			}

			fscrSession.TaskInfo = ti;

			// A null commonErrors leaves CommonErrors untouched; an empty collection clears it.
			if( commonErrors != null )
			{
				fscrSession.CommonErrors.Clear();
				foreach( FSCRLib.ServerSessions.Error error in commonErrors )
					fscrSession.CommonErrors.Add( error );
			}

			return fscrSession;
		}

		/// <summary>
		/// Saves FSCR session data file
		/// </summary>
		/// <param name="session">the session to save.</param>
		/// <param name="saveToDir">the path of the folder to save the session.</param>
		public static void SaveFscrSession(FscrSession session, string saveToDir)
		{
			if (session == null)
			{
				throw new ArgumentNullException(Properties.Resources.strParameterSession);
			}

			// The file name comes from the session itself, so saving the same session twice into
			// one folder writes the same file.
			FSCRLib.Sessions.FSCRSessions.FscrSessionLoader.SaveToFile(session, Funcs.Combine(saveToDir, session.FileName));	//Saving session
		}

		/// <summary>
		/// Removes FSCR session file
		/// </summary>
		/// <param name="repositoryPath">the path to repository.</param>
		/// <param name="managedObjectName">the policy name.</param>
		/// <param name="session">the session to remove.</param>
		public static void DeleteSession(string repositoryPath, string managedObjectName, FscrSession session)
		{
			DeleteSession(GetFscrSessionPath(repositoryPath, managedObjectName), session);
		}

		/// <summary>
		/// Removes FSCR session file and its embedded objects.
		/// </summary>
		/// <param name="repositoryPath">the path to repository.</param>
		/// <param name="managedObjectName">the policy name.</param>
		/// <param name="session">the session to remove.</param>
		public static void DeleteSession2(string repositoryPath, string managedObjectName, FscrSession session)
		{
			// Each server's data is removed before the combined session file, so the combined file
			// is deleted only if every server removal returns without throwing.
			foreach (ServerSession ss in session.ServerSessions)
			{
				string serverDir = FSCRLib.ServerSessions.ServerSessionHelper.GetServerSessionDir(repositoryPath, managedObjectName, ss.ServerName, EditionType.FullEdition, false);
				FSCRLib.ServerSessions.ServerSessionHelper.RemoveSessionData(serverDir, ss);
			}
			DeleteSession(GetFscrSessionPath(repositoryPath, managedObjectName), session);
		}

		/// <summary>
		/// Removes FSCR session file
		/// </summary>
		/// <param name="sessionDir">the session directory.</param>
		/// <param name="session">the session to remove.</param>
		public static void DeleteSession(string sessionDir, FscrSession session)
		{
			if (session == null)
			{
				throw new ArgumentNullException(Properties.Resources.strParameterSession);
			}

			File.Delete(Funcs.Combine(sessionDir, session.FileName));
		}

		/// <summary>
		/// Deletes old sessions from the repository.
		/// </summary>
		/// <param name="repositoryPath">A repository path.</param>
		/// <param name="managedObject">A managed object name.</param>
		/// <param name="retention">Retention period.</param>
		public void DeleteOldSessions(string repositoryPath, string managedObject, TimeSpan retention)
		{
			// For example, a retention of 30 days run at noon UTC removes sessions that started
			// before noon UTC 30 days earlier.
			DateTime date = DateTime.UtcNow - retention;
			this.DeleteOldSessions(repositoryPath, managedObject, date);
		}

		/// <summary>
		/// Deletes old sessions from the repository.
		/// </summary>
		/// <param name="repositoryPath">A repository path.</param>
		/// <param name="managedObject">A managed object name.</param>
		/// <param name="date">date</param>
		public void DeleteOldSessions(string repositoryPath, string managedObject, DateTime date)
		{
			// The sessions are loaded through this helper, so loading may upgrade files on disk
			// when upgrade on read is on.
			List<FscrSession> list = new List<FscrSession>(this.GetFscrSessions(repositoryPath, managedObject));
			DeleteOldSessions(repositoryPath, managedObject, list, date);
		}

		/// <summary>
		/// Deletes old sessions from the repository.
		/// </summary>
		/// <param name="repositoryPath">A repository path.</param>
		/// <param name="managedObject">A managed object name.</param>
		/// <param name="sessions">a collection of sessions.</param>
		/// <param name="date">date</param>
		public static void DeleteOldSessions(string repositoryPath, string managedObject, IEnumerable<FscrSession> sessions, DateTime date)
		{
			if (sessions == null)
			{
				throw new ArgumentNullException(Properties.Resources.strParameterSessions);
			}

			foreach (FscrSession session in sessions)
			{
				// A session that started exactly at the cutoff is kept; only strictly earlier
				// starts are deleted.
				if (session.StartTime >= date)
				{
					continue;
				}

				// Only the combined session file is deleted here; per-server data is left in
				// place.
				DeleteSession(repositoryPath, managedObject, session);
			}
		}

		/// <summary>
		/// Deletes all sessions but last two from the repository.
		/// </summary>
		/// <param name="repositoryPath">A repository path.</param>
		/// <param name="managedObject">A managed object name.</param>
		/// <param name="date">date</param>
		public void DeleteOldSessionsExceptTwo(string repositoryPath, string managedObject, DateTime date)
		{
			// The list arrives sorted by NmcSessionComparer, so the last two entries are the ones
			// that sort latest under it.
			List<FscrSession> list = new List<FscrSession>(this.GetFscrSessions(repositoryPath, managedObject));

			//Keep the last two sessions
			if (list.Count <= 2)
			{
				return;
			}

			// For example, with 5 sessions this removes indexes 3 and 4, leaving indexes 0 to 2 as
			// candidates for deletion by date.
			list.RemoveRange((list.Count - 2), 2);

			foreach (FscrSession session in list)
			{
				// Even outside the last two, a session is deleted only if it started before the
				// cutoff.
				if (session.StartTime >= date)
				{
					continue;
				}

				DeleteSession(repositoryPath, managedObject, session);
			}
		}

		/// <summary>
		/// Deletes all sessions but last two from the repository.
		/// </summary>
		/// <param name="repositoryPath">A repository path.</param>
		/// <param name="managedObject">A managed object name.</param>
		/// <param name="retention">Retention period.</param>
		public void DeleteOldSessionsExceptTwo(string repositoryPath, string managedObject, TimeSpan retention)
		{
			DateTime date = DateTime.UtcNow - retention;
			DeleteOldSessionsExceptTwo(repositoryPath, managedObject, date);
		}

		internal void CopySitData(string oldDir, string newDir, FscrSession session, string moName, IImpersonationContextProvider icp)
		{
			// The impersonation context is taken only for the destination side in CopyFile; the
			// source is opened under the current identity.
			FSCRLib.ServerSessions.ServerSessionHelper ssh = new FSCRLib.ServerSessions.ServerSessionHelper(true, m_errorListener);
			foreach (ServerSession ss in session.ServerSessions)
			{
				string oldSDir = ssh.GetServerSessionDir(oldDir, moName, ss.ServerName, EditionType.FullEdition);
				string newSDir = ssh.GetServerSessionDir(newDir, moName, ss.ServerName, EditionType.FullEdition);
				FSCRLib.Impl.ArchiveHelper.CopyServerSessionData3(ss, oldSDir, newSDir,
					delegate(string oldFile, string newFile, bool overWrite)
					{
						// The overWrite flag passed by the archive helper is ignored; copies
						// always overwrite.
						CopyFile(oldFile, newFile, true, icp);
					}
				);
				CopyFile(Funcs.Combine(oldSDir, ss.FileName), Funcs.Combine(newSDir, ss.FileName), 
					true, icp);
			}
			string oldName = GetFscrSessionPath(oldDir, moName);
			string newName = GetFscrSessionPath(newDir, moName);
			// The combined session file is copied last, after all server data.
			CopyFile(Funcs.Combine(oldName, session.FileName), Funcs.Combine(newName, session.FileName), 
				true, icp);
		}

		internal static void CopyFile(string source, string dest, bool overWrite, IImpersonationContextProvider icp)
		{
			// The source is opened before impersonation starts, so it is read with the caller's
			// own rights.
			using( FileStream input = new FileStream( source, FileMode.Open ) )
			{
				int x = input.SafeFileHandle.GetHashCode();
				using( ImpersonationContext ctx = icp.GetImpersonationContext() )
				{
					// The destination folder is created if missing; with overWrite false an
					// existing destination file makes the copy throw.
					Directory.CreateDirectory( Directory.GetParent( dest ).FullName );
					FileMode fm = overWrite ? FileMode.Create : FileMode.CreateNew;

					using (FileStream output = new FileStream(dest, fm))
					{
						//*
						//*	hot fix for FR2634, implement larger buffer to passibly overcome .NET 2.0,
						//*	lack of CopyStream support for System.IO.Stream.
						Funcs.CopyStream(input, output, 65 * 1024);
					}
				}
			}
		}

		/// <summary>
		/// Retrieves FSCR sessions from session directory.
		/// </summary>
		/// <param name="sessionDir">the path of folder to retrieve FSCR sessions from.</param>
		/// <returns>the list of server heath sessions.</returns>
		public ICollection<FscrSession> GetFscrSessions(string sessionDir)
		{
			List<FscrSession> ssl = new List<FscrSession>();

			// A missing folder gives an empty list, with no error reported.
			if (!Directory.Exists(sessionDir))
			{
				return ssl;
			}

			try
			{
				List<string> fileList = new List<string>(this.GetFscrSessionFiles(sessionDir));

				//converting fscr32 session files
				if( fileList.Count == 0 )
				{
					// Converted sessions are returned from memory here; they are not saved by this
					// path.
					ssl.AddRange(this.ConvertFscr32Sessions(sessionDir).Keys); //Adding converted sessions
				}

				foreach (string fn in fileList) 
				{					
					// A single unreadable file is reported and skipped, so one bad file does not
					// stop the others from loading.
					try
					{
						FscrSession session = null;
						//Unpacking session
						if (m_upgradeFromPrev)
						{
							session = FSCRLib.Sessions.FSCRSessions.FscrSessionLoader.LoadFromFileAndUpdate(fn);
						}
						else
						{
							session = FSCRLib.Sessions.FSCRSessions.FscrSessionLoader.LoadFromFile(fn);
						}

						if (session != null)
						{
							ssl.Add(session);
						}
					}
					catch (Exception e)
					{
						Tracer.TraceFormatInfo("Can not read file {0}: {1}", fn, e);

						m_errorListener.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Error, Funcs.MachineName,
							Funcs.CurrentCultureFormatter(Properties.Resources.RepositoryFileReadError, fn, e.Message)));					
					}
				}
			}
			catch (Exception e)
			{
				Tracer.TraceFormatInfo("Can not get list of session files from {0}: {1}", sessionDir, e);

				m_errorListener.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Error, Funcs.MachineName,
					Funcs.CurrentCultureFormatter(Properties.Resources.RepositoryFileReadError, Funcs.Combine(sessionDir, Globals.ProductCode + "*" + Globals.SessionFileExtension), e.Message)));
			}
			
			//Sorting session list
			ssl.Sort(new NmcSessionComparer());

			return ssl;
		}

		public ICollection<FscrSession> GetFscrSessions(string reposPath, string managedObjectName)
		{
			return this.GetFscrSessions(GetFscrSessionPath(reposPath, managedObjectName));
		}

		public ICollection<string> GetFscrSessionFiles(string reposPath, string managedObjectName)
		{
			return this.GetFscrSessionFiles(GetFscrSessionPath(reposPath, managedObjectName));
		}

		/// <summary>
		/// Returns a collection of FSCR session file names.
		/// </summary>
		/// <param name="sessionDir">the session directory.</param>
		/// <returns>a collection of file names.</returns>
		public ICollection<string> GetFscrSessionFiles(string sessionDir)
		{
			List<string> fileList = new List<string>();

			if( !Directory.Exists(sessionDir) )
			{
				return fileList;
			}

			string[] files = Directory.GetFiles(sessionDir, Globals.ProductCode + "*" + Globals.SessionFileExtension, SearchOption.TopDirectoryOnly);

			// When no current-format files exist, old-format sessions are converted and, if
			// upgrade on read is on, written out; the folder is then listed again.
			if ( files.Length == 0 )
			{
				Dictionary<FscrSession, string> sessions = new Dictionary<FscrSession,string>();

				try
				{
					sessions = new Dictionary<FscrSession,string>(ConvertFscr32Sessions(sessionDir));
				}
				catch (Exception e)
				{
					Tracer.TraceFormatInfo("Can not convert FSCR 3.2 session from {0}: {1}", sessionDir, e);

					m_errorListener.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Error, Funcs.MachineName,
						Funcs.CurrentCultureFormatter(Properties.Resources.RepositoryFileReadError, Funcs.Combine(sessionDir, Globals.ProductCode + "*" + Globals.SessionFileExtension), e.Message)));
				}

				//saving converted sessions
				if( m_upgradeFromPrev )
				{
					SaveFscr32Sessions( sessionDir, sessions );
				}

				// With upgrade off, nothing is saved, so this second listing finds no files
				// either.
				files = Directory.GetFiles(sessionDir, Globals.ProductCode + "*" + Globals.SessionFileExtension, SearchOption.TopDirectoryOnly);
			}
			return new List<string>( files );
		}

		private void SaveFscr32Sessions(string path, Dictionary<FscrSession, string> sessions)
		{
			foreach (KeyValuePair<FscrSession, string> pair in sessions)
			{
				try
				{
					// A failed save is reported but the old file is still deleted below, so that
					// session can be lost.
					SaveFscrSession(pair.Key, path);
				}
				catch (Exception e)
				{
					Tracer.TraceFormatInfo("Can not save converted FSCR 3.2 session {0}: {1}", pair.Key.FileName, e);

					m_errorListener.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Error, Funcs.MachineName,
						Funcs.CurrentCultureFormatter(Properties.Resources.RepositoryFileWriteError, Funcs.Combine(path, pair.Key.FileName), e.Message)));
				}

				//deleting old file
				try
				{
					// The dictionary value is the path of the old-format file that this session
					// came from.
					File.Delete(pair.Value);
				}
				catch (Exception e)
				{
					Tracer.TraceFormatInfo("Can not delete old FSCR 3.2 session {0}: {1}", pair.Key.FileName, e);

					m_errorListener.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Error, Funcs.MachineName,
						Funcs.CurrentCultureFormatter(Properties.Resources.RepositoryFileWriteError, pair.Value, e.Message)));
				}
			}
		}

		/// <summary>
		/// Gets a path of repository for FSCR session data.
		/// </summary>
		public static string GetFscrSessionPath(FSCRLib.TaskInfo.Version2.CTaskInfo taskInfo)
		{
			if (taskInfo == null)
			{
				throw new System.ArgumentNullException("taskInfo");
			}

			return GetFscrSessionPath(taskInfo.LocalSavePath, taskInfo.ProfileIdString);
		}

		public static string GetFscrSessionPath(string reposPath, string managedObjectName)
		{
			// For example, with repository "R" and object "M" this gives R, M and the product code
			// joined as a path, with the empty part in between.
			return Funcs.Combine(reposPath,
				"",
				managedObjectName,
				Globals.ProductCode
				);
		}

		public FscrSession GetPreviousFscrSession(string reposPath, string managedObjectName, FscrSession session)
		{
			if (session == null)
			{
				throw new System.ArgumentNullException(Properties.Resources.strParameterSession);
			}

			FscrSession previous = null;

			//Listing sessions in repository folder
			List<FscrSession> list = new List<FscrSession>(this.GetFscrSessions(reposPath, managedObjectName));

			// The search below returns the first entry that is not later than the given time, so
			// the order of this list determines which match it finds.
			list.Sort(new NmcSessionComparer()); //sorting by session date

			//Searching for the session
			if (list.Count > 1)
			{
				int i = list.IndexOf(SearchFscrSessionByDate(list, session.StartTime));

				// An index of 0 or -1, meaning first or not found, gives no previous session.
				if (i > 0)
				{
					previous = list[i - 1];
				}
			}

			return previous;
		}

		/// <summary>
		/// Returns the first session that started no later than the given date.
		/// </summary>
		public static FscrSession SearchFscrSessionByDate(IEnumerable<FscrSession> sessionList, DateTime date)
		{
			return SearchFscrSessionByDate(sessionList, date, TimeSpan.Zero);
		}

		/// <summary>
		/// Returns the first session that started no later than the given date plus the tolerance.
		/// </summary>
		public static FscrSession SearchFscrSessionByDate(IEnumerable<FscrSession> sessionList, DateTime date, TimeSpan tolerance)
		{
			if (sessionList == null)
			{
				throw new ArgumentNullException(FSCRLib.Properties.Resources.strParameterSessionList);
			}

			foreach (FscrSession session in sessionList)
			{
				// Returns the first session in enumeration order whose start is no more than the
				// tolerance after the date, not the closest one.
				if (session.StartTime - date <= tolerance)
				{
					return session;
				}
			}

			return null;
		}

		/// <summary>
		/// Converts FSCR 3.2 sessions into list of FSCR 5.0 sessions
		/// </summary>
		/// <returns>List of converted FSCR sessions</returns>
		private Dictionary<FscrSession, string> ConvertFscr32Sessions(string path)
		{
			Dictionary<FscrSession, string> sessions = new Dictionary<FscrSession, string>();

			if( !Directory.Exists(path) )
			{
				return sessions;
			}

			//Getting list of FSCR 3.2 session files
			string[] files = Directory.GetFiles(path, "FSD_*" + ".fsr", SearchOption.TopDirectoryOnly);

			//No session in the directory
			if (files.Length == 0)
			{
				return sessions;
			}

			Fscr32SessionConverter converter = new Fscr32SessionConverter(m_upgradeFromPrev, m_errorListener);

			//Converting sessions
			foreach (string fileName in files)
			{
				try
				{
					FscrSession session = converter.ConvertFscr32Session(fileName);
					// Two converted sessions that are equal as dictionary keys make Add throw;
					// that file is then reported as unreadable.
					sessions.Add(session, fileName);
				}
				catch (Exception e)
				{
					Tracer.TraceFormatInfo("Can not read file {0}: {1}", fileName, e);

					m_errorListener.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Error, Funcs.MachineName,
						Funcs.CurrentCultureFormatter(Properties.Resources.RepositoryFileReadError, Funcs.Combine(path, fileName), e.Message)));				
				}
			}

			return sessions;
		}
	}
}
