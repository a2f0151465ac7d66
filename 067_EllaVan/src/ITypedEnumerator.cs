/// <summary>
/// Typed enumerator.
/// </summary>
/// <typeparam name="T">Element type</typeparam>
internal interface ITypedEnumerator<T> : IRawEnumerator, IReleasable
{
    /// <summary>
    /// Gets current element.
    /// </summary>
    /// <returns>Current element</returns>
    new T Current();
}
