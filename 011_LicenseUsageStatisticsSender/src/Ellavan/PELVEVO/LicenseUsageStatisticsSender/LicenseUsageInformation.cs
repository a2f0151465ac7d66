/*
 * Describes one license entry of the usage report as an XmlSerializer data class, where each
 * property is a plain backing-field accessor with no checks. MSPLicenseUsageConfiguration
 * serializes a list of these under Licenses, one LicenseUsageInformation element each. Element
 * names match property names, so renaming a property leaves the XML unchanged, but changing an
 * ElementName changes the format the receiver reads.
 */
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender
{
    public class LicenseUsageInformation
    {
        [XmlElement(ElementName = "AuditedSystemIdentificator")]
        public string AuditedSystemIdentificator
        {
            get
            {
                return this._auditedSystemIdentificator;
            }
            set
            {
                this._auditedSystemIdentificator = value;
            }
        }

        [XmlElement(ElementName = "LicenseType")]
        public string LicenseType
        {
            get
            {
                return this._licenseType;
            }
            set
            {
                this._licenseType = value;
            }
        }

        [XmlElement(ElementName = "LicenseName")]
        public string LicenseName
        {
            get
            {
                return this._licenseName;
            }
            set
            {
                this._licenseName = value;
            }
        }

        /// <summary>
        /// Dates are kept as strings, so the serializer writes whatever text the caller stored
        /// without parsing or formatting it; the same holds for MaintenanceExpirationDate and
        /// IssuedAt below.
        /// </summary>
        [XmlElement(ElementName = "LicenseExpirationDate")]
        public string LicenseExpirationDate
        {
            get
            {
                return this._licenseExpirationDate;
            }
            set
            {
                this._licenseExpirationDate = value;
            }
        }

        [XmlElement(ElementName = "MaintenanceExpirationDate")]
        public string MaintenanceExpirationDate
        {
            get
            {
                return this._maintenanceExpirationDate;
            }
            set
            {
                this._maintenanceExpirationDate = value;
            }
        }

        /// <summary>
        /// Value-type counts are always emitted, as 0 when never set, unlike the string elements,
        /// which XmlSerializer leaves out while they are null.
        /// </summary>
        [XmlElement(ElementName = "LicenseCount")]
        public int LicenseCount
        {
            get
            {
                return this._licenseCount;
            }
            set
            {
                this._licenseCount = value;
            }
        }

        /// <summary>
        /// No relation to LicenseCount is enforced, so a used count above the license count
        /// serializes exactly as given.
        /// </summary>
        [XmlElement(ElementName = "UsedLicenses")]
        public int UsedLicenses
        {
            get
            {
                return this._usedLicenses;
            }
            set
            {
                this._usedLicenses = value;
            }
        }

        [XmlElement(ElementName = "ServiceAccountCount")]
        public int ServiceAccountCount
        {
            get
            {
                return this._serviceAccountCount;
            }
            set
            {
                this._serviceAccountCount = value;
            }
        }

        [XmlElement(ElementName = "IssuedAt")]
        public string IssuedAt
        {
            get
            {
                return this._issuedAt;
            }
            set
            {
                this._issuedAt = value;
            }
        }

        private string _auditedSystemIdentificator;

        private string _licenseType;

        private string _licenseName;

        private string _licenseExpirationDate;

        private string _maintenanceExpirationDate;

        private int _licenseCount;

        private int _usedLicenses;

        private int _serviceAccountCount;

        private string _issuedAt;
    }
}
