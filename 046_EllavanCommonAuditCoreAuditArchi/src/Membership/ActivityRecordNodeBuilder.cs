/*
 * Extends the shared node builder so an account node can carry a membership id in its account Id
 * attribute, replacing whatever the base builder set there.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive.Membership
{
    public class ActivityRecordNodeBuilder : AuditArchive.ActivityRecordNodeBuilder
    {
        public ActivityRecordNodeBuilder(ICreationPolicy<IACNode> creationPolicy)
            : base(creationPolicy)
        {
        }

        /// <summary>
        /// While this is null, account nodes keep the Id that the base builder gives them.
        /// </summary>
        public Guid? MembershipId { get; set; }

        protected override IACNode GetAccountNode(IReadOnlyAccount source)
        {
            // The base node is disposed when this block ends, so the result of ShallowCopy is
            // returned rather than the node itself. A null base result returns before any copy is
            // made.
            using(var node = base.GetAccountNode(source))
            {
                if(node == null)
                    return null;

                if(MembershipId != null)
                    node.SetAttribute(Names.ActivityRecord.Account.Id, MembershipId.Value);

                return node.ShallowCopy();
            }
        }
    }
}
