using System;
using ELMLib.Impersonation;

namespace Ellavan.ADA.Common.IO
{
    /// <summary>Runs file work as the account of a token provider (058's impersonation).</summary>
    public static class ImpersonatorInvoker
    {
        public static void TryImpersonate(Action action, ITokenProvider tokenProvider)
        {
            using (IImpersonationToken token = tokenProvider.CreateToken())
            using (new ImpersonationContext(token))
            {
                action();
            }
        }
    }
}
