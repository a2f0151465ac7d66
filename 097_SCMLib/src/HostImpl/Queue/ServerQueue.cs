/*
 * Tracks each server through a staged pipeline: waiting, queued for discovery, active discovery,
 * ready for processing, active processing thread, and back to waiting, with discovery also able to
 * return a server to waiting. fullServerList holds the state of every tracked server, and each
 * stage dictionary holds only that stage's servers, plus the discovery object or thread where one
 * exists. Every move first checks that the server is still tracked and returns false if it was
 * removed meanwhile. It then throws if the server is not in the expected source stage. All
 * dictionaries are guarded by one lock, snapshots are returned as lists sorted by the supplied
 * comparer, and state changes push the new stage counts to PerformanceCounters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.WSA.Common;
using Ellavan.WSA.ChangesProcessing;

namespace SCMLib.HostImpl.Queue
{
	/// <summary>
	/// T must be ICloneable so that SortProcessingQueueByTime can hand out cloned server states
	/// instead of the stored ones.
	/// </summary>
	[DebuggerDisplay("ServerQueue({QueueName}): Total#{fullServerList.Count} " +
		"Waiting#{waitingQueue.Count} Discover#{discoveryQueue.Count}->{DiscoveryActiveCount} Process#{processingQueue.Count}->{ActiveCount}")]
	internal abstract class ServerQueue<T> where T : ICloneable
	{
		/// <summary>
		/// Single lock shared by all six dictionaries; methods that call each other under it rely
		/// on Monitor locks being reentrant on the same thread.
		/// </summary>
		private object syncRoot = new object();

		//Comparer to sort queue items
		private IComparer<ServerState<T>> queueItemComparer;
		private string queueName;

		/// Keys
		//Contain only servers which are waiting for discovery
		private Dictionary<PlanServer, int> discoveryQueue;
		//Contain only active serverdiscovery objects
		private Dictionary<PlanServer, IServerDiscoveryState> activeDiscoveries;
		//Contain only servers which are waiting for processing
		private Dictionary<PlanServer, int> pendingProcessingQueue;
		//Contain only running processing threads
		private Dictionary<PlanServer, ThreadWrapper> activeProcesses;
		//Contain only servers which are waiting for any operation
		private Dictionary<PlanServer, int> waitingQueue;
		//Contain all servers in the queue
		private Dictionary<PlanServer, ServerState<T>> fullServerList;

        public string QueueName
        {
            get { return this.queueName; }
        }

	    /// <summary>
	    /// The same equality comparer backs all six dictionaries, so a server matches itself in
	    /// every stage; queueItemComparer only orders the sorted snapshots.
	    /// </summary>
	    public ServerQueue(string queueName, 
			IEqualityComparer<PlanServer> comparer, 
			IComparer<ServerState<T>> queueItemComparer)
        {
			this.queueName = queueName;
			this.queueItemComparer = queueItemComparer;

			// The int-valued dictionaries always store 0 and serve as key sets for their stage.
			this.discoveryQueue = new Dictionary<PlanServer, int>(comparer);
			this.activeDiscoveries = new Dictionary<PlanServer, IServerDiscoveryState>(comparer);
			this.pendingProcessingQueue = new Dictionary<PlanServer, int>(comparer);
			this.waitingQueue = new Dictionary<PlanServer, int>(comparer);
			this.activeProcesses = new Dictionary<PlanServer, ThreadWrapper>(comparer);
			this.fullServerList = new Dictionary<PlanServer, ServerState<T>>(comparer);
		}

		internal int TotalCount
		{
			get { return this.fullServerList.Count; }
		}
	    internal int WaitingCount
		{
			get { return this.waitingQueue.Count; }
		}
		internal int WaitingDiscoveryCount
		{
			get { return this.discoveryQueue.Count; }
		}
		internal int DiscoveryActiveCount
		{
			get { return this.activeDiscoveries.Count; }
		}
		internal int ReadyForProcessingCount
		{
			get { return this.pendingProcessingQueue.Count; }
		}
		internal int ActiveCount
		{
			get { return this.activeProcesses.Count; }
		}
		internal string TraceInfo
		{
			get
			{
				// Abbreviations map to total, waiting, waiting discovery, active discovery, ready
				// for processing and active processing counts, in that order.
				return String.Format("{0}: T#{1} W#{2} WD#{3} D#{4} RP#{5} P#{6}",
					QueueName,
					fullServerList.Count,
					waitingQueue.Count,
					discoveryQueue.Count,
					DiscoveryActiveCount,
					pendingProcessingQueue.Count,
					ActiveCount);
			}
		}

		internal bool Contains(PlanServer server)
		{
			lock (syncRoot)
			{
				return this.fullServerList.ContainsKey(server);
			}
		}
		internal bool IsServerInProcessing(PlanServer server)
		{
			// True only while a processing thread is registered for the server, not while it
			// merely waits in the ready-for-processing stage.
			return this.activeProcesses.TryGetValue(server, out _);
		}
		/// <summary>
		/// Hands back the stored state instance itself, unlike SortProcessingQueueByTime, which
		/// returns clones.
		/// </summary>
		internal bool TryGetServerState(PlanServer server, out ServerState<T> state)
		{
			lock (syncRoot)
			{
				if (this.fullServerList.ContainsKey(server))
				{
					state = this.fullServerList[server];
					return true;
				}
			}
			state = null;
			return false;
		}
		/// <summary>
		/// A new server always starts in the waiting stage; a duplicate throws before either
		/// dictionary is touched, so the stages stay consistent.
		/// </summary>
		internal void AddServerToQueue(PlanServer server, ServerState<T> state)
        {
			lock (syncRoot)
            {
				if (this.fullServerList.ContainsKey(server))
                {
					throw new InvalidOperationException();
                }

				this.waitingQueue.Add(server, 0);
				this.fullServerList.Add(server, state);
			}

			// Counters are published after the lock is released, so they can already include
			// changes made by other threads.
			PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.Total, this.TotalCount);
			PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.Waiting, this.WaitingCount);
		}
		/// <summary>
		/// Works whatever stage the server is in: it disposes an active discovery, calls Stop on an
		/// active thread, and returns false only when the server was not tracked at all.
		/// </summary>
		internal bool RemoveServerFromQueue(PlanServer server)
        {
			lock (syncRoot)
			{
				this.waitingQueue.Remove(server);

				this.discoveryQueue.Remove(server);
				if (this.activeDiscoveries.TryGetValue(server, out IServerDiscoveryState state))
                {
					this.activeDiscoveries.Remove(server);
					state.Dispose();
				}

				this.pendingProcessingQueue.Remove(server);
				if (this.activeProcesses.TryGetValue(server, out ThreadWrapper thread))
                {
					thread.Stop();
					this.activeProcesses.Remove(server);
				}

				bool status = this.fullServerList.Remove(server);

				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.Total, this.fullServerList.Count);
				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.Waiting, this.waitingQueue.Count);
				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.WaitingDiscovery, this.discoveryQueue.Count);
				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.DiscoveryActive, this.activeDiscoveries.Count);
				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.Processing, this.pendingProcessingQueue.Count);
				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.ProcessingActive, this.activeProcesses.Count);

				return status;
			}
		}
		/// <summary>
		/// Reconciles one monitoring plan against its current server list. For example, if plan P
		/// tracks A, B and C and serverList holds A and C, B is removed and returned.
		/// </summary>
		internal ICollection<PlanServer> RemoveServersFromQueue(string monPlanId, IEnumerable<PlanServer> serverList)
		{
			HashSet<PlanServer> uniqueServersSet = new HashSet<PlanServer>(serverList, new PlanServerComparer());
			List<PlanServer> failedServerList = new List<PlanServer>();
			lock (syncRoot)
			{
				// Keys are copied first because RemoveServerFromQueue removes entries from
				// fullServerList while the loop runs.
				foreach (PlanServer server in new List<PlanServer>(fullServerList.Keys))
				{
					if (String.Equals(server.MonitoringPlanId, monPlanId) && !uniqueServersSet.Contains(server))
					{
						RemoveServerFromQueue(server);
						failedServerList.Add(server);
					}
				}
			}
			return failedServerList;
		}
		/// <summary>
		/// Keeps only servers whose plan id appears in monitoringPlanIdList and returns the removed
		/// ones; an empty list removes every server.
		/// </summary>
		internal ICollection<PlanServer> RemoveAllServersFromQueue(ICollection<string> monitoringPlanIdList)
		{
			List<PlanServer> serverList = new List<PlanServer>();
			lock (syncRoot)
			{
				foreach (PlanServer server in new List<PlanServer>(fullServerList.Keys))
				{
					if (!monitoringPlanIdList.Contains(server.MonitoringPlanId))
					{
						RemoveServerFromQueue(server);
						serverList.Add(server);
					}
				}
			}
			return serverList;
		}
		internal IEnumerable<KeyValuePair<PlanServer, ServerState<T>>> SortWaitingQueueByTime()
		{
			lock (syncRoot)
			{
				// The List is built inside the lock because Where and OrderByItem are lazy
				// iterators that would otherwise read the dictionaries after the lock is released.
				return new List<KeyValuePair<PlanServer, ServerState<T>>>(
					OrderByItem(Where(fullServerList, waitingQueue.Keys), queueItemComparer));
			}
		}
		/// <summary>
		/// Returns a copy so callers can enumerate threads while other threads change
		/// activeProcesses.
		/// </summary>
		internal ICollection<KeyValuePair<PlanServer, ThreadWrapper>> CopyServersInProcessing()
		{
			lock (syncRoot)
			{
				return new Dictionary<PlanServer, ThreadWrapper>(activeProcesses);
			}
		}
		internal IEnumerable<KeyValuePair<PlanServer, IServerDiscoveryState>> CopyServersInDiscovery()
		{
			lock (syncRoot)
			{
				return new Dictionary<PlanServer, IServerDiscoveryState>(activeDiscoveries);
			}
		}

		/// <summary>
		/// Entry point of the pipeline; throws if the server is tracked but is no longer in the
		/// waiting stage.
		/// </summary>
		internal bool MoveFromWaitingToDiscoveryQueue(PlanServer server)
		{
			lock (syncRoot)
			{
				if (!this.fullServerList.ContainsKey(server))
                {
					return false;
				}

				if (!this.waitingQueue.Remove(server))
				{
					throw new ArgumentOutOfRangeException("Failed to remove server from queue. Server/plan", server.ServerName, server.MonitoringPlanId);
				}
				this.discoveryQueue.Add(server, 0);

				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.WaitingDiscovery, this.discoveryQueue.Count);
			}

			return true;
		}
		/// <summary>
		/// The discovery object is disposed after the server has moved to ready for processing, so
		/// it is never disposed while still listed as active.
		/// </summary>
		internal bool MoveFromDiscoveryToProcessingQueue(PlanServer server)
		{
			lock (syncRoot)
			{
				if (!this.fullServerList.ContainsKey(server))
				{
					return false;
				}

				 if (!this.activeDiscoveries.TryGetValue(server, out IServerDiscoveryState discovery))
				{
					throw new ArgumentOutOfRangeException("Could not find server in discovery list. Server/plan", server.ServerName, server.MonitoringPlanId);
				}

				this.activeDiscoveries.Remove(server);
				this.pendingProcessingQueue.Add(server, 0);

				discovery.Dispose();

				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.DiscoveryActive, this.activeDiscoveries.Count);
				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.Processing, this.pendingProcessingQueue.Count);
			}

			return true;
		}
		/// <summary>
		/// Sends a server from active discovery back to waiting and disposes its discovery object,
		/// like the forward move.
		/// </summary>
		internal bool MoveFromDiscoveryToWaitingQueue(PlanServer server)
		{
			lock (syncRoot)
			{
				if (!this.fullServerList.ContainsKey(server))
				{
					return false;
				}

				if (!this.activeDiscoveries.TryGetValue(server, out var discovery))
				{
					throw new ArgumentOutOfRangeException("Could not find server in discovery list. Server/plan", server.ServerName, server.MonitoringPlanId);
				}

				this.activeDiscoveries.Remove(server);
				this.waitingQueue.Add(server, 0);

				discovery.Dispose();

				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.Waiting, this.waitingQueue.Count);
				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.DiscoveryActive, this.activeDiscoveries.Count);
			}

			return true;
		}

        /// <summary>
        /// Ends a processing cycle; the thread is only dropped from activeProcesses, with no Stop
        /// or Join here.
        /// </summary>
        internal bool MoveFromProcessingToWaiting(PlanServer server)
		{
			lock (syncRoot)
			{
				if (!this.fullServerList.ContainsKey(server))
				{
					return false;
				}

				if (!this.activeProcesses.Remove(server))
                {
					throw new ArgumentOutOfRangeException("Could not find server in processing list. Server/plan", server.ServerName, server.MonitoringPlanId);
				}
				this.waitingQueue.Add(server, 0);

				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.Waiting, this.waitingQueue.Count);
				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.ProcessingActive, this.activeProcesses.Count);
			}

			return true;
		}
		/// <summary>
		/// Takes a server off the ready-for-processing stage and records the thread that will run
		/// it, so StopProcessing and RemoveServerFromQueue can reach it.
		/// </summary>
		internal bool MoveFromProcessingQueueToProcessing(PlanServer server, ThreadWrapper thread)
		{
			lock (syncRoot)
			{
				if (!this.fullServerList.ContainsKey(server))
				{
					return false;
				}

				if (!this.pendingProcessingQueue.Remove(server))
				{
					throw new ArgumentOutOfRangeException("Could not find server in processing list. Server/plan", server.ServerName, server.MonitoringPlanId);
				}

				this.activeProcesses.Add(server, thread);

				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.Processing, this.pendingProcessingQueue.Count);
				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.ProcessingActive, this.activeProcesses.Count);
			}

			return true;
		}
		/// <summary>
		/// Records the discovery object so that later moves out of discovery, or removal, can
		/// dispose it.
		/// </summary>
		internal bool MoveFromDiscoveryQueueToDiscovery(PlanServer server, IServerDiscoveryState newDiscovery)
		{
			lock (syncRoot)
			{
				if (!this.fullServerList.ContainsKey(server))
				{
					return false;
				}

				if (!this.discoveryQueue.Remove(server))
				{
					throw new ArgumentOutOfRangeException("Could not find server in discovery list. Server/plan", server.ServerName, server.MonitoringPlanId);
				}

				this.activeDiscoveries.Add(server, newDiscovery);

				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.WaitingDiscovery, this.discoveryQueue.Count);
				PerformanceCounters.SetServerQueueCounter(this.QueueName, PerformanceCounters.QueueState.DiscoveryActive, this.activeDiscoveries.Count);
			}

			return true;
		}

		internal IEnumerable<KeyValuePair<PlanServer, ServerState<T>>> SortDiscoveryQueueByTime()
		{
			lock (syncRoot)
			{
				return new List<KeyValuePair<PlanServer, ServerState<T>>>(
					OrderByItem(Where(fullServerList, discoveryQueue.Keys), queueItemComparer));
			}
		}

		internal IEnumerable<KeyValuePair<PlanServer, ServerState<T>>> SortProcessingQueueByTime()
		{
			lock (syncRoot)
			{
				// States are cloned inside the lock, so callers get copies that stay consistent
				// with the moment of the snapshot.
				return new List<KeyValuePair<PlanServer, ServerState<T>>>(
					CloneValues(OrderByItem(Where(fullServerList, pendingProcessingQueue.Keys), queueItemComparer)));
			}
		}

		/// <summary>
		/// Requests a stop only if none was already made, then waits up to waitForThreadEnd while
		/// still holding the lock, so every other queue operation blocks during the wait. A 2.5 s
		/// TimeSpan becomes Join(2500), and fractional milliseconds are truncated. Returns true
		/// whenever a thread was registered, whether or not it ended in time.
		/// </summary>
		internal bool StopProcessing(PlanServer server, TimeSpan waitForThreadEnd)
		{
			lock (syncRoot)
			{
				if (activeProcesses.TryGetValue(server, out ThreadWrapper processingThread))
				{
					if (!processingThread.IsStopped && !processingThread.IsStopRequested)
					{
						processingThread.Stop();
					}

					processingThread.Join((int)waitForThreadEnd.TotalMilliseconds);

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Lazy: each clone is made only when the caller's enumeration reaches that item.
		/// </summary>
		private static IEnumerable<KeyValuePair<T1, ServerState<K>>> CloneValues<T1, K>(IEnumerable<KeyValuePair<T1, ServerState<K>>> source)
			where K : ICloneable
		{
			foreach (KeyValuePair<T1, ServerState<K>> kvp in source)
				yield return new KeyValuePair<T1, ServerState<K>>(kvp.Key, (ServerState<K>)kvp.Value.Clone());
		}

		/// <summary>
		/// Sorts the values and maps each one back to its key through a dictionary keyed by value.
		/// The values must therefore be distinct under K's default equality, or Add throws
		/// ArgumentException. List.Sort is unstable, so items the comparer ranks equal may come out
		/// in any order.
		/// </summary>
		private static IEnumerable<KeyValuePair<T1, K>> OrderByItem<T1, K>(IEnumerable<KeyValuePair<T1, K>> items,
			IComparer<K> comparer)
		{
			Dictionary<K, T1> keyMap = new Dictionary<K, T1>();
			List<K> values = new List<K>();

			foreach (KeyValuePair<T1, K> kvp in items)
			{
				keyMap.Add(kvp.Value, kvp.Key);
				values.Add(kvp.Value);
			}

			values.Sort(comparer);

			foreach (K value in values)
				yield return new KeyValuePair<T1, K>(keyMap[value], value);
		}

		/// <summary>
		/// Throws KeyNotFoundException for a key missing from source; callers pass stage keys,
		/// which every add and move keeps within fullServerList.
		/// </summary>
		private static IEnumerable<KeyValuePair<T1, K>> Where<T1, K>(IDictionary<T1, K> source, ICollection<T1> keys)
		{
			foreach (T1 key in keys)
				yield return new KeyValuePair<T1, K>(key, source[key]);
		}
	}
}
