namespace SCMLib.Streams.Util.Filters
{
  /// <summary>
  /// Filter that turns each item into zero, one or many items, in both the reading and the writing
  /// direction.
  /// </summary>
  public abstract class AlteringFilter2<T>:Filter<T>
  {
    /// <summary>
    /// Called once per conveyer, so every input or output chain gets its own core and state is not
    /// shared between them.
    /// </summary>
    protected abstract FilterCore CreateFilterCore();

    protected override IDisposableInputConveyer<T> GetFilteredInput(
      IDisposableInputConveyer<T> input)
    {
      return new AlteringInputConveyer2(this.CreateFilterCore(), input);
    }

    protected override IOutputConveyer<T> GetFilteredOutput(IOutputConveyer<T> output)
    {
      return new AlteringOuputConveyer2(this.CreateFilterCore(), output);
    }

    private sealed class AlteringOuputConveyer2:IOutputConveyer<T>
    {
      private IOutputConveyer<T> nextOutput;
      private AlteringFilter2<T>.FilterCore core;

      public AlteringOuputConveyer2(AlteringFilter2<T>.FilterCore core, IOutputConveyer<T> @out)
      {
        this.core = core;
        this.nextOutput = @out;
      }

      /// <summary>
      /// Every item produced by Mangle is written on at once; an empty result drops the input item.
      /// </summary>
      public void Write(T item)
      {
        foreach (T obj in this.core.Mangle(item))
          this.nextOutput.Write(obj);
      }

      public void Flush()
      {
        this.nextOutput.Flush();
      }
    }

    private sealed class AlteringInputConveyer2:DisposableInputConveyer<T>
    {
      private System.Collections.Generic.IEnumerator<T> enumerator;
      private IDisposableInputConveyer<T> nextInput;
      private AlteringFilter2<T>.FilterCore core;

      public AlteringInputConveyer2(
          AlteringFilter2<T>.FilterCore core,
          IDisposableInputConveyer<T> input)
      {
        this.core = core;
        this.nextInput = input;
      }

      protected System.Collections.Generic.IEnumerator<T> Enumerator
      {
        get
        {
          return this.enumerator;
        }
      }

      /// <summary>
      /// A null read from the next input is end of stream. Items left in the current enumerator are
      /// drained before the next input is pulled, so a core that returns an empty result makes the
      /// loop read again.
      /// </summary>
      public override T Read()
      {
        for (;;)
        {
          if (this.enumerator != null && this.enumerator.MoveNext())
          {
            return this.enumerator.Current;
          }
          T obj = this.nextInput.Read();
          if ((object) obj == null)
            break;
          // The previous enumerator is replaced here without being disposed; only the last one is
          // disposed in Dispose.
          this.enumerator = (System.Collections.Generic.IEnumerator<T>) this.core.Mangle(obj).GetEnumerator();
        }
        return default (T);
      }

      protected override void Dispose(bool disposing)
      {
        if (!disposing)
          return;
        if (this.nextInput != null)
          this.nextInput.Dispose();
        if (this.enumerator != null)
          this.enumerator.Dispose();
        // The core is disposed only if it implements IDisposable.
        System.IDisposable disposable = this.core as System.IDisposable;
        if (disposable == null)
          return;
        disposable.Dispose();
      }
    }

    /// <summary>
    /// Base for expanding cores; Mangle returns the items that stand in for one input item.
    /// </summary>
    protected abstract class FilterCore
    {
      public abstract System.Collections.Generic.IEnumerable<T> Mangle(T t);

      /// <summary>
      /// Use to pass an item through unchanged.
      /// </summary>
      public System.Collections.Generic.IEnumerable<T> GetTrivialResult(T t)
      {
        return AlteringHelper.GetTrivialResult<T>(t);
      }

      public System.Collections.Generic.IEnumerable<T> EmptyResult
      {
        get
        {
          return AlteringHelper.GetEmptyResult<T>();
        }
      }
    }
  }
}
