namespace Ellavan.SQLA.Common.ScopeProvider
{
    /// <summary>
    /// Credentials a scope item is collected with.
    /// </summary>
    public interface IAccountInfo
    {
        string UserName { get; }
        string Password { get; }
    }
}
