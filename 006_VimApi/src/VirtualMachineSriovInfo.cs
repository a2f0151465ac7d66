namespace VimApi {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class VirtualMachineSriovInfo : VirtualMachinePciPassthroughInfo {
        
        private bool virtualFunctionField;
        
        private string pnicField;
        
        private VirtualMachineSriovDevicePoolInfo devicePoolField;

        /// <remarks/>
        public bool virtualFunction {
            get {
                return this.virtualFunctionField;
            }
            set {
                this.virtualFunctionField = value;
            }
        }
        
        /// <remarks/>
        public string pnic {
            get {
                return this.pnicField;
            }
            set {
                this.pnicField = value;
            }
        }
        
        /// <remarks/>
        public VirtualMachineSriovDevicePoolInfo devicePool {
            get {
                return this.devicePoolField;
            }
            set {
                this.devicePoolField = value;
            }
        }
    }
}
