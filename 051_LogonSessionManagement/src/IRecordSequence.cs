/// <summary>
/// A sequence of T records whose GetEnumerator returns an ITypedCursor of T.
/// </summary>
internal interface IRecordSequence<T> : ICursorSource
{
    ITypedCursor<T> GetEnumerator();
}
