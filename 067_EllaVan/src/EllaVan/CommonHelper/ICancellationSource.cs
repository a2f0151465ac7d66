namespace EllaVan.CommonHelper
{
    /// <summary>
    /// This interface used for support operation cancellation. Now is separate interface, but in .NET 4.0 it completely will
    /// identical with System.Threading.CancellationTokenSource class, and will be removed soon by this class(this is the main reason
    /// why possibility to convert to System.Threading.CancellationTokenSource is not added).
    /// </summary>
    public interface ICancellationSource
    {
        /// <summary>
        /// This method used for cancellation operation.
        /// </summary>
        void Cancel();

        // ReSharper disable UnusedMemberInSuper.Global
        /// <summary>
        /// This property used for cancellation operation check.
        /// </summary>
        bool IsCancellationRequested { get; }
        // ReSharper restore UnusedMemberInSuper.Global
    }
}
