/// <summary>
/// Object that can release its resources.
/// </summary>
internal interface IReleasable
{
    /// <summary>
    /// Releases resources.
    /// </summary>
    void Release();
}
