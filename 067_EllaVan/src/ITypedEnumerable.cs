/// <summary>
/// Typed enumerable.
/// </summary>
/// <typeparam name="T">Element type</typeparam>
internal interface ITypedEnumerable<T> : IUntypedEnumerable
{
    /// <summary>
    /// Gets typed enumerator.
    /// </summary>
    /// <returns>Enumerator</returns>
    ITypedEnumerator<T> GetEnumerator();
}
