/*
 * Immutable value key that pairs an object type with a change type so it can be used in hashed
 * collections: two keys are equal exactly when both values match, and the hash combines the two.
 */
using System;
using Ellavan.Spa.Common.Data.Snapshot;

namespace Ellavan.Spa.Core.Audit
{
    internal class SnapshotChangeFilterKey : IEquatable<SnapshotChangeFilterKey>
    {
        private ObjectType _objectType;
        private ChangeType _changeType;

        public SnapshotChangeFilterKey(ObjectType objectType, ChangeType changeType)
        {
            SetObjectType(objectType);
            SetChangeType(changeType);
        }

        public ObjectType ObjectType
        {
            get { return _objectType; }
        }

        private void SetObjectType(ObjectType value)
        {
            _objectType = value;
        }

        public ChangeType ChangeType
        {
            get { return _changeType; }
        }

        private void SetChangeType(ChangeType value)
        {
            _changeType = value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SnapshotChangeFilterKey);
        }

        public bool Equals(SnapshotChangeFilterKey other)
        {
            // A null argument gives false, so Equals(object) also returns false for any argument
            // that is not a SnapshotChangeFilterKey, because the as-cast yields null.
            return other != null && ObjectType == other.ObjectType && ChangeType == other.ChangeType;
        }

        public override int GetHashCode()
        {
            // Keys that are equal in Equals always share a hash, since both fields feed it.
            return ObjectType.GetHashCode() ^ ChangeType.GetHashCode();
        }
    }
}
