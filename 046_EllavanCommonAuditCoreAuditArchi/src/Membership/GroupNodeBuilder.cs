/*
 * Builds a group node for the audit archive. The constructor stores a creation policy that
 * supplies a fresh node. Create runs Validate on the configured Group, then writes the group's
 * fixed name, type and attributes onto that node. Group must be assigned before Create is called,
 * and ValidateData, on by default, adds field checks.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces.Membership;

namespace Ellavan.Common.AuditCore.AuditArchive.Membership
{
    public class GroupNodeBuilder : ICreationPolicy<IACNode>
    {
        public GroupNodeBuilder(ICreationPolicy<IACNode> creationPolicy)
        {
            if (creationPolicy == null)
            {
                throw new ArgumentNullException(nameof(creationPolicy));
            }

            CreationPolicy = creationPolicy;
            ValidateData = true;
        }

        public string NodeName { get; set; }

        /// <summary>
        /// AC Group
        /// </summary>
        public IReadOnlyGroup Group { get; set; }

        /// <summary>
        /// Turns on validation for input data
        /// </summary>
        public bool ValidateData { get; set; }

        protected ICreationPolicy<IACNode> CreationPolicy { get; set; }

        /// <summary>
        /// Creates an IACNode based on the data configured
        /// </summary>
        /// <returns>IACNode object</returns>
        public IACNode Create()
        {
            return GetGroupNode();
        }

        protected virtual IACNode GetGroupNode()
        {
            Validate();
            // The node from the policy is disposed when this block ends, so the caller receives
            // the ShallowCopy taken at the return, not the policy's node itself.
            using (var groupNode = CreationPolicy.Create())
            {
                groupNode.Name = Names.Group.NodeName;
                groupNode.NodeType = Names.Group.NodeType;

                // Group.Domain is written here but, unlike Name and the two ids, is not checked in
                // Validate, so it may be null at this point.
                groupNode.SetAttribute(Names.Group.Id, Group.Id);
                groupNode.SetAttribute(Names.Group.Name, Group.Name);
                groupNode.SetAttribute(Names.Group.Sid, Group.Sid);
                groupNode.SetAttribute(Names.Group.Domain, Group.Domain);

                groupNode.SetAttribute(Names.Group.AuditSystem, Group.AuditSystem);
                groupNode.SetAttribute(Names.Group.ManagedObject, Group.ManagedObject);
                groupNode.SetAttribute(Names.Group.ManagedObjectName, Group.ManagedObjectName);

                return groupNode.ShallowCopy();
            }
        }

        private void Validate()
        {
            // Group is required even with validation turned off; the remaining checks run only
            // when ValidateData is true.
            Utils.ValidateNotNull(Group, nameof(Group));
            if (!ValidateData)
            {
                return;
            }

            Utils.ValidateNotNull(Group.Name, Names.Group.Name);
            ValidateId(Group.AuditSystem, Names.Group.AuditSystem);
            ValidateId(Group.ManagedObject, Names.Group.ManagedObject);
            Utils.ValidateNotNull(Group.ManagedObjectName, Names.Group.ManagedObjectName);
        }

        private Guid ValidateId(Guid id, string name)
        {
            // Guid.Empty counts as a missing id and raises ArgumentOutOfRangeException carrying
            // the attribute name.
            if (ValidateData && id == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException(name);
            }

            return id;
        }
    }
}
