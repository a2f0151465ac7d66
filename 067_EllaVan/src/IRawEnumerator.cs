/// <summary>
/// Untyped enumerator.
/// </summary>
internal interface IRawEnumerator
{
    /// <summary>
    /// Moves to the next element.
    /// </summary>
    /// <returns>True if moved, false otherwise</returns>
    bool MoveNext();

    /// <summary>
    /// Gets current element.
    /// </summary>
    /// <returns>Current element</returns>
    object Current();

    /// <summary>
    /// Resets enumerator.
    /// </summary>
    void Reset();
}
