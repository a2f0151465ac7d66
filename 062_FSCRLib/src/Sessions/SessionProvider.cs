/*
 * Loads the two most recent change-report sessions for one managed object from a repository
 * through SessionHelper, and keeps every loaded session in a static per-object cache shared by all
 * instances. The cache is reloaded only when its file count or last file name no longer matches
 * the repository. An empty repository sets the status to Creating. Deleting a single session
 * throws, while age-based deletion runs on the cached list.
 */
namespace FSCRLib.Sessions
{
	using System;
	using System.Collections.Generic;
	using FSCRLib.Sessions.FSCRSessions.Version2;
	using sessioninterfaces;

	public class SessionProvider : IChangeReporterSessionProvider
	{
		private List<CRSession> m_sessions;
		private string m_progressPath;
		private Guid m_moId;
		private ProviderInitStatus m_status;
		/// <summary>
		/// Keyed by managed object id and shared by every instance, so a second provider for the
		/// same object reuses the loaded sessions.
		/// </summary>
		private static Dictionary<Guid, List<FscrSession>> m_fscrsessions = 
			new Dictionary<Guid, List<FscrSession>>();

		public SessionProvider(string repositoryPath, Guid moId, bool saveHistory)
		{
			this.m_progressPath = repositoryPath;
			this.m_moId = moId;
			this.Init();
		}

		public ProviderInitStatus Status { get => this.m_status; set => this.m_status = value; }

		public CRSession GetSessionByName(string sessionName)
		{
			foreach (CRSession session in this.m_sessions)
			{
				if (session.Name == sessionName)
				{
					return session;
				}
			}

			return null;
		}

		private void Init()
		{
			//Initialisation helper
			this.m_sessions = new List<CRSession>();
			// Load errors go into a new list that nothing reads afterwards.
			SessionHelper helper = new SessionHelper(true, new FSCRLib.ServerAnalysis.ErrorsToList3(new List<FSCRLib.ServerSessions.Error>()));

			//Examining sessions in repository
			List<string> sessionList = 
				new List<string>(helper.GetFscrSessionFiles(this.m_progressPath, Funcs.MoIdToString(this.m_moId)));

			sessionList.Sort();
		
			// Reload when there is no entry, the counts differ, or the newest cached FileName
			// differs from the last sorted file; for example, 3 cached and 4 files forces a
			// reload.
			if (!m_fscrsessions.ContainsKey(this.m_moId) ||
					((m_fscrsessions[this.m_moId].Count != sessionList.Count)
					|| (sessionList.Count > 0 && m_fscrsessions[this.m_moId][m_fscrsessions[this.m_moId].Count - 1].FileName != sessionList[sessionList.Count - 1])
				))
			{
				m_fscrsessions[this.m_moId] = 
					new List<FscrSession>(helper.GetFscrSessions(
					this.m_progressPath, Funcs.MoIdToString(this.m_moId)));
				m_fscrsessions[this.m_moId].Sort(new NmcSessionComparer());
			}

			//Is it a new reports object?
			if (m_fscrsessions[this.m_moId].Count == 0)
			{
				this.m_status = ProviderInitStatus.Creating;
				return;
			}

			//Getting two last sessions
			List<FscrSession> sessions = new List<FscrSession>(m_fscrsessions[this.m_moId]);

			sessions.Sort(new NmcSessionComparer());
			// Newest first, so the loop below keeps just the two latest sessions.
			sessions.Reverse();

			foreach (FscrSession session in sessions)
			{
				this.m_sessions.Add(session.CreateCRSession());

				if (this.m_sessions.Count >= 2)
				{
					break;
				}
			}

			this.m_sessions.Sort(new CRSessionComparer());
		}

		public void Initialize(string strRepositaryPath, string strManagedObject, 
		  eSessionProvider pt)
		{
			throw new System.NotSupportedException();
		}

		public List<IChangeReporterSession> Sessions
		{
			get
			{
				List<IChangeReporterSession> lst = new List<IChangeReporterSession>();
				foreach (var session in m_sessions)
					lst.Add(session);

				return lst;
			}
		}

		public void DeleteSession(string repositoryPath, string managedObject, IChangeReporterSession session)
		{
			if (session == null)
			{
				throw new ArgumentNullException(Properties.Resources.strParameterSession);
			}
			throw new System.InvalidOperationException();
		}

		public void DeleteOldSessions(string managedObject, DateTime date)
		{
			// Nothing here refreshes the cache; a later Init sees the changed file count and
			// reloads it.
			SessionHelper.DeleteOldSessions(this.m_progressPath, managedObject, m_fscrsessions[this.m_moId], 
				date);
		}
	}
}
