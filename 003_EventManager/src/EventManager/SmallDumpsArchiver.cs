/*
 * Merges many small compressed log dump files for one log and server into a single compressed
 * file, and can delete files by extension. Run, under impersonation, calls WorkImpl, which lists
 * matching "-ohp" files with FilterFiles and sorts and trims them with SelectToArchive.
 * MakeGzipFile then concatenates their decompressed contents into a temporary ".bad" file and
 * renames it when done. A second MakeGzipFile pass writes the companion files, with "-ohp" removed
 * from their names, into a ".kpaadevt.ohp" archive. ResultFileName holds the outcome after Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Permissions;
using System.Threading;
using ELMLib;
using ELMLib.Impersonation;
using Ellavan.Common.Compression;
using RepositoryLib;

namespace EventManager
{
    public class SmallDumpsArchiver
	{
		private readonly IImpersonationToken impersonationToken = null;
		private readonly string fromfileName = String.Empty;
		private readonly List<string> joinedFiles = new List<string>();
		private readonly string logName = String.Empty;
		private readonly string repositoryPath = String.Empty;
		private readonly string serverName = String.Empty;
		/// <summary>
		/// Set by WorkImpl after a merge, or by SelectToArchive to the newest hash-named file when
		/// there is too little to merge.
		/// </summary>
		private string resultFileName = String.Empty;

		public SmallDumpsArchiver(string repositoryPath, string serverName, string logName, string fromfileName, IImpersonationToken impersonationAAToken)
		{
			this.repositoryPath = repositoryPath;
			this.serverName = serverName;
			this.logName = logName;
			this.fromfileName = fromfileName;
			this.impersonationToken = impersonationAAToken;
		}

		public string RepositoryPath => repositoryPath;

		public string ServerName => serverName;

		public string LogName => logName;

		public string FromFileName => fromfileName;
		public string ResultFileName => resultFileName;

        public List<string> JoinedFiles => joinedFiles;

        /// <summary>
        /// Thread-pool style entry point: does nothing unless state is an AutoResetEvent, and
        /// signals that event only after the synchronous Run returns.
        /// </summary>
        public void Run(object state)
		{
			AutoResetEvent resEvent = null;

			AutoResetEvent ev = state as AutoResetEvent;
			if (ev != null)
				resEvent = ev;
			if (resEvent == null)
				return;
			Run();
			resEvent.Set();
		}

		/// <summary>
		/// Lists top-level files in repositoryPath\serverName named
		/// "&lt;hash&gt;-*&lt;pattern&gt;", keeps those TryParse1 accepts and that are not in
		/// excludeFileNames, and rebuilds each as serverName\(logName or hash)\ plus the full path
		/// with its first timeInterval[0].Length + 1 characters dropped.
		/// </summary>
		private List<string> FilterFiles(string pattern, List<string> excludeFileNames, bool isSaveSourceName)
		{
			string dir = Path.Combine(repositoryPath, serverName);
			if (!Directory.Exists(dir))
				return new List<string>();

			string hashLogName = ELMLib.LogsInfoManager.LogsInfo.GetHashCode(logName);
			List<string> allFiles = new List<string>(Directory.GetFiles(dir, hashLogName + "-*" + pattern, SearchOption.TopDirectoryOnly));
			List<string> filteredFiles = new List<string>();
			foreach (string curentFileName in allFiles)
			{
				string[] timeInterval = SafeRepository.TryParse1(Path.GetFileName(curentFileName));
				if (timeInterval != null && !excludeFileNames.Contains(curentFileName))
				{
					string outFileName = serverName + "\\" + (isSaveSourceName ? logName : hashLogName) + "\\" + curentFileName.Substring(timeInterval[0].Length + 1);
					filteredFiles.Add(outFileName);
				}
			}            
			return filteredFiles;
		}

		/// <summary>
		/// Orders the files by AdevtFile comparison and drops every file at or before fromfileName;
		/// fewer than two left means nothing to merge and an empty list with an empty destination.
		/// </summary>
		private List<string> SelectToArchive(List<string> fileNames, out string destinationFileName)
		{
			string dir = Path.Combine(repositoryPath, serverName);
			destinationFileName = string.Empty;
			List<AdevtFile> curentFiles = fileNames.ConvertAll(iFileName => new AdevtFile(iFileName));
			curentFiles.Sort();

			if (!string.IsNullOrEmpty(fromfileName))
			{
				Tracer.TraceInfo((uint) SysTracerCategory.Optimization,
					string.Format("[SmallDumpsArchiver.SelectToArchive] data processing start from file {0}", fromfileName));
				AdevtFile fromFile = new AdevtFile(fromfileName);
                curentFiles.RemoveAll(cad => cad.CompareTo(fromFile) <= 0);
			}

			if (curentFiles.Count < 2)
			{
				if (fileNames.Count > 0)
				{
                    fileNames = FilterFiles("-ohp", new List<string>(), false);
					this.resultFileName = Path.GetFileName(fileNames[fileNames.Count - 1]);
				}
				return new List<string>();
			}

			// Destination name spans the range, taking start record and time from the first sorted
			// file and end record and time from the last.
			destinationFileName = Path.Combine(dir, AdevtFile.CreateNewFileName(ELMLib.LogsInfoManager.LogsInfo.GetHashCode(logName), curentFiles[0].StartRecordNumber,
				curentFiles[0].StartDateTime, curentFiles[curentFiles.Count - 1].EndRecordNumber,
				curentFiles[curentFiles.Count - 1].EndDateTime));

			// Returned paths are rebuilt from the parsed AdevtFile fields, so they follow
			// CreateNewFileName's format rather than the input strings.
			return curentFiles.ConvertAll(cad => Path.Combine(dir, AdevtFile.CreateNewFileName(ELMLib.LogsInfoManager.LogsInfo.GetHashCode(logName), cad.StartRecordNumber, cad.StartDateTime, cad.EndRecordNumber, cad.EndDateTime)));
		}

		/// <summary>
		/// Removes the failed names from the list passed in, which is modified in place, then
		/// strips "-ohp" from each remaining name.
		/// </summary>
		private List<string> ExceptIsNotCreated(List<string> fileNames, List<string> createdFiles)
		{
			foreach (string createdName in createdFiles)
			{
				fileNames.Remove(createdName);
			}
	        return fileNames.ConvertAll(cfn => cfn.Replace("-ohp", string.Empty));
		}

		/// <summary>
		/// Returns the sources that threw while being copied; non-gzip sources are renamed to
		/// ".bad" and skipped without being listed.
		/// </summary>
		private List<string> MakeGzipFile(IEnumerable<string> fileNames, string destinationFileName)
        {
            Tracer.TraceInfo((uint)SysTracerCategory.Optimization, "[SmallDumpsArchiver.MakeGzipFile] result - " + destinationFileName);
            Stream gz = null;
			Stream sourceFileStream = null;
			List<string> badFiles = new List<string>();
			try
			{
				// Creating and closing an empty file first truncates any existing destination.
				using (FileStream dummyStream = System.IO.File.Create(destinationFileName))
				{
				}
				gz = new GZipStream(destinationFileName, CompressionMode.Compress);

				foreach (string currentName in fileNames)
				{
					try
					{
						Tracer.TraceInfo((uint)SysTracerCategory.Optimization, "[SmallDumpsArchiver.MakeGzipFile] source - " + currentName);

						if (!GzipFileReader.IsGzipFile(currentName))
						{
							Tracer.TraceInfo((uint)SysTracerCategory.Optimization, "[SmallDumpsArchiver.MakeGzipFile] source is .zip, renaming to .bad");
							System.IO.File.Move(currentName, currentName + ".bad");

                            continue;
						}

						sourceFileStream = new GZipStream(currentName, CompressionMode.Decompress);
						using (var br = new BinaryReader(sourceFileStream))
						{
							byte[] buf = new byte[4096];
							int cnt;
							// Copies the decompressed bytes in 4096-byte chunks into the one
							// output stream, so the output holds the sources' contents in list
							// order.
							while ((cnt = br.Read(buf, 0, buf.Length)) != 0)
							{
								gz.Write(buf, 0, cnt);
							}
						}
					}
					catch (Exception e)
					{
						badFiles.Add(currentName);
						Tracer.TraceError(0,
							string.Format("[SmallDumpsArchiver.MakeGzipFile] error during work with {0} - {1}", currentName, e));
					}
					finally
					{
						if (sourceFileStream != null)
							sourceFileStream.Close();
						// Every source is passed to DeleteSourceFile once its copy attempt ends,
						// whether or not the copy succeeded.
						DeleteSourceFile(currentName);
					}
				}
			}
			catch (Exception e)
            {
                Tracer.TraceError(0, string.Format("[SmallDumpsArchiver.MakeGzipFile] {0}", e));
            }
            finally
			{
				if (gz != null)
					gz.Close();
				// Every ".bad" in the path is removed, so a name such as "x.bad.gz" would become
				// "x.gz".
				string finalName = destinationFileName.Replace(".bad", String.Empty);
				System.IO.File.Move(destinationFileName, finalName);
			}
			return badFiles;
		}
		
		/// <summary>
		/// Returns without work if the log name, server name or repository path is empty; all file
		/// access happens inside the impersonation scope.
		/// </summary>
		public void Run()
		{
			Tracer.TraceInfo((uint)SysTracerCategory.Optimization, "[SmallDumpsArchiver.Run] Started for log " + logName + " in network place " + serverName);

			if (String.IsNullOrEmpty(logName) || String.IsNullOrEmpty(serverName) || String.IsNullOrEmpty(repositoryPath))
				return;
			using (new ELMLib.Impersonation.ImpersonationContext(impersonationToken))
			{
				WorkImpl();
			}
		}

		private void WorkImpl()
        {
            List<string> fileNames = null;
			List<string> badFiles = new List<string>();
			string destinationFileName = String.Empty;
			try
			{
                fileNames = FilterFiles("-ohp", new List<string>(), true);
                fileNames = SelectToArchive(fileNames, out destinationFileName);
				// Less than two files to merge ends the run here, so the companion archive pass
				// below is skipped as well.
				if (fileNames.Count < 2)
					return;
                // Writing to a ".bad" name keeps the merged file under a temporary name until
                // MakeGzipFile closes and renames it.
                badFiles = MakeGzipFile(fileNames, destinationFileName + ".bad");
				resultFileName = serverName + "\\" + Path.GetFileName(destinationFileName);
				Tracer.TraceInfo((uint)SysTracerCategory.Optimization, "[SmallDumpsArchiver.Run] network place " + serverName + ", log " + logName + "; archived to file: " + resultFileName);
			}
            catch (Exception e)
            {
                Tracer.TraceError(0, string.Format("[SmallDumpsArchiver.Run] {0}", e));
            }

			// Runs even if the merge above threw, with the list of names and failures as left at
			// that point.
			try
			{
                fileNames = ExceptIsNotCreated(fileNames, badFiles);
                ArchiveFiles(fileNames, destinationFileName.Replace("-ohp", ".kpaadevt.ohp"));
			}
			catch (Exception e)
			{
				Tracer.TraceError(0, string.Format("[SmallDumpsArchiver.Run] {0}", e));
			}
		}

	    private void ArchiveFiles(List<string> lst, string destinationFileName)
	    {
		    MakeGzipFile(lst, destinationFileName);
	    }
		
		public static void DeleteCustomFiles(string path, string fileExtension)
		{
			string tempName = null;
			// The search pattern requires file names to begin with "-" and end with fileExtension;
			// only the top directory is searched.
			List<string> lst = new List<string>(Directory.GetFiles(path, "-*" + fileExtension, SearchOption.TopDirectoryOnly));
			foreach (string tempName1 in lst)
			{
                tempName = tempName1;
				DeleteSourceFile(tempName);
			}
		}
		
		/// <summary>
		/// Reads the file length for the trace before deleting; any exception is traced and not
		/// rethrown.
		/// </summary>
		private static void DeleteSourceFile(string currentName)
		{
			try
			{
				FileInfo fileInfo = new FileInfo(currentName);
				Tracer.TraceInfo((uint)SysTracerCategory.Optimization, string.Format("[SmallDumpsArchiver.DeleteSourceFile] {0} - {1}", currentName, fileInfo.Length));
				string s = currentName;
				System.IO.File.Delete(s);
			}
			catch (Exception e)
			{
				Tracer.TraceError(0, String.Format("[SmallDumpsArchiver.DeleteSourceFile] error deleting {0} - {1}", currentName, e.ToString()));
			}
		}
	}


}
