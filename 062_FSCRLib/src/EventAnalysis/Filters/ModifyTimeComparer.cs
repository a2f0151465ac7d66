/*
 * Treats two Modify events as the same when their path and Who match case-insensitively and their
 * times are under one second apart with the same second-of-minute. Failures are traced and count
 * as a mismatch.
 */
using FSCRLib.DatabaseManagement.NG;
using System;
using System.Collections.Generic;

namespace FSCRLib.EventAnalysis.Filters
{
    class ModifyTimeComparer : IEqualityComparer<FsEvent>
    {
        TimeSpan When = TimeSpan.FromSeconds (1);

        public ModifyTimeComparer()
        {
        }

        public bool Equals(FsEvent x, FsEvent y)
        {
            if (x == null || y == null)
                return false;
            if ((Object)x == (Object)y)
                return true;
            try
            {
                if (x.ChangeType != ChangeType.Modify ||
                    x.ChangeType != y.ChangeType ||
                    !StringComparer.OrdinalIgnoreCase.Equals(x.ObjectPath, y.ObjectPath) ||
                    !StringComparer.OrdinalIgnoreCase.Equals(x.Who, y.Who))
                    return false;
                if (!IsSameTime(x.When, y.When))
                    return false;
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo (TraceLevel.Level100, "ModifyTimeComparer::Equals:{0}", ex);
                return false;
            }
            return true;
        }

        bool IsSameTime(DateTime x, DateTime y)
        {
            // Both tests must hold. 12:00:05.1 and 12:00:05.8 match, but 12:00:05.9 and 12:00:06.1
            // do not, although only 0.2 s apart, because their Second values differ.
            return (x - y).Duration() < When && x.Second == y.Second;
        }

        public int GetHashCode(FsEvent obj)
        {
            if (obj == null)
                throw new System.ArgumentNullException("FsEvent");
            // When is left out because its equality is fuzzy; the other fields use the same
            // case-insensitive rules as Equals, so equal events hash alike.
            var hash = (Int32)obj.ChangeType ^
                StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectPath ?? String.Empty) ^
                StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Who ?? String.Empty);
            return hash.GetHashCode();
        }
    }
}
