/*
 * Impersonates a token for the lifetime of a using block and undoes it on Dispose; Suspend steps
 * out of it for a while. A token whose handle equals ImpersonateHelper.InnerSystemTokenHandle is
 * not impersonated, so code keeps the process identity. This class never closes the token; the
 * token's owner does.
 */
using System;
using System.Security.Principal;

namespace ELMLib.Impersonation
{
    public class ImpersonationContext : IDisposable
    {
        private WindowsImpersonationContext impersonationContext;
        private readonly IImpersonationToken token;

        public ImpersonationContext(IImpersonationToken token)
        {
            this.token = token;
            impersonationContext = token.TokenHandle != ImpersonateHelper.InnerSystemTokenHandle() ? WindowsIdentity.Impersonate(token.TokenHandle) : null;
        }

        /// <summary>
        /// Ends the impersonation until the returned object is disposed, which takes it up again
        /// (for code that must run as the process identity inside an impersonated block).
        /// </summary>
        public ImpersonationInterruption Suspend()
        {
            return new ImpersonationInterruption(this);
        }

        public sealed class ImpersonationInterruption : IDisposable
        {
            private readonly ImpersonationContext context;
            private readonly bool wasImpersonating;

            /// <summary>
            /// Calls the context's Dispose(true) directly, which ends the impersonation at once,
            /// after noting whether there was one to restore.
            /// </summary>
            internal ImpersonationInterruption(ImpersonationContext context)
            {
                this.context = context;
                wasImpersonating = context.impersonationContext != null;
                context.Dispose(true);
            }

            /// <summary>
            /// Resumes with the same token handle, so the token must still be open at this point.
            /// Does nothing if there was no impersonation or it has already been resumed.
            /// </summary>
            public void Dispose()
            {
                if (wasImpersonating && context.impersonationContext == null)
                    context.impersonationContext = WindowsIdentity.Impersonate(context.token.TokenHandle);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting the field to null makes later calls, including those from
        /// ImpersonationInterruption, do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
    {
        if (disposing && impersonationContext != null)
        {
            impersonationContext.Undo();
            impersonationContext.Dispose();
            impersonationContext = null;
        }
    }
    }
}
