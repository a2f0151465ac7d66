/*
 * Collects events from the running event trace session's .etl files into one XML file.
 * EventCollect takes the stored position, which is the first entry of lastEvents or an initial
 * one. GrabEvtLogs finds the running session through PlaHelper, rotates its logs and uses
 * EtlLogGrabber to list the files to read. It also checks whether the stored position is still
 * present; if it is not, it reports a data-loss error and reading restarts from the initial
 * position. CollectEvents writes every event's XML into a temporary file and tracks the earliest
 * and latest position, ordered by time and then record number. It then moves the file into
 * savePath under a name that encodes that range, or returns an empty collection when no events
 * were written.
 */
using System;
using System.Collections.Generic;

using CollectEngineLib;
using System.IO;
using System.Diagnostics;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventLogManagement;
using SCMLib.EventLogManagement.EventTracing;
using SCMLib.EventLogManagement.EventTracing.PLA;
using SCMLib.ServerSessions.Listeners;
using SCMLib.ServerSessions;

namespace SCMLib.DataCollectors.EventLog
{
	internal class EcRunnerForEventTraceSession : EcRunner
	{
		/// <summary>
		/// Used both as the log name for the initial LastEventInfo and as the prefix of the output
		/// file name.
		/// </summary>
		public const string LogName = "lorvera-wsa-ets";

		private string outputFolderComputer;
		private bool isLocalComputer;
		private EtsCollectionSettings etsCollectionSettings;

		/// <summary>
		/// The base product name is null; this runner never calls the engine-based
		/// RunEcAndProcessResult.
		/// </summary>
		public EcRunnerForEventTraceSession(string serverName, string outputFolderComputer, bool isLocalComputer, EtsCollectionSettings etsCollectionSettings)
			: base(serverName, null)
		{
			this.outputFolderComputer = outputFolderComputer;
			this.isLocalComputer = isLocalComputer;
			this.etsCollectionSettings = etsCollectionSettings;
		}

		public override ICollection<EventLogFile> EventCollect(ICollection<LastEventInfo> lastEvents, string savePath, IErrorListener errors)
		{
			if (lastEvents == null)
				throw new ArgumentNullException(nameof(lastEvents));
			LastEventInfo lastEventIfno;
			// Only the first stored entry is used; an empty collection falls back to initial info
			// for LogName on this server.
			if (lastEvents.Count > 0)
				lastEventIfno = new List<LastEventInfo>(lastEvents)[0];
			else
				lastEventIfno = LastEventInfo.GetInitialEventInfo(LogName, serverName);

			bool positionFound;
			ICollection<string> logsToRead = GrabEvtLogs(lastEventIfno, outputFolderComputer, errors, out positionFound);
			// When the stored position was lost, reading starts from EventLogPosition.Initial, so
			// every event in the listed files is collected.
			return CollectEvents(savePath, logsToRead, positionFound ? lastEventIfno.Position : EventLogPosition.Initial, errors);
		}

