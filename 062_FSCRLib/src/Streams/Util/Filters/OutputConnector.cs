/*
 * Pass-through output whose target can be swapped after construction through NextOutput.
 */
namespace FSCRLib.Streams.Util.Filters
{
  internal class OutputConnector<T>:IOutputConveyer<T>
  {
    private IOutputConveyer<T> nextOutput;

    public OutputConnector(IOutputConveyer<T> nextOutput)
    {
      this.nextOutput = nextOutput;
    }

    public IOutputConveyer<T> NextOutput
    {
      get
      {
        return this.nextOutput;
      }
      set
      {
        this.nextOutput = value;
      }
    }

    public void Write(T item)
    {
      // While no target is set, written items are discarded.
      if (this.nextOutput == null)
        return;
      this.nextOutput.Write(item);
    }

    public void Flush()
    {
      this.nextOutput.Flush();
    }
  }
}
