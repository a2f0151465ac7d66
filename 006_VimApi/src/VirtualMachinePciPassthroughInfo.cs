namespace VimApi {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class VirtualMachinePciPassthroughInfo : VirtualMachineTargetInfo {
        
        private HostPciDevice pciDeviceField;
        
        private string systemIdField;

        /// <remarks/>
        public HostPciDevice pciDevice {
            get {
                return this.pciDeviceField;
            }
            set {
                this.pciDeviceField = value;
            }
        }
        
        /// <remarks/>
        public string systemId {
            get {
                return this.systemIdField;
            }
            set {
                this.systemIdField = value;
            }
        }
    }
}
