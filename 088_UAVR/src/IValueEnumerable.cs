/// <summary>
/// Sequence of values read by StringTable while it derives its key.
/// </summary>
internal interface IValueEnumerable<T>
{
    IValueEnumerator<T> GetEnumerator();
}

internal interface IValueEnumerator<T> : System.IDisposable
{
    bool MoveNext();

    T Current();
}
