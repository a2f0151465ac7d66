namespace SCMLib.Streams.Util.Filters
{
  /// <summary>
  /// Buffered filter whose items are their own keys.
  /// </summary>
  public abstract class FilterWithHashedBuffer<T>:FilterWithHashedBuffer<T, T>
  {
    protected FilterWithHashedBuffer(int bufferSize):base(bufferSize)
    {
    }

    protected FilterWithHashedBuffer(int bufferSize, System.Collections.Generic.IEqualityComparer<T> comparer):base(bufferSize, comparer)
    {
    }
  }
}
