/*
 * Pairs an operation value of type T with a list of error messages, for data contract and XML
 * serialization. The constructors and OnDeserializing keep the message collection non-null, and
 * ErrorMessages hands out that one collection for callers to add to directly. Clone goes through
 * the virtual CloneCore so subclasses can return their own type.
 */
using Ellavan.Spa.Common;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
    [DataContract]
    [Serializable]
    public class OperationStatus<T> : ICloneable<OperationStatus<T>>
    {
        private Collection<string> errorMessages;

        public OperationStatus()
        {
            ResetErrorMessages();
        }

        public OperationStatus(OperationStatus<T> other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            ResetErrorMessages();

            this.Operation = other.Operation;

            // Messages are copied into the new collection, so the copy and the source do not share
            // one list; Operation itself is copied by plain assignment.
            other.ErrorMessages.ForEach(i => this.errorMessages.Add(i));
        }

        public OperationStatus(T operation)
        {
            this.Operation = operation;
            ResetErrorMessages();
        }

        [XmlAttribute()]
        [DataMember(IsRequired = true)]
        public T Operation { get; set; }

        [DataMember]
        public Collection<string> ErrorMessages
        {
            get { return this.errorMessages; }
        }

        /// <summary>
        /// XmlSerializer omits ErrorMessages when this returns false, so a status with no errors
        /// has no messages element.
        /// </summary>
        public bool ShouldSerializeErrorMessages()
        {
            return this.errorMessages.Count > 0;
        }

        private void ResetErrorMessages()
        {
            this.errorMessages = new Collection<string>();
        }

        #region Serialization

        [OnDeserializing]
        private void OnDeserializing(StreamingContext ctx)
        {
            // ErrorMessages has no setter, so the collection must already exist before
            // deserialized items are added to it.
            if (this.errorMessages == null)
            {
                ResetErrorMessages();
            }
        }

        #endregion

        #region ICloneable

        public OperationStatus<T> Clone()
        {
            return CloneCore();
        }

        protected virtual OperationStatus<T> CloneCore()
        {
            return new OperationStatus<T>(this);
        }

        #endregion
    }
}
