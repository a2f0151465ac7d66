namespace SCMLib.Streams.Util.Filters
{
  /// <summary>
  /// Filter that only keeps or drops items and never changes them.
  /// </summary>
  public abstract class SimpleFilter<T>:Filter<T>
  {
    protected abstract IFilterCore CreateFilterCore();

    protected override IDisposableInputConveyer<T> GetFilteredInput(IDisposableInputConveyer<T> input)
    {
      return new FilteredInputConveyer(this.CreateFilterCore(), input);
    }

    protected override IOutputConveyer<T> GetFilteredOutput(IOutputConveyer<T> output)
    {
      return new FilteredOutputConveyer(this.CreateFilterCore(), output);
    }

    private sealed class FilteredOutputConveyer:IOutputConveyer<T>
    {
      private IOutputConveyer<T> nextOutput;
      private SimpleFilter<T>.IFilterCore core;

      public FilteredOutputConveyer(SimpleFilter<T>.IFilterCore core, IOutputConveyer<T> output)
      {
        this.core = core;
        this.nextOutput = output;
      }

      public void Write(T item)
      {
        if (!this.core.Filter(item))
          return;
        this.nextOutput.Write(item);
      }

      public void Flush()
      {
        this.nextOutput.Flush();
      }
    }

    private sealed class FilteredInputConveyer:DisposableInputConveyer<T>
    {
      private IDisposableInputConveyer<T> nextInput;
      private SimpleFilter<T>.IFilterCore core;

      public FilteredInputConveyer(SimpleFilter<T>.IFilterCore core, IDisposableInputConveyer<T> input)
      {
        this.core = core;
        this.nextInput = input;
      }

      /// <summary>
      /// Skips rejected items. A null read, for a reference type, ends the stream and is returned
      /// as default(T).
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
        while (!this.core.Filter(t));
        return t;
      }

      /// <summary>
      /// Disposes the next input first, then the core if it implements IDisposable.
      /// </summary>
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

    protected interface IFilterCore
    {
      /// <summary>
      /// Returns true to keep the item.
      /// </summary>
      bool Filter(T t);
    }
  }
}
