/*
 * Makes sure every event carries at least one user entry. An event without WhoData gets a
 * placeholder built from the stub string and default time given at construction, and events that
 * already have users pass through. The class also keeps two static name lists that start empty and
 * are exposed as read-only views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Properties;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.EventAnalysis.Filters
{
    public class UserStub : AlteringFilter<FsEvent>
    {

        private class FilterCoreImpl : IFilterCore
        {
            private DateTime m_defaultTime;
            private string m_stubString;

            public FilterCoreImpl(DateTime defaultTime, string stubString)
            {
                m_defaultTime = defaultTime;
                m_stubString = stubString;
            }

            /// <summary>
            /// Changes the event in place and returns the same instance, so the caller's object
            /// gains the placeholder.
            /// </summary>
            private FsEvent Mangle(FsEvent fsEvent)
            {
                if (fsEvent.WhoData.Count <= 0)
                {
                    // The placeholder takes the configured stub string and default time, with null
                    // as the third argument.
                    WhoData who = new WhoData(m_stubString, m_defaultTime, null);
                    fsEvent.WhoData.Add(who);
                }

                return fsEvent;
            }

            #region AlteringFilter<FsEvent> Members

            /// <summary>
            /// Because the inner Mangle returns its argument, t keeps pointing at the same event
            /// and the result is true.
            /// </summary>
            public bool Mangle(ref FsEvent t)
            {
                FsEvent r = Mangle(t);
                if (r != null)
                {
                    t = r;
                    return true;
                }
                else
                    return false;
            }

            private static bool IsSingleValueDomain(string domainSid)
            {
                if (string.IsNullOrEmpty(domainSid))
                    throw new ArgumentException("domainSid");

                bool found = false;

                foreach (string systemSid in UserStub.SystemSid)
                {
                    if (string.Equals(domainSid, systemSid, StringComparison.OrdinalIgnoreCase))
                    {
                        found = true;
                        break;
                    }
                }

                return found;
            }

            private static bool IsSystemAccount(string account)
            {
                if (string.IsNullOrEmpty(account))
                    throw new ArgumentException("domain.Authority");

                var parts = account.Split(new char[] { Constants.FILE_NAME_DELIMITER });

                if (parts.Length == 2)
                {
                    if (parts[1].Equals(Resources.USER_STUB, StringComparison.OrdinalIgnoreCase))
                        return true;

                    foreach (string systemDomain in UserStub.SystemName)
                    {
                        if (string.Equals(parts[0], systemDomain, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                }

                return false;
            }

            #endregion AlteringFilter<FsEvent> Members
        }

        /// <summary>
        /// m_systemName and m_systemDomains are created empty by the static constructor and
        /// published through SystemName and SystemSid.
        /// </summary>
        private static List<string> m_systemName;

        private static List<string> m_systemDomains;

        /// <summary>
        /// AsReadOnly wraps the live list, so callers see later changes to it but cannot change it
        /// through the wrapper.
        /// </summary>
        internal static ReadOnlyCollection<string> SystemName
        {
            get { return m_systemName.AsReadOnly(); }
        }

        internal static ReadOnlyCollection<string> SystemSid
        {
            get { return m_systemDomains.AsReadOnly(); }
        }

        private FilterCoreImpl m_filterCore;

        public UserStub(DateTime defaultTime, string stubString)
        {
            m_filterCore = new FilterCoreImpl(defaultTime, stubString);
        }

        static UserStub()
        {
            m_systemName = new List<string>();
            m_systemDomains = new List<string>();
        }

        #region AlteringFilter<FsEvent>

        /// <summary>
        /// Returns the one core made in the constructor, so all uses share the same stub values.
        /// </summary>
        protected override IFilterCore CreateFilterCore()
        {
            return m_filterCore;
        }

        #endregion AlteringFilter<FsEvent>
    }
}
