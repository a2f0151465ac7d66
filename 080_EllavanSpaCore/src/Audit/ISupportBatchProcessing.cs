namespace Ellavan.Spa.Core.Audit
{
	/// <summary>
	/// Allows to suspend data save during batch operations.
	/// </summary>
	interface ISupportBatchProcessing
	{
		/// <summary>
		/// Stops flushing data storage during batch data save, 
		/// e.g. collecting snapshot data or getting collection range data set.
		/// </summary>
		void StartBatchProcessing();

		/// <summary>
		/// Cancels processing if collecting operation was interrupted.
		/// </summary>
		void CancelBatchProcessing();

		/// <summary>
		/// Completes batch processing. Data flush is allowed.
		/// </summary>
		void FinishBatchProcessing();

	}
}
