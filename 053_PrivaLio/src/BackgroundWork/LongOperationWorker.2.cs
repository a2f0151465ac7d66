namespace PrivaLio.BackgroundWork
{
    public partial class LongOperationWorker<T>
    {
        /// <summary>
        /// A worker that shows the wait dialog when ShowWaitProgress was called, else a plain one.
        /// </summary>
        private IAsyncWorker<T> CreateWorker()
        {
            if (this.ShowProgress)
                return AsyncWorkerFactory.CreateWorkerWithOwner<T>(this.Title, this.StatusText, this.Owner);
            return AsyncWorkerFactory.CreateWorker<T>();
        }
    }
}
