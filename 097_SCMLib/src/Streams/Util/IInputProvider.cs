namespace SCMLib.Streams.Util
{
    /// <summary>
    /// Opens a new reading of the same items each time.
    /// </summary>
    public interface IInputProvider<T>
    {
        IDisposableInputConveyer<T> CreateInput();
    }
}
