/*
 * Stores file-system events in a persistent queue at the given path and hands that queue to an
 * Uploader that sends the events on to the bulk output. Any failure while building either one is
 * rethrown wrapped in a localized error. Disposing this object disposes the uploader.
 */
using System;

namespace FSCRLib.AuditArchive
{
	internal class FsEventUploader : IDisposable
	{
		private Uploader<DatabaseManagement.NG.FsEvent> uploader;
		internal FsEventUploader(string queuePath, UploadOutputOptions opts, IBulkOutputConveyer<DatabaseManagement.NG.FsEvent> output, ServerSessions.IServerErrorListener errorListener)
		{
			Queue.PersistentQueue<DatabaseManagement.NG.FsEvent> queue = null;
			try
			{
				Queue.PersistentQueue<DatabaseManagement.NG.FsEvent> newQueue = new Queue.PersistentQueue<DatabaseManagement.NG.FsEvent>
				(
					queuePath,
					new Queue.PersistentQueue<DatabaseManagement.NG.FsEvent>.QueueOptions(),
					errorListener
				);
				
				queue = newQueue;
				
				Uploader<DatabaseManagement.NG.FsEvent> newUploader = new Uploader<DatabaseManagement.NG.FsEvent>
				(
					queue,
					opts,
					output,
					errorListener
				);
				
				uploader = newUploader;
			}
			catch (Exception ex)
			{
				// The queue is assigned only after its constructor succeeds, so a non-null queue
				// here means the Uploader constructor threw, and the queue is released before
				// rethrowing.
				if (queue != null)
					queue.Dispose();

				// The message is formatted from a resource string with the cause's message, and
				// the original exception is kept as the inner exception.
				throw new Exception
				(
					Funcs.CurrentCultureFormatter
					(
						Properties.Resources.AuditCoreWriteActivityRecordsError,
						new object[] { ex.Message }
					), 
					ex
				);
			}
		}

		internal Uploader<DatabaseManagement.NG.FsEvent> Uploader => 
			uploader;

		internal Streams.Util.IOutputConveyer<DatabaseManagement.NG.FsEvent> GetOutput()
		{
			return uploader.GetOutput();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// No finalizer is declared, so only the explicit Dispose path releases the uploader.
			if (!disposing || uploader == null)
				return;
				
			uploader.Dispose();
		}
	}
}
