namespace VimApi {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class HostPciDevice : DynamicData {
        
        private string idField;
        
        private short classIdField;
        
        private sbyte busField;
        
        private sbyte slotField;
        
        private sbyte functionField;
        
        private short vendorIdField;
        
        private short subVendorIdField;
        
        private string vendorNameField;
        
        private short deviceIdField;
        
        private short subDeviceIdField;
        
        private string parentBridgeField;
        
        private string deviceNameField;

        /// <remarks/>
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public short classId {
            get {
                return this.classIdField;
            }
            set {
                this.classIdField = value;
            }
        }
        
        /// <remarks/>
        public sbyte bus {
            get {
                return this.busField;
            }
            set {
                this.busField = value;
            }
        }
        
        /// <remarks/>
        public sbyte slot {
            get {
                return this.slotField;
            }
            set {
                this.slotField = value;
            }
        }
        
        /// <remarks/>
        public sbyte function {
            get {
                return this.functionField;
            }
            set {
                this.functionField = value;
            }
        }
        
        /// <remarks/>
        public short vendorId {
            get {
                return this.vendorIdField;
            }
            set {
                this.vendorIdField = value;
            }
        }
        
        /// <remarks/>
        public short subVendorId {
            get {
                return this.subVendorIdField;
            }
            set {
                this.subVendorIdField = value;
            }
        }
        
        /// <remarks/>
        public string vendorName {
            get {
                return this.vendorNameField;
            }
            set {
                this.vendorNameField = value;
            }
        }
        
        /// <remarks/>
        public short deviceId {
            get {
                return this.deviceIdField;
            }
            set {
                this.deviceIdField = value;
            }
        }
        
        /// <remarks/>
        public short subDeviceId {
            get {
                return this.subDeviceIdField;
            }
            set {
                this.subDeviceIdField = value;
            }
        }
        
        /// <remarks/>
        public string parentBridge {
            get {
                return this.parentBridgeField;
            }
            set {
                this.parentBridgeField = value;
            }
        }
        
        /// <remarks/>
        public string deviceName {
            get {
                return this.deviceNameField;
            }
            set {
                this.deviceNameField = value;
            }
        }
    }
}
