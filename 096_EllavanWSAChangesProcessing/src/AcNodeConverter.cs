/*
 * Turns one ScEvent into a sequence of IACNode items by handing it to ActivityRecordBuilder.Build3
 * along with builders and collections that are created once per instance. The constructor puts the
 * exclude-attributes builder inside the composite attributes builder, attaches that to the node
 * builder with the product id, and stores the audited system identity, filter and display info in
 * one ChangesData. Convert empties the reusable collections before each call, so one instance can
 * convert many events in turn; because these collections are instance state, concurrent calls on
 * one instance would share them.
 */
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;

namespace Ellavan.WSA.ChangesProcessing
{
    public class AcNodeConverter
    {

        public AcNodeConverter(int productId, Guid auditedSystemGuid, string monDisplayName, Guid guid, string server, IActivityRecordOmit filter,
            Ellavan.WSA.Common.ItemDisplayInfo idi)
        {
            // The same exclude builder is also passed straight to Build3, so it is reached both
            // through the composite and directly.
            _attributesBuilder.Items.Add(_excludeAttributesBuilder);
           
            _nodeBuilder.AttributesBuilder = _attributesBuilder;
            _nodeBuilder.ProductId = productId;

            // Built once here; every Convert call passes this same object, so all events from one
            // instance carry the same server, identifiers and filter.
            _changesData = new ChangesData
            {
                Server = server,
                AuditSystemGuid = auditedSystemGuid,
                ManagedObjectGuid = guid,
                ManagedObjectUiName = monDisplayName,
                Filter = filter,
                DisplayInfo = idi
            };
        }

        private ChangesData _changesData;
        private readonly ActivityRecordNodeBuilder _nodeBuilder = new ActivityRecordNodeBuilder(new NodeFactory());
        private readonly ActivityRecordNodeCompositeAttributesBuilder _attributesBuilder = new ActivityRecordNodeCompositeAttributesBuilder();
        private readonly ActivityRecordNodeExcludeAttributesBuilder _excludeAttributesBuilder = new ActivityRecordNodeExcludeAttributesBuilder();
        /// <summary>
        /// Working collections kept across calls and cleared at the start of each Convert instead
        /// of being reallocated.
        /// </summary>
        private readonly ICollection<IReadOnlyActivityRecord> _activityRecords = new System.Collections.ObjectModel.Collection<IReadOnlyActivityRecord>();
        private readonly ICollection<IReadOnlyPropertyChange> _propertyChanges = new System.Collections.ObjectModel.Collection<IReadOnlyPropertyChange>();
        private readonly ICollection<IReadOnlyPropertyMultipleChange> _multipleChange = new System.Collections.ObjectModel.Collection<IReadOnlyPropertyMultipleChange>();
        private readonly ICollection<IReadOnlyDynamicPropertyChange> _dynamicChange = new System.Collections.ObjectModel.Collection<IReadOnlyDynamicPropertyChange>();
        private readonly ICollection<IReadOnlyPropertyNameChange> _propertyNameChange = new System.Collections.ObjectModel.Collection<IReadOnlyPropertyNameChange>();
        private readonly ICollection<IReadOnlyAttemptPropertyChange> _attemptPropertyChanges = new System.Collections.ObjectModel.Collection<IReadOnlyAttemptPropertyChange>();
        private readonly ICollection<IReadOnlyPropertyValue> _propertyValues = new System.Collections.ObjectModel.Collection<IReadOnlyPropertyValue>();
        private readonly ICollection<IReadOnlyPropertyNameValue> _propertyNameValues = new System.Collections.ObjectModel.Collection<IReadOnlyPropertyNameValue>();

        public IEnumerable<IACNode> Convert(SCMLib.DatabaseManagement.ScEvent scEvent)
        {
            // Clearing first keeps entries from the previous event out of this event's result.
            _activityRecords.Clear();
            _propertyChanges.Clear();
            _multipleChange.Clear();
            _dynamicChange.Clear();
            _propertyNameChange.Clear();
            _attemptPropertyChanges.Clear();
            _propertyValues.Clear();
            _propertyNameValues.Clear();

            return ActivityRecordBuilder.Build3(scEvent, _changesData, _nodeBuilder, _activityRecords, _propertyChanges, _multipleChange, _dynamicChange,
                _propertyNameChange, _attemptPropertyChanges, _propertyNameValues, _excludeAttributesBuilder);
        }

       
    }
}
