/// <summary>
/// Untyped enumerable.
/// </summary>
internal interface IUntypedEnumerable
{
    /// <summary>
    /// Gets untyped enumerator.
    /// </summary>
    /// <returns>Enumerator</returns>
    IRawEnumerator GetUntypedEnumerator();
}
