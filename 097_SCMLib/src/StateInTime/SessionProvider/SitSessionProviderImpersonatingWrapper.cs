/*
 * Passes every ISitSessionProvider member straight through to the wrapped target. The one
 * exception is GetServerSessionProviders, which wraps each server session provider it hands out in
 * a ServerSessionProviderImpersonatingWrapper that shares this instance's impersonation context
 * provider.
 */
using System;
using System.Collections.Generic;
using SCMLib.Impersonation;

namespace SCMLib.StateInTime.SessionProvider
{
    internal class SitSessionProviderImpersonatingWrapper : ISitSessionProvider
    {
        private readonly ISitSessionProvider _target;
        private readonly IImpersonationContextProvider _impersonationContextProvider;

        public SitSessionProviderImpersonatingWrapper(ISitSessionProvider target, IImpersonationContextProvider impersonationContextProvider)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            _target = target;
            // This is not checked for null here; it is only handed on to the server session
            // wrappers.
            _impersonationContextProvider = impersonationContextProvider;
        }

        #region Implementation of ISitSessionProvider

        public string Name
        {
            get { return _target.Name; }
        }

        public string ContainerId
        {
            get { return _target.ContainerId; }
        }

        public DateTime CreationTime
        {
            get { return _target.CreationTime; }
            set { _target.CreationTime = value; }
        }

        public StateInTimeSessionState State
        {
            get { return _target.State; }
            set { _target.State = value; }
        }

        public void Delete()
        {
            _target.Delete();
        }

        public void DeleteServerSession(IServerSessionProvider serverSessionProvider)
        {
            _target.DeleteServerSession(serverSessionProvider);
        }

        #endregion

        #region Overrides of Object

        public override String ToString()
        {
            return _target.ToString();
        }

        #endregion

        #region Implementation of ISitSessionProvider

        public IServerSessionProvider AddServerSession(IServerSessionProvider serverSessionProvider)
        {
            // The result is returned exactly as the target gave it, without an impersonating
            // wrapper.
            return _target.AddServerSession(serverSessionProvider);
        }

        public IEnumerable<IServerSessionProvider> GetServerSessionProviders()
        {
            // Because this is an iterator it runs lazily: the target is not queried until the
            // result is enumerated, and each enumeration queries it again and creates new
            // wrappers.
            foreach (var ssp in _target.GetServerSessionProviders())
            {
                yield return new ServerSessionProviderImpersonatingWrapper(ssp, _impersonationContextProvider);
            }
        }

        #endregion
    }
}
