/*
 * Copies database change records into an audit archive, turning each change into an activity
 * record node. When a membership id is first seen, it also writes that user's account and group
 * membership records. Copy hands a per-record callback to an AuditArchiveBulkDataCopier, which
 * drives the reading and writing. The callback first resolves the record's membership through the
 * membership provider, then attaches the activity node to the target node it receives. Membership
 * lookups and written group ids are cached in a BulkCopyHelper that StartOperations replaces, so
 * the caches are shared by every Copy between two StartOperations calls. Group records go through
 * the writer in bulk containers of at most BulkNodeCount nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using System.Globalization;
using Ellavan.Spa.Common.Core;
using Ellavan.Common.AuditCore.AuditArchive.Membership;
using Ellavan.Spa.Common.Core.AuditArchive;
using Ellavan.Spa.Common.Data;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Spa.Common.Data.Audit;
using MembershipTracker.Interfaces.Data;
using Ellavan.Spa.Common.Core.Delegates;
using Common.Logging;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces.Membership;
using Ellavan.Common.AuditCore.AuditArchive.Models.Membership;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.Spa.Core.AuditArchive;
using Ellavan.Spa.Core.Membership;
using ICreationPolicy = Ellavan.Common.AuditCore.AuditArchive.Interfaces.ICreationPolicy<Ellavan.AuditCore.IACNode>;

namespace Ellavan.Spa.Core
{
    public class AuditArchiveDataCopier : IAuditArchiveDataCopier, IAuditArchiveBulkDataCopier<DatabaseChange>
    {
        private static readonly ILog _logger = LogManager.GetCurrentClassLogger();
        private IMembershipProvider _MembershipProvider;
        /// <summary>
        /// Audit system id stamped on every activity, account and group record built here.
        /// </summary>
        private readonly Guid _auditCoreSystem;
        private readonly IManagedObject _managedObject;
        private readonly IAuditArchiveGenericWriter _writer;
        private readonly ICreationPolicy _nodeFactory;
        /// <summary>
        /// Inner copier that reads records through the read strategy and writes through the same
        /// writer; Copy supplies only the per-record callback.
        /// </summary>
        private readonly AuditArchiveBulkDataCopier<DatabaseChange> _auditArchiveDataCopier;
        /// <summary>
        /// Not readonly because StartOperations swaps in a fresh instance to reset the membership
        /// and group caches.
        /// </summary>
        private BulkCopyHelper _bulkCopyHelper;
        private readonly Guid _managedObjectGuid;
        private readonly Func<String> _getItemValueFunc;

        public AuditArchiveDataCopier(Guid auditSystem, IManagedObject managedObject, Func<String> getItemValueFunc, IAuditArchiveGenericWriter writer, ICreationPolicy nodeFactory,
            TryGetNextRecordStrategy<DatabaseChange> dataReadStrategy)
        {
            if (managedObject == null)
            {
                throw new ArgumentNullException("managedObject");
            }
            if (getItemValueFunc == null)
            {
                throw new ArgumentNullException("getItemValueFunc", "This argument can't be null.");
            }
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (nodeFactory == null)
            {
                throw new ArgumentNullException("nodeFactory");
            }
            if (dataReadStrategy == null)
            {
                throw new ArgumentNullException("dataReadStrategy");
            }

            this._auditCoreSystem = auditSystem;
            this._managedObject = managedObject;
            this._getItemValueFunc = getItemValueFunc;
            this._writer = writer;
            this._nodeFactory = nodeFactory;
            this._auditArchiveDataCopier = new AuditArchiveBulkDataCopier<DatabaseChange>(writer, dataReadStrategy);
            this._bulkCopyHelper = new BulkCopyHelper();
            // The managed object's Name must be a GUID string; new Guid throws otherwise, so
            // construction fails before any copying starts.
            this._managedObjectGuid = new Guid(managedObject.Name);
        }

        /// <summary>
        /// Has no null check; it is first used when a record carries a membership id not yet in the
        /// cache, and a null provider then fails on the GetMembership call.
        /// </summary>
        public IMembershipProvider MembershipProvider
        {
            get { return _MembershipProvider; }
            set
            {
                _MembershipProvider = value;
            }
        }

        /// <summary>
        /// Stored on the inner copier and also read by FillGroupsNodes as the maximum number of
        /// group nodes per bulk container, so one setting governs both.
        /// </summary>
        public Int32 BulkNodeCount
        {
            get { return this._auditArchiveDataCopier.BulkNodeCount; }
            set { this._auditArchiveDataCopier.BulkNodeCount = value; }
        }

        public void StartOperations()
        {
					// Discards cached membership results and written group ids; a Copy already
					// running keeps the helper it captured.
					this._bulkCopyHelper = new BulkCopyHelper();
        }

        public void EndOperations()
        {
        }

        public void Copy(IDataSetReader<DatabaseChange> reader, CancellationToken cancellationToken)
        {
            // One timestamp per Copy call, used as NodeTime for every membership and group node
            // written during it, whenever each record is processed.
            var curTime = DateTime.Now;
            // Captured into a local so the callback keeps using this helper even if
            // StartOperations replaces the field mid-copy.
            var bulkCopyHelper = this._bulkCopyHelper;
            AuditArchiveBulkDataCopier<DatabaseChange>.CopyDelegate<DatabaseChange> bulkCallback = (targetNode, x, t) =>
            {

                // Membership is resolved first because it may write account and group records, and
                // it returns null when the membership cannot be found, so the activity record gets
                // no id for missing membership data.
                var membershipId = CollectMembership(x, bulkCopyHelper, curTime);
                return processDatabaseChange(targetNode, x, membershipId);
            };

            this._auditArchiveDataCopier.Copy(reader, bulkCallback, cancellationToken);
        }

        /// <summary>
        /// Builds the activity record node for one change and adds it as a child of the given node;
        /// the using disposes the child after AddChild. The item value function is invoked once per
        /// record, and 1 is returned as the count of nodes added.
        /// </summary>
        private int processDatabaseChange(IACNode node, DatabaseChange x, Guid? membershipId)
        {
            using (IACNode childNode = ActivityRecordHelper.GetActivityRecordNode(x.Source, membershipId, _auditCoreSystem, _managedObject, this._getItemValueFunc.Invoke(), _nodeFactory))
            {
                node.AddChild(childNode);
            }
            return 1;
        }

        private Guid? CollectMembership(DatabaseChange dbChange, BulkCopyHelper bulkCopyHelper, DateTime nodeTime)
        {
            Guid? membershipId = dbChange.MembershipId;
            // A null membership id skips the lookup and passes through unchanged.
            if (membershipId != null && !BulkCopyHelperMemberShip(membershipId.Value, MembershipProvider, bulkCopyHelper, nodeTime))
            {
                // недостаём данных о членстве пользователя
                _logger.WarnFormat(CultureInfo.InvariantCulture, "Membership info not found for the following user - {0}", membershipId.ToString());
                // Clearing the id leaves the activity record without a membership reference rather
                // than one to data that was never archived.
                membershipId = null;
            }
            return membershipId;
        }

        /// <summary>
        /// Both hits and misses are cached per helper, so the provider is queried once per guid
        /// until StartOperations, and a found membership has its groups and account written on that
        /// first query. Example: ids X, X, Y with X found and Y missing write X's records once, log
        /// the Y warning once, and answer the second X from the cache.
        /// </summary>
        private bool BulkCopyHelperMemberShip(Guid storedMembershipGuid, IMembershipProvider membershipProvider, BulkCopyHelper bulkHelper, DateTime nodeTime)
        {
            _logger.Trace("Started Membership collection");

            bool isMembershipExisted;
            if (bulkHelper.MembershipInfo().TryGetValue(storedMembershipGuid, out isMembershipExisted))
            {
                _logger.TraceFormat(CultureInfo.InvariantCulture, "Membership node existed in cache - {0}", storedMembershipGuid.ToString());
                return isMembershipExisted;
            }

            IUserMembership userMembership = membershipProvider.GetMembership(storedMembershipGuid);
            isMembershipExisted = userMembership != null;

            if (isMembershipExisted)
            {
                AddUserMembershipToArchive(userMembership, bulkHelper.AddedGuids(), nodeTime);
            }
            else
            {
                _logger.WarnFormat(CultureInfo.InvariantCulture, "Membership not found in Membership Provider for user - {0}", storedMembershipGuid.ToString());
            }
            // Recorded only after the archive writes return; if they throw, nothing is cached and
            // the next record with this id queries the provider again.
            bulkHelper.MembershipInfo().Add(storedMembershipGuid, isMembershipExisted);

            return isMembershipExisted;
        }

        private void AddUserMembershipToArchive(IUserMembership userMembership, HashSet<Guid> addedGuids, DateTime nodeTime)
        {
            // Groups are written before the account record that lists their ids.
            AddUserGroupsMembershipToArchive(userMembership, addedGuids, nodeTime);
            AddUserMembershipWithMetaInfoToArchive(userMembership, nodeTime);
        }

        private void AddUserMembershipWithMetaInfoToArchive(IUserMembership userMembership, DateTime nodeTime)
        {
            String addedRecordArchiveId = null;
            // Groups take the ids from the full group list, including groups already written for
            // other users; only group nodes are deduplicated.
            MembershipAccountNodeBuilder membershipAccountNodeBuilder =
                new MembershipAccountNodeBuilder(_nodeFactory)
                {
                    Account = (IReadOnlyMembershipAccount)GetMembershipAccount(userMembership),
                    NodeTime = nodeTime,
                    Groups = userMembership.Groups.Select(x => x.Id)
                };

            using (IACNode userMembershipNode = membershipAccountNodeBuilder.Create())
            {
                // Written as a single record, unlike group nodes, which go in bulk containers; the
                // returned id is only logged.
                String persistedRecordId = this._writer.PutOneRecord(userMembershipNode);
                addedRecordArchiveId = persistedRecordId;
                _logger.TraceFormat(CultureInfo.InvariantCulture, "Added user membership info with id: {0}, archive id: {1}", userMembership.UserMembershipGuid, addedRecordArchiveId ?? "значение null");
            }
        }

        /// <summary>
        /// Maps the provider's user data plus this copier's system and managed-object identity into
        /// the account model the node builder reads.
        /// </summary>
        private MembershipAccount GetMembershipAccount(IUserMembership userMembership)
        {
            MembershipAccount membershipAccount = new MembershipAccount()
            {
                AuditSystem = this._auditCoreSystem,
                ManagedObject = this._managedObjectGuid,
                ManagedObjectName = this._managedObject.DisplayName,
                Id = userMembership.UserMembershipGuid,
                Name = userMembership.User.UserName,
                Sid = userMembership.User.UserSid,
                Domain = userMembership.User.DomainName,
                CollectionTime = userMembership.CollectionTime
            };

            return membershipAccount;
        }

        private void AddUserGroupsMembershipToArchive(IUserMembership userMembership, HashSet<Guid> addedGuids, DateTime nodeTime)
        {
            // Both builders are reused for every group: the group builder is registered as the
            // shared builder's child, and GetGroupNode replaces the group data and reference id
            // before each Create.
            GroupNodeBuilder groupNodeBuilder = new GroupNodeBuilder(_nodeFactory);
            SharedNodeBuilder nonSharedGroupNodeBuilder = new SharedNodeBuilder(_nodeFactory)
            {
                NodeTime = nodeTime
            };
            nonSharedGroupNodeBuilder.ChildNodes.Add(groupNodeBuilder);

            AddRecordsBulk(userMembership.Groups, addedGuids, groupNodeBuilder, nonSharedGroupNodeBuilder);
        }

        /// <summary>
        /// Walks the enumerator by hand so each batch continues where the previous one stopped;
        /// flagMoveNext is true once the enumerator is exhausted. Groups whose id was written
        /// earlier in this helper's lifetime are skipped here; otherwise a bulk container is opened
        /// and FillGroupsNodes adds nodes starting at the current element. Only FillGroupsNodes
        /// advances past a group that is not skipped, so progress needs BulkNodeCount of at least
        /// 1.
        /// </summary>
        private void AddRecordsBulk(IEnumerable<IGroupMembership> groupMemberships, HashSet<Guid> addedGuids, GroupNodeBuilder groupNodeBuilder, SharedNodeBuilder sharedNodeBuilder)
        {
            IEnumerator<IGroupMembership> enumerator = groupMemberships.GetEnumerator();
            // An empty group list leaves flagMoveNext true, and nothing is written.
            bool flagMoveNext = !enumerator.MoveNext();

            while (!flagMoveNext)
            {
                IGroupMembership groupMem = enumerator.Current;
                if (groupMem != null)
                {
                    if (addedGuids.Contains(groupMem.Id))
                    {
                        _logger.TraceFormat(CultureInfo.InvariantCulture, "Existing group node - {0} will be excluded", groupMem.Id.ToString());

                        flagMoveNext = !enumerator.MoveNext();
                        continue;
                    }
                }
                using (IACNode groupsNode = _writer.MakeRecordsBulkContainer())
                {
                    HashSet<Guid> addedGuidsBulk = new HashSet<Guid>();
                    Int32 added = FillGroupsNodes(
                      groupsNode,
                            enumerator,
                        ref flagMoveNext,
                        sharedNodeBuilder,
                        groupNodeBuilder,
                        addedGuids,
                        addedGuidsBulk);
                    // The whole batch is written in one call before its ids join addedGuids, so
                    // later memberships skip these groups in this loop.
                    _writer.PutRecordsBulk(groupsNode);

                    _logger.TraceFormat(CultureInfo.InvariantCulture, "Added group nodes count - {0}", added);
                    addedGuids.AddRange(addedGuidsBulk);
                }
            }
        }

        /// <summary>
        /// Adds group nodes from the enumerator's current element until BulkNodeCount nodes are
        /// added or the enumerator ends, passing flagMoveNext by ref so AddRecordsBulk sees where
        /// it stopped. The for-increment advances after every element, including the last one
        /// added, so the next batch starts at a group not yet handled. Example: BulkNodeCount 2 and
        /// groups A, B, C, none written before: the first call adds A and B and leaves C current;
        /// the second adds C, MoveNext fails, flagMoveNext becomes true and the outer loop ends.
        /// </summary>
        private int FillGroupsNodes(
            IACNode groupsNode,
            IEnumerator<IGroupMembership> enumerator,
            ref Boolean flagMoveNext,
            SharedNodeBuilder sharedNodeBuilder,
            GroupNodeBuilder groupNodeBuilder,
            HashSet<Guid> addedGuids,
            HashSet<Guid> addedGuidsBulk)
        {
            Guid groupId = default(Guid);
            IGroupMembership groupMem;

            Int32 added = 0;
            for (;
                added < this.BulkNodeCount && !flagMoveNext; // идём, пока не нужно создать новый пакет, или пока не закончились записи в курсоре
                flagMoveNext = !enumerator.MoveNext())
            {
                groupMem = enumerator.Current;
                if (groupMem != null)
                {
                    if (addedGuids.Contains(groupMem.Id))
                    {
                        groupId = groupMem.Id;
                        _logger.TraceFormat(CultureInfo.InvariantCulture, "Existing group node - {0} will be excluded", groupId.ToString());
                    }
                }

                // Null entries add nothing and do not count toward the batch size.
                if (groupMem != null)
                {
                    using (IACNode groupNode = this.GetGroupNode(groupMem, groupMem.Id, groupNodeBuilder, sharedNodeBuilder))
                    {
                        groupsNode.AddChild(groupNode);
                        _logger.TraceFormat(CultureInfo.InvariantCulture, "Added group node with id - {0}", groupMem.Id);
                    }
                    // Collected separately and merged into addedGuids by the caller only after the
                    // bulk is written.
                    addedGuidsBulk.Add(groupMem.Id);
                    added++;
                }
            }
            return added;
        }

        /// <summary>
        /// Sets the per-group state on the reused builders and creates the shared node wrapping the
        /// group node; the caller disposes the result.
        /// </summary>
        private IACNode GetGroupNode(IGroupMembership userGroupMembership, Guid groupId, GroupNodeBuilder groupNodeBuilder, SharedNodeBuilder sharedNodeBuilder)
        {
            sharedNodeBuilder.ReferenceId = NodeUtils.GetSharedNodeReference(groupId);
            groupNodeBuilder.Group = (IReadOnlyGroup)GetGroup(userGroupMembership);
            return sharedNodeBuilder.Create();
        }

        /// <summary>
        /// Carries the same identity fields as the account record, but no collection time.
        /// </summary>
        private Group GetGroup(IGroupMembership userGroupMembership)
        {
            Group group = new Group()
            {
                AuditSystem = this._auditCoreSystem,
                ManagedObject = this._managedObjectGuid,
                ManagedObjectName = this._managedObject.DisplayName,
                Id = userGroupMembership.Id,
                Name = userGroupMembership.Group.GroupName,
                Sid = userGroupMembership.Group.GroupSid,
                Domain = userGroupMembership.Group.Domain
            };

            return group;
        }

        /// <summary>
        /// Per-operation caches: membership lookup results keyed by membership guid, and ids of
        /// group nodes already written. Created in the constructor so Copy works without
        /// StartOperations, and replaced by each StartOperations call.
        /// </summary>
        private sealed class BulkCopyHelper
        {
            private readonly IDictionary<Guid, bool> _membershipInfo;
            private readonly HashSet<Guid> _addedGuids;

            public BulkCopyHelper()
            {
                this._membershipInfo = new Dictionary<Guid, bool>();
                this._addedGuids = new HashSet<Guid>();
            }

            public IDictionary<Guid, bool> MembershipInfo()
            {
                return this._membershipInfo;
            }

            public HashSet<Guid> AddedGuids()
            {
                return this._addedGuids;
            }
        }
    }
}
