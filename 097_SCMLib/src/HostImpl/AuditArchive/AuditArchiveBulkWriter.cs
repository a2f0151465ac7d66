/*
 * Collects audit nodes in memory and writes them to an archive output as one batch. Write only
 * queues a node; Flush sends the whole queue to the archive output and, if that succeeds, disposes
 * the nodes and empties the queue. If the write throws, the OutputWriteError handle is signalled
 * and a wrapped exception is thrown, and the queue is left as it was.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ellavan.AuditCore;
using SCMLib.Streams.Util;

namespace SCMLib.HostImpl.AuditArchive
{
	internal sealed class AuditArchiveBulkWriter : IBulkOutputConveyer<IACNode>, IDisposable
	{
		ArchiveBulkOutput output = new ArchiveBulkOutput();
		Queue<IACNode> activities = new Queue<IACNode>();

		AutoResetEvent outputWriteError = new AutoResetEvent(false);

		public AuditArchiveBulkWriter()
		{
		}

		public void Write(IACNode value)
		{
			activities.Enqueue(value);
		}

		public WaitHandle OutputWriteError
		{
			get { return this.outputWriteError; }
		}

		public void Flush()
		{
			try
			{
				output.Write(AcNodeBinarySerializer.NormalizeName(activities));
			}
			catch (Exception ex)
			{
				this.outputWriteError.Set();
				throw new Exception(Funcs.CurrentCultureFormatter(
						Properties.Resources.AuditCoreWriteActivityRecordsError, ex.Message), ex);
			}
			// Reached only when the archive write succeeded.
			Clear();
		}

		public void Clear()
		{
			foreach (IACNode node in activities)
				node.Dispose();
			activities.Clear();
		}

		public long BulkSize
		{
			get { return this.activities.Count; }
		}

		public void Dispose()
		{
			this.Clear();
			this.outputWriteError.Close();
		}
	}
}
