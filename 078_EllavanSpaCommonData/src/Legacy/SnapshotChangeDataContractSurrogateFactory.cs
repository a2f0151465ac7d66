/*
 * Builds a data contract surrogate that reads snapshot properties and change details stored under
 * the contract names in the nested classes' attributes, and turns them into the current types of
 * this library. Create makes one AuditDataContractSurrogate and registers four adapters, each
 * converting one nested shape to its current counterpart. It then registers the same four nested
 * types as known types and returns the surrogate. The private nested classes only carry the data
 * contract layout. The CreateFrom overloads copy display name, name and values from them into
 * newly built current objects.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using Ellavan.Spa.Common.Data.Snapshot;

namespace Ellavan.Spa.Common.Data.Legacy
{
    /// <summary>
    /// Holds no state, so every Create call builds and fills a separate surrogate, and callers
    /// never share one through this factory.
    /// </summary>
    public class SnapshotChangeDataContractSurrogateFactory
    {
        public IDataContractSurrogate Create()
        {
            AuditDataContractSurrogate knownTypesPool = new AuditDataContractSurrogate();
            AddSurrogates(knownTypesPool);
            AddKnownNativeTypes(knownTypesPool);
            return knownTypesPool;
        }

        /// <summary>
        /// Registers the same four nested types that the adapters in AddSurrogates take as input.
        /// </summary>
        private static void AddKnownNativeTypes(AuditDataContractSurrogate knownTypesPool)
        {
            knownTypesPool.AddKnownType(typeof(SingleProperty));
            knownTypesPool.AddKnownType(typeof(MultipleProperty));
            knownTypesPool.AddKnownType(typeof(SingleChangeDetail));
            knownTypesPool.AddKnownType(typeof(MultiChangeDetail));
        }

        private static void AddSurrogates(AuditDataContractSurrogate knownTypesPool)
        {
            // Inside this class the short names SingleProperty, MultipleProperty,
            // SingleChangeDetail and MultiChangeDetail resolve to the nested classes, so the
            // current types must be written fully qualified. Each adapter takes the current type
            // first and the nested type second, and the lambda's parameter type picks the matching
            // CreateFrom overload.
            knownTypesPool.AddContextCreator(new ContextCreationPolicyAdapter<Ellavan.Spa.Common.Data.Snapshot.SingleProperty, SingleProperty>(x => CreateFrom(x)));
            knownTypesPool.AddContextCreator(new ContextCreationPolicyAdapter<Ellavan.Spa.Common.Data.Snapshot.MultipleProperty, MultipleProperty>(x => CreateFrom(x)));
            knownTypesPool.AddContextCreator(new ContextCreationPolicyAdapter<Ellavan.Spa.Common.Data.SingleChangeDetail, SingleChangeDetail>(x => CreateFrom(x)));
            knownTypesPool.AddContextCreator(new ContextCreationPolicyAdapter<Ellavan.Spa.Common.Data.MultiChangeDetail, MultiChangeDetail>(x => CreateFrom(x)));
        }

        #region DataContract Conversions

        private static Ellavan.Spa.Common.Data.SingleChangeDetail CreateFrom(SingleChangeDetail x)
        {
            // The flat OldValue and NewValue members are folded into one ChangeItem<string>.
            // Either may be null when that member was absent from the data.
            return new Ellavan.Spa.Common.Data.SingleChangeDetail(x.DisplayName, x.Name, new ChangeItem<string> { OldValue = x.OldValue, NewValue = x.NewValue });
        }

        private static Ellavan.Spa.Common.Data.MultiChangeDetail CreateFrom(MultiChangeDetail x)
        {
            // The current type's constructor already creates empty Added and Removed collections
            // with private setters, so the nested lists are handed to Assign on them instead of
            // replacing them.
            Ellavan.Spa.Common.Data.MultiChangeDetail result = new Ellavan.Spa.Common.Data.MultiChangeDetail(x.DisplayName, x.Name);
            result.Added.Assign(x.Added);
            result.Removed.Assign(x.Removed);
            return result;
        }

        private static Ellavan.Spa.Common.Data.Snapshot.SingleProperty CreateFrom(SingleProperty x)
        {
            return new Ellavan.Spa.Common.Data.Snapshot.SingleProperty(x.DisplayName, x.Name, x.Value);
        }

        private static Ellavan.Spa.Common.Data.Snapshot.MultipleProperty CreateFrom(MultipleProperty x)
        {
            Ellavan.Spa.Common.Data.Snapshot.MultipleProperty result = new Ellavan.Spa.Common.Data.Snapshot.MultipleProperty(x.DisplayName, x.Name);
            result.Values.Assign(x.Values);
            return result;
        }
        #endregion DataContract Conversions

        #region DataContract serialization types
        /// <summary>
        /// This namespace and name, not the class name, decide which serialized element maps onto
        /// this class. Changing either stops data written under them from being recognised.
        /// </summary>
        [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.Spcr.Common.Data.Snapshot", Name = "SingleProperty")]
        private sealed class SingleProperty : Ellavan.Spa.Common.Data.Snapshot.SnapshotProperty
        {
            public SingleProperty(string displayName, string name)
                : base(displayName, name)
            {
            }

            public override void Accept(IPropertyVisitor v)
            {
                throw new NotImplementedException();
            }

            [DataMember]
            public string Value { get; set; }
        }

        [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.Spcr.Common.Data.Snapshot", Name = "MultipleProperty")]
        private sealed class MultipleProperty : Ellavan.Spa.Common.Data.Snapshot.SnapshotProperty
        {
            public MultipleProperty(string displayName, string name)
                : base(displayName, name)
            {
                // Values has a private setter, so the collection is created only here and in
                // OnDeserialized.
                this.InitializeValuesCollection();
            }

            public override void Accept(IPropertyVisitor v)
            {
                throw new NotImplementedException();
            }

            private void InitializeValuesCollection()
            {
                this.Values = new Collection<string>();
            }

            [DataMember]
            public Collection<string> Values { get; private set; }

            /// <summary>
            /// DataContractSerializer does not run constructors, so when Values is missing from the
            /// data the property stays null. This callback restores an empty collection, so
            /// CreateFrom can pass it on without a null check.
            /// </summary>
            [OnDeserialized]
            private void OnDeserialized(StreamingContext x)
            {
                if (this.Values == null)
                    this.InitializeValuesCollection();
            }
        }

        [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.Spcr.Common.Data", Name = "SingleChangeDetail")]
        private sealed class SingleChangeDetail : ChangeDetail
        {
            public SingleChangeDetail(string displayName, string name)
                : base(displayName, name)
            {
            }

            [DataMember]
            public string OldValue { get; set; }
            [DataMember]
            public string NewValue { get; set; }

            public override void Accept(IChangeDetailVisitor v)
            {
                throw new NotImplementedException();
            }
        }
        [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.Spcr.Common.Data", Name = "MultiChangeDetail")]
        public class MultiChangeDetail : ChangeDetail
        {
            public MultiChangeDetail(string displayName, string name)
                : base(displayName, name)
            {
                this.InitializeAddedCollection();
                this.InitializeRemovedColletion();
            }

            [DataMember]
            public Collection<string> Added { get; private set; }

            [DataMember]
            public Collection<string> Removed { get; private set; }

            public override void Accept(IChangeDetailVisitor visitor)
            {
                throw new NotImplementedException();
            }

            private void InitializeAddedCollection()
            {
                this.Added = new Collection<string>();
            }

            private void InitializeRemovedColletion()
            {
                this.Removed = new Collection<string>();
            }

            /// <summary>
            /// Same repair as in MultipleProperty, done separately for Added and Removed because
            /// either list can be absent from the data on its own.
            /// </summary>
            [OnDeserialized]
            private void OnDeserialized(StreamingContext x)
            {
                if (this.Added == null)
                    this.InitializeAddedCollection();
                if (this.Removed == null)
                    this.InitializeRemovedColletion();
            }
        }
        #endregion DataContract serialization types
    }
}
