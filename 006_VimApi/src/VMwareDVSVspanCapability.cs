namespace VimApi {
    using System.Xml.Serialization;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class VMwareDVSVspanCapability : DynamicData {
        
        private bool mixedDestSupportedField;
        
        private bool dvportSupportedField;
        
        private bool remoteSourceSupportedField;
        
        private bool remoteDestSupportedField;
        
        private bool encapRemoteSourceSupportedField;
        
        private bool erspanProtocolSupportedField;
        
        private bool erspanProtocolSupportedFieldSpecified;
        
        private bool mirrorNetstackSupportedField;
        
        private bool mirrorNetstackSupportedFieldSpecified;
        
        /// <remarks/>
        public bool mixedDestSupported {
            get {
                return this.mixedDestSupportedField;
            }
            set {
                this.mixedDestSupportedField = value;
            }
        }
        
        /// <remarks/>
        public bool dvportSupported {
            get {
                return this.dvportSupportedField;
            }
            set {
                this.dvportSupportedField = value;
            }
        }
        
        /// <remarks/>
        public bool remoteSourceSupported {
            get {
                return this.remoteSourceSupportedField;
            }
            set {
                this.remoteSourceSupportedField = value;
            }
        }
        
        /// <remarks/>
        public bool remoteDestSupported {
            get {
                return this.remoteDestSupportedField;
            }
            set {
                this.remoteDestSupportedField = value;
            }
        }
        
        /// <remarks/>
        public bool encapRemoteSourceSupported {
            get {
                return this.encapRemoteSourceSupportedField;
            }
            set {
                this.encapRemoteSourceSupportedField = value;
            }
        }
        
        /// <remarks/>
        public bool erspanProtocolSupported {
            get {
                return this.erspanProtocolSupportedField;
            }
            set {
                this.erspanProtocolSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool erspanProtocolSupportedSpecified {
            get {
                return this.erspanProtocolSupportedFieldSpecified;
            }
            set {
                this.erspanProtocolSupportedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool mirrorNetstackSupported {
            get {
                return this.mirrorNetstackSupportedField;
            }
            set {
                this.mirrorNetstackSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool mirrorNetstackSupportedSpecified {
            get {
                return this.mirrorNetstackSupportedFieldSpecified;
            }
            set {
                this.mirrorNetstackSupportedFieldSpecified = value;
            }
        }
    }
}
