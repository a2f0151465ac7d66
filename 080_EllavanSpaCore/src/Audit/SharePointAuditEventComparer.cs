using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    // The eq comparer uses to remove dublicates from audit event list
    internal class SharePointAuditEventComparer<TEvent> : IEqualityComparer<TEvent>
        where TEvent : SharePointAuditEvent
    {
        public bool Equals(TEvent x, TEvent y)
        {
            // Events are equal when item id, item type and UTC time match; the user is compared
            // only when the first event has one.
            return Eq(x, y);
        }

        public int GetHashCode(TEvent x)
        {
            return GetEventHash(x);
        }

        private static bool Eq(SharePointAuditEvent x, SharePointAuditEvent y)
        {
            var same = x.ItemId == y.ItemId &&
                       x.ItemType == y.ItemType &&
                       x.Time.ToUniversalTime() == y.Time.ToUniversalTime();
            //There might be events with empty UserId.
            //Because of that, such checking must be added.
            if (same && x.User != null) same = same && x.User.Equals(y.User);
            return same;
        }

        private static  int GetEventHash(SharePointAuditEvent x)
        {
            // Times are hashed in UTC so that the same instant in different time kinds lands in
            // the same bucket, matching Eq.
            var hsh = x.ItemId.GetHashCode() ^ x.ItemType.GetHashCode() ^ x.Time.ToUniversalTime().GetHashCode();
            if (x.User != null)
                hsh ^= x.User.GetHashCode();
            return hsh;
        }
    }
}
