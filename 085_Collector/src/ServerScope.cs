/*
 * Stores a scope name through public accessors, while the held server is read and set only by
 * private methods.
 */
using Ellavan.SQLA.Common.ScopeProvider;

public sealed class ServerScope
{
    private IServer mo;
    private string moGuid;

    private IServer GetServer()
    {
        return mo;
    }

    private void SetServer(IServer server)
    {
        mo = server;
    }

    public string GetScopeName()
    {
        return moGuid;
    }

    public void SetScopeName(string guid)
    {
        this.moGuid = guid;
    }

}
