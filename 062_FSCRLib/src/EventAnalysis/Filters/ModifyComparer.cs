/*
 * Compares file-system events so duplicates can be filtered out. Each of the three
 * IEqualityComparer<FsEvent> implementations treats two events as equal only when both are Modify
 * events on the same object type (ordinal) and path (case-insensitive), and when their attached
 * lists match. ModifyComparer and ModifyComparer3 compare the WhoData lists, while ModifyComparer2
 * compares the Details lists. Each list check first requires equal counts, then loads the second
 * event's entries into a HashSet20 built with the class's element comparer and probes it with the
 * first event's entries. Any exception during comparison yields false.
 */
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FSCRLib.EventAnalysis.Filters
{
    public class ModifyComparer : IEqualityComparer<FsEvent>
    {
        /// <summary>
        /// Shared by every SameWhoData call; each call wraps it in a fresh HashSet20.
        /// </summary>
        FSCRLib.DatabaseManagement.NG.WhoWhenComparer whoComparer = new WhoWhenComparer(10000000L);

        public ModifyComparer()
        {
        }

        public bool Equals(FsEvent x, FsEvent y)
        {
            // Two nulls are unequal too: a null never equals anything, and GetHashCode throws for
            // null.
            if (x == null || y == null)
                return false;
            // The reference check comes first, so an instance equals itself even when it is not a
            // Modify event.
            if ((Object)x == (Object)y)
                return true;
            try
            {
                // Testing only x for Modify is enough, because the next clause requires y to have
                // the same change type.
                if (x.ChangeType != ChangeType.Modify ||
                    x.ChangeType != y.ChangeType ||
                    !string.Equals(x.ObjectType, y.ObjectType, StringComparison.Ordinal) ||
                    !string.Equals(x.ObjectPath, y.ObjectPath, StringComparison.OrdinalIgnoreCase) ||
                    !SameWhoData(x, y))
                    return false;
            }
            catch (Exception)
            {
                // Errors from property reads or the list comparison count as a mismatch and are
                // not propagated.
                return false;
            }
            return true;
        }

        private bool SameWhoData(FsEvent x, FsEvent y)
        {
            if (x.WhoData.Count != y.WhoData.Count)
                return false;

            // The check is by membership only: with equal counts, each x entry needs some entry in
            // y that whoComparer accepts, so x=[a,b] and y=[b,a] match.
            var bH = new HashSet20<WhoData> (whoComparer);
            bH.Put (y.WhoData);
            foreach (var f in x.WhoData)
                if (!bH.Contains (f))
                    return false;

            return true;
        }

        public int GetHashCode(FsEvent obj)
        {
            if (obj == null)
                throw new System.ArgumentNullException("FsEvent");
            // Only the fields that Equals compares directly feed the hash, under the same ordinal
            // and case-insensitive rules, so equal events hash alike; null strings hash as empty.
            var hash = (Int32)obj.ChangeType ^
                StringComparer.Ordinal.GetHashCode(obj.ObjectType ?? String.Empty) ^
                StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectPath ?? String.Empty);
            // Int32.GetHashCode returns the value itself.
            return hash.GetHashCode();
        }
    }

    public class ModifyComparer2 : IEqualityComparer<FsEvent>
    {
        FscPropFullComparer detailComparer = new FscPropFullComparer ();

        public ModifyComparer2()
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
                    !string.Equals(x.ObjectType, y.ObjectType, StringComparison.Ordinal) ||
                    !string.Equals(x.ObjectPath, y.ObjectPath, StringComparison.OrdinalIgnoreCase) ||
                    !SameDetails(x, y))
                    return false;
            }
            catch (Exception ex)
            {
                // Unlike the other two comparers here, this one traces the failure before
                // reporting a mismatch.
                Tracer.TraceFormatInfo(TraceLevel.Level100, "ModifyComparer2::Equals:", ex);
                return false;
            }
            return true;
        }

        private bool SameDetails(FsEvent x, FsEvent y)
        {
            if (x.Details.Count != y.Details.Count)
                return false;

            // The same count-then-membership check as SameWhoData, with FscPropFullComparer
            // deciding detail equality.
            var bH = new HashSet20<FsDetail> (detailComparer);
            bH.Put (y.Details);
            foreach (var f in x.Details)
                if (!bH.Contains (f))
                    return false;

            return true;
        }

        public int GetHashCode(FsEvent obj)
        {
            if (obj == null)
                throw new System.ArgumentNullException("FsEvent");
            var hash = (Int32)obj.ChangeType ^
                StringComparer.Ordinal.GetHashCode(obj.ObjectType ?? String.Empty) ^
                StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectPath ?? String.Empty);
            return hash.GetHashCode();
        }
    }

    public class ModifyComparer3 : IEqualityComparer<FsEvent>
    {
        WhoWhenComparer2 whoComparer = new WhoWhenComparer2 ();

        public ModifyComparer3()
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
                    !string.Equals(x.ObjectType, y.ObjectType, StringComparison.Ordinal) ||
                    !string.Equals(x.ObjectPath, y.ObjectPath, StringComparison.OrdinalIgnoreCase) ||
                    !SameWhoData(x, y))
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private bool SameWhoData(FsEvent x, FsEvent y)
        {
            if (x.WhoData.Count != y.WhoData.Count)
                return false;
            // When each side has a single entry, Who alone decides, compared case-insensitively,
            // and whoComparer is not used.
            if (x.WhoData.Count == 1)
                return StringComparer.OrdinalIgnoreCase.Equals (x.WhoData[0].Who, y.WhoData[0].Who);

            var bH = new HashSet20<WhoData> (whoComparer);
            bH.Put (y.WhoData);
            foreach (var f in x.WhoData)
                if (!bH.Contains (f))
                    return false;

            return true;
        }

        public int GetHashCode(FsEvent obj)
        {
            if (obj == null)
                throw new System.ArgumentNullException("FsEvent");
            var hash = (Int32)obj.ChangeType ^
                StringComparer.Ordinal.GetHashCode(obj.ObjectType ?? String.Empty) ^
                StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectPath ?? String.Empty);
            // Because XOR does not depend on order, the hash ignores WhoData order, so [a,b] and
            // [b,a] hash alike.
            foreach (var w in obj.WhoData)
                hash ^= new WhoWhenComparer2 ().GetHashCode (w);
            return hash.GetHashCode();
        }
    }
}
