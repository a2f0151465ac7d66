/*
 * Adds an IsMigration flag to nodes, either after the base class's default activity-record
 * attributes or on its own through the single-argument Build. With OmitDefaultValue true, as the
 * constructor sets it, only a true Value is written.
 */
using System;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Names;
using Ellavan.AuditCore;

namespace Ellavan.Common.AuditCore.AuditArchive
{
    public class MigrationAttributeBuilder : ActivityRecordNodeDefaultAttributesBuilder, INodeAttributesBuilder
    {
        public MigrationAttributeBuilder(bool value)
        {
            Value = value;
            OmitDefaultValue = true;
        }

        public override void Build(IACNode node, IReadOnlyActivityRecord source) 
        {
            base.Build(node, source);
            BuildSet(node);
        }

        //implement INodeAttributesBuilder
        public void Build(IACNode source) 
        {
            BuildSet(source); 
        }

        private void BuildSet(IACNode source) 
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            //we can assume that 'true' means a migrated data: allow set only true value
            if(!Value && OmitDefaultValue) { return; }

            source.SetAttribute(CommonNames.IsMigration, Value); 
        }

        public bool Value { get; set; }
        public bool OmitDefaultValue { get; set; }
    }
}
