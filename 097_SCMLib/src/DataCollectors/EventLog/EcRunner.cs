/*
 * Runs the collect engine COM component for one server and turns each task's result into
 * EventLogFile records. Subclasses implement EventCollect: they build task configurations and pass
 * them to RunEcAndProcessResult. That method creates an engine and a session, adds every committed
 * task, runs the session once under the product name, then reads each task's result in the order
 * the tasks were added. Result warnings and error codes go to the supplied listener instead of
 * being thrown, and the COM objects are released in a finally block. Static helpers build a
 * data-loss error whose estimated loss is a whole number of hours.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Management;
using System.Timers;
using System.Runtime.InteropServices;
using System.Security;

using SCMLib.ServerSessions.Listeners;
using SCMLib.ServerSessions;
using SCMLib.TaskInfo.Version3;

namespace SCMLib.DataCollectors.EventLog
{
	internal abstract partial class EcRunner : IECRunner
	{
		/// <summary>
		/// Server name used when opening engine sessions and as the source of every reported error.
		/// </summary>
		protected string serverName;
		protected string productName;

		// The class ids of the collect engine's COM classes.
		protected static readonly string guidStr_CollectEngine = typeof(CollectEngineLib.CollectEngineClass).GUID.ToString();
		protected static readonly string guidStrTaskResult = typeof(EventCollectorLib.TaskResultClass).GUID.ToString();
		protected static readonly string guidStr_TaskConfig = typeof(EventCollectorLib.TaskConfigClass).GUID.ToString();

		public abstract ICollection<EventLogFile> EventCollect(ICollection<LastEventInfo> lastEvents, string savePath, IErrorListener errors);

		public EcRunner(string serverName_, string productName_)
		{
			serverName = serverName_;
			productName = productName_;
		}

		/// <summary>
		/// Result files are returned only for tasks whose result names an event file; failures are
		/// reported through errors and do not stop the other tasks.
		/// </summary>
		protected virtual ICollection<EventLogFile> RunEcAndProcessResult(ICollection<EventCollectorLib.ITaskConfig> taskConfigs, IErrorListener errors)
		{
			List<string> taskIds;
			string	 warning = String.Empty;
			string resDesc		= String.Empty;
			int errCode;
			string eventFileName			= String.Empty;
			EventLogFile log;
			List<EventLogFile> logFiles = new List<EventLogFile>();

			// The engine is created from the CLSID of the interop class, not with new.
			CollectEngineLib.ICollectEngine ecv7 = (CollectEngineLib.CollectEngine)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid(guidStr_CollectEngine)));
			CollectEngineLib.CollectSession ecv7Session = ecv7.CreateSession(serverName, false);
			try
			{
				taskIds = new List<string>();
				foreach (EventCollectorLib.ITaskConfig taskConfig in taskConfigs)
					taskIds.Add(ecv7Session.AddTask(taskConfig.Commit()));
				Tracer.TraceFormatInfo("[ServerName = {0}] Collecting EventLog(s)...", serverName);

				// Run is called only after every task has been added, so all tasks share one
				// session run; taskIds keeps the order used to fetch results afterwards.
				ecv7Session.Run(productName);
				Tracer.TraceFormatInfo("[ServerName = {0}] Collecting EventLog(s) done", serverName);

				foreach (string taskId in taskIds)
				{
					string result = ecv7Session.GetTaskResult(taskId);

					EventCollectorLib.ITaskResult res = (EventCollectorLib.TaskResult)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid(guidStrTaskResult)));
					res.Init(result);
					warning = res.Warning;
					errCode = res.ErrorCode;
					resDesc = res.ErrorText;
					eventFileName = res.EventFileName;

					// Only a result whose event file name is still non-empty after
					// Funcs.TrimEmptyChars yields an EventLogFile.
					if (!string.IsNullOrEmpty(Funcs.TrimEmptyChars(eventFileName)))
					{
						log = new EventLogFile(eventFileName, serverName, res.EventLog, 0);
						ulong firstRn;
						DateTime firstTime;
						ulong lastRn;
						DateTime lastTime;
						// The first and last record numbers and times of the collected range are
						// parsed back out of the event file name.
						EventCollectorHelper.ParseEventFileName(eventFileName, out firstRn, out firstTime, out lastRn, out lastTime);
						log.FirstEventNumber = firstRn;
						log.FirstEventTime = firstTime;
						log.LastEventNumber = lastRn;
						log.LastEventTime = lastTime;
						logFiles.Add(log);
					}
					// Any non-blank warning is reported at Error severity, even if the error code
					// is zero.
					if (warning.Trim().Length != 0)
					{
						errors.Add(new Error(SeverityLevel.Error, serverName, warning));
						Tracer.TraceFormatInfo("[EventLog = {0}][ServerName = {1}] Collection error: {2}", res.EventLog, serverName, warning);
					}
					// A non-zero code with a description goes to the listener; a non-zero code
					// with a blank description is only traced.
					if(errCode != 0 && !String.IsNullOrEmpty(resDesc.Trim()))
					{
						errors.Add(new Error(SeverityLevel.Error, serverName, Funcs.Formatter(Properties.Resources.EventlogCollectionError, new object[]{res.EventLog, resDesc})));
						Tracer.TraceFormatInfo("[EventLog = {0}][ServerName = {1}] Collection error: {2}", res.EventLog, serverName, resDesc + string.Empty + errCode.ToString());					
					}
					else if(errCode != 0)
					{
						Tracer.TraceFormatInfo("[EventLog = {0}][ServerName = {1}] Collection error: {2}", res.EventLog, serverName, errCode);					
					}
				}	
			}
			finally
			{
				// Released in finally so the session and engine are freed even when adding,
				// running or reading a task throws.
				if (ecv7Session != null)
					Marshal.ReleaseComObject(ecv7Session);
				if (ecv7 != null)
					Marshal.ReleaseComObject(ecv7);
			}

			return logFiles;
		}

		public static Error GenerateEtsOverwriteWarning(DateTime oldestWritten, DateTime foundWritten, string logServer)
		{
			// Both times are converted to UTC for the message text.
			string message = Funcs.CurrentCultureFormatter(Properties.Resources.ErrorEtsOverwriting, oldestWritten.ToUniversalTime(), foundWritten.ToUniversalTime(), ComputeEstimatedLoss(oldestWritten, foundWritten));
			return new Error(SeverityLevel.Error, logServer, message);
		}

		public static int ComputeEstimatedLoss(DateTime oldestWritten, DateTime foundWritten)
		{
			// The cast truncates toward zero: a 90-minute gap gives 1.5 hours and then 1, and a
			// 30-minute gap gives 0, which the next step raises to 1.
			int estimatedLoss = (int)(foundWritten - oldestWritten).TotalHours;
			// at least one hour is lost
			if (estimatedLoss == 0)
				estimatedLoss = 1;
			return estimatedLoss;
		}
	}
}
