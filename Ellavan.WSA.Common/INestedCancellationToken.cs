namespace Ellavan.WSA.Common
{
    /// <summary>
    /// A token cancelled with its own source or with the token it was nested in (Parent).
    /// </summary>
    public interface INestedCancellationToken : ICancellationToken
    {
        ICancellationToken Parent { get; }
    }
}
