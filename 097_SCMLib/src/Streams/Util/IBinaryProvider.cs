namespace SCMLib.Streams.Util
{
    /// <summary>
    /// Turns an item into the bytes it is stored as.
    /// </summary>
    public interface IBinaryProvider<T>
    {
        byte[] ToByteArray(T obj);
    }
}
