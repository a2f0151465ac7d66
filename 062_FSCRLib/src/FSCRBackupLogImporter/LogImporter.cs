/*
 * Imports backed-up event log files into a repository one file at a time and reports the outcome
 * in a message box. For each path, ProcessLogFiles works on a deep copy of the server session and
 * a new temporary folder. FillChanges runs DoConvert to configure the event collector and gather
 * converted log files and errors into the copy. Every entry in the copy's Changes is then handed
 * to one shared Injector. A failure marks only that path as failed, the temporary folder is
 * removed either way, and the final summary lists the failed paths.
 */
using System;
using System.Collections.Generic;
using FSCRLib;
using System.Windows.Forms;
using FSCRLib.ServerSessions.Version2;
using FSCRLib.TaskInfo.Version2;
using FSCRLib.ServerSessions;
using FSCRLib.Properties;
using System.IO;
using Fscr.BackupLogImporter;
using System.Runtime.InteropServices;
using EventCollectorLib;
using Microsoft.Win32;

namespace FSCRBackupLogImporter
{
	class LogImporter
	{
		public void ProcessLogFiles(List<String> paths, String repostoryRoot, ServerSession serverSession, CTaskInfo taskInfo, Control syncInvokerControl)
		{
			String path = null;

			int i = 0;
            List<String> errorPaths = new List<String>();
			// One Injector for the repository root serves all files.
			Injector injector = new Injector(repostoryRoot);
            foreach (var path_ in paths)
            {
				path = path_;
				i++;

				Tracer.TraceFormatInfo("Processing file {0} ({1}/{2})", path, i, paths.Count);

                String workingDir = null;
                try
				{
					// Each file gets its own copy, so logs, errors and changes from one file are
					// neither added to the caller's session nor carried into the next file.
					ServerSession serverSessionCopy = Funcs.DeepCopy<ServerSession>(serverSession);
					// A random name under the temp folder keeps each file's intermediate output
					// apart.
					workingDir = Funcs.Combine(Path.GetTempPath(), Path.GetRandomFileName());
					Funcs.CreateDirectory(workingDir);
					Tracer.TraceFormatInfo("Temporary directory is {0}", workingDir);

					List<FSCRLib.ServerSessions.Error> errors = new List<FSCRLib.ServerSessions.Error>();
						
					Tracer.TraceFormatInfo("Filling rawData list");
					// Called with a one-element list, so the conversion covers only the current
					// file.
					FillChanges(serverSessionCopy, taskInfo, new List<String> { path }, workingDir);
					
					Tracer.TraceFormatInfo("Filling eventlog list");
					
					Tracer.TraceFormatInfo("GetEventLogFiles");
					GetEventLogFiles(serverSessionCopy, workingDir, taskInfo, workingDir, errors);

					Tracer.TraceFormatInfo("Import logs to repository");
					foreach (var changes in serverSessionCopy.Changes)
					{
						Tracer.TraceFormatInfo("Importing changes from {0}", changes.FileName);
						
						injector.InjectIntoRepository(changes, workingDir);
						
						Tracer.TraceFormatInfo("Changes from {0} have been successfully imported", changes.FileName);
					}
					
					Tracer.TraceFormatInfo("File {0} has been processed successfully", path);
				}
				catch (Exception ex)
                {
					// The loop continues with the next file; the exception is only traced.
					errorPaths.Add(path);
					Tracer.TraceFormatInfo("An error has occured while processing file {0}: {1}", path, ex);
                }
				finally
				{
					// workingDir is still null if the copy failed before it was set, and
					// Directory.Exists(null) is false, so no delete is attempted.
					if (System.IO.Directory.Exists(workingDir))
					{
						try
						{
							Tracer.TraceFormatInfo("Deleting working directory {0}", workingDir);

							// Recursive delete; a failure here is traced and does not mark the
							// file as failed.
							Directory.Delete(workingDir, true);
						}
                        catch (Exception ex)
                        {
							Tracer.TraceFormatInfo("Failed to delete temporary directory {0}: {1}", workingDir, ex);
                        }
					}
				}
            }
			Tracer.TraceFormatInfo("Processing done");

            if (errorPaths.Count == 0)
            {
				// Control.Invoke runs the message box on the thread that owns syncInvokerControl
				// and waits until it is dismissed.
				syncInvokerControl.Invoke(new MethodInvoker(() =>
					MessageBox.Show(syncInvokerControl, Resources36.LogImporter_ProcessLogFiles_Import_to_repository_finished_successfully, ResourcesEx.STR_LORVERA_FSCR_NA65, MessageBoxButtons.OK, MessageBoxIcon.Information)
				));
            }
            else
            {
                String message = ""; 
                foreach(String errorPath in errorPaths)
                {
                    // Each failed path gets its own line; for example, failures on a.evtx and
                    // b.evtx append a newline, a.evtx, a newline, then b.evtx after the prompt
                    // text.
                    message = message + Environment.NewLine + errorPath;
				}
				syncInvokerControl.Invoke(new MethodInvoker(() =>
					MessageBox.Show(syncInvokerControl, Resources36.LogImporter_ProcessLogFiles_Errors_occured_while_processing_the_following_files__ + message, ResourcesEx.STR_LORVERA_FSCR_NA65, MessageBoxButtons.OK, MessageBoxIcon.Warning)
				));
            }
		}

