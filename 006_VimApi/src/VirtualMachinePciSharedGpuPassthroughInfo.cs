namespace VimApi {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class VirtualMachinePciSharedGpuPassthroughInfo : VirtualMachineTargetInfo {
        
        private string vgpuField;

        /// <remarks/>
        public string vgpu {
            get {
                return this.vgpuField;
            }
            set {
                this.vgpuField = value;
            }
        }
    }
}
