/*
 * Decides whether two file-system events count as the same change. They must both be non-null, the
 * first must not be an access, and their change type, path and user must match case-insensitively.
 * Their times must also fall in the same second. Any exception during the comparison is traced and
 * the events are treated as unequal.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis.Filters
{
    internal class ChangeTimeComparer : IEqualityComparer<FsEvent>
    {
        public bool Equals(
            FsEvent x,
            FsEvent y
        )
        {
            if (x == null
             || y == null)
                return false;

            if (ReferenceEquals(x, y))
                return true;

            try
            {
                if (x.IsAccess
                 || x.ChangeType != y.ChangeType
                 || !StringComparer.OrdinalIgnoreCase.Equals(x.ObjectPath, y.ObjectPath)
                 || !StringComparer.OrdinalIgnoreCase.Equals(x.Who, y.Who))
                    return false;
                if (!SameSecond(x.When, y.When))
                    return false;
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(
                    TraceLevel.Level100,
                    "Unable to compare events {0}",
                    e
                    );
                return false;
            }

            return true;
        }

        internal static bool SameSecond(DateTime x, DateTime y)
        {
            // Both tests are needed: 10:00:00.900 and 10:00:01.100 are only 0.2s apart but have
            // seconds 0 and 1, so they are false; 10:00:01.100 and 10:00:01.900 are true.
            return (x - y).Duration() < TimeSpan.FromSeconds(1)
                && x.Second == y.Second;
        }

        public int GetHashCode(FsEvent obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // Time is left out because equal events may differ by part of a second; null strings
            // hash as empty.
            var result =
                ((int)obj.ChangeType) ^
                (StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectPath ?? String.Empty)) ^
                (StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Who ?? String.Empty));


            return result.GetHashCode();
        }
    }
}
