namespace SCMLib.Streams.Util.Filters
{
    /// <summary>
    /// A step put in front of a reading or a writing end of a stream of items.
    /// </summary>
    public interface IFilter<T>
    {
        IInputProvider<T> CreateInputProvider(IInputProvider<T> input);
        IOutputConveyer<T> CreateOutputConveyer(IOutputConveyer<T> output);
    }
}
