/*
 * Treats ScEvents as equal when they record the same ChangeType on the same object path, compared
 * case-insensitively, with who data that WhoWhenComparer.SameWhoWhen accepts when both of its
 * flags are set. Any exception during the comparison is traced at Level100 and makes the pair
 * unequal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Filters;



namespace SCMLib.EventAnalysis.Filters.Comparers
{
    internal class ChangeTimeComparer : IEqualityComparer<ScEvent>
    {
        #region IEqualityComparer<ScEvent> Members

        public bool Equals(ScEvent x, ScEvent y)
        {
            if (x == null || y == null)
                return false;

            if (x == y)
            {
                return true;
            }

            try
            {
                if (!(x.ChangeType == y.ChangeType
                    && StringComparer.OrdinalIgnoreCase.Equals(x.ObjectPath, y.ObjectPath)
                    && WhoWhenComparer.SameWhoWhen(x.WhoData, y.WhoData, true, true)))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(Tracer.Level.Level100, "Error: {0}", new object[] { e });
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does not check time.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(ScEvent obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // The hash uses only ChangeType, ObjectPath (a null path hashes as empty) and the who
            // value and accuracy of the first WhoData entry, leaving time out. An empty WhoData
            // adds nothing to the hash.
            int hashCode = (int)obj.ChangeType
                            ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectPath ?? string.Empty);
            var foundWho = obj.WhoData.FirstOrDefault();
            if (foundWho != null)
            {
                hashCode
                    ^= WhoWhenComparer.GetWhoHashCode(foundWho.Who, foundWho.WhoAccuracy);
            }
            return hashCode;
        }
        #endregion
    }
}
