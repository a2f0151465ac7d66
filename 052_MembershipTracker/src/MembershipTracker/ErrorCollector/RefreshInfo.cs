/*
 * Records one refresh problem as a category plus an exception. The only public constructor
 * requires the exception argument, though that argument may be null.
 */
using System;

namespace MembershipTracker.ErrorCollector
{
    public class RefreshInfo
    {
        private RefreshInfo(RefreshInfoGroup type)
        {
            this.Group = type;
        }

        public RefreshInfo(RefreshInfoGroup type, Exception ex)
            : this(type)
        {
            this.Exception = ex;
        }

        public RefreshInfoGroup Group { get; private set; }
            
        public Exception Exception { get; private set; }

    }
}
