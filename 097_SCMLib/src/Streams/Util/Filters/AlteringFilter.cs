namespace SCMLib.Streams.Util.Filters
{
  /// <summary>
  /// Filter that can rewrite an item in place or drop it.
  /// </summary>
  public abstract class AlteringFilter<T>:Filter<T>
  {
    protected abstract IFilterCore CreateFilterCore();

    protected override IDisposableInputConveyer<T> GetFilteredInput(IDisposableInputConveyer<T> input)
    {
      return new AlteringInputConveyer(this.CreateFilterCore(), input);
    }

    protected override IOutputConveyer<T> GetFilteredOutput(IOutputConveyer<T> output)
    {
      return new AlteringOutputConveyer(this.CreateFilterCore(), output);
    }

    private sealed class AlteringOutputConveyer:IOutputConveyer<T>
    {
      private IOutputConveyer<T> nextOutput;
      private AlteringFilter<T>.IFilterCore core;

      public AlteringOutputConveyer(AlteringFilter<T>.IFilterCore core, IOutputConveyer<T> output)
      {
        this.core = core;
        this.nextOutput = output;
      }

      /// <summary>
      /// Mangle may replace the item through the ref argument; a false return drops it.
      /// </summary>
      public void Write(T item)
      {
        if (!this.core.Mangle(ref item))
          return;
        this.nextOutput.Write(item);
      }

      public void Flush()
      {
        this.nextOutput.Flush();
      }
    }

    private sealed class AlteringInputConveyer:DisposableInputConveyer<T>
    {
      private IDisposableInputConveyer<T> nextInput;
      private AlteringFilter<T>.IFilterCore core;

      public AlteringInputConveyer(AlteringFilter<T>.IFilterCore core, IDisposableInputConveyer<T> input)
      {
        this.core = core;
        this.nextInput = input;
      }

      /// <summary>
      /// Keeps reading until the core accepts an item or the input yields null, which marks end of
      /// stream. For a value-type T, null never occurs, so end of stream is not detected.
      /// </summary>
      public override T Read()
      {
        T t;
        do
        {
          t = this.nextInput.Read();
          if ((object) t == null)
            return default (T);
        }
        while (!this.core.Mangle(ref t));
        return t;
      }

      protected override void Dispose(bool disposing)
      {
        if (!disposing)
          return;
        if (this.nextInput != null)
          this.nextInput.Dispose();
        System.IDisposable disposable = this.core as System.IDisposable;
        if (disposable == null)
          return;
        disposable.Dispose();
      }
    }

    public interface IFilterCore
    {
      /// <summary>
      /// Returns false to drop the item; otherwise the possibly changed item goes on.
      /// </summary>
      bool Mangle(ref T t);
    }
  }
}
