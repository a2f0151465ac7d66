namespace VimApi {
    using System.Xml.Serialization;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class VMwareDVSFeatureCapability : DVSFeatureCapability {
        
        private bool vspanSupportedField;
        
        private bool vspanSupportedFieldSpecified;
        
        private bool lldpSupportedField;
        
        private bool lldpSupportedFieldSpecified;
        
        private bool ipfixSupportedField;
        
        private bool ipfixSupportedFieldSpecified;
        
        private VMwareDvsIpfixCapability ipfixCapabilityField;
        
        private bool multicastSnoopingSupportedField;
        
        private bool multicastSnoopingSupportedFieldSpecified;
        
        private VMwareDVSVspanCapability vspanCapabilityField;
        
        private VMwareDvsLacpCapability lacpCapabilityField;
        
        private bool nsxSupportedField;
        
        private bool nsxSupportedFieldSpecified;
        
        /// <remarks/>
        public bool vspanSupported {
            get {
                return this.vspanSupportedField;
            }
            set {
                this.vspanSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool vspanSupportedSpecified {
            get {
                return this.vspanSupportedFieldSpecified;
            }
            set {
                this.vspanSupportedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool lldpSupported {
            get {
                return this.lldpSupportedField;
            }
            set {
                this.lldpSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lldpSupportedSpecified {
            get {
                return this.lldpSupportedFieldSpecified;
            }
            set {
                this.lldpSupportedFieldSpecified = value;
            }
        }
        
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
        public VMwareDvsIpfixCapability ipfixCapability {
            get {
                return this.ipfixCapabilityField;
            }
            set {
                this.ipfixCapabilityField = value;
            }
        }
        
        /// <remarks/>
        public bool multicastSnoopingSupported {
            get {
                return this.multicastSnoopingSupportedField;
            }
            set {
                this.multicastSnoopingSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool multicastSnoopingSupportedSpecified {
            get {
                return this.multicastSnoopingSupportedFieldSpecified;
            }
            set {
                this.multicastSnoopingSupportedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public VMwareDVSVspanCapability vspanCapability {
            get {
                return this.vspanCapabilityField;
            }
            set {
                this.vspanCapabilityField = value;
            }
        }
        
        /// <remarks/>
        public VMwareDvsLacpCapability lacpCapability {
            get {
                return this.lacpCapabilityField;
            }
            set {
                this.lacpCapabilityField = value;
            }
        }
        
        /// <remarks/>
        public bool nsxSupported {
            get {
                return this.nsxSupportedField;
            }
            set {
                this.nsxSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool nsxSupportedSpecified {
            get {
                return this.nsxSupportedFieldSpecified;
            }
            set {
                this.nsxSupportedFieldSpecified = value;
            }
        }
    }
}
