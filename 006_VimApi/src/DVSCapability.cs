namespace VimApi {
    using System.Xml.Serialization;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class DVSCapability : DynamicData {
        
        private bool dvsOperationSupportedField;
        
        private bool dvsOperationSupportedFieldSpecified;
        
        private bool dvPortGroupOperationSupportedField;
        
        private bool dvPortGroupOperationSupportedFieldSpecified;
        
        private bool dvPortOperationSupportedField;
        
        private bool dvPortOperationSupportedFieldSpecified;
        
        private DistributedVirtualSwitchHostProductSpec[] compatibleHostComponentProductInfoField;
        
        private DVSFeatureCapability featuresSupportedField;
        
        /// <remarks/>
        public bool dvsOperationSupported {
            get {
                return this.dvsOperationSupportedField;
            }
            set {
                this.dvsOperationSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dvsOperationSupportedSpecified {
            get {
                return this.dvsOperationSupportedFieldSpecified;
            }
            set {
                this.dvsOperationSupportedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool dvPortGroupOperationSupported {
            get {
                return this.dvPortGroupOperationSupportedField;
            }
            set {
                this.dvPortGroupOperationSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dvPortGroupOperationSupportedSpecified {
            get {
                return this.dvPortGroupOperationSupportedFieldSpecified;
            }
            set {
                this.dvPortGroupOperationSupportedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool dvPortOperationSupported {
            get {
                return this.dvPortOperationSupportedField;
            }
            set {
                this.dvPortOperationSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dvPortOperationSupportedSpecified {
            get {
                return this.dvPortOperationSupportedFieldSpecified;
            }
            set {
                this.dvPortOperationSupportedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("compatibleHostComponentProductInfo")]
        public DistributedVirtualSwitchHostProductSpec[] compatibleHostComponentProductInfo {
            get {
                return this.compatibleHostComponentProductInfoField;
            }
            set {
                this.compatibleHostComponentProductInfoField = value;
            }
        }
        
        /// <remarks/>
        public DVSFeatureCapability featuresSupported {
            get {
                return this.featuresSupportedField;
            }
            set {
                this.featuresSupportedField = value;
            }
        }
    }
}
