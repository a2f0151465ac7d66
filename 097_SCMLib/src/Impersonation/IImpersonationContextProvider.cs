/*
 * Supplies impersonation contexts and must be disposed, since it extends IDisposable.
 */
using System;

namespace SCMLib.Impersonation
{
    interface IImpersonationContextProvider : IDisposable
    {
        ImpersonationContext GetImpersonationContext();
    }
}
