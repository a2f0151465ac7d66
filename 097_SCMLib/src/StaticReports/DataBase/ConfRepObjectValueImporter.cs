/*
 * Drives one import session into a bulk data manager: InitializeImport opens the session, Import
 * writes batches of values, Flush pushes buffered data, EndImport closes the bulk operation and
 * Dispose releases the manager. Every public call except Dispose fails once the importer is
 * disposed. All calls except EndImport and Dispose also stop on cancellation. A failed write
 * removes the session opened by InitializeImport, and the error is rethrown.
 */
using System;
using System.Collections.Generic;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.StateInTimeUpload;
using Ellavan.WSA.Common;

namespace SCMLib.StaticReports.DataBase
{
	public class ConfRepObjectValueImporter : IConfRepObjectValueImporter, IDisposable
	{
		/// <summary>
		/// The importer takes ownership of bulkDataManager and disposes it in Dispose.
		/// </summary>
		public ConfRepObjectValueImporter(bool isZeroSession, DateTime sessionDateTime, IBulkDataManager bulkDataManager, ITraceLogger trace, ICancellationToken cancellationToken)
		{
			if (trace == null)
			{
				throw new ArgumentNullException(af.xh(-1182982614));
			}
			if (bulkDataManager == null)
			{
				throw new ArgumentNullException(af.xh(-1182982623));
			}
			if (cancellationToken == null)
			{
				throw new ArgumentNullException(af.xh(-1182982596));
			}
			this.trace = trace;
			this.isZeroSession = isZeroSession;
			this.sessionDateTime = sessionDateTime;
			this.bulkDataManager = bulkDataManager;
			this.cancellationToken = cancellationToken;
		}

		public void InitializeImport()
		{
			this.ThrowIfDisposed();
			this.ThrowIfCancelled();
			// A zero session is rebuilt from scratch, so any earlier zero session is deleted
			// before the new one is opened.
			if (this.isZeroSession)
			{
				this.bulkDataManager.DeleteZeroSession();
			}
			this.session = this.bulkDataManager.InitializeSession(this.sessionDateTime, this.isZeroSession);
		}

		public void Import(IEnumerable<IConfRepObjectValue2> confRepObjectValueCollection)
		{
			this.ThrowIfDisposed();
			this.ThrowIfCancelled();
			this.WriteValues(confRepObjectValueCollection);
		}

		/// <summary>
		/// Cancellation is not checked here, so a started bulk operation can still be closed after
		/// cancellation.
		/// </summary>
		public void EndImport()
		{
			this.ThrowIfDisposed();
			this.EndBulk();
		}

		public void Flush()
		{
			this.ThrowIfDisposed();
			this.ThrowIfCancelled();
			this.bulkDataManager.Flush();
		}

		/// <summary>
		/// Repeated calls do nothing. The flag is set only after the manager's Dispose returns, so
		/// if that throws, a later Dispose tries again.
		/// </summary>
		public void Dispose()
		{
			if (this.disposed)
			{
				return;
			}
			this.DisposeBulkDataManager();
			this.disposed = true;
		}

		private void WriteValues(IEnumerable<IConfRepObjectValue2> confRepObjectValueCollection)
		{
			try
			{
				// Cancellation is checked before each value. A cancellation part way through ends
				// up in the catch below like any other failure.
				foreach (IConfRepObjectValue2 confRepObjectValue in confRepObjectValueCollection)
				{
					this.ThrowIfCancelled();
					this.bulkDataManager.Write(confRepObjectValue);
				}
			}
			catch (Exception ex)
			{
				// No cleanup happens if Import runs before InitializeImport, because no session
				// exists yet. Otherwise the zero session, or the current dated session, is deleted
				// so a partial import is not left behind.
				if (this.session != null)
				{
					this.trace.TraceError(string.Format(af.xh(-1182982453), ex));
					if (this.isZeroSession)
					{
						this.bulkDataManager.DeleteZeroSession();
					}
					else
					{
						this.bulkDataManager.DeleteSession(this.session);
					}
				}
				// A bare rethrow keeps the original exception and stack trace for the caller.
				throw;
			}
		}

		private void EndBulk()
		{
			this.bulkDataManager.EndBulk();
		}

		private void DisposeBulkDataManager()
		{
			this.bulkDataManager.Dispose();
		}

		private void ThrowIfDisposed()
		{
			if (this.disposed)
			{
				throw new ObjectDisposedException(null, af.xh(-1182982410));
			}
		}

		private void ThrowIfCancelled()
		{
			this.cancellationToken.ThrowIfCancellationRequested();
		}

		private bool disposed;

		/// <summary>
		/// Set by InitializeImport and used only to decide and perform cleanup after a failed
		/// write.
		/// </summary>
		private IConfRepSession session;

		private readonly bool isZeroSession;

		private readonly DateTime sessionDateTime;

		private readonly ITraceLogger trace;

		private readonly IBulkDataManager bulkDataManager;

		private readonly ICancellationToken cancellationToken;
	}
}