		protected ICollection<string> GrabEvtLogs(LastEventInfo lastEvent,  string outputFolder, IErrorListener errors, out bool positionFound)
		{
			// UTC cutoff handed to the grabber; for example, a retention of 60 minutes makes the
			// cutoff one hour before now.
			DateTime txOlderThan = DateTime.UtcNow.AddMinutes(-etsCollectionSettings.LogRemoveRetentionMinutes);
			// Each call creates a new randomly named subfolder under outputFolder for the grabber.
			string folder = Funcs.Combine(outputFolder, Path.GetRandomFileName());
			Directory.CreateDirectory(folder);

			// For the local computer, null is passed as the machine name here and to RotateLogs.
			PlaHelper helper = new PlaHelper(this.isLocalComputer ? null : this.serverName);
			DataCollectorSetConfig config = helper.FindWsaRunningSession();
			// No running session means no files and positionFound false, so CollectEvents returns
			// an empty collection.
			if (config == null)
			{
				Tracer.TraceFormatInfo("No EventTraceSession named {0} is currently running on {1}.", ServerSessions.Task.Version3.MonitoringSessionType.EventTrace.ToString(), serverName);
				positionFound = false;
				return new List<string>();
			}
			
			string sessionOutputLocation = helper.GetSessionOutputLocation(config);
			// Logs are rotated with the configured byte limit before the grabber reads the
			// session's output location.
			PlaHelper.RotateLogs(this.isLocalComputer ? null : this.serverName, config.QualifiedName, config.OutputLocation, etsCollectionSettings.LogRotationMaxBytes);
			EtlLogGrabber grabber = new EtlLogGrabber(serverName, sessionOutputLocation, txOlderThan, folder, isLocalComputer, errors);
			EventLogPosition pos = lastEvent.Position;
			Tracer.TraceFormatInfo("[ServerName = {0}] Reading the files containing the events following record with RecordNumber = {1} and TimeWritten = {2}...", serverName, pos.RecordNumber, pos.TimeWritten);
			grabber.ProcessLogFiles(pos);
			// Starting from Initial always counts as found; otherwise the grabber's last position
			// must equal the position it actually found.
			positionFound = (pos == EventLogPosition.Initial) || (grabber.LastPosition == grabber.FoundPosition);
			if (!positionFound)
			{
				// position was not found within the logs
				Tracer.TraceFormatInfo("[ServerName = {0}] Last read entry was expanded by TTL Collector. Sending audit data loss warning.", serverName);
				// The loss window runs from the stored position's time to the first position the
				// grabber could find.
				Error error = GenerateEtsOverwriteWarning(grabber.LastPosition.TimeWritten, grabber.FoundPosition.TimeWritten, serverName);
				Tracer.TraceInfo(error.ToTraceString());
				errors.Add(error);
			}
			else
			{
				Tracer.TraceFormatInfo("[ServerName = {0}] Collecting log files to read done.", serverName);
			}

			// Files the grabber marked for removal are deleted before the list of files to read is
			// returned.
			EtlLogGrabber.DeleteOldFiles(grabber.LogsToRemove);
			return grabber.LogsToRead;
		}

