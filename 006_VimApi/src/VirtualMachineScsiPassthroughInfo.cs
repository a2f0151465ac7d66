namespace VimApi {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class VirtualMachineScsiPassthroughInfo : VirtualMachineTargetInfo {
        
        private string scsiClassField;
        
        private string vendorField;
        
        private int physicalUnitNumberField;

        /// <remarks/>
        public string scsiClass {
            get {
                return this.scsiClassField;
            }
            set {
                this.scsiClassField = value;
            }
        }
        
        /// <remarks/>
        public string vendor {
            get {
                return this.vendorField;
            }
            set {
                this.vendorField = value;
            }
        }
        
        /// <remarks/>
        public int physicalUnitNumber {
            get {
                return this.physicalUnitNumberField;
            }
            set {
                this.physicalUnitNumberField = value;
            }
        }
    }
}
