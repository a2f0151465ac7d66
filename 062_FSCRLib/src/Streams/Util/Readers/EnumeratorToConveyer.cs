/*
 * Adapts an IEnumerator<T> to the conveyer interface, pulling one element per Read and disposing
 * the enumerator together with the conveyer.
 */
using System.Collections.Generic;

namespace FSCRLib.Streams.Util.Readers
{
  public class EnumeratorToConveyer<T> : DisposableInputConveyer<T>
  {
    private IEnumerator<T> _enumeratorConveyer;

    public EnumeratorToConveyer(IEnumerator<T> enumer)
    {
      this._enumeratorConveyer = enumer;
    }

    public override T Read()
    {
      // Each call advances the enumerator once; after the last element every call returns
      // default(T).
      return !this._enumeratorConveyer.MoveNext() ? default (T) : this._enumeratorConveyer.Current;
    }

    protected override void Dispose(bool disposing)
    {
      if (!disposing || this._enumeratorConveyer == null)
        return;
      this._enumeratorConveyer.Dispose();
    }
  }
}
