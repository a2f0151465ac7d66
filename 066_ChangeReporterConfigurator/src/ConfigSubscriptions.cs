/*
 * Defines two configuration-server subscriptions that differ in the path they watch and in which
 * modifications count as a change. Each creates a single recursive add/remove subscription through
 * the factory-provided manager and overrides Trigger to decide whether a reported modification
 * counts. Both return false whenever the whole tree is reported as changed.
 * SettingsChangeSubscription watches /auditobject/archiveinvestigation and reacts only to node
 * creation or deletion under that path. NodeChangeSubscription watches
 * auditobject/data-collection-vis-tree and reacts to added children or deleted nodes of one
 * looked-up node type.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;

internal sealed class SettingsChangeSubscription : ConfigurationSubscription
{
    protected override IEnumerable<IConfigServerSubscription> CreateSubscriptions()
    {
        return new List<IConfigServerSubscription>
        {
            CreateSubscription(ConfigSubscriptionsMgrFactory.GetInstance())
        };
    }

    protected override bool Trigger(IConfigServerSubscription subscription, bool isEntireTreeChanged, ISubscribeModification modification)
    {
        if (isEntireTreeChanged)
            return false;
        return IsTreeChanged(modification.Path, modification.ModifyMask);
    }

    /// <summary>
    /// The callback defaults to null, and CreateSubscriptions never passes one.
    /// </summary>
    private static IConfigServerSubscription CreateSubscription(IConfigSubscriptionsMgr subscriptionsMgr, SubscriptionCallback_t callback = null)
    {
        var subscription = subscriptionsMgr.CreateSubscription(
            EnumSubscribeOptions.ecsoRecursiveAddRemove,
            EnumNodeModifyContent.enmcAttributesModified |
            EnumNodeModifyContent.enmcChildrenAdded |
            EnumNodeModifyContent.enmcNodeCreated |
            EnumNodeModifyContent.enmcAttributesModified |
            EnumNodeModifyContent.enmcNodeDeleted,
            "/auditobject/archiveinvestigation",
            callback);
        return subscription;
    }

    private static bool IsTreeChanged(string path, EnumNodeModifyContent modifyMask)
    {
        // Compares the whole mask for equality rather than testing flags: a mask of
        // enmcNodeCreated alone passes, while enmcNodeCreated combined with enmcAttributesModified
        // returns false.
        if (modifyMask == EnumNodeModifyContent.enmcNodeCreated ||
            modifyMask == EnumNodeModifyContent.enmcNodeDeleted)
            return path.StartsWith(@"/auditobject/archiveinvestigation", StringComparison.OrdinalIgnoreCase);
        return false;
    }
}

internal sealed class NodeChangeSubscription : ConfigurationSubscription
{
    protected override IEnumerable<IConfigServerSubscription> CreateSubscriptions()
    {
        return new List<IConfigServerSubscription>
        {
            CreateSubscription(ConfigSubscriptionsMgrFactory.GetInstance())
        };
    }

    protected override bool Trigger(IConfigServerSubscription subscription, bool isEntireTreeChanged, ISubscribeModification modification)
    {
        if (isEntireTreeChanged)
            return false;
        return IsNodeChanged(modification);
    }

    private static IConfigServerSubscription CreateSubscription(IConfigSubscriptionsMgr subscriptionsMgr, SubscriptionCallback_t callback= null)
    {
        var subscription = subscriptionsMgr.CreateSubscription(
            EnumSubscribeOptions.ecsoRecursiveAddRemove,
            EnumNodeModifyContent.enmcAttributesModified |
            EnumNodeModifyContent.enmcChildrenAdded |
            EnumNodeModifyContent.enmcNodeCreated |
            EnumNodeModifyContent.enmcAttributesModified |
            EnumNodeModifyContent.enmcNodeDeleted,
            "auditobject/data-collection-vis-tree",
            callback);
        return subscription;
    }

    private static bool IsNodeChanged(ISubscribeModification modification)
    {
        // Unlike IsTreeChanged, this tests individual flags, so a combined mask that includes
        // either flag still qualifies.
        if (modification.ModifyMask.HasFlag(EnumNodeModifyContent.enmcChildrenAdded) ||
            modification.ModifyMask.HasFlag(EnumNodeModifyContent.enmcNodeDeleted))
        {
            // Only modifications whose node type equals the value returned by ResourceLookup.lu
            // for this key trigger the subscription.
            bool result = modification.ModifiedData.NodeType.Equals(ResourceLookup.lu(-1910860970));
            return result;
        }
        return false;
    }
}