		protected ICollection<EventLogFile> CollectEvents(string savePath, ICollection<string> logs, EventLogPosition lastPosition, IErrorListener errors)
		{
			// Sentinels: first starts at the maximum and last at the minimum, so the first event
			// written replaces both.
			EventLogPosition firstEntryPos = new EventLogPosition(ulong.MaxValue, DateTime.MaxValue);
			EventLogPosition lastEntryPos = new EventLogPosition(ulong.MinValue, DateTime.MinValue);

			const string localFileName = "lorvera-wsa-ets-norm.xml";
			// Temporary name of the output file; it is renamed only when events were written.
			var collectedLog = new EventLogFile(localFileName, serverName, LogName, 1);
			IComparer<EventLogPosition> comparer = new PositionComparer();

			TempPathCleaner tmpDirCleaner = null;
			EtwXmlWriter targetWriter = null;
			ulong totalEvents = 0;
			try
			{
				// The temporary directory sits under outputFolderComputer, and its cleaner is
				// disposed in the outer finally.
				tmpDirCleaner = new TempPathCleaner(Funcs.Combine(outputFolderComputer, Path.GetRandomFileName()));
				Funcs.CreateDirectory(tmpDirCleaner.TempDirectoryPath);
				targetWriter = new EtwXmlWriter(Funcs.Combine(tmpDirCleaner.TempDirectoryPath, localFileName));

				bool isFirstLog = true;
				foreach (string log in logs)
				{
					IEnumerator<string> xmlEvents = null;
					try
					{
						// Only the first log resumes after the stored position; later logs are
						// read from the start. If the stored record number is 41, fallback
						// numbering starts at 42 in the first log and at 1 in each later log.
						EventLogPosition startPos = isFirstLog ? lastPosition : EventLogPosition.Initial;
						ulong startingRecordNumber = isFirstLog ? lastPosition.RecordNumber + 1 : 1;
						isFirstLog = false;
						xmlEvents = new EtwRecordXmlEnumerator(new OpenHandleInfo(log), startPos, Direction.Forward, Direction.Forward, true, true);
						while (xmlEvents.MoveNext())
						{
							// If needed, fake a record number unique per log
							string eventData = xmlEvents.Current;
							// When an event has no EventRecordID, the running counter is used; the
							// counter advances for every event either way.
							if (!XmlEventBase.TryGetEventRecordId(eventData, out ulong recordNumber))
								recordNumber = startingRecordNumber;

							EventLogPosition newPos = new EventLogPosition(recordNumber, XmlEventBase.GetEventTw(eventData));
							// Positions are compared with PositionComparer, which orders by time
							// first.
							if (comparer.Compare(newPos, firstEntryPos) < 0)
								firstEntryPos = newPos;
							if (comparer.Compare(newPos, lastEntryPos) > 0)
								lastEntryPos = newPos;
							targetWriter.Write(eventData);
							targetWriter.Write(Environment.NewLine);
							++startingRecordNumber;
							++totalEvents;
						}
					}
					catch (Exception e)
					{
						Tracer.TraceFormatInfo("Error collecting events from {0}: {1}", log, e);
						string warning = Funcs.CurrentCultureFormatter(Properties.Resources.EventlogCollectionError, log, e.Message);
						errors.Add(new Error(SeverityLevel.Error, serverName, warning));
					}
					finally
					{
						xmlEvents?.Dispose();
					}
				}
				// The writer is closed before the file is moved into savePath.
				targetWriter.Close();
				

				// With records 5 to 9, the name becomes LogName~5~first time as DWORD~9~last time
				// as DWORD.
				if (totalEvents > 0)
				{
					// Rename the file with start and end date
					collectedLog.FileName = string.Format("{0}~{1}~{2}~{3}~{4}", LogName, firstEntryPos.RecordNumber,
						RepositoryLib.Repository.TimeToDWORD(firstEntryPos.TimeWritten), lastEntryPos.RecordNumber,
						RepositoryLib.Repository.TimeToDWORD(lastEntryPos.TimeWritten));
					collectedLog.FirstEventNumber = firstEntryPos.RecordNumber;
					collectedLog.FirstEventTime = firstEntryPos.TimeWritten;
					collectedLog.LastEventNumber = lastEntryPos.RecordNumber;
					collectedLog.LastEventTime = lastEntryPos.TimeWritten;

					string targetFileName = Funcs.Combine(savePath, collectedLog.FileName);
					// An existing file with the same name in savePath is replaced.
					if (File.Exists(targetFileName))
						File.Delete(targetFileName);
					File.Move(targetWriter.FullFileName, targetFileName);
				}
			}
			finally
			{
				// Both are disposed whether or not collection or the move threw.
				targetWriter?.Dispose();
				tmpDirCleaner?.Dispose();
			}

			// Return found logs
			if (totalEvents > 0)
				return new EventLogFile[] { collectedLog };
			// With zero events the temporary file is not moved and the caller gets an empty list.
			return new List<EventLogFile>();
		}

		/// <summary>
		/// Orders positions by TimeWritten, then by RecordNumber; two events written at the same
		/// time compare by record number, so record 7 sorts before record 8.
		/// </summary>
		private sealed class PositionComparer : IComparer<EventLogPosition>
		{
			public int Compare(EventLogPosition x, EventLogPosition y)
			{
				int result = DateTime.Compare(x.TimeWritten, y.TimeWritten);
				if (result == 0)
					return x.RecordNumber.CompareTo(y.RecordNumber);
				return result;
			}
		}
	}
}
