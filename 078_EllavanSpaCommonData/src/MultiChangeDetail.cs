/*
 * Change detail for a multi-valued property, recording which values were added and which were
 * removed. Visitors receive it through Accept.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using Ellavan.Spa.Common.Data.Snapshot;

namespace Ellavan.Spa.Common.Data
{
    [DataContract]
    public class MultiChangeDetail : ChangeDetail
    {
        public MultiChangeDetail(string displayName, string name)
            : base(displayName, name)
        {
            // Both lists start empty, so callers can add to them without null checks. Their
            // setters are private, so they are always filled in place.
            InitializeAddedCollection();
            InitializeRemovedColletion();
        }

        [DataMember]
        public Collection<string> Added { get; private set; }

        [DataMember]
        public Collection<string> Removed { get; private set; }

        public override void Accept(IChangeDetailVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            // Double dispatch: the visitor's overload for MultiChangeDetail is chosen by the
            // static type of this.
            visitor.Visit(this);
        }

        private void InitializeAddedCollection()
        {
            Added = new Collection<string>();
        }

        private void InitializeRemovedColletion()
        {
            Removed = new Collection<string>();
        }

        /// <summary>
        /// DataContractSerializer skips constructors, so a list missing from the data would
        /// otherwise stay null.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext x)
        {
            if (Added == null)
                InitializeAddedCollection();
            if (Removed == null)
                InitializeRemovedColletion();
        }
    }
}
