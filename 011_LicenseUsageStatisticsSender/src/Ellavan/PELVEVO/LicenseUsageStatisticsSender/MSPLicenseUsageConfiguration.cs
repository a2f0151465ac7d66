/*
 * Forms the root document of the license usage report for XmlSerializer: version and instance
 * identifiers as leaf elements, then two wrapped lists of applications and license entries. The
 * constructor creates both lists, so callers can add items straight away, and deserializing a
 * document without those wrappers still leaves them as empty lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender
{
    [XmlRoot("MSPLicenseUsageConfiguration", Namespace = null, IsNullable = false)]
    public class MSPLicenseUsageConfiguration
    {
        public MSPLicenseUsageConfiguration()
        {
            this.LicensesUsageInformation = new List<LicenseUsageInformation>();
            this.ActiveApplications = new List<AuditedSystemApplication>();
        }

        [XmlElement(ElementName = "Version")]
        public string Version
        {
            get
            {
                return this._version;
            }
            set
            {
                this._version = value;
            }
        }

        /// <summary>
        /// The XML name differs from the property name, so anything reading the XML must look for
        /// EllavanAuditorInstanceIdentificator.
        /// </summary>
        [XmlElement(ElementName = "EllavanAuditorInstanceIdentificator")]
        public string InstanceIdentificator
        {
            get
            {
                return this._instanceIdentificator;
            }
            set
            {
                this._instanceIdentificator = value;
            }
        }

        [XmlElement(ElementName = "CustomInstanceIdentificator")]
        public string CustomInstanceIdentificator
        {
            get
            {
                return this._customInstanceIdentificator;
            }
            set
            {
                this._customInstanceIdentificator = value;
            }
        }

        /// <summary>
        /// Written as an ActiveApplications wrapper with one Application child per item; an empty
        /// list gives an empty wrapper, while a null list omits it.
        /// </summary>
        [XmlArrayItem("Application")]
        [XmlArray("ActiveApplications")]
        public List<AuditedSystemApplication> ActiveApplications
        {
            get
            {
                return this._applications;
            }
            set
            {
                this._applications = value;
            }
        }

        /// <summary>
        /// The wrapper element is Licenses even though the property is named
        /// LicensesUsageInformation.
        /// </summary>
        [XmlArray("Licenses")]
        [XmlArrayItem("LicenseUsageInformation")]
        public List<LicenseUsageInformation> LicensesUsageInformation
        {
            get
            {
                return this._licensesUsageInformation;
            }
            set
            {
                this._licensesUsageInformation = value;
            }
        }

        private string _version;

        private string _instanceIdentificator;

        private string _customInstanceIdentificator;

        private List<AuditedSystemApplication> _applications;

        private List<LicenseUsageInformation> _licensesUsageInformation;
    }
}
