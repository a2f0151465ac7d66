namespace Ellavan.Vma.Common
{
    /// <summary>
    /// The other half of VI3EventsAnalyzer, which was not shipped: the event types, event-file
    /// values, property names and object types it compares against. Their texts were lost with
    /// it, so each holds its own name; event files written for the analyzer use the same names.
    /// </summary>
    partial class VI3EventsAnalyzer
    {
        internal const string KEYWORD_REMOVED = "KEYWORD_REMOVED";
        internal const string MOR_PATH_DELIMITER = "MOR_PATH_DELIMITER";
        internal const string PROP_CLUSTER = "PROP_CLUSTER";
        internal const string PROP_DETAILSMSG = "PROP_DETAILSMSG";
        internal const string PROP_FULLFORMATTED = "PROP_FULLFORMATTED";
        internal const string PROP_HOST = "PROP_HOST";
        internal const string PROP_REG_DETAIL = "PROP_REG_DETAIL";
        internal const string PROP_SESSION = "PROP_SESSION";
        internal const string PROP_SOURCEIP = "PROP_SOURCEIP";
        internal const string VI3_EVENT_TASK_COMPLETE = "VI3_EVENT_TASK_COMPLETE";
        internal const string VI3_EVENT_TASK_CREATE_FIN = "VI3_EVENT_TASK_CREATE_FIN";
        internal const string VI3_EVENT_TASK_CREATE_INT = "VI3_EVENT_TASK_CREATE_INT";
        internal const string VI3_EVENT_TASK_CREATE_VM = "VI3_EVENT_TASK_CREATE_VM";
        internal const string VI3_EVENT_TASK_DS_ENTER_MM = "VI3_EVENT_TASK_DS_ENTER_MM";
        internal const string VI3_EVENT_TASK_DS_RECONFIGURED = "VI3_EVENT_TASK_DS_RECONFIGURED";
        internal const string VI3_EVENT_TASK_FAILURE = "VI3_EVENT_TASK_FAILURE";
        internal const string VI3_EVENT_TASK_FAILURE_LOGON = "VI3_EVENT_TASK_FAILURE_LOGON";
        internal const string VI3_EVENT_TASK_LOGOFF_USER = "VI3_EVENT_TASK_LOGOFF_USER";
        internal const string VI3_EVENT_TASK_LOGON_USER = "VI3_EVENT_TASK_LOGON_USER";
        internal const string VI3_EVENT_TASK_MODIFIED_OBJ = "VI3_EVENT_TASK_MODIFIED_OBJ";
        internal const string VI3_EVENT_TASK_MOVE_OBJ = "VI3_EVENT_TASK_MOVE_OBJ";
        internal const string VI3_EVENT_TASK_RECONFIGURED_CLUSTER = "VI3_EVENT_TASK_RECONFIGURED_CLUSTER";
        internal const string VI3_EVENT_TASK_REMOVE_OBJ = "VI3_EVENT_TASK_REMOVE_OBJ";
        internal const string VI3_EVENT_TASK_REMOVE_VM = "VI3_EVENT_TASK_REMOVE_VM";
        internal const string VI3_EVENT_TASK_RENAMED = "VI3_EVENT_TASK_RENAMED";
        internal const string VI3_EVENT_TASK_RENAMED_VM = "VI3_EVENT_TASK_RENAMED_VM";
        internal const string VI3_EVENT_TASK_VMOTION = "VI3_EVENT_TASK_VMOTION";
        internal const string VI3_EVENT_TASK_VM_MOVE_TO_FOLDER = "VI3_EVENT_TASK_VM_MOVE_TO_FOLDER";
        internal const string VirtualObject_Cluster = "VirtualObject_Cluster";
        internal const string VirtualObject_Folder = "VirtualObject_Folder";
        internal const string VirtualObject_Host = "VirtualObject_Host";
        internal const string VirtualObject_VM = "VirtualObject_VM";
        internal const string VirtualObject_VMVFolder = "VirtualObject_VMVFolder";
        internal const string VirtualObject_VMVHost = "VirtualObject_VMVHost";
        internal const string VirtualObject_datacenter = "VirtualObject_datacenter";
        internal const string VirtualObject_datastore = "VirtualObject_datastore";
        internal const string VirtualObject_dvPort = "VirtualObject_dvPort";
        internal const string VirtualObject_dvPortGroup = "VirtualObject_dvPortGroup";
        internal const string VirtualObject_folder = "VirtualObject_folder";
        internal const string VirtualObject_otherType = "VirtualObject_otherType";
    }
}
