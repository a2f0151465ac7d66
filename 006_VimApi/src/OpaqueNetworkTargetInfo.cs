namespace VimApi {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class OpaqueNetworkTargetInfo : VirtualMachineTargetInfo {
        
        private OpaqueNetworkSummary networkField;
        
        private bool networkReservationSupportedField;
        
        private bool networkReservationSupportedFieldSpecified;

        /// <remarks/>
        public OpaqueNetworkSummary network {
            get {
                return this.networkField;
            }
            set {
                this.networkField = value;
            }
        }
        
        /// <remarks/>
        public bool networkReservationSupported {
            get {
                return this.networkReservationSupportedField;
            }
            set {
                this.networkReservationSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool networkReservationSupportedSpecified {
            get {
                return this.networkReservationSupportedFieldSpecified;
            }
            set {
                this.networkReservationSupportedFieldSpecified = value;
            }
        }
    }
}
