namespace VimApi {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class VirtualMachineGuestSummary : DynamicData {
        
        private string guestIdField;
        
        private string guestFullNameField;
        
        private VirtualMachineToolsStatus toolsStatusField;
        
        private bool toolsStatusFieldSpecified;
        
        private string toolsVersionStatusField;
        
        private string toolsVersionStatus2Field;
        
        private string toolsRunningStatusField;
        
        private string hostNameField;
        
        private string ipAddressField;
        
        private string hwVersionField;

        /// <remarks/>
        public string guestId {
            get {
                return this.guestIdField;
            }
            set {
                this.guestIdField = value;
            }
        }
        
        /// <remarks/>
        public string guestFullName {
            get {
                return this.guestFullNameField;
            }
            set {
                this.guestFullNameField = value;
            }
        }
        
        /// <remarks/>
        public VirtualMachineToolsStatus toolsStatus {
            get {
                return this.toolsStatusField;
            }
            set {
                this.toolsStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool toolsStatusSpecified {
            get {
                return this.toolsStatusFieldSpecified;
            }
            set {
                this.toolsStatusFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string toolsVersionStatus {
            get {
                return this.toolsVersionStatusField;
            }
            set {
                this.toolsVersionStatusField = value;
            }
        }
        
        /// <remarks/>
        public string toolsVersionStatus2 {
            get {
                return this.toolsVersionStatus2Field;
            }
            set {
                this.toolsVersionStatus2Field = value;
            }
        }
        
        /// <remarks/>
        public string toolsRunningStatus {
            get {
                return this.toolsRunningStatusField;
            }
            set {
                this.toolsRunningStatusField = value;
            }
        }
        
        /// <remarks/>
        public string hostName {
            get {
                return this.hostNameField;
            }
            set {
                this.hostNameField = value;
            }
        }
        
        /// <remarks/>
        public string ipAddress {
            get {
                return this.ipAddressField;
            }
            set {
                this.ipAddressField = value;
            }
        }
        
        /// <remarks/>
        public string hwVersion {
            get {
                return this.hwVersionField;
            }
            set {
                this.hwVersionField = value;
            }
        }
    }
}
