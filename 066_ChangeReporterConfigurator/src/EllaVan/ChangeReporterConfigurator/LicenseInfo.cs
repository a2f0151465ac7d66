/*
 * Holds one license record: its Id, counter name, audited system, company, LicenseType, expiration
 * and maintenance expiration dates, licensed count, Version, issue date and an optional last trial
 * expiration date. Every property is a plain getter and setter with no checks, so keeping the
 * dates, type and count consistent is up to callers.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public class LicenseInfo
    {
        /// <summary>
        /// Trial is 0, so a new LicenseInfo reports Trial until Type is set. The values run from 0
        /// to 4 in declaration order.
        /// </summary>
        public enum LicenseType
        {
            Trial = 0,
            Enterprise,
            Freeware,
            Unavailable,
            // Licensed by the number of audited objects (LicenseCount).
            MNCAs
        }

        private Guid _id;

        private string _CounterName;

        private Guid _AuditedSystem;

        private string _CompanyName;

        private LicenseType _Type;

        /// <summary>
        /// Non-nullable, so an unset date reads DateTime.MinValue.
        /// </summary>
        private DateTime _expDate;

        private DateTime _maintenanceExpiration;

        private int _count;

        /// <summary>
        /// System.Version is a reference type, so this stays null until it is assigned.
        /// </summary>
        private Version _version;

        private DateTime _issuedAt;

        /// <summary>
        /// Nullable, so null can mean there was no previous trial expiration, unlike the other
        /// dates.
        /// </summary>
        private DateTime? _lastTrialExpirationDate;

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string CounterName
        {
            get { return _CounterName; }
            set { _CounterName = value; }
        }

        public Guid AuditedSystem
        {
            get { return _AuditedSystem; }
            set { _AuditedSystem = value; }
        }

        public string CompanyName
        {
            get { return _CompanyName; }
            set { _CompanyName = value; }
        }

        public LicenseType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public DateTime ExpirationDate
        {
            get { return _expDate;}
            set { _expDate = value;}
        }

        public DateTime MaintenanceExpirationDate
        {
            get { return _maintenanceExpiration;}
            set { _maintenanceExpiration = value;}
        }

        public int LicenseCount
        {
            get { return _count;}
            set { _count = value;}
        }

        public Version Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public DateTime IssuedAt
        {
            get { return _issuedAt; }
            set { _issuedAt = value; }
        }

        public DateTime? LastTrialExpirationDate
        {
            get { return _lastTrialExpirationDate; }
            set { _lastTrialExpirationDate = value;}
        }
    }
}
