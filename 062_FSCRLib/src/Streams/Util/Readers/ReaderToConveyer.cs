/*
 * Turns any IEnumerable<T> into an input provider. Each CreateInput call starts a fresh
 * enumerator, so several conveyers can read the same source independently, and each ends by
 * returning default(T).
 */
using System;
using System.Collections.Generic;

namespace FSCRLib.Streams.Util.Readers
{
  public class ReaderToConveyer<T> : IInputProvider<T>
  {
    private IEnumerable<T> _enumerable;

    public ReaderToConveyer(IEnumerable<T> input)
    {
      if (input == null)
        throw new ArgumentNullException(nameof (input));
      this._enumerable = input;
    }

    public IDisposableInputConveyer<T> CreateInput()
    {
      // The conveyer takes ownership of this enumerator and disposes it when the conveyer itself
      // is disposed.
      return (IDisposableInputConveyer<T>) new ReaderToConveyer<T>.EnumeratorWrapper(this._enumerable.GetEnumerator());
    }

    private sealed class EnumeratorWrapper : DisposableInputConveyer<T>
    {
      private IEnumerator<T> _enumer;

      public EnumeratorWrapper(IEnumerator<T> enum_)
      {
        if (enum_ == null)
          throw new ArgumentNullException(nameof (enum_));
        this._enumer = enum_;
      }

      public override T Read()
      {
        // Each Read advances the enumerator once; after the last element every call returns
        // default(T).
        return !this._enumer.MoveNext() ? default (T) : this._enumer.Current;
      }

      protected override void Dispose(bool disposing)
      {
        if (!disposing || this._enumer == null)
          return;
        this._enumer.Dispose();
      }
    }
  }
}
