namespace VimApi {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class VimService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public event BatchQueryConnectInfoCompletedEventHandler BatchQueryConnectInfoCompleted;
        
        /// <remarks/>
        public event QueryConnectionInfoCompletedEventHandler QueryConnectionInfoCompleted;
        
        /// <remarks/>
        public event QueryConnectionInfoViaSpecCompletedEventHandler QueryConnectionInfoViaSpecCompleted;
        
        /// <remarks/>
        public event PowerOnMultiVM_TaskCompletedEventHandler PowerOnMultiVM_TaskCompleted;
        
        /// <remarks/>
        public event queryDatacenterConfigOptionDescriptorCompletedEventHandler queryDatacenterConfigOptionDescriptorCompleted;
        
        /// <remarks/>
        public event ReconfigureDatacenter_TaskCompletedEventHandler ReconfigureDatacenter_TaskCompleted;
        
        /// <remarks/>
        public event RefreshDatastoreCompletedEventHandler RefreshDatastoreCompleted;
        
        /// <remarks/>
        public event RefreshDatastoreStorageInfoCompletedEventHandler RefreshDatastoreStorageInfoCompleted;
        
        /// <remarks/>
        public event UpdateVirtualMachineFiles_TaskCompletedEventHandler UpdateVirtualMachineFiles_TaskCompleted;
        
        /// <remarks/>
        public event RenameDatastoreCompletedEventHandler RenameDatastoreCompleted;
        
        /// <remarks/>
        public event DestroyDatastoreCompletedEventHandler DestroyDatastoreCompleted;
        
        /// <remarks/>
        public event DatastoreEnterMaintenanceModeCompletedEventHandler DatastoreEnterMaintenanceModeCompleted;
        
        /// <remarks/>
        public event DatastoreExitMaintenanceMode_TaskCompletedEventHandler DatastoreExitMaintenanceMode_TaskCompleted;
        
        /// <remarks/>
        public event UpdateVVolVirtualMachineFiles_TaskCompletedEventHandler UpdateVVolVirtualMachineFiles_TaskCompleted;
        
        /// <remarks/>
        public event CreateDirectoryCompletedEventHandler CreateDirectoryCompleted;
        
        /// <remarks/>
        public event DeleteDirectoryCompletedEventHandler DeleteDirectoryCompleted;
        
        /// <remarks/>
        public event ConvertNamespacePathToUuidPathCompletedEventHandler ConvertNamespacePathToUuidPathCompleted;
        
        /// <remarks/>
        public event QueryDescriptionsCompletedEventHandler QueryDescriptionsCompleted;
        
        /// <remarks/>
        public event BrowseDiagnosticLogCompletedEventHandler BrowseDiagnosticLogCompleted;
        
        /// <remarks/>
        public event GenerateLogBundles_TaskCompletedEventHandler GenerateLogBundles_TaskCompleted;
        
        /// <remarks/>
        public event FetchDVPortKeysCompletedEventHandler FetchDVPortKeysCompleted;
        
        /// <remarks/>
        public event FetchDVPortsCompletedEventHandler FetchDVPortsCompleted;
        
        /// <remarks/>
        public event QueryUsedVlanIdInDvsCompletedEventHandler QueryUsedVlanIdInDvsCompleted;
        
        /// <remarks/>
        public event ReconfigureDvs_TaskCompletedEventHandler ReconfigureDvs_TaskCompleted;
        
        /// <remarks/>
        public event PerformDvsProductSpecOperation_TaskCompletedEventHandler PerformDvsProductSpecOperation_TaskCompleted;
    }
}
