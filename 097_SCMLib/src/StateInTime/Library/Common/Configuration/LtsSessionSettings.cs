/*
 * Holds a single TimeSpan, CreationPeriod, and compares instances by that value; DefaultValues
 * sets the default to 24 hours.
 */
using System;
using SCMLib.StateInTime.Library.Common.Configuration.Interfaces;

namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public class LtsSessionSettings : ILtsSessionSettings
    {
        public TimeSpan CreationPeriod { get; set; }

        protected bool Equals(LtsSessionSettings other)
        {
            return CreationPeriod.Equals(other.CreationPeriod);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((LtsSessionSettings) obj);
        }

        /// <summary>
        /// The hash is just the TimeSpan's hash, so instances with equal periods hash alike,
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return CreationPeriod.GetHashCode();
        }
    }
}
