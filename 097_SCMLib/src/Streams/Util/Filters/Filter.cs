namespace SCMLib.Streams.Util.Filters
{
  /// <summary>
  /// Base filter that wraps either an input provider or an output conveyer.
  /// </summary>
  public abstract class Filter<T>:IFilter<T>
  {
    protected abstract IDisposableInputConveyer<T> GetFilteredInput(
        IDisposableInputConveyer<T> input);

    protected abstract IOutputConveyer<T> GetFilteredOutput(IOutputConveyer<T> output);

    /// <summary>
    /// The input side is wrapped lazily: each CreateInput call on the result builds a fresh
    /// filtered conveyer over a fresh inner input.
    /// </summary>
    public IInputProvider<T> CreateInputProvider(IInputProvider<T> input)
    {
      return new FilteredInputProvider(this, input);
    }

    public IOutputConveyer<T> CreateOutputConveyer(IOutputConveyer<T> output)
    {
      return this.GetFilteredOutput(output);
    }

    private class FilteredInputProvider:IInputProvider<T>
    {
      protected IInputProvider<T> nextInputProvider;
      private Filter<T> parent;

      public FilteredInputProvider(Filter<T> filter, IInputProvider<T> nextInputProvider)
      {
        this.nextInputProvider = nextInputProvider;
        this.parent = filter;
      }

      public IDisposableInputConveyer<T> CreateInput()
      {
        return this.parent.GetFilteredInput(this.nextInputProvider.CreateInput());
      }
    }
  }
}
