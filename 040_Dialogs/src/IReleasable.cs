/// <summary>
/// Declares a single parameterless Release method for implementers to provide.
/// </summary>
internal interface IReleasable
{
    void Release();
}
