/*
 * Buffers audit nodes built from file system events and hands them to an archive output in
 * batches. Write converts each event into any number of nodes and queues them in arrival order,
 * BulkSize reports how many are waiting, and Flush passes the whole queue to the output. After a
 * flush, and on Clear or Dispose, every queued node is disposed and the queue emptied, so nodes
 * must not be held past that point.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Ellavan.AuditCore;

using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Impl.Interoperability.DataProcessor;
using FSCRLib.Omits;
using FSCRLib.Streams.Util;
using FSCRLib.StreamsImpl.Data;

namespace FSCRLib.AuditArchive
{
	public class AuditArchiveBulkWriter : IBulkOutputConveyer<FsEvent>
	{

		public AuditArchiveBulkWriter(
			int productId,
			Guid auditedSystemId,
			String moDisplayName,
			Guid moId,
			OmitReportList orl,
			IItemDisplayInfoProvider iiip
			)
		{
			_converter = new AcNodeConverter(productId, auditedSystemId,
				moDisplayName, moId, orl, iiip);
		}

		public void Write(FsEvent e)
		{
			foreach (IACNode aceNode in _converter.Convert(e))
			{
				_buffer.Enqueue(aceNode);
			}
		}

		public void Flush()
		{
			_output.Write(_buffer);
			// Runs only after the output write returns, because clearing disposes the nodes the
			// output just received.
			Clear();
		}

		public void Clear()
		{
			foreach(IACNode o in _buffer)
				((IDisposable)o).Dispose();
			_buffer.Clear();
		}

		public Int64 BulkSize
		{
			get { return _buffer.Count; }
		}

		public void ResetSessions()
		{
			_converter.ResetSessions();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				Clear();
				// dispose managed resources
			}
		}

		private AcNodeConverter _converter;
		private ArchiveBulkOutput _output = new ArchiveBulkOutput();
		private Queue<IACNode> _buffer = new Queue<IACNode>();
	}

	class DummyItemInfoProvider : IItemDisplayInfoProvider
	{
		public ItemDisplayInfo GetDisplayInfo(String prefix)
		{
			// Gives the same empty display info, with both values null, for any prefix.
			return new ItemDisplayInfo(null, null);
		}
	}
}
