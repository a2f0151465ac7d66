/// <summary>
/// Declares a small enumeration framework where sources create enumerators. Current is a method
/// here rather than a property, and the typed Current hides the object one with new.
/// </summary>
internal interface IEnumerableSource
{
    IEnumeratorBase CreateEnumerator();
}

internal interface IGenericEnumerable<T> : IEnumerableSource
{
    IGenericEnumerator<T> GetEnumerator();
}

internal interface IResettable
{
    void ResetState();
}

internal interface IGenericEnumerator<T> : IEnumeratorBase, IResettable
{
    new T Current();
}

internal interface IEnumeratorBase
{
    bool MoveNext();

    object Current();

    void Reset();
}

internal interface IPeekable<out T>
{
    T Peek();

    bool HasMore();
}
