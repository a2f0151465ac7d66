/*
 * Builds a tree of IACNode objects from a read-only activity record. Create passes the
 * ActivityRecord property to GetActivityRecordNode, which makes a uniquely named root and attaches
 * account, network-info and details subtrees under it. Every node comes from the injected creation
 * policy. Each helper works on a node inside a using block and hands back ShallowCopy, so the
 * working instance is disposed on success and on failure. AddChildNode disposes each child once it
 * is attached. The optional attributes builder gets a Build call on each node it is handed, so
 * callers can add their own attributes.
 */
namespace Ellavan.Common.AuditCore.AuditArchive
{
    using System;
    using System.Collections.Generic;
    using Ellavan.AuditCore;
    using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

    public partial class ActivityRecordNodeBuilder : ICreationPolicy<IACNode>
    {
        /// <summary>
        /// Declared with in/out variance so method groups such as GetPropertyValueNode can be
        /// passed to GetNodeFromRecordsBy for each record type.
        /// </summary>
        private delegate T1 Convert<in T0, out T1>(T0 t);

        private bool validateData;

        private IReadOnlyActivityRecord activityRecord;

        /// <summary>
        /// Stays default(DateTime) until a caller sets NodeTime.
        /// </summary>
        private DateTime nodeTime;

        private int? productId;

        private readonly ICreationPolicy<IACNode> creationPolicy;

        /// <summary>
        /// Always present even when no attributes builder is set, so Build calls need no null
        /// checks at the call sites.
        /// </summary>
        private readonly AttributesBuilderWrapper attributesBuilder = new AttributesBuilderWrapper();

        /// <summary>
        /// Fails fast on a null policy because every node the builder makes comes from it. Data
        /// validation starts on and ProductId starts null.
        /// </summary>
        public ActivityRecordNodeBuilder(ICreationPolicy<IACNode> creationPolicy)
        {
            if (creationPolicy == null)
            {
                throw new ArgumentNullException(nameof(creationPolicy));
            }

            this.creationPolicy = creationPolicy;
            this.ProductId = null;
            this.ValidateData = true;
        }

        public bool ValidateData
        {
            get => this.validateData;
            set => this.validateData = value;
        }

        public IReadOnlyActivityRecord ActivityRecord
        {
            get => this.activityRecord;
            set => this.activityRecord = value;
        }

        /// <summary>
        /// The getter returns the inner builder, not the wrapper, so it reads null until a builder
        /// has been assigned.
        /// </summary>
        public IActivityRecordNodeAttributesBuilder AttributesBuilder
        {
            get => this.attributesBuilder.GetAttributesBuilder();
            set => this.attributesBuilder.SetAttributesBuilder(value);
        }

        public DateTime NodeTime
        {
            get => this.nodeTime;
            set => this.nodeTime = value;
        }

        public int? ProductId
        {
            get => this.productId;
            set => this.productId = value;
        }

        /// <summary>
        /// Throws if ActivityRecord has not been set, because GetActivityRecordNode validates its
        /// source first.
        /// </summary>
        public IACNode Create()
        {
            return this.GetActivityRecordNode(this.ActivityRecord);
        }

        protected ICreationPolicy<IACNode> CreationPolicy => this.creationPolicy;

        /// <summary>
        /// A null name leaves whatever name the policy gave the node. The policy's node is disposed
        /// and a shallow copy is returned to the caller.
        /// </summary>
        protected IACNode CreateNode(string name = null)
        {
            using (var node = this.CreationPolicy.Create())
            {
                if (name != null)
                {
                    node.Name = name;
                }

                return node.ShallowCopy();
            }
        }

        protected IACNode CreateUniqueNode()
        {
            return this.CreateNode(NodeUtils.GetUniqueNodeName());
        }

        /// <summary>
        /// Children go on in a fixed order: account, then network info, then details. AddChildNode
        /// silently skips any subtree that came back null, so an absent part adds no child.
        /// </summary>
        protected virtual IACNode GetActivityRecordNode(IReadOnlyActivityRecord source)
        {
            Utils.ValidateNotNull(source, nameof(source));

            // If any step below throws, the using block disposes the partly built root before the
            // exception leaves this method.
            using (var node = this.CreateUniqueNode())
            {
                node.NodeType = Names.ActivityRecord.NodeType;
                this.FillActivityRecordNode(source, node);
                this.attributesBuilder.Build(node, source);

                var accountNode = this.GetAccountNode(source.Account);
                AddChildNode(node, accountNode);

                var networkInfoItemsNode = this.GetNetworkInfoItemsNode(source.NetworkInfoItems);
                AddChildNode(node, networkInfoItemsNode);

                var detailsChangesNode = this.GetDetailsChangesNode(source.Details);
                AddChildNode(node, detailsChangesNode);

                return node.ShallowCopy();
            }
        }

