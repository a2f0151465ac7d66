namespace VimApi {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using System.ComponentModel;
    
    
    /// <remarks/>
    public partial class VimService : System.Web.Services.Protocols.SoapHttpClientProtocol {

		/// <remarks/>
		public event ChangeFileAttributesInGuestCompletedEventHandler ChangeFileAttributesInGuestCompleted;

		/// <remarks/>
		public event InitiateFileTransferFromGuestCompletedEventHandler InitiateFileTransferFromGuestCompleted;

		/// <remarks/>
		public event InitiateFileTransferToGuestCompletedEventHandler InitiateFileTransferToGuestCompleted;

		/// <remarks/>
		public event StartProgramInGuestCompletedEventHandler StartProgramInGuestCompleted;

		/// <remarks/>
		public event ListProcessesInGuestCompletedEventHandler ListProcessesInGuestCompleted;

		/// <remarks/>
		public event TerminateProcessInGuestCompletedEventHandler TerminateProcessInGuestCompleted;

		/// <remarks/>
		public event ReadEnvironmentVariableInGuestCompletedEventHandler ReadEnvironmentVariableInGuestCompleted;

		/// <remarks/>
		public event CreateRegistryKeyInGuestCompletedEventHandler CreateRegistryKeyInGuestCompleted;

		/// <remarks/>
		public event ListRegistryKeysInGuestCompletedEventHandler ListRegistryKeysInGuestCompleted;

		/// <remarks/>
		public event DeleteRegistryKeyInGuestCompletedEventHandler DeleteRegistryKeyInGuestCompleted;

		/// <remarks/>
		public event SetRegistryValueInGuestCompletedEventHandler SetRegistryValueInGuestCompleted;

		/// <remarks/>
		public event ListRegistryValuesInGuestCompletedEventHandler ListRegistryValuesInGuestCompleted;

		/// <remarks/>
		public event DeleteRegistryValueInGuestCompletedEventHandler DeleteRegistryValueInGuestCompleted;

		/// <remarks/>
		public event HostCreateDisk_TaskCompletedEventHandler HostCreateDisk_TaskCompleted;

		/// <remarks/>
		public event HostRegisterDiskCompletedEventHandler HostRegisterDiskCompleted;

		/// <remarks/>
		public event HostExtendDisk_TaskCompletedEventHandler HostExtendDisk_TaskCompleted;

		/// <remarks/>
		public event HostInflateDisk_TaskCompletedEventHandler HostInflateDisk_TaskCompleted;

		/// <remarks/>
		public event HostRenameVStorageObjectCompletedEventHandler HostRenameVStorageObjectCompleted;

		/// <remarks/>
		public event HostRetrieveVStorageInfrastructureObjectPolicyCompletedEventHandler HostRetrieveVStorageInfrastructureObjectPolicyCompleted;

		/// <remarks/>
		public event HostDeleteVStorageObject_TaskCompletedEventHandler HostDeleteVStorageObject_TaskCompleted;

		/// <remarks/>
		public event HostRetrieveVStorageObjectCompletedEventHandler HostRetrieveVStorageObjectCompleted;

		/// <remarks/>
		public event HostRetrieveVStorageObjectStateCompletedEventHandler HostRetrieveVStorageObjectStateCompleted;

		/// <remarks/>
		public event HostListVStorageObjectCompletedEventHandler HostListVStorageObjectCompleted;

		/// <remarks/>
		public event HostCloneVStorageObject_TaskCompletedEventHandler HostCloneVStorageObject_TaskCompleted;

		/// <remarks/>
		public event HostRelocateVStorageObject_TaskCompletedEventHandler HostRelocateVStorageObject_TaskCompleted;
    }
}
