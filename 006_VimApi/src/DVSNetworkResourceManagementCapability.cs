namespace VimApi {
    using System.Xml.Serialization;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class DVSNetworkResourceManagementCapability : DynamicData {
        
        private bool networkResourceManagementSupportedField;
        
        private int networkResourcePoolHighShareValueField;
        
        private bool qosSupportedField;
        
        private bool userDefinedNetworkResourcePoolsSupportedField;
        
        private bool networkResourceControlVersion3SupportedField;
        
        private bool networkResourceControlVersion3SupportedFieldSpecified;
        
        private bool userDefinedInfraTrafficPoolSupportedField;
        
        private bool userDefinedInfraTrafficPoolSupportedFieldSpecified;
        
        /// <remarks/>
        public bool networkResourceManagementSupported {
            get {
                return this.networkResourceManagementSupportedField;
            }
            set {
                this.networkResourceManagementSupportedField = value;
            }
        }
        
        /// <remarks/>
        public int networkResourcePoolHighShareValue {
            get {
                return this.networkResourcePoolHighShareValueField;
            }
            set {
                this.networkResourcePoolHighShareValueField = value;
            }
        }
        
        /// <remarks/>
        public bool qosSupported {
            get {
                return this.qosSupportedField;
            }
            set {
                this.qosSupportedField = value;
            }
        }
        
        /// <remarks/>
        public bool userDefinedNetworkResourcePoolsSupported {
            get {
                return this.userDefinedNetworkResourcePoolsSupportedField;
            }
            set {
                this.userDefinedNetworkResourcePoolsSupportedField = value;
            }
        }
        
        /// <remarks/>
        public bool networkResourceControlVersion3Supported {
            get {
                return this.networkResourceControlVersion3SupportedField;
            }
            set {
                this.networkResourceControlVersion3SupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool networkResourceControlVersion3SupportedSpecified {
            get {
                return this.networkResourceControlVersion3SupportedFieldSpecified;
            }
            set {
                this.networkResourceControlVersion3SupportedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool userDefinedInfraTrafficPoolSupported {
            get {
                return this.userDefinedInfraTrafficPoolSupportedField;
            }
            set {
                this.userDefinedInfraTrafficPoolSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool userDefinedInfraTrafficPoolSupportedSpecified {
            get {
                return this.userDefinedInfraTrafficPoolSupportedFieldSpecified;
            }
            set {
                this.userDefinedInfraTrafficPoolSupportedFieldSpecified = value;
            }
        }
    }
}
