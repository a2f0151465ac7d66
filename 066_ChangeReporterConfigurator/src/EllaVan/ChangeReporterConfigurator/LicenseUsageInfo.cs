/*
 * Records license usage for one audited system and managed object: a LicenseUsageType, a counter
 * name, a count and an excluded count. All values are plain settable fields with no validation, so
 * nothing here links ExcludedCount to LicenseCount or keeps either one non-negative.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public class LicenseUsageInfo
    {
        private LicenseUsageType _type;

        private Guid _auditedSystem;

        private Guid _managedObject;

        private string _counterName;

        private int _count;

        private int _excludedCount;

        public LicenseUsageType Type
        {
            get { return _type;}
            set { _type = value;}
        }

        public Guid AuditedSystem
        {
            get{ return _auditedSystem;}
            set{ _auditedSystem = value;}
        }

        public Guid ManagedObject
        {
            get {return _managedObject;}
            set { _managedObject = value;}
        }

        public string CounterName
        {
            get { return _counterName; }
            set { _counterName = value; }
        }

        public int LicenseCount
        {
            get { return _count;}
            set { _count = value;}
        }

        public int ExcludedCount
        {
            get { return _excludedCount; }
            set { _excludedCount = value; }
        }
    }
}
