/*
 * Runs one Uploader thread per host:port, shared by every monitoring plan that sends to that
 * endpoint, and maps each plan id to its uploader. All dictionary access happens under dictLock.
 * Add starts a thread for a new endpoint, and Remove disposes the thread once no plan is left on
 * it. Stop stops each uploader and then cancels the shared token that every uploader was created
 * with.
 */
using System;
using System.Collections.Generic;
using SCMLib.HostImpl.AuditArchive;
using SCMLib.ServerSessions.Listeners;
using SCMLib.ThreadManagement;
using Ellavan.WSA.Common;

namespace SCMLib.Agent.Http.Impl
{
	public class HttpUploaderManager : IDisposable
	{
		private readonly object dictLock = new object();
		private readonly ICancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

		/// <summary>
		/// Host keys ignore case, while plan ids are matched exactly.
		/// </summary>
		private readonly Dictionary<string, Uploader<byte[]>> hostUploaders = new Dictionary<string, Uploader<byte[]>>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Uploader<byte[]>> monitoringPlanUploaders = new Dictionary<string, Uploader<byte[]>>(StringComparer.Ordinal);

		public HttpUploaderManager()
		{
		}

		public void Stop()
		{
			lock (dictLock)
			{
				foreach (var uploader in hostUploaders.Values)
				{
					uploader.Stop();
				}
			}
			cancellationTokenSource.Cancel();
		}

		public bool Join(int timeOut)
		{
			bool result = true;
			lock (dictLock)
			{
				foreach (var uploader in hostUploaders.Values)
				{
					// True only if every uploader finished; each waits up to timeOut, so the total
					// wait can reach timeOut times the number of hosts.
					result &= uploader.Join(timeOut);
				}
			}
			return result;
		}

		public void Dispose()
		{
			lock (dictLock)
			{
				foreach (var uploader in hostUploaders.Values)
				{
					uploader.Dispose();
				}
			}
			((IDisposable)cancellationTokenSource).Dispose();
		}

		internal void SetFlushDelay(string mpId, TimeSpan delay)
		{
			lock (dictLock)
			{
				if (monitoringPlanUploaders.TryGetValue(mpId, out var uploader))
				{
					uploader.FlushDelay = delay;
					return;
				}
				// An unknown plan id is reported as ArgumentOutOfRangeException.
				throw new ArgumentOutOfRangeException("mpId", mpId, null);
			}
		}

		internal void Add(string mpId, IResilientStorageInput<byte[]> storage, HttpBulkOutput output, UploadOutputOptions outputOptions, IErrorListener errorListener)
		{
			lock (dictLock)
			{
				if (monitoringPlanUploaders.ContainsKey(mpId))
				{
					throw new ArgumentOutOfRangeException("mpId", mpId, null);
				}
				// Plans whose outputs share host and port, for example "srv:443", share one
				// uploader thread.
				var hostKey = string.Format("{0}:{1}", output.Host, output.Port);
				if (!hostUploaders.TryGetValue(hostKey, out var uploader))
				{
					uploader = new Uploader<byte[]>($"{nameof(HttpUploaderManager)} Thread", cancellationTokenSource.Token);
					hostUploaders.Add(hostKey, uploader);
					// Started once, when the first plan for this endpoint is added.
					uploader.Start();
				}

				uploader.AddStorageUploader(mpId, storage, outputOptions, new HttpBulkWriter(output), errorListener);
				monitoringPlanUploaders.Add(mpId, uploader);
			}
		}

		internal void Update(string mpId, UploadOutputOptions outputOptions, IErrorListener errorListener, bool restartUploader)
		{
			lock (dictLock)
			{
				if (!monitoringPlanUploaders.ContainsKey(mpId))
				{
					throw new ArgumentOutOfRangeException("mpId", mpId, null);
				}
				monitoringPlanUploaders[mpId].UpdateStorageUploader(mpId, outputOptions, errorListener, restartUploader);
			}
		}

		internal void Remove(string mpId)
		{
			lock (dictLock)
			{
				var removeKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				foreach (var pair in hostUploaders)
				{
					var hostKey = pair.Key;
					var uploader = pair.Value;
					// Asks every host uploader to drop the plan, not only the one mapped to it.
					uploader.RemoveStorageUploader(mpId);
					if (uploader.StorageCount == 0)
					{
						uploader.Dispose();
						// Keys are collected and removed after the loop because a Dictionary
						// cannot be modified while it is being enumerated.
						removeKeys.Add(hostKey);
					}
				}
				foreach (var key in removeKeys)
				{
					hostUploaders.Remove(key);
				}

				monitoringPlanUploaders.Remove(mpId);
			}
		}
	}
}
