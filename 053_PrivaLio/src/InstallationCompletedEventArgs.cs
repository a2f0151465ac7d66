/*
 * Carries to event handlers the exception passed in when an installation finished; Error returns
 * exactly that object, null included.
 */
using System;

namespace PrivaLio
{
    public class InstallationCompletedEventArgs
    {
        public InstallationCompletedEventArgs(Exception ex)
        {
            m_Error = ex;
        }

        private Exception m_Error;

        public Exception Error
        {
            get
            {
                return m_Error;
            }
        }
    }
}
