/*
 * Queues byte arrays into a twin storage manager and reads them back, counting what is enqueued,
 * fetched and confirmed. A reader calls GetBinaryItems to fetch a batch and Update to commit it,
 * and Update moves the fetched count into UploadCounter. BeginWaitForUpload and EndWaitForUpload
 * bracket a wait that completes once the storage reader is empty. One lock guards fetching,
 * committing and the wait state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SCMLib.Streams.Util;
using SCMLib.Storage;

namespace SCMLib.HostImpl.AuditArchive
{
	internal class TwinStorageIo
	{
		TwinStorageManager storageManager;
		/// <summary>
		/// Items fetched since the last Update; Update adds this to uploadCounter and resets it to
		/// zero.
		/// </summary>
		long downloadCounter;
		long uploadCounter;
		long enqueueCounter;
		readonly object locker = new object();
		readonly Output binaryOutput;

		public TwinStorageIo(TwinStorageManager storageManager, int bufferSize)
		{
			this.binaryOutput = new Output(this, bufferSize);
			this.storageManager = storageManager;
		}

		public long UploadCounter
		{
			get { return this.uploadCounter; }
			protected set { this.uploadCounter = value; }
		}

		public long EnqueCounter
		{
			get { return this.enqueueCounter; }
			protected set { this.enqueueCounter = value; }
		}

		/// <summary>
		/// Raised after each enqueue and when a wait starts or ends, with null event args.
		/// </summary>
		public event EventHandler ItemsQueuedEvent;

		protected virtual void RaiseItemsQueuedEvent()
		{
			var handler = this.ItemsQueuedEvent;
			if (handler == null)
				return;
			handler(this, null);
		}

		public ICollection<byte[]> GetBinaryItems(int count)
		{
			lock (locker)
			{
				OnDownload();

				var data = this.storageManager.GetItems(count);

				this.downloadCounter += data.Count;

				return data;
			}
		}

		public void Update()
		{
			lock (locker)
			{
				this.storageManager.Update();
				this.UploadCounter += this.downloadCounter;
				this.downloadCounter = 0;

				OnDownload();
			}
		}

		void OnDownload()
		{
			if (this.waitForUpload != null)
			{
				// Completes a pending wait once the storage manager reports its reader empty.
				// GetBinaryItems checks this before fetching, and Update checks it after
				// committing.
				if (storageManager.IsReaderEmpty)
				{
					waitForUpload.RaiseCompleted(true);
				}
			}
		}

		public void EnqueueBinary(IList<byte[]> collection)
		{
			this.storageManager.AddItems(collection);
			this.enqueueCounter += collection.Count;
			RaiseItemsQueuedEvent();
		}

		WaitForUpload waitForUpload;


		public IAsyncResult BeginWaitForUpload(AsyncCallback callback, object state)
		{
			lock (locker)
			{
				// Only one wait may be outstanding; a second Begin before End throws.
				if (this.waitForUpload != null)
					throw new InvalidOperationException();

				// Calls MoveItems once and turns AutoMoveItems off until EndWaitForUpload turns it
				// back on. The event then prompts listeners to read.
				this.storageManager.MoveItems();
				this.storageManager.AutoMoveItems = false;
				this.waitForUpload = new WaitForUpload(callback, state);
				this.RaiseItemsQueuedEvent();
				return this.waitForUpload;
			}
		}

		public void EndWaitForUpload(IAsyncResult ar)
		{
			lock (locker)
			{
				// Only the result returned by BeginWaitForUpload is accepted; its handle is closed
				// and automatic moving is restored.
				if (!ReferenceEquals(ar, this.waitForUpload))
					throw new ArgumentException();
				this.waitForUpload.Dispose();
				this.storageManager.AutoMoveItems = true;
				this.waitForUpload = null;
				RaiseItemsQueuedEvent();
			}
		}

		internal IOutputConveyer<byte[]> GetBinaryOutput { get { return this.binaryOutput; } }

		sealed class WaitForUpload : IAsyncResult, IDisposable
		{
			object state;
			ManualResetEvent waitHandle = new ManualResetEvent(false);
			AsyncCallback callback;
			bool completed;
			bool disposed;

			public WaitForUpload(AsyncCallback callback, object state)
			{
				this.callback = callback;
				this.state = state;
			}

			public object AsyncState
			{
				get { return this.state; }
			}

			public WaitHandle AsyncWaitHandle
			{
				get { return this.waitHandle; }
			}

			public bool CompletedSynchronously
			{
				get { return false; }
			}

			public bool IsCompleted
			{
				get { return this.completed; }
			}

			/// <summary>
			/// Sets the flag, signals the handle, then runs the callback on the calling thread,
			/// which at that point holds the outer lock. The posted argument is not used.
			/// </summary>
			public void RaiseCompleted(bool posted)
			{
				this.completed = true;
				this.waitHandle.Set();
				if (this.callback != null)
					this.callback(this);

			}

			void Dispose(bool disposing)
			{
				if (this.disposed)
					return;
				if (disposing)
				{
#pragma warning disable 0420
					if (this.waitHandle != null)
#pragma warning restore
						this.waitHandle.Close();
				}
				this.disposed = true;
			}

			public void Dispose()
			{
				Dispose(true);
			}
		}

		sealed class Output : Output<byte[]>
		{
			TwinStorageIo parent;

			public Output(TwinStorageIo parent, int bufferSize) : base(bufferSize)
			{
				this.parent = parent;
			}

			protected override void FlushBuffer()
			{
				this.parent.EnqueueBinary(base.buffer);
				this.buffer.Clear();
			}
		}

		protected abstract class Output<K> : IOutputConveyer<K>
		{
			int batchSize;

			protected List<K> buffer = new List<K>();

			public Output(int batchSize)
			{
				this.batchSize = batchSize;
			}

			/// <summary>
			/// When the buffer already holds batchSize items, it is passed to FlushBuffer first, so
			/// at most batchSize items wait in memory. FlushBuffer runs with the buffer lock held.
			/// </summary>
			public void Write(K value)
			{
				lock (this.buffer)
				{
					if (this.buffer.Count >= this.batchSize)
						FlushBuffer();

					this.buffer.Add(value);
				}
			}

			protected abstract void FlushBuffer();

			public void Flush()
			{
				lock (this.buffer)
				{
					if (this.buffer.Count > 0)
						FlushBuffer();
				}
			}
		}
	}
}
