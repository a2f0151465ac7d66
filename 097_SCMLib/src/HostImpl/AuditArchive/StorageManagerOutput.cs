/*
 * Buffers items and hands them in batches to a twin storage manager as serialized byte arrays.
 * Write and Flush both lock on the buffer, so callers on several threads fill and flush one shared
 * batch.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using SCMLib.Streams.Util;
using SCMLib.Storage;

namespace SCMLib.HostImpl.AuditArchive
{
	internal class StorageManagerOutput<T> : IOutputConveyer<T>, IDisposable
	{
		TwinStorageManager tsm;
		IBinarySerializer<T> serializer;
		List<T> buffer = new List<T>();
		int bufferSize;
		bool disposed;


		public StorageManagerOutput(TwinStorageManager tsm, IBinarySerializer<T> serializer, int bufferSize)
		{
			this.tsm = tsm;
			this.serializer = serializer;
			this.bufferSize = bufferSize;
		}

		public void Write(T value)
		{
			lock (this.buffer)
			{
				// The flush happens before the add, so a full batch waits for the next write. With
				// bufferSize 3, the fourth Write stores items one to three and keeps only the
				// fourth in the buffer.
				if (this.buffer.Count >= this.bufferSize)
					FlushBuffer();
				this.buffer.Add(value);
			}
		}

		void FlushBuffer()
		{
			this.tsm.AddItems(new List<byte[]>(AcNodeBinarySerializer.ConvertToBinary(this.buffer, serializer)));
			this.buffer.Clear();
		}

		public void Flush()
		{
			lock (this.buffer)
			{
				if (this.buffer.Count > 0)
					FlushBuffer();
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					var d = this.serializer as IDisposable;
					if (d != null)
						d.Dispose();
				}
				this.disposed = true;
			}
		}

		public void Dispose()
		{
			// Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
		}
	}
}
