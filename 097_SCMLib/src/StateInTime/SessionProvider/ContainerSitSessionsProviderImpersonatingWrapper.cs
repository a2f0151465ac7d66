/*
 * Decorates a container provider so that every session provider it hands out is wrapped in
 * SitSessionProviderImpersonatingWrapper, all sharing one impersonation context provider. Other
 * members pass straight through to the target. With no access modifier, the class is internal to
 * its assembly.
 */
using System;
using System.Collections.Generic;

using SCMLib.Impersonation;


namespace SCMLib.StateInTime.SessionProvider
{
    class ContainerSitSessionsProviderImpersonatingWrapper : IContainerSitSessionsProvider
    {
        private readonly IContainerSitSessionsProvider _target; 
        /// <summary>
        /// This is not null-checked, unlike the target, and is passed unchanged into every wrapper.
        /// </summary>
        private readonly IImpersonationContextProvider _impContextProvider; 

        public ContainerSitSessionsProviderImpersonatingWrapper(IContainerSitSessionsProvider targetProvider, IImpersonationContextProvider impContextProvider)
        {
            if(targetProvider == null)
            {
                throw new ArgumentNullException("targetProvider");
            }

            _target = targetProvider;
            _impContextProvider = impContextProvider;
        }

        public void Delete()
        { _target.Delete(); }

        public string ContainerId
        { get { return _target.ContainerId; } }


        public override string ToString()
        { return _target.ToString(); }

        public ISitSessionProvider GetSitSessionProvider(string sessionName)
        {
             ISitSessionProvider sitSessionProvider = _target.GetSitSessionProvider(sessionName);

             return new SitSessionProviderImpersonatingWrapper(sitSessionProvider, _impContextProvider); 
        }

        /// <summary>
        /// As an iterator, the target is not queried until enumeration begins, and each provider is
        /// wrapped only as it is reached.
        /// </summary>
        public IEnumerable<ISitSessionProvider> GetSitSessionProviders()
        {
            foreach(ISitSessionProvider sitSessionProvider in _target.GetSitSessionProviders())
            {
                yield return new SitSessionProviderImpersonatingWrapper(sitSessionProvider, _impContextProvider);
            }
        }
    }
}
