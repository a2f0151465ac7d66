/*
 * Adds typed access on top of the byte-level twin storage queue, with a separate serializer for
 * each direction. Items of type T go in through the nested Output buffer or through Enqueue, are
 * serialized with tSerializer and queued as byte arrays. GetItems reads byte arrays back and
 * deserializes them as K with kSerializer.
 */
using System;
using System.Collections.Generic;
using SCMLib.Streams.Util;
using SCMLib.Storage;
using Ellavan.AuditCore;

namespace SCMLib.HostImpl.AuditArchive
{
	internal class TwinStorageIo<T, K> : TwinStorageIo, IDisposable, IResilientStorageInput<K>
	{
		IBinarySerializer<T> tSerializer;
		IBinarySerializer<K> kSerializer;
		Output output;
		bool disposed;

		public TwinStorageIo(TwinStorageManager storageManager, IBinarySerializer<T> tSerializer, IBinarySerializer<K> kSerializer, int bufferSize)
			: base(storageManager, bufferSize)
		{
			this.output = new Output(this, bufferSize);
			this.tSerializer = tSerializer;
			this.kSerializer = kSerializer;
		}

		public void Enqueue(IList<T> collection)
		{
			base.EnqueueBinary(new List<byte[]>(AcNodeBinarySerializer.ConvertToBinary(collection, this.tSerializer)));
		}

		public ICollection<K> GetItems(int count)
		{
			return new List<K>(AcNodeBinarySerializer.ConvertFromBinary(base.GetBinaryItems(count), this.kSerializer));
		}

		internal IOutputConveyer<T> GetOutput { get { return this.output; } }

		/// <summary>
		/// Only the two serializers are released here; the storage manager passed to the
		/// constructor is not disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					var d = this.tSerializer as IDisposable;
					if (d != null)
						d.Dispose();

					d = this.kSerializer as IDisposable;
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

		sealed class Output : TwinStorageIo.Output<T>
		{
			TwinStorageIo<T, K> parent;

			public Output(TwinStorageIo<T, K> parent, int bufferSize) : base(bufferSize)
			{
				this.parent = parent;
			}

			/// <summary>
			/// Runs while Write or Flush holds the buffer lock, so the batch is serialized and
			/// queued before the list is emptied.
			/// </summary>
			protected override void FlushBuffer()
			{
				this.parent.Enqueue(base.buffer);
				this.buffer.Clear();
			}
		}
	}
}
