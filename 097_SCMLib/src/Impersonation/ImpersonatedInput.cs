/*
 * Wraps an input provider so that creating a conveyer and each later Read run under an
 * impersonation context from the shared provider. Disposing the conveyer is not impersonated.
 */
namespace SCMLib.Impersonation;

using SCMLib.Streams.Util;

internal class ImpersonatedInput<T> : IInputProvider<T>
{
    private readonly IInputProvider<T> _innerInput;
    private readonly IImpersonationContextProvider _icPrioider; //Impersonation Context Provider

    public ImpersonatedInput(IInputProvider<T> innerInput, IImpersonationContextProvider icp)
    {
        _innerInput = innerInput;
        _icPrioider = icp;
    }

    /// <summary>
    /// The inner conveyer is created inside the context. That context is disposed, ending
    /// impersonation, as soon as the wrapper is returned. The wrapper keeps the same provider so
    /// each later Read impersonates again.
    /// </summary>
    public IDisposableInputConveyer<T> CreateInput()
    {
        using (_icPrioider.GetImpersonationContext())
        {
            return new ImpersonatedInputConveyer(_innerInput.CreateInput(), _icPrioider);
        }
    }

    private sealed class ImpersonatedInputConveyer : IDisposableInputConveyer<T>
    {
        private readonly IDisposableInputConveyer<T> _innerInput;
        private readonly IImpersonationContextProvider _icPrioider; //Impersonation Context Provider

        public ImpersonatedInputConveyer(IDisposableInputConveyer<T> innerInput, IImpersonationContextProvider icp)
        {
            _innerInput = innerInput;
            _icPrioider = icp;
        }

        public T Read()
        {
            using (_icPrioider.GetImpersonationContext())
            {
                return _innerInput.Read();
            }
        }

        public void Dispose()
        {
            if (_innerInput != null)
            {
                _innerInput.Dispose();
            }
        }
    }
}
