/*
 * Builds a membership account node. Create validates Account and Groups, takes a fresh node from
 * the stored creation policy, writes the account's attributes plus two arrays derived from Groups,
 * and returns a shallow copy of that node. The SNID array holds one shared node reference per
 * group id, made by NodeUtils. The Groups array holds the ids themselves. Both arrays follow the
 * enumeration order of Groups. Account, Groups and NodeTime need to be set before Create.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces.Membership;

namespace Ellavan.Common.AuditCore.AuditArchive.Membership
{
    public class MembershipAccountNodeBuilder : ICreationPolicy<IACNode>
    {
        public MembershipAccountNodeBuilder(ICreationPolicy<IACNode> creationPolicy)
        {
            if (creationPolicy == null)
            {
                throw new ArgumentNullException(nameof(creationPolicy));
            }

            CreationPolicy = creationPolicy;
            ValidateData = true;
        }

        /// <summary>
        /// AC Account
        /// </summary>
        public IReadOnlyMembershipAccount Account { get; set; }

        /// <summary>
        /// AC IACAccount node name that overrides the default name
        /// </summary>
        public string NodeName { get; set; }

        /// <summary>
        /// Turns on validation for input data
        /// </summary>
        public bool ValidateData { get; set; }

        /// <summary>
        /// DateTime that would be set as the node time.
        /// </summary>
        public DateTime NodeTime { get; set; }

        /// <summary>
        /// AC Group ids. The groups that would be set to the account node as nodes
        /// </summary>
        public IEnumerable<Guid> Groups { get; set; }

        protected ICreationPolicy<IACNode> CreationPolicy { get; set; }

        /// <summary>
        /// Creates an IACNode based on the data configured
        /// </summary>
        /// <returns>IACNode object</returns>
        public IACNode Create()
        {
            return GetAccountNode();
        }

        protected virtual IACNode GetAccountNode()
        {
            Validate();
            using (var accountNode = CreationPolicy.Create())
            {
                // Without a NodeName the node keeps whatever name the creation policy gave it.
                if (NodeName != null)
                {
                    accountNode.Name = NodeName;
                }

                accountNode.NodeType = Names.MembershipAccount.NodeType;

                // GetSharedNodeReferences walks Groups here and GetGroups walks it again for the
                // Groups attribute, so the sequence is enumerated twice; an empty Groups yields
                // two empty arrays.
                accountNode.SetAttribute(Names.MembershipAccount.SNID, new List<string>(GetSharedNodeReferences()).ToArray());
                accountNode.SetAttribute(Names.MembershipAccount.Id, Account.Id);
                // Name is stored as the domain and account name joined by a backslash: a Domain of
                // LAB and a Name of svc01 give LAB\svc01.
                accountNode.SetAttribute(Names.MembershipAccount.Name, GetAttributeValue());
                accountNode.SetAttribute(Names.MembershipAccount.Sid, Account.Sid);
                // Both times are stored as UTC Windows file times. ToFileTimeUtc throws
                // ArgumentOutOfRangeException for a NodeTime left at default(DateTime), since that
                // value lies before the file-time epoch.
                accountNode.SetAttribute(Names.MembershipAccount.NodeTime, NodeTime.ToFileTimeUtc());
                accountNode.SetAttribute(Names.MembershipAccount.TimeChanged, Account.CollectionTime.ToFileTimeUtc());
                accountNode.SetAttribute(Names.MembershipAccount.AuditSystem, Account.AuditSystem);
                accountNode.SetAttribute(Names.MembershipAccount.ManagedObject, Account.ManagedObject);
                accountNode.SetAttribute(Names.MembershipAccount.ManagedObjectName, Account.ManagedObjectName);
                accountNode.SetAttribute(Names.MembershipAccount.Groups, new List<Guid>(GetGroups()).ToArray());

                return accountNode.ShallowCopy();
            }
        }

        private void Validate()
        {
            Utils.ValidateNotNull(Account, nameof(Account));
            // Account and Groups are required even with ValidateData off; in that mode a null
            // Domain formats as empty text, giving \svc01 as the name.
            Utils.ValidateNotNull(Groups, nameof(Groups));
            if (!ValidateData)
            {
                return;
            }

            Utils.ValidateNotNull(Account.Name, Names.MembershipAccount.Name);
            Utils.ValidateNotNull(Account.Sid, Names.MembershipAccount.Sid);
            Utils.ValidateNotNull(Account.Domain, nameof(Account.Domain));
            ValidateId(Account.AuditSystem, Names.MembershipAccount.AuditSystem);
            ValidateId(Account.ManagedObject, Names.MembershipAccount.ManagedObject);
            Utils.ValidateNotNull(Account.ManagedObjectName, Names.MembershipAccount.ManagedObjectName);
        }

        /// <summary>
        /// Overridable; by default it lazily yields NodeUtils.GetSharedNodeReference for each group
        /// id as the caller enumerates.
        /// </summary>
        protected virtual IEnumerable<string> GetSharedNodeReferences()
        {
            foreach (var group in GetGroups())
            {
                yield return NodeUtils.GetSharedNodeReference(group);
            }
        }

        private IEnumerable<Guid> GetGroups()
        {
            foreach (var group in Groups)
            {
                yield return group;
            }
        }

        private string GetAttributeValue()
        {
            return string.Format(CultureInfo.InvariantCulture, @"{0}\{1}", Account.Domain, Account.Name);
        }
        
        private Guid ValidateId(Guid id, string name)
        {
            // Guid.Empty is treated as a missing id for AuditSystem and ManagedObject and throws
            // ArgumentOutOfRangeException naming the attribute.
            if (ValidateData && id == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException(name);
            }

            return id;
        }
    }
}
