/*
 * Holds one audited activity as settable properties and shows it to readers through
 * IReadOnlyActivityRecord. Both constructors set Action and Time and set CorrelationId to
 * Guid.Empty. The longer constructor also sets AuditSystem and ManagedObject. Explicit interface
 * members return Account and NetworkInfoItems typed as their read-only interfaces.
 */
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using System;
using System.Collections.Generic;

namespace Ellavan.Common.AuditCore.AuditArchive.Models
{
    public class ActivityRecord : IReadOnlyActivityRecord
    {
        /// <summary>
        /// AuditSystem and ManagedObject keep their default Guid values here until they are set.
        /// </summary>
        public ActivityRecord(int action, DateTime time)
        {
            Action = action;
            Time = time;
            CorrelationId = Guid.Empty;
        }

        public ActivityRecord(Guid auditSystem, Guid managedObject, int action, DateTime time)
        {
            AuditSystem = auditSystem;
            ManagedObject = managedObject;
            Action = action;
            Time = time;
            CorrelationId = Guid.Empty;
        }

        public Guid CorrelationId { get; set; }

        public int Action { get; set; }

        public string ObjectType { get; set; }

        public string ObjectPath { get; set; }

        public string Where { get; set; }

        public DateTime Time { get; set;}

        public Account Account { get; set; }

        public IEnumerable<NetworkInfo> NetworkInfoItems { get; set; }

        public IReadOnlyRecordDetails Details { get; set; }

        public Guid AuditSystem { get; set; }

        public Guid ManagedObject { get; set; }

        public string ManagedObjectName { get; set; }

        public string AuditItemValue { get; set; }

        public string AuditItemType { get; set; }

        public int MatchedRecordsCount { get; set; }

        IReadOnlyAccount IReadOnlyActivityRecord.Account => Account;

        IEnumerable<IReadOnlyNetworkInfo> IReadOnlyActivityRecord.NetworkInfoItems
        {
            get
            {
                // A null list gives interface readers an empty sequence instead of an exception.
                // Because the iterator runs lazily, each enumeration reads the property's value at
                // that moment.
                if (NetworkInfoItems == null)
                {
                    yield break;
                }

                foreach (var item in NetworkInfoItems)
                {
                    yield return item;
                }
            }
        }
    }
}
