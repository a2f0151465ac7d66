namespace VimApi {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class VirtualMachineStorageSummary : DynamicData {
        
        private long committedField;
        
        private long uncommittedField;
        
        private long unsharedField;
        
        private System.DateTime timestampField;

        /// <remarks/>
        public long committed {
            get {
                return this.committedField;
            }
            set {
                this.committedField = value;
            }
        }
        
        /// <remarks/>
        public long uncommitted {
            get {
                return this.uncommittedField;
            }
            set {
                this.uncommittedField = value;
            }
        }
        
        /// <remarks/>
        public long unshared {
            get {
                return this.unsharedField;
            }
            set {
                this.unsharedField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime timestamp {
            get {
                return this.timestampField;
            }
            set {
                this.timestampField = value;
            }
        }
    }
}
