namespace SCMLib.NMC
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	
	using SCMLib.NMC.NmcSessions.Version2;
	using SCMLib.TaskInfo.Version3;
	
	/// <summary>
	/// Содержит методы для работы с NmcSession, сохраненной в файлах.
	/// </summary>
	public static class SessionHelper
	{
		/// <summary>
		/// Создает новую сессию.
		/// </summary>
		/// <param name="ti">Информация о задачи.</param>
		/// <returns>Новая сессия.</returns>
		public static NmcSession CreateNmcSession(CTaskInfo ti)
		{
			// One timestamp is used for both ends so a new session starts with zero duration; two
			// separate reads of the clock could differ.
			DateTime now = DateTime.UtcNow;
			return new NmcSession { StartTime = now, EndTime = now, TaskInfo = ti };
		}

		/// <summary>
		/// Сохраняет сессию в каталог.
		/// </summary>
		/// <param name="session">Сохраняемая сессия.</param>
		/// <param name="saveToDir">Каталог, в котоырй сохранять.</param>
		public static void SaveNmcSession(NmcSession session, string saveToDir)
		{
			// The file name comes from the session itself, so the same session always saves to the
			// same path inside saveToDir.
			NmcSessionLoader.SaveToFile(session, Funcs.Combine(saveToDir, session.FileName));
		}

		public const string SessionsSubDirName = "Sessions";

		/// <summary>
		/// Удаляет старые сессии, кроме 2 последних.
		/// </summary>
		/// <param name="repositoryPath">Путь к репозиторию.</param>
		/// <param name="managedObject">Имя уп. объекта.</param>
		public static void DeleteOldSessionsExceptTwo(string repositoryPath, string managedObject)
		{
			// The UTC time of the call is the cut-off; only sessions that started before it may be
			// deleted.
			var now = DateTime.UtcNow;
			DeleteOldSessions(repositoryPath, managedObject, now);
		}

		/// <summary>
		/// Перечитывает сессии из репозитория.
		/// </summary>
		/// <param name="sessionDir">Директория с сессиями.</param>
		public static List<NmcSession> GetNmcSessions(string sessionDir)
		{
			var result = new List<NmcSession>();
			// A missing directory gives an empty list, not an exception.
			if (Directory.Exists(sessionDir))
			{
				try
				{
					// The outer catch covers errors while listing the directory; whatever was
					// loaded before the failure is still returned.
					foreach (var sessionFileName in GetSessionFileNames(sessionDir))
					{
						try
						{
							// A file that fails to load or returns null is skipped, so one bad
							// file does not stop the rest from loading.
							var session = NmcSessionLoader.LoadFromFileAndUpdate(sessionFileName);
							if (session != null)
							{
								result.Add(session);
							}
						}
						catch
						{
						}
					}
				}
				catch
				{
				}
			}

			// Sorting uses the session's own ordering; DeleteOldSessions relies on it to put the
			// two sessions it keeps at the end of the list.
			result.Sort();
			return result;
		}

		/// <summary>
		/// Возвращает путь к сессии.
		/// </summary>
		/// <param name="reposPath">Путь к репозиторию.</param>
		/// <param name="managedObjectName">Имя уп. объекта.</param>
		/// <returns>Путь к сессии.</returns>
		public static string GetNmcSessionPath(string reposPath, string managedObjectName)
		{
			// Sessions live under <repository>/SubDir/<managed object>/Sessions.
			return Funcs.Combine(reposPath, new string[] { "SubDir", managedObjectName, SessionsSubDirName });
		}

		/// <summary>
		/// Удаляет сессию.
		/// </summary>
		/// <param name="repositoryPath">Путь к репозиторию.</param>
		/// <param name="managedObject">Имя уп. объекта.</param>
		/// <param name="session">Сессия.</param>
		private static void DeleteSession(string repositoryPath, string managedObject, NmcSession session)
		{
			DeleteSession(GetNmcSessionPath(repositoryPath, managedObject), session);
		}

		/// <summary>
		/// Удаляет сессию.
		/// </summary>
		/// <param name="sessionDirectory">Директория с сессиями.</param>
		/// <param name="session">Сессия.</param>
		private static void DeleteSession(string sessionDirectory, NmcSession session)
		{
			string path = Funcs.Combine(sessionDirectory, session.FileName);

			try
			{
				// Delete errors are swallowed, so a locked file stays on disk and is tried again
				// on the next cleanup.
				File.Delete(path);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Удаляет старые сессии.
		/// </summary>
		/// <param name="repositoryPath">Путь к репозиторию.</param>
		/// <param name="managedObject">Имя уп. объекта.</param>
		/// <param name="now">Текущее время.</param>
		private static void DeleteOldSessions(string repositoryPath, string managedObject, DateTime now)
		{
			List<NmcSession> sessions = GetNmcSessionList(repositoryPath, managedObject);

			// Удаляем старые.
			if (sessions.Count <= 2)
			{
				return;
			}

			// Drops the last two sorted sessions from the list, so they are never deleted. With 5
			// sessions, the first 3 are candidates.
			sessions.RemoveRange(sessions.Count - 2, 2);
			foreach (var session in sessions)
			{
				// A session with a start time equal to or later than now is kept even if it is not
				// among the last two.
				if (session.StartTime < now)
				{
					DeleteSession(repositoryPath, managedObject, session);
				}
			}
		}

		private static List<NmcSession> GetNmcSessionList(string repositoryPath, string managedObject)
		{
			string nmcSessionDir = GetNmcSessionPath(repositoryPath, managedObject);

			return GetNmcSessions(nmcSessionDir);
		}

		private static List<string> GetSessionFileNames(string dir)
		{
			var result = new List<string>();

			if (!Directory.Exists(dir))
			{
				return result;
			}

			// Only files directly in dir with the session extension are matched; subfolders are
			// not searched.
			return new List<string>(Directory.GetFiles(dir, "*" + Globals.SessionFileExtension, SearchOption.TopDirectoryOnly));
		}
	}
}
