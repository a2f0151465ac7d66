namespace VimApi {
    using System.Xml.Serialization;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class DVSFeatureCapability : DynamicData {
        
        private bool networkResourceManagementSupportedField;
        
        private bool vmDirectPathGen2SupportedField;
        
        private string[] nicTeamingPolicyField;
        
        private int networkResourcePoolHighShareValueField;
        
        private bool networkResourcePoolHighShareValueFieldSpecified;
        
        private DVSNetworkResourceManagementCapability networkResourceManagementCapabilityField;
        
        private DVSHealthCheckCapability healthCheckCapabilityField;
        
        private DVSRollbackCapability rollbackCapabilityField;
        
        private DVSBackupRestoreCapability backupRestoreCapabilityField;
        
        private bool networkFilterSupportedField;
        
        private bool networkFilterSupportedFieldSpecified;
        
        private bool macLearningSupportedField;
        
        private bool macLearningSupportedFieldSpecified;
        
        /// <remarks/>
        public bool networkResourceManagementSupported {
            get {
                return this.networkResourceManagementSupportedField;
            }
            set {
                this.networkResourceManagementSupportedField = value;
            }
        }
        
        /// <remarks/>
        public bool vmDirectPathGen2Supported {
            get {
                return this.vmDirectPathGen2SupportedField;
            }
            set {
                this.vmDirectPathGen2SupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("nicTeamingPolicy")]
        public string[] nicTeamingPolicy {
            get {
                return this.nicTeamingPolicyField;
            }
            set {
                this.nicTeamingPolicyField = value;
            }
        }
        
        /// <remarks/>
        public int networkResourcePoolHighShareValue {
            get {
                return this.networkResourcePoolHighShareValueField;
            }
            set {
                this.networkResourcePoolHighShareValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool networkResourcePoolHighShareValueSpecified {
            get {
                return this.networkResourcePoolHighShareValueFieldSpecified;
            }
            set {
                this.networkResourcePoolHighShareValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public DVSNetworkResourceManagementCapability networkResourceManagementCapability {
            get {
                return this.networkResourceManagementCapabilityField;
            }
            set {
                this.networkResourceManagementCapabilityField = value;
            }
        }
        
        /// <remarks/>
        public DVSHealthCheckCapability healthCheckCapability {
            get {
                return this.healthCheckCapabilityField;
            }
            set {
                this.healthCheckCapabilityField = value;
            }
        }
        
        /// <remarks/>
        public DVSRollbackCapability rollbackCapability {
            get {
                return this.rollbackCapabilityField;
            }
            set {
                this.rollbackCapabilityField = value;
            }
        }
        
        /// <remarks/>
        public DVSBackupRestoreCapability backupRestoreCapability {
            get {
                return this.backupRestoreCapabilityField;
            }
            set {
                this.backupRestoreCapabilityField = value;
            }
        }
        
        /// <remarks/>
        public bool networkFilterSupported {
            get {
                return this.networkFilterSupportedField;
            }
            set {
                this.networkFilterSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool networkFilterSupportedSpecified {
            get {
                return this.networkFilterSupportedFieldSpecified;
            }
            set {
                this.networkFilterSupportedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool macLearningSupported {
            get {
                return this.macLearningSupportedField;
            }
            set {
                this.macLearningSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool macLearningSupportedSpecified {
            get {
                return this.macLearningSupportedFieldSpecified;
            }
            set {
                this.macLearningSupportedFieldSpecified = value;
            }
        }
    }
}
