/*
 * Buffers records in a queue and sends them all as one batch on Flush.
 */
using System;
using System.Collections.Generic;
using SCMLib.HostImpl.AuditArchive;
using SCMLib.Streams.Util;

namespace SCMLib.Agent.Http.Impl
{
	internal class HttpBulkWriter : IBulkOutputConveyer<byte[]>, IOutputConveyer<byte[]>
	{
		private readonly HttpBulkOutput output;
		private readonly Queue<byte[]> alreadySavedRecords = new Queue<byte[]>();
		public HttpBulkWriter(HttpBulkOutput output)
		{
			this.output = output;
		}

		public long BulkSize => alreadySavedRecords.Count;

		public void Write(byte[] data)
		{
			alreadySavedRecords.Enqueue(data);
		}

		public void Flush()
		{
			try
			{
				output.Write(alreadySavedRecords);
				// Clears the queue only after a successful send, so after a failure the same
				// records are still queued for the next Flush.
				this.Clear();
			}
			catch (Exception)
			{
				// Resets the session before rethrowing, so the next attempt starts on a new
				// connection.
				output.ResetSession();
				throw;
			}
		}

		public void Clear()
		{
			alreadySavedRecords.Clear();
		}
	}
}
