using System;

namespace Ellavan.PEA.Library
{
    /// <summary>
    /// A logon token to impersonate; whoever made the token closes it.
    /// </summary>
    public class ImpersonationToken
    {
        public ImpersonationToken(IntPtr tokenHandle)
        {
            this.TokenHandle = tokenHandle;
        }

        public IntPtr TokenHandle { get; private set; }
    }
}