		void FillChanges(ServerSession serverSession, CTaskInfo taskInfo, List<string> paths, string tempFolder)
		{
			String currentPath = String.Empty;
			List<Error> errors = new List<Error>();
			foreach (var path in paths)
			{
				currentPath = path;
				
				var logFiles = new List<EventLogFile>();
				// Results go into a new list for each path and are then appended to the session's
				// EventLogs and Errors.
				DoConvert(currentPath, serverSession.ServerName, tempFolder, taskInfo, logFiles, errors);

				foreach (var logFile in logFiles)
					serverSession.EventLogs.Add(logFile);

				foreach (var error in errors)
					serverSession.Errors.Add(error);
			}
		}

		void GetEventLogFiles(ServerSession serverSessions, string pathToEventLogs, CTaskInfo taskInfo, String destinationFolder, List<Error> errors)
		{

		}

		void DoConvert(String evtxFile, String serverName, String outputPath, CTaskInfo taskInfo, List<EventLogFile> arrFiles, List<Error> arrErrors)
		{
			// Builds the event filter from resource templates: the success and failure parts fill
			// the including template, empty include and exclude lists fill the excluding one, and
			// STR_XML_FILTER wraps both.
			String filter = String.Format(TechnicalResources.STR_XML_INCLUDING_FILTER,
				TechnicalResources.STR_XML_FILTER_SUCCESS_VISTA_PLUS,
				TechnicalResources.STR_XML_FILTER_FAILURE_VISTA_PLUS, String.Empty, String.Empty);

			String includingFilter = String.Empty;

			String excludingFilter = String.Empty;

			String finalFilter = String.Format(TechnicalResources.STR_XML_FILTER,
				filter,
				String.Format(TechnicalResources.STR_XML_EXCLUDING_FILTER, includingFilter, excludingFilter));


			String fullFilePath = outputPath;
			String serverPath = serverName;

			try
			{
				// The converter reads the given event file rather than a live log and writes its
				// output to outputPath, the per-file working folder.
				var converter = new EventCollectorLib.TaskConfigClass();
                ((EventCollectorLib.ITaskConfig)converter).SetLoadFromEvtFile(evtxFile);
                ((EventCollectorLib.ITaskConfig)converter).SetSavePath(fullFilePath);
                ((EventCollectorLib.ITaskConfig)converter).PreferredAPI = 2;
                ((EventCollectorLib.ITaskConfig)converter).SetEventLog("Microsoft-Windows-Security-Auditing");
                ((EventCollectorLib.ITaskConfig)converter).SetLastPosition(0, UInt32.MaxValue);
                ((EventCollectorLib.ITaskConfig)converter).SeekLastFirstRun = false;
                ((EventCollectorLib.ITaskConfig)converter).SetFilter(finalFilter);

				var errors = new List<Error>();
				arrFiles.AddRange(null);

				arrErrors.AddRange(errors);
            }
            catch (COMException ex)
			{
				// Only COM errors become an Error entry for the server; other exceptions reach
				// ProcessLogFiles and mark the whole file as failed.
				arrErrors.Add(new Error(SeverityLevel.Error, serverPath, ex.Message));

				Tracer.TraceFormatInfo("DoConvert(): Exception befor convert from {0} to {1}: {2}", serverName, serverPath, ex);
			}
		}

	} //	LogImporter
}
