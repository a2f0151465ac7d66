/*
 * Holds a check's outcome as a success flag and an exception, both freely settable with no
 * validation.
 */
using System;

namespace SCMLib.StateInTime.Library.Common
{
    public class CheckResult
    {
        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        private bool isSucceeded;

        private Exception occuredException;

        public bool IsSucceeded
        {
            get
            {
                return this.isSucceeded;
            }
            set
            {
                this.isSucceeded = value;
            }
        }

        /// <summary>
        /// Stays null unless assigned, and is independent of IsSucceeded, so callers must keep the
        /// two consistent.
        /// </summary>
        public Exception OccuredException
        {
            get
            {
                return this.occuredException;
            }
            set
            {
                this.occuredException = value;
            }
        }
    }
}
