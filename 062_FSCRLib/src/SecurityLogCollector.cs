using System;
using System.Collections.Generic;
using System.Threading;

using FSCRLib.DataCollectors.EventLog;
using FSCRLib.ServerSessions;
using FSCRLib.BatchSupport;
using FSCRLib.EventLogCollectorLib;
using Interop.EventCollectorLib;

namespace FSCRLib
{
	/// <summary> Incapsulate methods for collect security log 
	/// events from Windows machines.
	/// </summary>
	class SecurityLogCollector
	{
		string snapshotDirectory;
		bool isEvtGenerationEnabled;
		string stateFilePath;

		/// <summary> Create instance of the collector.
		/// </summary>
		/// <param name="stateFilePath"> Full path to state file or directory
		/// that is passed to the event collection runners.
		/// </param>
		/// <param name="isEvtGenerationEnabled"> Whether event generation is enabled.
		/// </param>
		/// <param name="snapshotDirectory"> Directory for store
		/// collected events. </param>
		public SecurityLogCollector(string stateFilePath, bool isEvtGenerationEnabled, string snapshotDirectory)
		{
			this.snapshotDirectory = snapshotDirectory;
			this.isEvtGenerationEnabled = isEvtGenerationEnabled;
			this.stateFilePath = stateFilePath;
		}

		/// <summary> Collect last of events.
		/// </summary>
		/// <param name="serverName"> Computer name who's security event 
		/// log are process.
		/// </param>
		/// <param name="pastEventsInfo">
		/// Collection of <see cref="LastEventInfo"/> contains last events data. 
		/// </param>
		/// <param name="userName"> The name of user for establish session at
		///  remote machine or null if the current user credentials is used.
		/// </param>
		/// <param name="errorsList">
		/// Place error messages about failures of collecting.
		/// </param>
		/// <param name="maxLogEvents">
		/// Maximum number of event log records to collect at once for one file.
		/// </param>
		/// <param name="checkForErrorPersistance">
		/// If true, re-try to process file where an error happened in the first attempt and
		/// return no errors if the second attempt succeeded.
		/// </param>
		/// <returns>
		/// Collections of <see cref="EventLogFile"/>
		/// incapsulate file name of file with collected 
		/// events. 
		/// </returns>
		public ICollection<EventLogFile> EventCollect(String serverName, 
			ICollection<LastEventInfo> pastEventsInfo, 
			string userName, 
			int maxLogEvents, 
			bool checkForErrorPersistance, 
			IErrorListener errorsList)
		{
			// Windows runners are the only ones given the per-file event limit and the retry flag;
			// the other platforms pass the snapshot directory instead.
			return EventCollect(
				new EcRunnerForWindows(serverName, this.stateFilePath, maxLogEvents, checkForErrorPersistance), 
				pastEventsInfo, 
				userName, 
				errorsList);
		}

		/// <summary> Collect last of events for Celerra.
		/// </summary>
		/// <param name="serverName"> Computer name who's event log are process. </param>
		/// <param name="pastEventsInfo"> Collection of <see cref="LastEventInfo"/> contains last events data. </param>
		/// <param name="userName"> The name of user for establish session at remote machine. </param>
		/// <param name="errorsList"> Place error messages about failures of collecting. </param>
		/// <returns> Collection of files with gathered data </returns>
		public ICollection<EventLogFile> EventCollectCelerra(String serverName, 
			ICollection<LastEventInfo> pastEventsInfo, 
			string userName, 
			IErrorListener errorsList)
		{
            return EventCollect(new EcRunnerForVnx(serverName, this.stateFilePath, snapshotDirectory), pastEventsInfo, userName, errorsList);
		}



		/// <summary> Collect last events for NetApp
		/// </summary>
		/// <param name="serverName"> Sensors IP </param>
		/// <param name="naConnectionParameters"> Connection parameters </param>
		/// <param name="ontapSettings"> Collection settings </param>
		/// <param name="pastEventsInfo"> Data structure containing last collected event </param>
		/// <param name="userName">user name to connect to the source event log</param>
		/// <param name="errorsList"> Detected errors </param>
		/// <returns> Collection of files with gathered data  </returns>
		public ICollection<EventLogFile> EventCollectNetApp(string serverName,
			FSCRLib.NetAppFunctions.Helper.NonSdk.NaConnectionParameters naConnectionParameters,
			OntapCollectionSettings ontapSettings,
			ICollection<LastEventInfo> pastEventsInfo,
			string userName,
			IErrorListener errorsList)
		{
			return this.EventCollect(new EcRunnerForNetapp(serverName, this.stateFilePath, this.snapshotDirectory, naConnectionParameters, ontapSettings), pastEventsInfo, userName, errorsList);
		}

