namespace VimApi {
    using System.Xml.Serialization;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class HostSystemReconnectSpec : DynamicData {
        
        private bool syncStateField;
        
        private bool syncStateFieldSpecified;
        
        /// <remarks/>
        public bool syncState {
            get {
                return this.syncStateField;
            }
            set {
                this.syncStateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool syncStateSpecified {
            get {
                return this.syncStateFieldSpecified;
            }
            set {
                this.syncStateFieldSpecified = value;
            }
        }
    }
}
