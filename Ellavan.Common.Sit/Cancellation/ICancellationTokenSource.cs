namespace Ellavan.Common.Sit.Cancellation
{
    public interface ICancellationTokenSource
    {
        bool IsCancellationRequested { get; }

        void Cancel();
    }
}
