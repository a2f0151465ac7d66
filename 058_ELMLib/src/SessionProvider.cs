/*
 * Loads, adds and deletes event-manager sessions stored as XML *.session files in a folder under
 * the repository path. Initialize must run first: it fixes the folder later used by AddSession and
 * by file-name building, and fills two lists, AllSessions with every parsed session and Sessions
 * with only the non-hidden ones. Each session's file name is built from its generation time in
 * UTC, and AddSession and DeleteSession both derive it that way. Status becomes psError when the
 * folder is missing or no visible session was loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using PrivaLio;
using sessioninterfaces;

//!!!!!!!!!!!!   Important !!!!!!!!!!!!!!!!!!!!!!
// To increase application performance sessionProviders do not provide thread safety.
// if it's necessary to synchronize access to the object from differents thread they must make thier own critical sections

namespace ELMLib
{
	/// <summary>
	/// Description of SessionProvider.
	/// </summary>
	public class SessionProvider : IChangeReporterSessionProvider
	{
		/// <summary>
		/// Only Initialize assigns it, and only psError; otherwise it keeps the enum's default
		/// value.
		/// </summary>
		private ProviderInitStatus providerInitStatus;
		private readonly List<IChangeReporterSession> allSessionsList = new List<IChangeReporterSession>();
		private readonly List<IChangeReporterSession> sessionsList = new List<IChangeReporterSession>();
		private string repository = String.Empty;
		private string path = String.Empty;

		public SessionProvider()
		{
			// sessions are loaded from Resository\ELMPlugin
		}

		public List<IChangeReporterSession> AllSessions
		{
			get { return allSessionsList; }
		}

		public void Initialize(string repositaryPath, String managedObject, eSessionProvider pt)
		{
			repository = repositaryPath;
	        // A repository "C:\Repo" and managed object "Srv1" give "C:\Repo\ELMPlugin\Srv1"; the
	        // managed object is used as given for the folder and decoded with
	        // ConvertEncodedManObjNameToNormal only for each session's ManagedObjectName.
	        path = Path.Combine(repository, "ELMPlugin");
			path = Path.Combine(path, managedObject);			
			
			if (Directory.Exists(path))
			{
				string[] files = Directory.GetFiles(path, "*.session",
													SearchOption.TopDirectoryOnly);
				foreach (string strFileName in files)
				{
					// A file that fails to read or deserialize is logged and skipped.
					try
					{
						Session item = XmlUtility.XmlStr2Obj<Session>(XmlUtility.ReadFromFile(strFileName));
						item.ManagedObjectName = Shared_Methods.ConvertEncodedManObjNameToNormal(managedObject);
						// Loaded times are shifted to local time; GetFileNameForSession converts
						// back to UTC when it builds a file name.
						item.DateTimeGenerated = item.DateTimeGenerated.ToLocalTime();
						item.Description = "Interactive session";
						// Hidden sessions go only into AllSessions.
						if (!item.IsHiddenSession)
							sessionsList.Add(item);
						allSessionsList.Add(item);
					}
					catch
					{
						Trace.TraceWarning(strFileName + " is not a session");
					}
				}
			}
			else
			{
				sessionsList.Clear();
				Trace.TraceWarning("There are no sessions at all folder does not present: " + path);
				providerInitStatus = ProviderInitStatus.psError;
			}

			if (sessionsList.Count == 0)
				providerInitStatus = ProviderInitStatus.psError;
		}

		public void DeleteSession(string repositoryPath, String managedObject, IChangeReporterSession session)
		{
			// Objects that are not Session are ignored entirely; a Session is removed from both
			// lists first, then its file in the folder set by Initialize is deleted, and a failed
			// delete is only logged.
			Session fltSession = session as Session;
			if (fltSession != null)
			{
				sessionsList.Remove(fltSession);
				allSessionsList.Remove(fltSession);
			}
			else return;

			string fileName = GetFileNameForSession(fltSession);
			try
			{
				if (File.Exists(fileName))
					File.Delete(fileName);
			}
			catch
			{
				Trace.TraceWarning("Cannot delete file: " + fileName);
			}
		}

		public List<IChangeReporterSession> Sessions
		{
			get { return sessionsList; }
		}

		public ProviderInitStatus Status
		{
			get { return providerInitStatus; }
		}

		public void Clear(string repositoryPath, String managedObject)
		{
			// Works on the folder built from its own arguments rather than the stored one, and
			// leaves the in-memory lists untouched.
			string pathToClear = Path.Combine(repositoryPath, "ELMPlugin");
			pathToClear = Path.Combine(pathToClear, managedObject);
			if (Directory.Exists(pathToClear))
			{
				try
				{
					string[] allFiles = Directory.GetFiles(pathToClear, "*.session");
					if (allFiles.Length > 0)
					{
						foreach (string fileName in allFiles )
						{
							File.Delete(fileName);
						}
					}

					// added for assuring that directory will be deleted if it is necessary						
					allFiles = Directory.GetFiles(pathToClear);
					// The folder itself is removed only when no files of any kind remain; any
					// exception along the way is logged and ends the clearing.
					if (allFiles.Length == 0)
					{
						Directory.Delete(pathToClear, true);							
					}
				}
				catch (Exception e)
				{
					Trace.TraceWarning("Cannot clear folder: " + e);
				}
			}
		}

		public void AddSession(Session session)
		{			
			try
			{
				// The file is written before the session joins the lists, so a failed write or an
				// exception leaves both lists unchanged.
				if (!Directory.Exists(this.path))
					Directory.CreateDirectory(this.path);
				string fileName = GetFileNameForSession(session);								
				string xmlCnt = XmlUtility.Obj2XmlStr(session);
				if (!XmlUtility.WriteToFile(xmlCnt, fileName))
				{
					Trace.TraceWarning("File is not written: " + fileName); 
					return;
				}
				if (!session.IsHiddenSession)
					sessionsList.Add(session);
				allSessionsList.Add(session);
			}
			catch (Exception e)
			{				
				Trace.TraceError(string.Format("Session is lost. Error: {0}", e));				
			}			
		}

		private string GetFileNameForSession(Session s)
		{
			// Names have one-second resolution in year_month_day_hour_minute_second order, so
			// sessions generated within the same second map to the same file.
			DateTime dt = s.DateTimeGenerated;
			dt = dt.ToUniversalTime();
			string fileNameWithourExt = dt.ToString("yyyy_MM_dd_HH_mm_ss") + ".session";
			return Path.Combine(this.path, fileNameWithourExt);
		}

	}//end of class SessionProvider

}
