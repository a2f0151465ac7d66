namespace Ellavan.Vma.Common
{
    /// <summary>
    /// The keys of an event-file line and the logon markers ELEntry's readers ask for. The event's
    /// key, creation time and user are the names VI3EventsCollector writes them under (the
    /// Event members); the other texts were not shipped, so each holds its own name.
    /// </summary>
    internal partial class ELEntry
    {
        public const string EL_CLUSTER = "EL_CLUSTER";
        public const string EL_DATACENTER = "EL_DATACENTER";
        public const string EL_DATASTORE = "EL_DATASTORE";
        public const string EL_DATASTORENAME = "EL_DATASTORENAME";
        public const string EL_DETAILSMSG = "EL_DETAILSMSG";
        public const string EL_DETAILSNAME = "EL_DETAILSNAME";
        public const string EL_DETAILSTYPE = "EL_DETAILSTYPE";
        public const string EL_DVPORT = "EL_DVPORT";
        public const string EL_DVSWITCH = "EL_DVSWITCH";
        public const string EL_EVENTDATETIME = "createdTime";
        public const string EL_EVENTTYPE = "EL_EVENTTYPE";
        public const string EL_FOLDERNAME = "EL_FOLDERNAME";
        public const string EL_HOST = "EL_HOST";
        public const string EL_KEYWORD = "EL_KEYWORD";
        public const string EL_KT = "key";
        public const string EL_LOGONDC = "EL_LOGONDC";
        public const string EL_LOGONFOLDER = "EL_LOGONFOLDER";
        public const string EL_LOGON_TYPE_FAILED_LOGON = "EL_LOGON_TYPE_FAILED_LOGON";
        public const string EL_LOGON_TYPE_LOGON = "EL_LOGON_TYPE_LOGON";
        public const string EL_NETWORKNAME = "EL_NETWORKNAME";
        public const string EL_NEWPARENT = "EL_NEWPARENT";
        public const string EL_OBJNAME = "EL_OBJNAME";
        public const string EL_OBJTYPE = "EL_OBJTYPE";
        public const string EL_OLDVALUE = "EL_OLDVALUE";
        public const string EL_SESSION = "EL_SESSION";
        public const string EL_SETTINGDPGROUP = "EL_SETTINGDPGROUP";
        public const string EL_SOURCEIP = "EL_SOURCEIP";
        public const string EL_STATUS = "EL_STATUS";
        public const string EL_SUSER = "EL_SUSER";
        public const string EL_SYMLINKED = "EL_SYMLINKED";
        public const string EL_USERNAME = "userName";
        public const string EL_VCENTER = "EL_VCENTER";
        public const string EL_VMNAME = "EL_VMNAME";
    }
}
