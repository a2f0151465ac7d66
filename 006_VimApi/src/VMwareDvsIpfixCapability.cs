namespace VimApi {
    using System.Xml.Serialization;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class VMwareDvsIpfixCapability : DynamicData {
        
        private bool ipfixSupportedField;
        
        private bool ipfixSupportedFieldSpecified;
        
        private bool ipv6ForIpfixSupportedField;
        
        private bool ipv6ForIpfixSupportedFieldSpecified;
        
        private bool observationDomainIdSupportedField;
        
        private bool observationDomainIdSupportedFieldSpecified;
        
        /// <remarks/>
        public bool ipfixSupported {
            get {
                return this.ipfixSupportedField;
            }
            set {
                this.ipfixSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ipfixSupportedSpecified {
            get {
                return this.ipfixSupportedFieldSpecified;
            }
            set {
                this.ipfixSupportedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool ipv6ForIpfixSupported {
            get {
                return this.ipv6ForIpfixSupportedField;
            }
            set {
                this.ipv6ForIpfixSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ipv6ForIpfixSupportedSpecified {
            get {
                return this.ipv6ForIpfixSupportedFieldSpecified;
            }
            set {
                this.ipv6ForIpfixSupportedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool observationDomainIdSupported {
            get {
                return this.observationDomainIdSupportedField;
            }
            set {
                this.observationDomainIdSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool observationDomainIdSupportedSpecified {
            get {
                return this.observationDomainIdSupportedFieldSpecified;
            }
            set {
                this.observationDomainIdSupportedFieldSpecified = value;
            }
        }
    }
}
