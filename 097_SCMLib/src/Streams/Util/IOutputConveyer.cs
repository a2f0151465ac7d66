namespace SCMLib.Streams.Util
{
    /// <summary>
    /// The writing end of a stream of items: a file, a filter in front of another conveyer, a list.
    /// </summary>
    public interface IOutputConveyer<T>
    {
        void Write(T obj);
        void Flush();
    }
}
