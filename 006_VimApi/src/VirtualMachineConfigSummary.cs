namespace VimApi {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class VirtualMachineConfigSummary : DynamicData {
        
        private string nameField;
        
        private bool templateField;
        
        private string vmPathNameField;
        
        private int memorySizeMBField;
        
        private bool memorySizeMBFieldSpecified;
        
        private int cpuReservationField;
        
        private bool cpuReservationFieldSpecified;
        
        private int memoryReservationField;
        
        private bool memoryReservationFieldSpecified;
        
        private int numCpuField;
        
        private bool numCpuFieldSpecified;
        
        private int numEthernetCardsField;
        
        private bool numEthernetCardsFieldSpecified;
        
        private int numVirtualDisksField;
        
        private bool numVirtualDisksFieldSpecified;
        
        private string uuidField;
        
        private string instanceUuidField;
        
        private string guestIdField;
        
        private string guestFullNameField;
        
        private string annotationField;
        
        private VAppProductInfo productField;
        
        private bool installBootRequiredField;
        
        private bool installBootRequiredFieldSpecified;
        
        private FaultToleranceConfigInfo ftInfoField;
        
        private ManagedByInfo managedByField;
        
        private bool tpmPresentField;
        
        private bool tpmPresentFieldSpecified;
        
        private int numVmiopBackingsField;
        
        private bool numVmiopBackingsFieldSpecified;
        
        private string hwVersionField;

        /// <remarks/>
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public bool template {
            get {
                return this.templateField;
            }
            set {
                this.templateField = value;
            }
        }
        
        /// <remarks/>
        public string vmPathName {
            get {
                return this.vmPathNameField;
            }
            set {
                this.vmPathNameField = value;
            }
        }
        
        /// <remarks/>
        public int memorySizeMB {
            get {
                return this.memorySizeMBField;
            }
            set {
                this.memorySizeMBField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool memorySizeMBSpecified {
            get {
                return this.memorySizeMBFieldSpecified;
            }
            set {
                this.memorySizeMBFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int cpuReservation {
            get {
                return this.cpuReservationField;
            }
            set {
                this.cpuReservationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool cpuReservationSpecified {
            get {
                return this.cpuReservationFieldSpecified;
            }
            set {
                this.cpuReservationFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int memoryReservation {
            get {
                return this.memoryReservationField;
            }
            set {
                this.memoryReservationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool memoryReservationSpecified {
            get {
                return this.memoryReservationFieldSpecified;
            }
            set {
                this.memoryReservationFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int numCpu {
            get {
                return this.numCpuField;
            }
            set {
                this.numCpuField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numCpuSpecified {
            get {
                return this.numCpuFieldSpecified;
            }
            set {
                this.numCpuFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int numEthernetCards {
            get {
                return this.numEthernetCardsField;
            }
            set {
                this.numEthernetCardsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numEthernetCardsSpecified {
            get {
                return this.numEthernetCardsFieldSpecified;
            }
            set {
                this.numEthernetCardsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int numVirtualDisks {
            get {
                return this.numVirtualDisksField;
            }
            set {
                this.numVirtualDisksField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numVirtualDisksSpecified {
            get {
                return this.numVirtualDisksFieldSpecified;
            }
            set {
                this.numVirtualDisksFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string uuid {
            get {
                return this.uuidField;
            }
            set {
                this.uuidField = value;
            }
        }
        
        /// <remarks/>
        public string instanceUuid {
            get {
                return this.instanceUuidField;
            }
            set {
                this.instanceUuidField = value;
            }
        }
        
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
        public string annotation {
            get {
                return this.annotationField;
            }
            set {
                this.annotationField = value;
            }
        }
        
        /// <remarks/>
        public VAppProductInfo product {
            get {
                return this.productField;
            }
            set {
                this.productField = value;
            }
        }
        
        /// <remarks/>
        public bool installBootRequired {
            get {
                return this.installBootRequiredField;
            }
            set {
                this.installBootRequiredField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool installBootRequiredSpecified {
            get {
                return this.installBootRequiredFieldSpecified;
            }
            set {
                this.installBootRequiredFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public FaultToleranceConfigInfo ftInfo {
            get {
                return this.ftInfoField;
            }
            set {
                this.ftInfoField = value;
            }
        }
        
        /// <remarks/>
        public ManagedByInfo managedBy {
            get {
                return this.managedByField;
            }
            set {
                this.managedByField = value;
            }
        }
        
        /// <remarks/>
        public bool tpmPresent {
            get {
                return this.tpmPresentField;
            }
            set {
                this.tpmPresentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool tpmPresentSpecified {
            get {
                return this.tpmPresentFieldSpecified;
            }
            set {
                this.tpmPresentFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int numVmiopBackings {
            get {
                return this.numVmiopBackingsField;
            }
            set {
                this.numVmiopBackingsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numVmiopBackingsSpecified {
            get {
                return this.numVmiopBackingsFieldSpecified;
            }
            set {
                this.numVmiopBackingsFieldSpecified = value;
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
