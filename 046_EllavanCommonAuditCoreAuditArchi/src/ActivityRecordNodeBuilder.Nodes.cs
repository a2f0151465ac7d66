namespace Ellavan.Common.AuditCore.AuditArchive
{
    using System;
    using Ellavan.AuditCore;
    using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

    /// <summary>
    /// The other half of ActivityRecordNodeBuilder, which was not shipped: the record's own
    /// attributes and the account and details nodes. Each attribute is written under its name
    /// from Names, from the matching IReadOnly* member.
    /// </summary>
    public partial class ActivityRecordNodeBuilder
    {
        /// <summary>
        /// Times are stored as UTC file times, as the other builders of this library store them.
        /// </summary>
        private void FillActivityRecordNode(IReadOnlyActivityRecord source, IACNode node)
        {
            if (source.CorrelationId != Guid.Empty)
            {
                node.SetAttribute(Names.ActivityRecord.CorrelationId, source.CorrelationId);
            }

            node.SetAttribute(Names.ActivityRecord.Action, source.Action);
            node.SetAttribute(Names.ActivityRecord.ObjectPath, this.ValidateIfNeedNotNull(source.ObjectPath, Names.ActivityRecord.ObjectPath));
            node.SetAttribute(Names.ActivityRecord.ObjectType, this.ValidateIfNeedNotNull(source.ObjectType, Names.ActivityRecord.ObjectType));
            NodeUtils.SetAttributeIfNotNull(node, Names.ActivityRecord.Where, source.Where);
            node.SetAttribute(Names.ActivityRecord.Time, source.Time.ToFileTimeUtc());
            node.SetAttribute(Names.ActivityRecord.NodeTime, this.NodeTime.ToFileTimeUtc());
            node.SetAttribute(Names.ActivityRecord.AuditSystem, this.ValidateIfNeedNotEmpty(source.AuditSystem, Names.ActivityRecord.AuditSystem));
            node.SetAttribute(Names.ActivityRecord.ManagedObject, this.ValidateIfNeedNotEmpty(source.ManagedObject, Names.ActivityRecord.ManagedObject));
            NodeUtils.SetAttributeIfNotNull(node, Names.ActivityRecord.ManagedObjectName, source.ManagedObjectName);
            NodeUtils.SetAttributeIfNotNull(node, Names.ActivityRecord.AuditItemValue, source.AuditItemValue);
            NodeUtils.SetAttributeIfNotNull(node, Names.ActivityRecord.AuditItemType, source.AuditItemType);
            NodeUtils.SetAttributeIfNotNull(node, Names.ActivityRecord.MatchedRecordsCount, source.MatchedRecordsCount);

            if (this.ProductId.HasValue)
            {
                node.SetAttribute(Names.ActivityRecord.ProductId, this.ProductId.Value);
            }
        }

        protected virtual IACNode GetAccountNode(IReadOnlyAccount source)
        {
            if (source == null)
            {
                return null;
            }

            using (var node = this.CreateNode(Names.ActivityRecord.Account.NodeName))
            {
                node.NodeType = Names.ActivityRecord.Account.NodeType;
                node.SetAttribute(Names.ActivityRecord.Account.Name, this.ValidateIfNeedNotNull(source.Name, Names.ActivityRecord.Account.Name));
                this.attributesBuilder.Build(node, source);
                return node.ShallowCopy();
            }
        }

        protected virtual IACNode GetPropertyValueNode(IReadOnlyPropertyValue source)
        {
            if (source == null)
            {
                return null;
            }

            using (var node = this.CreateUniqueNode())
            {
                node.NodeType = Names.PropertyValue.NodeType;
                node.SetAttribute(Names.PropertyValue.Name, this.ValidateIfNeedNotNull(source.Name, Names.PropertyValue.Name));
                NodeUtils.SetAttributeIfNotNull(node, Names.PropertyValue.Value, source.Value);
                this.attributesBuilder.Build(node, source);
                return node.ShallowCopy();
            }
        }

        protected virtual IACNode GetPropertyChangeNode(IReadOnlyPropertyChange source)
        {
            if (source == null)
            {
                return null;
            }

            using (var node = this.CreateUniqueNode())
            {
                node.NodeType = Names.PropertyChange.NodeType;
                node.SetAttribute(Names.PropertyChange.Name, this.ValidateIfNeedNotNull(source.Name, Names.PropertyChange.Name));
                NodeUtils.SetAttributeIfNotNull(node, Names.PropertyChange.InternalName, source.InternalName);
                NodeUtils.SetAttributeIfNotNull(node, Names.PropertyChange.OldValue, source.OldValue);
                NodeUtils.SetAttributeIfNotNull(node, Names.PropertyChange.NewValue, source.NewValue);
                this.attributesBuilder.Build(node, source);
                return node.ShallowCopy();
            }
        }

        protected virtual IACNode GetPropertyMultipleChangeNode(IReadOnlyPropertyMultipleChange source)
        {
            if (source == null)
            {
                return null;
            }

            using (var node = this.CreateUniqueNode())
            {
                node.NodeType = Names.PropertyMultipleChange.NodeType;
                node.SetAttribute(Names.PropertyMultipleChange.Name, this.ValidateIfNeedNotNull(source.Name, Names.PropertyMultipleChange.Name));
                NodeUtils.SetAttributeIfNotNull(node, Names.PropertyMultipleChange.InternalName, source.InternalName);
                NodeUtils.SetAttributeIfNotNull(node, Names.PropertyMultipleChange.AddedValues, source.AddedValues);
                NodeUtils.SetAttributeIfNotNull(node, Names.PropertyMultipleChange.RemovedValues, source.RemovedValues);
                this.attributesBuilder.Build(node, source);
                return node.ShallowCopy();
            }
        }

        protected virtual IACNode GetDynamicPropertyChangeNode(IReadOnlyDynamicPropertyChange source)
        {
            if (source == null)
            {
                return null;
            }

            using (var node = this.CreateUniqueNode())
            {
                node.NodeType = Names.DynamicPropertyChange.NodeType;
                node.SetAttribute(Names.DynamicPropertyChange.Name, this.ValidateIfNeedNotNull(source.Name, Names.DynamicPropertyChange.Name));
                NodeUtils.SetAttributeIfNotNull(node, Names.DynamicPropertyChange.InternalName, source.InternalName);
                NodeUtils.SetAttributeIfNotNull(node, Names.DynamicPropertyChange.OldValue, source.OldValue);
                NodeUtils.SetAttributeIfNotNull(node, Names.DynamicPropertyChange.NewValue, source.NewValue);
                this.attributesBuilder.Build(node, source);
                return node.ShallowCopy();
            }
        }

        protected virtual IACNode GetPropertyNameChangeNode(IReadOnlyPropertyNameChange source)
        {
            if (source == null)
            {
                return null;
            }

            using (var node = this.CreateUniqueNode())
            {
                node.NodeType = Names.PropertyNameChange.NodeType;
                node.SetAttribute(Names.PropertyNameChange.Name, this.ValidateIfNeedNotNull(source.Name, Names.PropertyNameChange.Name));
                NodeUtils.SetAttributeIfNotNull(node, Names.PropertyNameChange.InternalName, source.InternalName);
                this.attributesBuilder.Build(node, source);
                return node.ShallowCopy();
            }
        }

        protected virtual IACNode GetAttemptPropertyChangeNode(IReadOnlyAttemptPropertyChange source)
        {
            if (source == null)
            {
                return null;
            }

            using (var node = this.CreateUniqueNode())
            {
                node.NodeType = Names.AttemptPropertyChange.NodeType;
                node.SetAttribute(Names.AttemptPropertyChange.Name, this.ValidateIfNeedNotNull(source.Name, Names.AttemptPropertyChange.Name));
                NodeUtils.SetAttributeIfNotNull(node, Names.AttemptPropertyChange.InternalName, source.InternalName);
                NodeUtils.SetAttributeIfNotNull(node, Names.AttemptPropertyChange.OldValue, source.OldValue);
                NodeUtils.SetAttributeIfNotNull(node, Names.AttemptPropertyChange.NewValue, source.NewValue);
                this.attributesBuilder.Build(node, source);
                return node.ShallowCopy();
            }
        }

        protected virtual IACNode GetPropertyNameValueChangeNode(IReadOnlyPropertyNameValue source)
        {
            if (source == null)
            {
                return null;
            }

            using (var node = this.CreateUniqueNode())
            {
                node.NodeType = Names.PropertyNameValue.NodeType;
                node.SetAttribute(Names.PropertyNameValue.Name, this.ValidateIfNeedNotNull(source.Name, Names.PropertyNameValue.Name));
                NodeUtils.SetAttributeIfNotNull(node, Names.PropertyNameValue.InternalName, source.InternalName);
                NodeUtils.SetAttributeIfNotNull(node, Names.PropertyNameValue.Value, source.Value);
                this.attributesBuilder.Build(node, source);
                return node.ShallowCopy();
            }
        }
    }
}
