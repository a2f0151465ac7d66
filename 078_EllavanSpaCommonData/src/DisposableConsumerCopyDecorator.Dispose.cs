namespace Ellavan.Spa.Common.Data
{
    public partial class DisposableConsumerCopyDecorator<T>
    {
        /// <summary>
        /// Finishes the target and copies what it wrote from the source to the destination.
        /// </summary>
        public void Dispose()
        {
            CopyAndDispose();
        }
    }
}
