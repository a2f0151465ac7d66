/*
 * Decorates an audited-system session provider so that each container provider it returns is
 * wrapped in ContainerSitSessionsProviderImpersonatingWrapper, all sharing the same impersonation
 * context provider. This class performs no impersonation itself: it only forwards calls to the
 * inner provider and wraps the results. ToString also forwards, so the wrapper displays as the
 * inner provider.
 */
using System;
using System.Collections.Generic;

using SCMLib.Impersonation;


namespace SCMLib.StateInTime.SessionProvider
{
    internal class AuditedSystemSitSessionsProviderImpersonatingWrapper : IAuditedSystemSitSessionsProvider
    {
        private readonly SCMLib.Impersonation.IImpersonationContextProvider impersonationContextProvider;

        private readonly SCMLib.StateInTime.SessionProvider.IAuditedSystemSitSessionsProvider innerProvider;

        public override string ToString()
        {
            return innerProvider.ToString();
        }

        public SCMLib.StateInTime.SessionProvider.IContainerSitSessionsProvider GetContainerSitSessionProvider(string containerId)
        {
            return new SCMLib.StateInTime.SessionProvider.ContainerSitSessionsProviderImpersonatingWrapper(innerProvider.GetContainerSitSessionProvider(containerId), impersonationContextProvider);
        }

        /// <summary>
        /// This is an iterator, so the inner provider is not called until enumeration begins. Each
        /// item is wrapped as it is yielded, and enumerating again calls the inner provider again.
        /// </summary>
        public System.Collections.Generic.IEnumerable<SCMLib.StateInTime.SessionProvider.IContainerSitSessionsProvider> GetContainerSitSessionProviders()
        {
            foreach (SCMLib.StateInTime.SessionProvider.IContainerSitSessionsProvider containerSitSessionProvider in innerProvider.GetContainerSitSessionProviders())
            {
                yield return new SCMLib.StateInTime.SessionProvider.ContainerSitSessionsProviderImpersonatingWrapper(containerSitSessionProvider, impersonationContextProvider);
            }
        }

        /// <summary>
        /// The inner provider must be non-null, while the impersonation context provider is stored
        /// as given and passed on to each wrapper.
        /// </summary>
        public AuditedSystemSitSessionsProviderImpersonatingWrapper(SCMLib.StateInTime.SessionProvider.IAuditedSystemSitSessionsProvider innerProvider, SCMLib.Impersonation.IImpersonationContextProvider impersonationContextProvider)
        {
            if (innerProvider == null)
            {
                throw new System.ArgumentNullException(af.xh(-1182936241));
            }
            this.innerProvider = innerProvider;
            this.impersonationContextProvider = impersonationContextProvider;
        }
    }
}
