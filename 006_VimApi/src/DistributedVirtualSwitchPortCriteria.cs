namespace VimApi {
    using System.Xml.Serialization;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class DistributedVirtualSwitchPortCriteria : DynamicData {
        
        private bool connectedField;
        
        private bool connectedFieldSpecified;
        
        private bool activeField;
        
        private bool activeFieldSpecified;
        
        private bool uplinkPortField;
        
        private bool uplinkPortFieldSpecified;
        
        private bool nsxPortField;
        
        private bool nsxPortFieldSpecified;
        
        private ManagedObjectReference scopeField;
        
        private string[] portgroupKeyField;
        
        private bool insideField;
        
        private bool insideFieldSpecified;
        
        private string[] portKeyField;
        
        private ManagedObjectReference[] hostField;
        
        /// <remarks/>
        public bool connected {
            get {
                return this.connectedField;
            }
            set {
                this.connectedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool connectedSpecified {
            get {
                return this.connectedFieldSpecified;
            }
            set {
                this.connectedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool active {
            get {
                return this.activeField;
            }
            set {
                this.activeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool activeSpecified {
            get {
                return this.activeFieldSpecified;
            }
            set {
                this.activeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool uplinkPort {
            get {
                return this.uplinkPortField;
            }
            set {
                this.uplinkPortField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool uplinkPortSpecified {
            get {
                return this.uplinkPortFieldSpecified;
            }
            set {
                this.uplinkPortFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool nsxPort {
            get {
                return this.nsxPortField;
            }
            set {
                this.nsxPortField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool nsxPortSpecified {
            get {
                return this.nsxPortFieldSpecified;
            }
            set {
                this.nsxPortFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public ManagedObjectReference scope {
            get {
                return this.scopeField;
            }
            set {
                this.scopeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("portgroupKey")]
        public string[] portgroupKey {
            get {
                return this.portgroupKeyField;
            }
            set {
                this.portgroupKeyField = value;
            }
        }
        
        /// <remarks/>
        public bool inside {
            get {
                return this.insideField;
            }
            set {
                this.insideField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool insideSpecified {
            get {
                return this.insideFieldSpecified;
            }
            set {
                this.insideFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("portKey")]
        public string[] portKey {
            get {
                return this.portKeyField;
            }
            set {
                this.portKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("host")]
        public ManagedObjectReference[] host {
            get {
                return this.hostField;
            }
            set {
                this.hostField = value;
            }
        }
    }
}