		/// <summary>
		/// Collect last events for NetApp's cDOT mode
		/// </summary>
		/// <param name="serverName"> Sensors IP </param>
		/// <param name="naConnectionParameters"> Connection parameters </param>
		/// <param name="ontapSettings"> Collection settings </param>
		/// <param name="pastEventsInfo"> Data structure containing last collected event </param>
		/// <param name="userName">user name to connect to the source event log</param>
		/// <param name="errorsList"> Detected errors </param>
		/// <returns> Collection of files with gathered data </returns>
		public ICollection<EventLogFile> EventCollectNetAppCMode(string serverName,
			FSCRLib.NetAppFunctions.Helper.NonSdk.NaConnectionParameters naConnectionParameters,
			OntapCollectionSettings ontapSettings, 
			ICollection<LastEventInfo> pastEventsInfo,
			string userName,
			IErrorListener errorsList)
		{
			return this.EventCollect(new EcRunnerForNetappCMode(serverName, this.stateFilePath, this.snapshotDirectory, naConnectionParameters, ontapSettings), pastEventsInfo, userName, errorsList);
		}

		/// <summary> Collect last events for Isilon
		/// </summary>
		/// <param name="serverName"> Sensors IP </param>
		/// <param name="isilonSettings"> Isilon setting </param>
		/// <param name="pastEventsInfo"> Data structure containing last collected event </param>
		/// <param name="userName">user name to connect to the source event log</param>
		/// <param name="errorsList"> Detected errors </param>
		/// <returns> Collection of file's names of files with gathered data  </returns>
		public ICollection<EventLogFile> EventCollectIsilon(string serverName,
			IsilonCollectionSettings isilonSettings,
			ICollection<LastEventInfo> pastEventsInfo,
			string userName,
			IErrorListener errorsList)
		{
			return this.EventCollect(new EcRunnerForIsilon2(serverName, this.stateFilePath, this.snapshotDirectory, isilonSettings), pastEventsInfo, userName, errorsList);
		}
		
		/// <summary>
		/// Collect events with the given runner on a separate worker thread.
		/// </summary>
		/// <param name="ecRunner"> Runner that performs the collection </param>
		/// <param name="pastEventsInfo"> Data structure containing last collected event </param>
		/// <param name="osUser"> User name to connect to the source event log </param>
		/// <param name="errorLog"> Detected errors </param>
		public ICollection<EventLogFile> EventCollect(IECRunner ecRunner, ICollection<LastEventInfo> pastEventsInfo, string osUser, IErrorListener errorLog)
		{
			// Multithreading model of the event log read service leads to possible
			// race conditions between threads == hash tables can be corrupted and
			// other oddities could take place. Since the other parts of the code
			// are non thread-safe we have to create a new thread here and execute
			// all the work in a new thread.

			EcThreadWrapper worker = new EcThreadWrapper();
			// Every field is set before the thread starts, and the caller reads them only after
			// Join returns, so no locking is needed between the two threads.
			worker.ecRunner = ecRunner;
			worker.pastEventsInfo = pastEventsInfo;
			worker.osUser = osUser;
			worker.errorLog = errorLog;
			worker.exception = null;
			// Pre-set to an empty list so a runner that throws still leaves a non-null result; the
			// exception path rethrows before it is returned, though.
			worker.res = new List<EventLogFile>();

			Thread workerThread = new Thread(worker.Work);
			// The apartment must be chosen before Start; the worker runs single-threaded apartment
			// so the event log reader objects it creates are not called from several threads.
			workerThread.SetApartmentState(ApartmentState.STA);
			// A background thread does not keep the process alive if the calling thread is torn
			// down while collection is still running.
			workerThread.IsBackground = true;

			try
			{
				workerThread.Start();
				// The caller blocks here until the runner finishes, so the method stays
				// synchronous even though the work runs on another thread.
				workerThread.Join();

			}
			catch (ThreadAbortException)
			{
				// If the caller is aborted while waiting, the worker is aborted as well; the abort
				// exception is then re-raised automatically at the end of this catch block.
				workerThread.Abort();
			}

			// An exception thrown on the worker thread cannot reach this thread by itself, so it
			// is captured in Work and rethrown here wrapped, keeping the original as the inner
			// exception.
			if (worker.exception != null)
			{
				throw new EventLogException(worker.exception.Message, worker.exception);
			}

			return worker.res;
		} // public ICollection<EventLogFile> EventCollect(IECRunner ecRunner, ICollection<LastEventInfo> pastEventsInfo, string osUser, IErrorListener errorLog)

		/// <summary>
		/// Holds the input and output of one collection run so they can cross the thread boundary;
		/// it is used by exactly one worker thread and one waiting caller.
		/// </summary>
		private sealed class EcThreadWrapper
		{
			public ICollection<EventLogFile> res;
			public IECRunner ecRunner;
			public ICollection<LastEventInfo> pastEventsInfo;
			public string osUser;
			public IErrorListener errorLog;
			public Exception exception;

			internal void Work()
			{
				try
				{
					this.res = ecRunner.EventCollect(pastEventsInfo, osUser, errorLog);
				}
				catch (Exception e)
				{
					// Any failure is stored instead of propagating, because an unhandled exception
					// on a worker thread would end the process.
					this.exception = e;
				}
			}
		} // private sealed class EcThreadWrapper

	} //internal class SecurityLogCollector
}
