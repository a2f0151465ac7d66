/*
 * Wraps an input provider so that creating its conveyer and every Read call each run inside a
 * short-lived impersonation context taken from the shared provider. Each context is disposed as
 * soon as its call returns, so impersonation is not held between reads.
 */
using FSCRLib.Streams.Util;
using System;

namespace FSCRLib.ImportHelper
{
  internal class ImpersonatedInput<T> : IInputProvider<T>
  {
    private IInputProvider<T> _inputProvider;
    private IImpersonationContextProvider _impPovider;

    public ImpersonatedInput(
      IInputProvider<T> inputProvider,
      IImpersonationContextProvider impPovider)
    {
      this._inputProvider = inputProvider;
      this._impPovider = impPovider;
    }

    public IDisposableInputConveyer<T> CreateInput()
    {
      // If the provider returns null, using skips disposal and the call runs under the current
      // identity.
      using (this._impPovider.GetImpersonationContext())
        return ( IDisposableInputConveyer<T>) new ImpersonatedInput<T>.ImpersonatedInputConveyer(this._inputProvider.CreateInput(), this._impPovider);
    }

    private sealed class ImpersonatedInputConveyer : 
      IDisposableInputConveyer<T>,
      IInputConveyer<T>,
      IDisposable
    {
      private IDisposableInputConveyer<T> _conveyer;
      private IImpersonationContextProvider _impPovider;

      public ImpersonatedInputConveyer(IDisposableInputConveyer<T> el, IImpersonationContextProvider impPovider)
      {
        this._conveyer = el;
        this._impPovider = impPovider;
      }

      public T Read()
      {
        using (this._impPovider.GetImpersonationContext())
          return this._conveyer.Read();
      }

      /// <summary>
      /// Only the inner conveyer is disposed; the context provider is shared with the outer object
      /// and stays alive.
      /// </summary>
      public void Dispose()
      {
        if (this._conveyer == null)
          return;
        this._conveyer.Dispose();
      }
    }
  }
}
