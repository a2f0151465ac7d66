/*
 * Decorates a container provider so that sessions whose names appear in an exclusion list are
 * hidden. Names are matched ordinal and case-insensitive. A direct request for an excluded session
 * throws InvalidOperationException, and enumeration silently drops such sessions. ContainerId,
 * Delete and ToString pass straight through to the target.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace SCMLib.StateInTime.SessionProvider
{
    public class ContainerSitSessionsProviderExcludingWrapper : IContainerSitSessionsProvider
    {
        /// <summary>
        /// Held by reference and enumerated on every check, so each lookup costs a scan of the
        /// collection.
        /// </summary>
        private readonly IEnumerable<string> _sessionsToExclude;
        private readonly IContainerSitSessionsProvider _target; 

        
        /// <summary>
        /// Both arguments are required: null throws ArgumentNullException.
        /// </summary>
        public ContainerSitSessionsProviderExcludingWrapper(IContainerSitSessionsProvider target, IEnumerable<string> sessionsToExclude)
        {
            if(target == null)
            {
                throw new ArgumentNullException("target");
            }

            if(sessionsToExclude == null)
            {
                throw new ArgumentNullException("sessionsToExclude");
            }

            _target = target;
            _sessionsToExclude = sessionsToExclude; 
        }

        #region IContainerSitSessionsProvider implementation

        public string ContainerId
        { get { return _target.ContainerId; } }

        public void Delete()
        { _target.Delete(); }

        public override string ToString()
        { return _target.ToString(); }


        /// <summary>
        /// Example: with "Archive" in the exclusion list, a request for "archive" throws and the
        /// target is never called.
        /// </summary>
        public ISitSessionProvider GetSitSessionProvider(string sessionName)
        {
            if(IsExotic(sessionName))
            {
                throw new InvalidOperationException("SIT provider for '" + sessionName + "' exotic session cannot be acquired."); 
            }

            return _target.GetSitSessionProvider(sessionName);
        }

        public IEnumerable<ISitSessionProvider> GetSitSessionProviders()
        {
            // Filtering is deferred, and it uses each provider's Name property, not the storage
            // name.
            return _target.GetSitSessionProviders().Where(IncludeInKeyTimesDictionary);
        }

        #endregion // IContainerSitSessionsProvider implementation


        #region private methods

        private bool IsExotic(string sessionName)
        { return _sessionsToExclude.Contains(sessionName, StringComparer.OrdinalIgnoreCase); }

        private bool IncludeInKeyTimesDictionary(ISitSessionProvider sitSessionProvider)
        { return !IsExotic(sitSessionProvider.Name); }

        #endregion // private methods
    }
}
