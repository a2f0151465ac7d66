/*
 * Treats two audit events as the same when their item id, item type, document location, user id
 * and database time all match, with both times converted to UTC before comparing. Its hash uses
 * those same fields, so equal events always get equal hashes.
 */
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    public class CustomSharePointEventComparer : IEqualityComparer<CustomSharePointEvent>
    {
        public bool Equals(CustomSharePointEvent x, CustomSharePointEvent y)
        {
            return EvaluateEquals(x, y);
        }

        public int GetHashCode(CustomSharePointEvent obj)
        {
            return EvaluateHashCode(obj);
        }

        private static bool EvaluateEquals(CustomSharePointEvent x, CustomSharePointEvent y)
        {
            return x.ItemId == y.ItemId
                   && (x.ItemType == y.ItemType)
                   && string.Equals(x.DocLocation, y.DocLocation)
                   && x.UserId == y.UserId
                   && (x.DatabaseTime.ToUniversalTime() == y.DatabaseTime.ToUniversalTime());
        }

        private static int EvaluateHashCode(CustomSharePointEvent x)
        {
            // The time is hashed in UTC, just as Equals compares it, so the same instant stored
            // with different DateTime kinds gives one hash.
            var hash = x.ItemId.GetHashCode() ^ x.ItemType.GetHashCode() ^
                       x.UserId.GetHashCode() ^ x.DatabaseTime.ToUniversalTime().GetHashCode();

            // A null location adds nothing to the hash, and string.Equals treats two nulls as
            // equal.
            if (x.DocLocation != null)
            {
                hash = hash ^ x.DocLocation.GetHashCode();
            }

            return hash;
        }
    }
}
