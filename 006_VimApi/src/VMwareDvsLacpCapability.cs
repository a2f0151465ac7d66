namespace VimApi {
    using System.Xml.Serialization;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class VMwareDvsLacpCapability : DynamicData {
        
        private bool lacpSupportedField;
        
        private bool lacpSupportedFieldSpecified;
        
        private bool multiLacpGroupSupportedField;
        
        private bool multiLacpGroupSupportedFieldSpecified;
        
        /// <remarks/>
        public bool lacpSupported {
            get {
                return this.lacpSupportedField;
            }
            set {
                this.lacpSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lacpSupportedSpecified {
            get {
                return this.lacpSupportedFieldSpecified;
            }
            set {
                this.lacpSupportedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool multiLacpGroupSupported {
            get {
                return this.multiLacpGroupSupportedField;
            }
            set {
                this.multiLacpGroupSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool multiLacpGroupSupportedSpecified {
            get {
                return this.multiLacpGroupSupportedFieldSpecified;
            }
            set {
                this.multiLacpGroupSupportedFieldSpecified = value;
            }
        }
    }
}
