/*
 * Holds an audit record's detail lists as settable collections and exposes them again through
 * IReadOnlyRecordDetails with read-only element types. Each explicit interface property is a lazy
 * iterator over the matching public collection. A null collection yields an empty sequence instead
 * of null. Nothing is copied, so enumeration reads whatever the collection holds at that moment.
 */
using System.Collections.Generic;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive.Models
{
    public class RecordDetails : IReadOnlyRecordDetails
    {
        /// <summary>
        /// The public setters accept null, so callers using the concrete type must check for null
        /// themselves; only the interface view guards against it.
        /// </summary>
        public IEnumerable<PropertyValue> Properties { get; set; }
        public IEnumerable<PropertyChange> Changes { get; set; }
        public IEnumerable<PropertyMultipleChange> MultipleChanges { get; set; }
        public IEnumerable<DynamicPropertyChange> DynamicChanges { get; set; }
        public IEnumerable<PropertyNameChange> NameChanges { get; set; }
        public IEnumerable<AttemptPropertyChange> AttemptChanges { get; set; }
        public IEnumerable<PropertyNameValue> NameValueProperties { get; set; }
        public IEnumerable<PropertyErrorCauseMessage> ErrorCauseMessages { get; set; }

        /// <summary>
        /// Because this getter uses yield, its body, including the null check, runs on the first
        /// MoveNext rather than when the property is read. Reassigning Properties between reading
        /// and enumerating therefore changes what is returned.
        /// </summary>
        IEnumerable<IReadOnlyPropertyValue> IReadOnlyRecordDetails.Properties
        {
            get
            {
                // Skipping a null collection makes the iterator finish at once, so interface
                // consumers get an empty sequence rather than a NullReferenceException.
                if (Properties != null)
                    foreach (var propertyValue in Properties)
                        yield return propertyValue;
            }
        }

        IEnumerable<IReadOnlyPropertyChange> IReadOnlyRecordDetails.Changes
        {
            get
            {
                if (Changes != null)
                    foreach (var propertyChange in Changes)
                        yield return propertyChange;
            }
        }

        IEnumerable<IReadOnlyPropertyMultipleChange> IReadOnlyRecordDetails.MultipleChanges
        {
            get
            {
                if (MultipleChanges != null)
                    foreach (var multipleChange in MultipleChanges)
                        yield return multipleChange;
            }
        }

        IEnumerable<IReadOnlyDynamicPropertyChange> IReadOnlyRecordDetails.DynamicChanges
        {
            get
            {
                if (DynamicChanges != null)
                    foreach (var change in DynamicChanges)
                        yield return change;
            }
        }

        IEnumerable<IReadOnlyPropertyNameChange> IReadOnlyRecordDetails.NameChanges
        {
            get
            {
                if (NameChanges != null)
                    foreach (var nameChange in NameChanges)
                        yield return nameChange;
            }
        }

        IEnumerable<IReadOnlyAttemptPropertyChange> IReadOnlyRecordDetails.AttemptChanges
        {
            get
            {
                if (AttemptChanges != null)
                    foreach (var change in AttemptChanges)
                        yield return change;
            }
        }

        IEnumerable<IReadOnlyPropertyNameValue> IReadOnlyRecordDetails.NameValueProperties
        {
            get
            {
                if (NameValueProperties != null)
                    foreach (var nameValueProperty in NameValueProperties)
                        yield return nameValueProperty;
            }
        }

        /// <summary>
        /// As with the other lists, each element is returned as its read-only interface without
        /// wrapping, so a consumer that casts back can still modify it.
        /// </summary>
        IEnumerable<IReadOnlyPropertyErrorCauseMessage> IReadOnlyRecordDetails.ErrorCauseMessages
        {
            get
            {
                if (ErrorCauseMessages != null)
                    foreach (var errorCauseMessage in ErrorCauseMessages)
                        yield return errorCauseMessage;
            }
        }
    }
}
