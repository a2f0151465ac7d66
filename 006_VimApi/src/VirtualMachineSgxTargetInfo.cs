namespace VimApi {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class VirtualMachineSgxTargetInfo : VirtualMachineTargetInfo {
        
        private long maxEpcSizeField;
        
        private string[] flcModesField;
        
        private string[] lePubKeyHashesField;

        /// <remarks/>
        public long maxEpcSize {
            get {
                return this.maxEpcSizeField;
            }
            set {
                this.maxEpcSizeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("flcModes")]
        public string[] flcModes {
            get {
                return this.flcModesField;
            }
            set {
                this.flcModesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("lePubKeyHashes")]
        public string[] lePubKeyHashes {
            get {
                return this.lePubKeyHashesField;
            }
            set {
                this.lePubKeyHashesField = value;
            }
        }
    }
}
