namespace SCMLib.Impersonation;

using System;

/// <summary>
/// On the first request, logs on with the stored credentials and caches the resulting token. Each
/// call then gets a new context that has already started impersonating. Disposing releases the
/// cached token.
/// </summary>
internal class ImpersonationContextProvider : IImpersonationContextProvider
{
    private ImpersonationToken _token;
    private readonly LogonCredentials _lc;

    public ImpersonationContextProvider(LogonCredentials credentialDescription)
    {
        _lc = credentialDescription;
    }

    private void ReadToken()
    {
        if (_token == null && _lc != null)
        {
            TokenProvider tokenProvider = new TokenProvider(_lc.UserName, _lc.Password);
            _token = tokenProvider.CreateToken();
        }
    }

    #region IImpersonationContextProvider Members

    public ImpersonationContext GetImpersonationContext()
    {
        ReadToken();

        if (_token != null)
        {
            return new ImpersonationContext(_token);
        }

        // Without credentials there is no token and callers get null. A C# using statement accepts
        // null and simply skips disposing it.
        return null;
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing && _token != null)
        {
            _token.Dispose();
            _token = null;
        }
    }

    #endregion
}