        /// <summary>
        /// Every details collection shares one container named Details.NodeName. The container is
        /// created only when the first non-null child appears, so empty or null collections yield
        /// null and no details child.
        /// </summary>
        private IACNode GetDetailsChangesNode(IReadOnlyRecordDetails details)
        {
            if (details == null)
            {
                return null;
            }

            IACNode node = null;

            try
            {
                // The order of these calls fixes child order in the container: properties,
                // changes, multiple changes, dynamic changes, name changes, attempt changes,
                // name-value properties, then error-cause messages.
                this.GetNodeFromRecordsBy(details.Properties, this.GetPropertyValueNode, Names.ActivityRecord.Details.NodeName, ref node);
                this.GetNodeFromRecordsBy(details.Changes, this.GetPropertyChangeNode, Names.ActivityRecord.Details.NodeName, ref node);
                this.GetNodeFromRecordsBy(details.MultipleChanges, this.GetPropertyMultipleChangeNode, Names.ActivityRecord.Details.NodeName, ref node);
                this.GetNodeFromRecordsBy(details.DynamicChanges, this.GetDynamicPropertyChangeNode, Names.ActivityRecord.Details.NodeName, ref node);
                this.GetNodeFromRecordsBy(details.NameChanges, this.GetPropertyNameChangeNode, Names.ActivityRecord.Details.NodeName, ref node);
                this.GetNodeFromRecordsBy(details.AttemptChanges, this.GetAttemptPropertyChangeNode, Names.ActivityRecord.Details.NodeName, ref node);
                this.GetNodeFromRecordsBy(details.NameValueProperties, this.GetPropertyNameValueChangeNode, Names.ActivityRecord.Details.NodeName, ref node);
                this.GetNodeFromRecordsBy(details.ErrorCauseMessages, this.GetPropertyErrorCauseMessageNode, Names.ActivityRecord.Details.NodeName, ref node);

                return node;
            }
            catch
            {
                // Frees a container that an earlier call in the chain created.
                // GetNodeFromRecordsBy only disposes a container it created itself.
                node?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A null source or an empty sequence produces no node. Any item at all, even one with null
        /// values, produces a node.
        /// </summary>
        protected virtual IACNode GetNetworkInfoItemsNode(IEnumerable<IReadOnlyNetworkInfo> source)
        {
            if (source == null)
            {
                return null;
            }

            // The arrays are parallel. For two items, both arrays have length 2, and index 0 in
            // each comes from the first item.
            SplitNetworkInfo(source, out var workstations, out var macAddresses);

            if (workstations.Length > 0 || macAddresses.Length > 0)
            {
                using (var node = this.CreateNode(Names.ActivityRecord.NetworkInfo.NodeName))
                {
                    node.NodeType = Names.ActivityRecord.NetworkInfo.NodeType;
                    node.SetAttribute(Names.ActivityRecord.NetworkInfo.Workstation, workstations);
                    node.SetAttribute(Names.ActivityRecord.NetworkInfo.MacAddress, macAddresses);
                    this.attributesBuilder.Build(node, source);
                    return node.ShallowCopy();
                }
            }

            return null;
        }

        /// <summary>
        /// The node gets a unique name, so several error-cause messages can sit side by side under
        /// the details container.
        /// </summary>
        protected virtual IACNode GetPropertyErrorCauseMessageNode(IReadOnlyPropertyErrorCauseMessage source)
        {
            if (source == null)
            {
                return null;
            }

            using (var node = this.CreateUniqueNode())
            {
                node.NodeType = Names.PropertyErrorCauseMessage.NodeType;
                node.SetAttribute(Names.PropertyErrorCauseMessage.ErrorId, source.ErrorId);
                this.attributesBuilder.Build(node, source);
                return node.ShallowCopy();
            }
        }

        /// <summary>
        /// Each item adds exactly one entry to both lists, null values included, which keeps the
        /// two arrays the same length and aligned by index.
        /// </summary>
        private static void SplitNetworkInfo(IEnumerable<IReadOnlyNetworkInfo> source, out string[] workstations, out string[] macAddresses)
        {
            var workstationList = new List<string>();
            var macAddressList = new List<string>();

            foreach (var item in source)
            {
                workstationList.Add(item.Workstation);
                macAddressList.Add(item.MacAddress);
            }

            workstations = workstationList.ToArray();
            macAddresses = macAddressList.ToArray();
        }

        /// <summary>
        /// Converts each record and appends every non-null result under destination. A destination
        /// passed in as non-null is reused, which lets the caller chain several record sets into
        /// one container.
        /// </summary>
        private void GetNodeFromRecordsBy<T>(IEnumerable<T> records, Convert<T, IACNode> convert, string nodeName, ref IACNode destination)
        {
            if (records != null)
            {
                var changed = false;

                try
                {
                    foreach (var record in records)
                    {
                        // The converted node is disposed after its shallow copy is attached, which
                        // matches the ownership rule used everywhere else.
                        using (var node = convert(record))
                        {
                            if (node != null)
                            {
                                if (destination == null)
                                {
                                    destination = this.CreateNode(nodeName);
                                    // Marks that this call owns the container. A failure later in
                                    // the loop then disposes only a container made here, not one
                                    // passed in.
                                    changed = destination != null;
                                }

                                AddChildNode(destination, node.ShallowCopy());
                            }
                        }
                    }
                }
                catch
                {
                    // Disposes the owned container on failure and then rethrows. The caller's
                    // reference still points at it, and the caller's catch disposes it only when
                    // non-null.
                    if (destination != null && changed)
                    {
                        destination.Dispose();
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// When ValidateData is false the value passes through unchecked. Otherwise
        /// Utils.ValidateNotNull decides and returns the value.
        /// </summary>
        private T ValidateIfNeedNotNull<T>(T value, string message)
            where T : class
        {
            if (!this.ValidateData)
            {
                return value;
            }

            return Utils.ValidateNotNull(value, message);
        }

        /// <summary>
        /// The message is passed to the single-string ArgumentOutOfRangeException constructor,
        /// which treats it as the parameter name. Checking is skipped entirely when ValidateData is
        /// false.
        /// </summary>
        private Guid ValidateIfNeedNotEmpty(Guid value, string message)
        {
            if (!this.ValidateData)
            {
                return value;
            }

            if (value == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException(message);
            }

            return value;
        }

        /// <summary>
        /// Takes ownership of node. It is disposed in finally whether or not AddChild succeeds, so
        /// callers must pass a copy they no longer need.
        /// </summary>
        private static void AddChildNode(IACNode parent, IACNode node)
        {
            if (node == null)
            {
                return;
            }

            try
            {
                parent.AddChild(node);
            }
            finally
            {
                node.Dispose();
            }
        }

        /// <summary>
        /// A null-object forwarder: each Build overload passes the call to the assigned builder and
        /// does nothing when none is set.
        /// </summary>
        private sealed class AttributesBuilderWrapper : IActivityRecordNodeAttributesBuilder
        {
            /// <summary>
            /// Replaced as a whole through SetAttributesBuilder. No caller passes in the wrapper
            /// itself.
            /// </summary>
            private IActivityRecordNodeAttributesBuilder attributesBuilder;

            public IActivityRecordNodeAttributesBuilder GetAttributesBuilder()
            {
                return this.attributesBuilder;
            }

            public void SetAttributesBuilder(IActivityRecordNodeAttributesBuilder value)
            {
                this.attributesBuilder = value;
            }

            /// <summary>
            /// Each overload reads the field twice, once for the check and once for the call, with
            /// no lock around them.
            /// </summary>
            public void Build(IACNode node, IReadOnlyActivityRecord source)
            {
                if (this.GetAttributesBuilder() != null)
                {
                    this.GetAttributesBuilder().Build(node, source);
                }
            }

            public void Build(IACNode node, IReadOnlyPropertyValue source)
            {
                if (this.GetAttributesBuilder() != null)
                {
                    this.GetAttributesBuilder().Build(node, source);
                }
            }

            public void Build(IACNode node, IReadOnlyPropertyChange source)
            {
                if (this.GetAttributesBuilder() != null)
                {
                    this.GetAttributesBuilder().Build(node, source);
                }
            }

            public void Build(IACNode node, IReadOnlyPropertyMultipleChange source)
            {
                if (this.GetAttributesBuilder() != null)
                {
                    this.GetAttributesBuilder().Build(node, source);
                }
            }

            public void Build(IACNode node, IReadOnlyDynamicPropertyChange source)
            {
                if (this.GetAttributesBuilder() != null)
                {
                    this.GetAttributesBuilder().Build(node, source);
                }
            }

            public void Build(IACNode node, IReadOnlyAttemptPropertyChange source)
            {
                if (this.GetAttributesBuilder() != null)
                {
                    this.GetAttributesBuilder().Build(node, source);
                }
            }

            public void Build(IACNode node, IReadOnlyPropertyNameChange source)
            {
                if (this.GetAttributesBuilder() != null)
                {
                    this.GetAttributesBuilder().Build(node, source);
                }
            }

            /// <summary>
            /// Gets the whole network-info sequence rather than single items, because one network
            /// node stands for all of them.
            /// </summary>
            public void Build(IACNode node, IEnumerable<IReadOnlyNetworkInfo> source)
            {
                if (this.GetAttributesBuilder() != null)
                {
                    this.GetAttributesBuilder().Build(node, source);
                }
            }

            public void Build(IACNode node, IReadOnlyAccount source)
            {
                if (this.GetAttributesBuilder() != null)
                {
                    this.GetAttributesBuilder().Build(node, source);
                }
            }

            public void Build(IACNode node, IReadOnlyPropertyNameValue source)
            {
                if (this.GetAttributesBuilder() != null)
                {
                    this.GetAttributesBuilder().Build(node, source);
                }
            }

            /// <summary>
            /// Called for each error-cause message node after its ErrorId attribute is set, so a
            /// custom builder can read or overwrite that attribute.
            /// </summary>
            public void Build(IACNode node, IReadOnlyPropertyErrorCauseMessage source)
            {
                if (this.GetAttributesBuilder() != null)
                {
                    this.GetAttributesBuilder().Build(node, source);
                }
            }
        }
    }
}
