/*
 * Base class for event processors that can group events into a batch: subclasses supply per-event
 * handling and may override the start, cancel and finish hooks. A flag tracks whether a batch is
 * open, and cancel and finish throw unless StartBatchProcessing was called first.
 */
using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core;

namespace Ellavan.Spa.Core.Audit
{
	public abstract class BatchEventProcessor : IEventProcessor<Event>, IDisposable, ISupportBatchProcessing
	{
		private bool _isBatchProcessing;

		protected abstract void ProcessEventCore(Event source);

		public void StartBatchProcessing()
		{
			// The flag is set before the hook runs, so it stays set if StartBatchProcessingCore
			// throws.
			_isBatchProcessing = true;
			StartBatchProcessingCore();
		}

		public void CancelBatchProcessing()
		{
			if (!_isBatchProcessing)
				throw new InvalidOperationException("The batch processing was not started.");
			CancelBatchProcessingCore();
			// The flag is cleared only after the hook returns; if the hook throws, the batch still
			// counts as open.
			_isBatchProcessing = false;
		}

		public void FinishBatchProcessing()
		{
			if (!_isBatchProcessing)
				throw new InvalidOperationException("The batch processing was not started.");
			FinishBatchProcessingCore();
			_isBatchProcessing = false;
		}

		public bool IsBatchProcessing()
		{
			return _isBatchProcessing;
		}

		public void ProcessEvent(Event source)
		{
			// Events are forwarded whether or not a batch is open.
			ProcessEventCore(source);
		}

		#region IDisposable Support

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		protected virtual void StartBatchProcessingCore()
		{
		}

		protected virtual void CancelBatchProcessingCore()
		{
		}

		protected virtual void FinishBatchProcessingCore()
		{
		}
		#endregion
	}
} // namespace Ellavan.Spa.Core.Audit
