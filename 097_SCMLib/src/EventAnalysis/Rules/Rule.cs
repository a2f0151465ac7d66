using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.AuditTypes.Registry;
using SCMLib.TaskInfo.Version3;
using WMISCMValueType = PrivaLio.DataBase.WMISCMValueType;

namespace SCMLib.EventAnalysis.Rules
{
    /// <summary>
    /// How a changed property of a snapshot object (by object and property name) becomes a change
    /// record: the object path and display name templates, the change's object type, and the
    /// audit categories the change belongs to (none set: every category).
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(RegistryLinkRule))]
    public class Rule : ICloneable
    {
        public string ObjectName;
        public string PropertyName;
        public string PropertyDisplayName;
        public string dbObjectType;
        public StringTemplate ObjectNameTemplate;
        public StringTemplate DisplayTemplate;
        public WMIAuditType auditType;
        public WMISCMValueType propertyType;
        public AuditType flags;
        public List<ValueDisplayName> valueDisplayNames = new List<ValueDisplayName>();

        public virtual object Clone()
        {
            Rule cloned = (Rule)MemberwiseClone();
            cloned.ObjectNameTemplate = (StringTemplate)ObjectNameTemplate?.Clone();
            cloned.DisplayTemplate = (StringTemplate)DisplayTemplate?.Clone();
            cloned.flags = (AuditType)flags?.Clone();
            cloned.valueDisplayNames = new List<ValueDisplayName>(valueDisplayNames);
            return cloned;
        }
    }

    /// <summary>
    /// The text shown for one raw value of a property.
    /// </summary>
    [Serializable]
    public class ValueDisplayName
    {
        public string value;
        public string displayValue;
    }

    /// <summary>
    /// A rule whose objects are linked to registry keys and values: each record's templates are
    /// filled from the object's properties and then matched against the changed registry paths.
    /// </summary>
    [Serializable]
    public class RegistryLinkRule : Rule
    {
        public List<RegistryRecord> registryRecords = new List<RegistryRecord>();

        public override object Clone()
        {
            RegistryLinkRule cloned = (RegistryLinkRule)base.Clone();
            cloned.registryRecords = registryRecords.ConvertAll(r => (RegistryRecord)r.Clone());
            return cloned;
        }
    }
}
