/*
 * Turns one old/new ChangeItem pair into a header SnapshotChange that carries a fixed timestamp,
 * path and location, then lets caller-supplied handlers fill it in. Added and Removed items go to
 * the simple handler, which works on the header itself. Modified items go to the complex handler,
 * and the changes it returns are yielded after the header. Because GetChanges is an iterator,
 * nothing runs, handlers included, until the caller enumerates the result.
 */
using System;
using System.Collections.Generic;

using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Snapshot;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
    internal class SnapshotChangeHelper
    {
        /// <summary>
        /// Shared by every change this instance creates, so a whole batch of changes carries one
        /// WhenChanged value.
        /// </summary>
        private readonly DateTime timestamp;

        public SnapshotChangeHelper(DateTime timestamp)
        {
            this.timestamp = timestamp;
        }

        public IEnumerable<SnapshotChange> GetChanges<T>(ChangeItem<T> changeItem,
            ObjectType objectType,
            string objectPath,
            string whereChanged,
            Func<SnapshotChange, ChangeItem<T>, IEnumerable<SnapshotChange>> complexChangeHandler = null,
            Action<SnapshotChange, ChangeItem<T>> simpleChangeHandler = null)
            where T : class
        {
            {
                // Both values non-null, or both null, are classified as Modified here.
                SnapshotChange result = CreateSnapshotChange(objectType, GetChangeType(changeItem), objectPath, whereChanged);

                IEnumerable<SnapshotChange> details = null;

                switch (result.ChangeType)
                {
                    case ChangeType.Added:
                        if (simpleChangeHandler != null)
                            simpleChangeHandler(result, changeItem);

                        break;
                    case ChangeType.Removed:
                        if (simpleChangeHandler != null)
                            simpleChangeHandler(result, changeItem);

                        break;
                    case ChangeType.Modified:
                        // Details are only captured here and yielded after the header, so the
                        // header change always comes first in the sequence.
                        if (complexChangeHandler != null)
                            details = complexChangeHandler(result, changeItem);

                        break;
                }

                yield return result;

                if (details != null)
                {
                    foreach (SnapshotChange change in details)
                    {
                        yield return change;
                    }
                }

                // With no handler for the chosen type, the sequence is the bare header alone.
                yield break;
            }
        }

        public SnapshotChange CreateSnapshotChange(ObjectType objectType, ChangeType changeType, string objectPath, string whereChanged)
        {
            SnapshotChange result = new SnapshotChange(objectType, changeType);
            result.WhenChanged = timestamp;
            result.ObjectPath = objectPath;
            result.WhereChanged = whereChanged;
            return result;
        }

        /// <summary>
        /// Only null-to-value is Added and only value-to-null is Removed; any other pair, including
        /// two nulls, counts as Modified.
        /// </summary>
        private static ChangeType GetChangeType<T>(ChangeItem<T> changeItem) where T : class
        {
            if (changeItem.OldValue == null && changeItem.NewValue != null) return ChangeType.Added;
            if (changeItem.OldValue != null && changeItem.NewValue == null) return ChangeType.Removed;

            return ChangeType.Modified;
        }
    }
}
