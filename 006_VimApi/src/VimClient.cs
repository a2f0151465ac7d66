namespace VimApi {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class DatacenterBasicConnectInfo : DynamicData {
        
        private string hostnameField;
        
        private LocalizedMethodFault errorField;
        
        private string serverIpField;
        
        private int numVmField;
        
        private bool numVmFieldSpecified;
        
        private int numPoweredOnVmField;
        
        private bool numPoweredOnVmFieldSpecified;
        
        private AboutInfo hostProductInfoField;
        
        private string hardwareVendorField;
        
        private string hardwareModelField;
        
        /// <remarks/>
        public string hostname {
            get {
                return this.hostnameField;
            }
            set {
                this.hostnameField = value;
            }
        }
        
        /// <remarks/>
        public LocalizedMethodFault error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
        
        /// <remarks/>
        public string serverIp {
            get {
                return this.serverIpField;
            }
            set {
                this.serverIpField = value;
            }
        }
        
        /// <remarks/>
        public int numVm {
            get {
                return this.numVmField;
            }
            set {
                this.numVmField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numVmSpecified {
            get {
                return this.numVmFieldSpecified;
            }
            set {
                this.numVmFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int numPoweredOnVm {
            get {
                return this.numPoweredOnVmField;
            }
            set {
                this.numPoweredOnVmField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numPoweredOnVmSpecified {
            get {
                return this.numPoweredOnVmFieldSpecified;
            }
            set {
                this.numPoweredOnVmFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public AboutInfo hostProductInfo {
            get {
                return this.hostProductInfoField;
            }
            set {
                this.hostProductInfoField = value;
            }
        }
        
        /// <remarks/>
        public string hardwareVendor {
            get {
                return this.hardwareVendorField;
            }
            set {
                this.hardwareVendorField = value;
            }
        }
        
        /// <remarks/>
        public string hardwareModel {
            get {
                return this.hardwareModelField;
            }
            set {
                this.hardwareModelField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class PrivilegePolicyDef : DynamicData {
        
        private string createPrivilegeField;
        
        private string readPrivilegeField;
        
        private string updatePrivilegeField;
        
        private string deletePrivilegeField;
        
        /// <remarks/>
        public string createPrivilege {
            get {
                return this.createPrivilegeField;
            }
            set {
                this.createPrivilegeField = value;
            }
        }
        
        /// <remarks/>
        public string readPrivilege {
            get {
                return this.readPrivilegeField;
            }
            set {
                this.readPrivilegeField = value;
            }
        }
        
        /// <remarks/>
        public string updatePrivilege {
            get {
                return this.updatePrivilegeField;
            }
            set {
                this.updatePrivilegeField = value;
            }
        }
        
        /// <remarks/>
        public string deletePrivilege {
            get {
                return this.deletePrivilegeField;
            }
            set {
                this.deletePrivilegeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class CustomFieldDef : DynamicData {
        
        private int keyField;
        
        private string nameField;
        
        private string typeField;
        
        private string managedObjectTypeField;
        
        private PrivilegePolicyDef fieldDefPrivilegesField;
        
        private PrivilegePolicyDef fieldInstancePrivilegesField;
        
        /// <remarks/>
        public int key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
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
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        public string managedObjectType {
            get {
                return this.managedObjectTypeField;
            }
            set {
                this.managedObjectTypeField = value;
            }
        }
        
        /// <remarks/>
        public PrivilegePolicyDef fieldDefPrivileges {
            get {
                return this.fieldDefPrivilegesField;
            }
            set {
                this.fieldDefPrivilegesField = value;
            }
        }
        
        /// <remarks/>
        public PrivilegePolicyDef fieldInstancePrivileges {
            get {
                return this.fieldInstancePrivilegesField;
            }
            set {
                this.fieldInstancePrivilegesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class ClusterComputeResourceValidationResultBase : DynamicData {
        
        private LocalizableMessage[] infoField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("info")]
        public LocalizableMessage[] info {
            get {
                return this.infoField;
            }
            set {
                this.infoField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class ClusterComputeResourceDVSConfigurationValidation : ClusterComputeResourceValidationResultBase {
        
        private bool isDvsValidField;
        
        private bool isDvpgValidField;
        
        /// <remarks/>
        public bool isDvsValid {
            get {
                return this.isDvsValidField;
            }
            set {
                this.isDvsValidField = value;
            }
        }
        
        /// <remarks/>
        public bool isDvpgValid {
            get {
                return this.isDvpgValidField;
            }
            set {
                this.isDvpgValidField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class ClusterComputeResourceHostConfigurationValidation : ClusterComputeResourceValidationResultBase {
        
        private ManagedObjectReference hostField;
        
        private bool isDvsSettingValidField;
        
        private bool isDvsSettingValidFieldSpecified;
        
        private bool isVmknicSettingValidField;
        
        private bool isVmknicSettingValidFieldSpecified;
        
        private bool isNtpSettingValidField;
        
        private bool isNtpSettingValidFieldSpecified;
        
        private bool isLockdownModeValidField;
        
        private bool isLockdownModeValidFieldSpecified;
        
        /// <remarks/>
        public ManagedObjectReference host {
            get {
                return this.hostField;
            }
            set {
                this.hostField = value;
            }
        }
        
        /// <remarks/>
        public bool isDvsSettingValid {
            get {
                return this.isDvsSettingValidField;
            }
            set {
                this.isDvsSettingValidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool isDvsSettingValidSpecified {
            get {
                return this.isDvsSettingValidFieldSpecified;
            }
            set {
                this.isDvsSettingValidFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool isVmknicSettingValid {
            get {
                return this.isVmknicSettingValidField;
            }
            set {
                this.isVmknicSettingValidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool isVmknicSettingValidSpecified {
            get {
                return this.isVmknicSettingValidFieldSpecified;
            }
            set {
                this.isVmknicSettingValidFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool isNtpSettingValid {
            get {
                return this.isNtpSettingValidField;
            }
            set {
                this.isNtpSettingValidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool isNtpSettingValidSpecified {
            get {
                return this.isNtpSettingValidFieldSpecified;
            }
            set {
                this.isNtpSettingValidFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool isLockdownModeValid {
            get {
                return this.isLockdownModeValidField;
            }
            set {
                this.isLockdownModeValidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool isLockdownModeValidSpecified {
            get {
                return this.isLockdownModeValidFieldSpecified;
            }
            set {
                this.isLockdownModeValidFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class ClusterComputeResourceHostConfigurationInput : DynamicData {
        
        private ManagedObjectReference hostField;
        
        private ClusterComputeResourceHostVmkNicInfo[] hostVmkNicsField;
        
        private bool allowedInNonMaintenanceModeField;
        
        private bool allowedInNonMaintenanceModeFieldSpecified;
        
        /// <remarks/>
        public ManagedObjectReference host {
            get {
                return this.hostField;
            }
            set {
                this.hostField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("hostVmkNics")]
        public ClusterComputeResourceHostVmkNicInfo[] hostVmkNics {
            get {
                return this.hostVmkNicsField;
            }
            set {
                this.hostVmkNicsField = value;
            }
        }
        
        /// <remarks/>
        public bool allowedInNonMaintenanceMode {
            get {
                return this.allowedInNonMaintenanceModeField;
            }
            set {
                this.allowedInNonMaintenanceModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool allowedInNonMaintenanceModeSpecified {
            get {
                return this.allowedInNonMaintenanceModeFieldSpecified;
            }
            set {
                this.allowedInNonMaintenanceModeFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class ClusterComputeResourceHostVmkNicInfo : DynamicData {
        
        private HostVirtualNicSpec nicSpecField;
        
        private string serviceField;
        
        /// <remarks/>
        public HostVirtualNicSpec nicSpec {
            get {
                return this.nicSpecField;
            }
            set {
                this.nicSpecField = value;
            }
        }
        
        /// <remarks/>
        public string service {
            get {
                return this.serviceField;
            }
            set {
                this.serviceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class UserPrivilegeResult : DynamicData {
        
        private ManagedObjectReference entityField;
        
        private string[] privilegesField;
        
        /// <remarks/>
        public ManagedObjectReference entity {
            get {
                return this.entityField;
            }
            set {
                this.entityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("privileges")]
        public string[] privileges {
            get {
                return this.privilegesField;
            }
            set {
                this.privilegesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class EntityPrivilege : DynamicData {
        
        private ManagedObjectReference entityField;
        
        private PrivilegeAvailability[] privAvailabilityField;
        
        /// <remarks/>
        public ManagedObjectReference entity {
            get {
                return this.entityField;
            }
            set {
                this.entityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("privAvailability")]
        public PrivilegeAvailability[] privAvailability {
            get {
                return this.privAvailabilityField;
            }
            set {
                this.privAvailabilityField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class PrivilegeAvailability : DynamicData {
        
        private string privIdField;
        
        private bool isGrantedField;
        
        /// <remarks/>
        public string privId {
            get {
                return this.privIdField;
            }
            set {
                this.privIdField = value;
            }
        }
        
        /// <remarks/>
        public bool isGranted {
            get {
                return this.isGrantedField;
            }
            set {
                this.isGrantedField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class AuthorizationPrivilege : DynamicData {
        
        private string privIdField;
        
        private bool onParentField;
        
        private string nameField;
        
        private string privGroupNameField;
        
        /// <remarks/>
        public string privId {
            get {
                return this.privIdField;
            }
            set {
                this.privIdField = value;
            }
        }
        
        /// <remarks/>
        public bool onParent {
            get {
                return this.onParentField;
            }
            set {
                this.onParentField = value;
            }
        }
        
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
        public string privGroupName {
            get {
                return this.privGroupNameField;
            }
            set {
                this.privGroupNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class AuthorizationRole : DynamicData {
        
        private int roleIdField;
        
        private bool systemField;
        
        private string nameField;
        
        private Description infoField;

        private string[] privilegeField;
        
        /// <remarks/>
        public int roleId {
            get {
                return this.roleIdField;
            }
            set {
                this.roleIdField = value;
            }
        }
        
        /// <remarks/>
        public bool system {
            get {
                return this.systemField;
            }
            set {
                this.systemField = value;
            }
        }
        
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
        public Description info {
            get {
                return this.infoField;
            }
            set {
                this.infoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("privilege")]
        public string[] privilege {
            get {
                return this.privilegeField;
            }
            set {
                this.privilegeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class RetrieveOptions : DynamicData {
        
        private int maxObjectsField;
        
        private bool maxObjectsFieldSpecified;
        
        /// <remarks/>
        public int maxObjects {
            get {
                return this.maxObjectsField;
            }
            set {
                this.maxObjectsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool maxObjectsSpecified {
            get {
                return this.maxObjectsFieldSpecified;
            }
            set {
                this.maxObjectsFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class WaitOptions : DynamicData {
        
        private int maxWaitSecondsField;
        
        private bool maxWaitSecondsFieldSpecified;
        
        private int maxObjectUpdatesField;
        
        private bool maxObjectUpdatesFieldSpecified;
        
        /// <remarks/>
        public int maxWaitSeconds {
            get {
                return this.maxWaitSecondsField;
            }
            set {
                this.maxWaitSecondsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool maxWaitSecondsSpecified {
            get {
                return this.maxWaitSecondsFieldSpecified;
            }
            set {
                this.maxWaitSecondsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int maxObjectUpdates {
            get {
                return this.maxObjectUpdatesField;
            }
            set {
                this.maxObjectUpdatesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool maxObjectUpdatesSpecified {
            get {
                return this.maxObjectUpdatesFieldSpecified;
            }
            set {
                this.maxObjectUpdatesFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TraversalSpec))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class SelectionSpec : DynamicData {
        
        private string nameField;
        
        /// <remarks/>
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class TraversalSpec : SelectionSpec {
        
        private string typeField;
        
        private string pathField;
        
        private bool skipField;
        
        private bool skipFieldSpecified;
        
        private SelectionSpec[] selectSetField;
        
        /// <remarks/>
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        public string path {
            get {
                return this.pathField;
            }
            set {
                this.pathField = value;
            }
        }
        
        /// <remarks/>
        public bool skip {
            get {
                return this.skipField;
            }
            set {
                this.skipField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool skipSpecified {
            get {
                return this.skipFieldSpecified;
            }
            set {
                this.skipFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("selectSet")]
        public SelectionSpec[] selectSet {
            get {
                return this.selectSetField;
            }
            set {
                this.selectSetField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class ObjectSpec : DynamicData {
        
        private ManagedObjectReference objField;
        
        private bool skipField;
        
        private bool skipFieldSpecified;
        
        private SelectionSpec[] selectSetField;
        
        /// <remarks/>
        public ManagedObjectReference obj {
            get {
                return this.objField;
            }
            set {
                this.objField = value;
            }
        }
        
        /// <remarks/>
        public bool skip {
            get {
                return this.skipField;
            }
            set {
                this.skipField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool skipSpecified {
            get {
                return this.skipFieldSpecified;
            }
            set {
                this.skipFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("selectSet")]
        public SelectionSpec[] selectSet {
            get {
                return this.selectSetField;
            }
            set {
                this.selectSetField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class PropertySpec : DynamicData {
        
        private string typeField;
        
        private bool allField;
        
        private bool allFieldSpecified;
        
        private string[] pathSetField;
        
        /// <remarks/>
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        public bool all {
            get {
                return this.allField;
            }
            set {
                this.allField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool allSpecified {
            get {
                return this.allFieldSpecified;
            }
            set {
                this.allFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("pathSet")]
        public string[] pathSet {
            get {
                return this.pathSetField;
            }
            set {
                this.pathSetField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class PropertyFilterSpec : DynamicData {
        
        private PropertySpec[] propSetField;
        
        private ObjectSpec[] objectSetField;
        
        private bool reportMissingObjectsInResultsField;
        
        private bool reportMissingObjectsInResultsFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("propSet")]
        public PropertySpec[] propSet {
            get {
                return this.propSetField;
            }
            set {
                this.propSetField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("objectSet")]
        public ObjectSpec[] objectSet {
            get {
                return this.objectSetField;
            }
            set {
                this.objectSetField = value;
            }
        }
        
        /// <remarks/>
        public bool reportMissingObjectsInResults {
            get {
                return this.reportMissingObjectsInResultsField;
            }
            set {
                this.reportMissingObjectsInResultsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool reportMissingObjectsInResultsSpecified {
            get {
                return this.reportMissingObjectsInResultsFieldSpecified;
            }
            set {
                this.reportMissingObjectsInResultsFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class RetrieveSnapshotDetailsRequestType {
        
        private ManagedObjectReference _thisField;
        
        private ID idField;
        
        private ManagedObjectReference datastoreField;
        
        private ID snapshotIdField;

        /// <remarks/>
        public ManagedObjectReference _this {
            get {
                return this._thisField;
            }
            set {
                this._thisField = value;
            }
        }
        
        /// <remarks/>
        public ID id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public ManagedObjectReference datastore {
            get {
                return this.datastoreField;
            }
            set {
                this.datastoreField = value;
            }
        }
        
        /// <remarks/>
        public ID snapshotId {
            get {
                return this.snapshotIdField;
            }
            set {
                this.snapshotIdField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class RevertVStorageObjectRequestType {
        
        private ManagedObjectReference _thisField;
        
        private ID idField;
        
        private ManagedObjectReference datastoreField;
        
        private ID snapshotIdField;

        /// <remarks/>
        public ManagedObjectReference _this {
            get {
                return this._thisField;
            }
            set {
                this._thisField = value;
            }
        }
        
        /// <remarks/>
        public ID id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public ManagedObjectReference datastore {
            get {
                return this.datastoreField;
            }
            set {
                this.datastoreField = value;
            }
        }
        
        /// <remarks/>
        public ID snapshotId {
            get {
                return this.snapshotIdField;
            }
            set {
                this.snapshotIdField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CreateDiskFromSnapshotRequestType {
        
        private ManagedObjectReference _thisField;
        
        private ID idField;
        
        private ManagedObjectReference datastoreField;
        
        private ID snapshotIdField;
        
        private string nameField;
        
        private VirtualMachineProfileSpec[] profileField;
        
        private CryptoSpec cryptoField;
        
        private string pathField;

        /// <remarks/>
        public ManagedObjectReference _this {
            get {
                return this._thisField;
            }
            set {
                this._thisField = value;
            }
        }
        
        /// <remarks/>
        public ID id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public ManagedObjectReference datastore {
            get {
                return this.datastoreField;
            }
            set {
                this.datastoreField = value;
            }
        }
        
        /// <remarks/>
        public ID snapshotId {
            get {
                return this.snapshotIdField;
            }
            set {
                this.snapshotIdField = value;
            }
        }
        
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
        [System.Xml.Serialization.XmlElementAttribute("profile")]
        public VirtualMachineProfileSpec[] profile {
            get {
                return this.profileField;
            }
            set {
                this.profileField = value;
            }
        }
        
        /// <remarks/>
        public CryptoSpec crypto {
            get {
                return this.cryptoField;
            }
            set {
                this.cryptoField = value;
            }
        }
        
        /// <remarks/>
        public string path {
            get {
                return this.pathField;
            }
            set {
                this.pathField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class RetrieveSnapshotInfoRequestType {
        
        private ManagedObjectReference _thisField;
        
        private ID idField;
        
        private ManagedObjectReference datastoreField;

        /// <remarks/>
        public ManagedObjectReference _this {
            get {
                return this._thisField;
            }
            set {
                this._thisField = value;
            }
        }
        
        /// <remarks/>
        public ID id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public ManagedObjectReference datastore {
            get {
                return this.datastoreField;
            }
            set {
                this.datastoreField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DeleteSnapshotRequestType {
        
        private ManagedObjectReference _thisField;
        
        private ID idField;
        
        private ManagedObjectReference datastoreField;
        
        private ID snapshotIdField;

        /// <remarks/>
        public ManagedObjectReference _this {
            get {
                return this._thisField;
            }
            set {
                this._thisField = value;
            }
        }
        
        /// <remarks/>
        public ID id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public ManagedObjectReference datastore {
            get {
                return this.datastoreField;
            }
            set {
                this.datastoreField = value;
            }
        }
        
        /// <remarks/>
        public ID snapshotId {
            get {
                return this.snapshotIdField;
            }
            set {
                this.snapshotIdField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class VStorageObjectCreateSnapshotRequestType {
        
        private ManagedObjectReference _thisField;
        
        private ID idField;
        
        private ManagedObjectReference datastoreField;
        
        private string descriptionField;

        /// <remarks/>
        public ManagedObjectReference _this {
            get {
                return this._thisField;
            }
            set {
                this._thisField = value;
            }
        }
        
        /// <remarks/>
        public ID id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public ManagedObjectReference datastore {
            get {
                return this.datastoreField;
            }
            set {
                this.datastoreField = value;
            }
        }
        
        /// <remarks/>
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public class ScheduleReconcileDatastoreInventoryRequestType {
        
        private ManagedObjectReference _thisField;
        
        private ManagedObjectReference datastoreField;
        
        /// <remarks/>
        public ManagedObjectReference _this {
            get {
                return this._thisField;
            }
            set {
                this._thisField = value;
            }
        }
        
        /// <remarks/>
        public ManagedObjectReference datastore {
            get {
                return this.datastoreField;
            }
            set {
                this.datastoreField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ReconcileDatastoreInventoryRequestType {
        
        private ManagedObjectReference _thisField;
        
        private ManagedObjectReference datastoreField;

        /// <remarks/>
        public ManagedObjectReference _this {
            get {
                return this._thisField;
            }
            set {
                this._thisField = value;
            }
        }
        
        /// <remarks/>
        public ManagedObjectReference datastore {
            get {
                return this.datastoreField;
            }
            set {
                this.datastoreField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ListTagsAttachedToVStorageObjectRequestType {
        
        private ManagedObjectReference _thisField;
        
        private ID idField;

        /// <remarks/>
        public ManagedObjectReference _this {
            get {
                return this._thisField;
            }
            set {
                this._thisField = value;
            }
        }
        
        /// <remarks/>
        public ID id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}
