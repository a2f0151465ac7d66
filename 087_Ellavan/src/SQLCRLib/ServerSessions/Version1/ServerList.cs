/*
 * Holds the persisted settings for a scheduled SQL task and the session records it produces, as
 * types built for XML and binary serialization. CTaskInfo carries SMTP settings, admin address
 * lists, history options and the monitored server list, and nests a DMLConfig with its DMLRule
 * filters and an AdvancedConfig. DefaultLoad fills first-run values from the environment after the
 * constructor sets fixed defaults. ServerSession records one run, and its Remove deletes every
 * file the run names. The Version1 DMLAuditInfo and NewTypesToFirstOmit accept Version0 objects
 * through implicit conversions that copy each property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

using Ellavan.SQLA.Library;

namespace SQLCRLib.ServerSessions.Version1
{
    /// <summary>
    /// Task-wide settings. A new instance gets only constructor defaults, and DefaultLoad must be
    /// called to fill values from the environment. XmlSerializer writes the public fields and
    /// read/write properties, but not the static strError.
    /// </summary>
    [Serializable]
    public class CTaskInfo
    {
        #region Private Fields 
        private string strSmtpServer        = string.Empty;
        private string strSmtpUser          = string.Empty;
        private string strSmtpUserName      = string.Empty;
        private string strSmtpPass          = string.Empty;
        public string strManagmentObjectName = string.Empty;
        private string localSavePath = string.Empty;             
        #endregion

        #region Public Fields.

        /// <summary>
        /// Names may repeat with different casing. Use GetServerList to get one entry per name.
        /// </summary>
        public List<string>     ServerList  = new List<string>();    
        public bool             bTaskScheduled;
        public string           strDomainName;
        public bool             useAdminShares;
		/// <summary>
		/// Created in the constructor, so it is never null after construction. DefaultLoad adds the
		/// SMTP sender address to it.
		/// </summary>
		public ArrayList        lstAdminAddrs;
		public ArrayList        lstPolicyAdminAddrs;
        private int             nSmtpPort;

        private bool smtpAuth;

        private bool smtpUseSSL;

        private bool useSSLImplicit;
        
        public bool             bSaveHistory;
		public int              iMonthsToSave;
		public bool		        bTopmost;
        public bool             bSaveToDB;

        public DMLConfig        DMLConfig = new DMLConfig();
        public AdvancedConfig   AdvancedConfig = new AdvancedConfig();

		public static string    strError            = string.Empty;
		
        #endregion

        #region Public Properties.

        /// <summary>
        /// Gets or sets a value indicating whether to use authentication to SMTP Exchange server
        /// </summary>
        [XmlElement(ElementName = "SmtpAuth")]
        public bool SmtpAuth
        {
            get{ return smtpAuth;}
            set{ smtpAuth = value;}
        }

        /// <summary>
        /// Gets or sets the password on SMTP Exchange server.
        /// </summary>
        public string SmtpPass
        {
            get{ return strSmtpPass;}
            set{ strSmtpPass = value;}
        }

        /// <summary>
        /// Gets or sets the port of SMTP Exchange server
        /// </summary>
        [XmlElement(ElementName = "nSmtpPort")]
        public int SmtpPort
        {
            get{ return nSmtpPort;}
            set{ nSmtpPort = value;}
        }

        /// <summary>
        /// Gets or sets a value - use ssl or not
        /// </summary>
        [XmlElement( ElementName = "SmtpUseSSL" )]
        public bool SmtpUseSSL
        {
            get{ return smtpUseSSL;}
            set{ smtpUseSSL = value;}
        }

        /// <summary>
        /// Gets or sets SMTP Exchange server user mail name.
        /// </summary>
        [XmlElement(ElementName = "strSmtpUser")]
        public string SmtpUserFrom
        {
            get{ return strSmtpUser;}
            set{ strSmtpUser = value;}
        }

        /// <summary>
        /// Gets or sets SMTP Exchange server user name
        /// </summary>
        public string SmtpUserName
        {
            get{ return strSmtpUserName;}
            set{ strSmtpUserName = value;}
        }

        /// <summary>
        /// Gets or sets a value - use ssl credential 'on connect' or not
        /// </summary>
        [XmlElement(ElementName = "UseSSLImplicit")]
        public bool UseSSLImplicit
        {
            get{ return useSSLImplicit;}
            set{ useSSLImplicit = value;}
        }

        /// <summary>
        /// Gets or sets target SMTP Exchange server.
        /// </summary>
        [XmlElement(ElementName = "strSmtpServer")]
        public string SmtpServer
        {
            get{ return strSmtpServer;}
            set{ strSmtpServer = value;}
        }

        public string LocalSavePath
        {
            get { return localSavePath; }
            set { localSavePath = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Port 25 and a 24-month history period are the defaults. History saving is off, and
        /// saving to the database and scheduling are on.
        /// </summary>
        public CTaskInfo()
		{
            lstAdminAddrs           = new ArrayList();
            lstPolicyAdminAddrs     = new ArrayList();            
            bSaveToDB               = true;
            bTaskScheduled          = true;
            nSmtpPort               = 25;
            
            bSaveHistory            = false;
            iMonthsToSave           = 24;
        }

        static string _dumpDirCommon;
        /// <summary>
        /// Rebuilt from the process path on every read, so any value stored by the setter is
        /// replaced on the next get. For C:\App\Tool.exe the text after the last backslash is
        /// dropped and "\Dump" is appended, giving C:\App\Dump.
        /// </summary>
        static string DumpDirCommon
        {
            get
            {
                _dumpDirCommon = Process.GetCurrentProcess().MainModule.FileName;

                _dumpDirCommon = _dumpDirCommon.Remove(_dumpDirCommon.LastIndexOf(@"\"));

                _dumpDirCommon += @"\Dump";

                return _dumpDirCommon;
            }
            set { _dumpDirCommon = value; }
        }

        /// <summary>
        /// Fills first-run values. The domain comes from the LOGONSERVER environment variable,
        /// lowercased when it is present. SmtpServer is set to that same value, even when it is
        /// null. The sender becomes UserName@domain, or a fixed fallback address when there is no
        /// domain. Each call appends the sender to both admin lists again, so calling it twice
        /// leaves duplicates.
        /// </summary>
        public void DefaultLoad()
        {
            strDomainName = Environment.GetEnvironmentVariable("LOGONSERVER");
            if (!String.IsNullOrEmpty(strDomainName))
                strDomainName = strDomainName.ToLower();

            strSmtpServer = strDomainName;

            if (!string.IsNullOrEmpty(strDomainName))
            {
                strSmtpUser = Environment.UserName + "@" + strDomainName;
            }
            else
            {
                strSmtpUser = "SQLAdminFromEmail@mail.example";
            }
            LocalSavePath = DumpDirCommon;

            lstAdminAddrs.Add(strSmtpUser);
            lstPolicyAdminAddrs.Add(strSmtpUser);
        }

        /// <summary>
        /// Removes case-insensitive duplicates from ServerList without changing it. The indexer
        /// never replaces an existing key, so the first spelling wins. For example,
        /// {"Srv1","SRV1","srv2"} gives "Srv1" and "srv2".
        /// </summary>
        public List<string> GetServerList()
        {
            Dictionary<string, byte> hash = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase);
            foreach (string serverName in ServerList)
            {
                hash[serverName] = 0;
            }

            return new List<string>(hash.Keys);
        }

        /// <summary>
        /// Replaces ServerList with the entries that match none of the given names, ignoring case.
        /// For example, ServerList {A, b, C} with servers {B} becomes {A, C}. An empty servers list
        /// leaves every entry.
        /// </summary>
        public void RemoveOddServers(List<string> servers)
        {
            List<string> forDelete = new List<string>();

            foreach (string serverName in ServerList)
            {
                bool serverFound = false;

                foreach (string server in servers)
                {
                    if (serverName.Equals(server, StringComparison.OrdinalIgnoreCase))
                    {
                        serverFound = true;
                        break;
                    }
                }
                if (serverFound == false)
                {
                    forDelete.Add(serverName);
                }
            }

            // The old list object is dropped rather than edited, so references taken earlier still
            // see the previous contents.
            ServerList = forDelete;
        }

        #endregion
    }

    [Serializable]
    public class AdvancedConfig
    {
        private ReportResultType m_ReportResultType;

        private bool m_IsArchiveAttach;

        public ReportResultType ReportResultType
        {
            get { return m_ReportResultType; }
            set { m_ReportResultType = value; }
        }

        public bool IsArchiveAttach
        {
            get { return m_IsArchiveAttach; }
            set { m_IsArchiveAttach = value; }
        }
    }

    [Serializable]
    public class DMLConfig
    {
        private bool                m_Enabled;

        private DMLAuditMaximumRows m_MaxRows;

        private List<string>        m_AdminAddrs =      new List<string>();

        private List<DMLRule>       m_Rules =           new List<DMLRule>();

        public bool Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public List<string> AdminAddrs
        {
            get { return m_AdminAddrs; }
            set { m_AdminAddrs = value; }
        }

        public DMLAuditMaximumRows MaxRows
        {
            get { return m_MaxRows; }
            set { m_MaxRows = value; }
        }

        public List<DMLRule> Rules
        {
            get { return m_Rules; }
            set { m_Rules = value; }
        }

        /// <summary>
        /// Returns a new list holding one Exclude rule for database msdb. Its server, table and
        /// column stay "*" from the DMLRule field defaults.
        /// </summary>
        public static List<DMLRule> GetDefaultRules()
        {
            var defaultRules = new List<DMLRule>();

            DMLRule defRul = new DMLRule
            {
                Type = DMLRuleType.Exclude,
                DatabaseName = "msdb"
            };

            defaultRules.Add(defRul);

            return defaultRules;
        }
    }

    [Serializable]
    public class DMLRule
    {
        private DMLRuleType m_Type;

        private string      m_ServerName =      "*";

        private string      m_DatabaseName =    "*";

        private string      m_TableName =       "*";

        private string      m_ColumnName =      "*";

        public DMLRule()
        {

        }

        public DMLRuleType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public string ServerName
        {
            get { return m_ServerName; }
            set { m_ServerName = value; }
        }

        public string DatabaseName
        {
            get { return m_DatabaseName; }
            set { m_DatabaseName = value; }
        }

        public string TableName
        {
            get { return m_TableName; }
            set { m_TableName = value; }
        }

        public string ColumnName
        {
            get { return m_ColumnName; }
            set { m_ColumnName = value; }
        }

        /// <summary>
        /// For the default msdb rule this gives "Exclude ServerName: ALL DatabaseName: msdb
        /// TableName: ALL ColumnName: ALL". Each part must be non-null, because StringToAll calls
        /// Equals on it.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ServerName: {1} DatabaseName: {2} TableName: {3} ColumnName: {4}", 
                Type.ToString(), StringToAll(ServerName), StringToAll(DatabaseName), StringToAll(TableName), StringToAll(ColumnName));
        }

        private string StringToAll(string obj)
        {
            return obj.Equals("*", StringComparison.OrdinalIgnoreCase) ? "ALL" : obj;
        }
    }
}

#region ServerSessions.Version0

namespace SQLCRLib.ServerSessions.Version0
{
    [Serializable]
    public class ServerSession : IComparable< ServerSession >
    {
        #region Private Fields
        private EditionType         m_edition;
        private String              m_serverName;
       
        private String              m_snapshot          = String.Empty;
        private String              m_history           = String.Empty;
        private String              m_traceLog          = String.Empty;
        private String              m_errorFile         = String.Empty;

        /// <summary>
        /// Set to the UTC time of construction. Deserialization or the setter replaces it.
        /// </summary>
        private DateTime            m_startTime         = DateTime.UtcNow;
        /// <summary>
        /// MaxValue remains until a caller sets an end time.
        /// </summary>
        private DateTime            m_endTime           = DateTime.MaxValue;

        private TraceInfo           m_serverTrace       = new TraceInfo();
        private ServerType          m_serverType        = ServerType.MSSQL2005;

        private List<NewTypesToFirstOmit> m_newTypesToFirstOmit =    new List<NewTypesToFirstOmit>();

        private DMLAuditInfo m_DMLAuditInfo = new DMLAuditInfo();    
        #endregion

        #region Public Properties
        public EditionType Edition
        {
            get {return m_edition;}
            set {m_edition = value;}
        }

        public String ServerName
        {
            get { return m_serverName; }
            set { m_serverName = value; }
        }
                   
        public String Snapshot
        {
            get {return m_snapshot;}
            // A null value is stored as an empty string, so Remove always passes Path.Combine a
            // non-null name. An empty name makes Path.Combine return sessionDir itself.
            set {m_snapshot = value ?? String.Empty;}
        }

        public String History
        {
            get {return m_history;}
            set {m_history = value ?? String.Empty;}
        }

        public String TraceLog
        {
            get {return m_traceLog;}
            set {m_traceLog = value ?? String.Empty;}
        }

        public String ErrorFile
        {
            get {return m_errorFile;}
            set {m_errorFile = value ?? String.Empty;}
        }

        public DateTime StartTime
        {
            get {return m_startTime;}
            set {m_startTime = value;}
        }

        public DateTime EndTime
        {
            get {return m_endTime;}
            set {m_endTime = value;}
        }

        /// <summary>
        /// Built from m_startTime each time, so changing StartTime also changes which file Remove
        /// deletes.
        /// </summary>
        public String FileName
        {
            get
            {
                return SqlSnapshotFunction.GetSnapshotFileNameWoExt(m_startTime) + ".SQLAForMSSQL";
            }
        }

        public TraceInfo ServerTrace
        {
            get { return m_serverTrace; }
            set { m_serverTrace = value; }
        }

        public ServerType ServerType
        {
            get { return m_serverType; }
            set { m_serverType = value; }
        }

        public List<NewTypesToFirstOmit> NewTypesToFirstOmit
        {
            get { return m_newTypesToFirstOmit; }
            set { m_newTypesToFirstOmit = value; }
        }

        public Version0.DMLAuditInfo DMLAuditInfo
        {
            get { return m_DMLAuditInfo; }
            set { m_DMLAuditInfo = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Orders sessions by ascending start time, so List.Sort puts the oldest first. other must
        /// not be null.
        /// </summary>
        public int CompareTo(ServerSession other)
        {
            return m_startTime.CompareTo(other.m_startTime);
        }

        /// <summary>
        /// Deletes the snapshot, history, trace, error, audit and trigger files, then the FileName
        /// file, each resolved under sessionDir. DMLAuditInfo must not be null, since its names are
        /// read here.
        /// </summary>
        public void Remove(String sessionDir)
        {
            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, Snapshot));
            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, History));
            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, TraceLog));
            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, ErrorFile));

            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, DMLAuditInfo.AuditFileName));
            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, DMLAuditInfo.TriggersFileName));
            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, FileName));
        }

        #endregion
    }

    [Serializable]
    public class TraceInfo
    {
        #region Private Fields

        private int     m_lcid                  = 0;

        private bool    m_isTraceRemoved        = false;

        private String  m_pathToLog             = String.Empty;

        private int m_version = 2;

        #endregion

        #region Public Properties

        public String PathToLog
        {
            get { return m_pathToLog; }
            set { m_pathToLog = value; }
        }

        public int Lcid
        {
            get { return m_lcid; }
            set { m_lcid = value; }
        }

        public Boolean IsTraceRemoved
        {
            get { return m_isTraceRemoved; }
            set { m_isTraceRemoved = value; }
        }

        public int Version
        {
            get { return this.m_version; }
            set { this.m_version = value; }
        }

        #endregion
    }
}

#endregion

#region ServerSessions.Version1

namespace SQLCRLib.ServerSessions.Version1
{

#region Serializable Classes
    [Serializable]
    public class DMLAuditColumn
    {
        private readonly String m_Name = String.Empty;

        private readonly String m_Expression = "NULL";

        public DMLAuditColumn(String name, String expression)
        {
            m_Name = name;

            m_Expression = expression;
        }

        public String Name
        {
            get
            {
                return m_Name;
            }
        }

        public String Expression
        {
            get
            {
                return m_Expression;
            }
        }
    }

    [Serializable]
    public class DMLAuditInfo
    {
        #region Private Fields

        private Boolean m_isAuditRemoved = false;

        private String  m_AuditFileName =       String.Empty;

        private String m_TriggersFileName = String.Empty;

        #endregion

        #region Public Properties.

        public DMLAuditInfo()
        {
        }


        public String AuditFileName
        {
            get
            {
                return m_AuditFileName;
            }
            set
            {
                m_AuditFileName = value ?? String.Empty;
            }
        }

        public String TriggersFileName
        {
            get
            {
                return m_TriggersFileName;
            }
            set
            {
                m_TriggersFileName = value ?? String.Empty;
            }
        }

        public Boolean IsAuditRemoved
        {
            get
            {
                return m_isAuditRemoved;
            }
            set
            {
                m_isAuditRemoved = value;
            }
        }
        #endregion

        #region Custom Operators

        /// <summary>
        /// Builds a new Version1 object by copying all three properties from a Version0 object, so
        /// Version0 values can be assigned where Version1 is expected.
        /// </summary>
        public static implicit operator DMLAuditInfo(Version0.DMLAuditInfo old)
        {
            var newMetaInfo =
                new DMLAuditInfo
                {
                    AuditFileName = old.AuditFileName,
                    IsAuditRemoved = old.IsAuditRemoved,
                    TriggersFileName = old.TriggersFileName
                };

            return newMetaInfo;
        }

        #endregion
    }

    [Serializable]
    public partial class NewTypesToFirstOmit
    {
        private String m_type = String.Empty;

        private String m_property = String.Empty;

        public NewTypesToFirstOmit(String type, String property)
        {
            this.m_type = type;
            this.m_property = property;
        }

        public String Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public String Property
        {
            get { return m_property; }
            set { m_property = value; }
        }

        /// <summary>
        /// Copies Type and Property from the Version0 object into a new Version1 object. This lets
        /// Version0 values be assigned directly to Version1.
        /// </summary>
        public static implicit operator NewTypesToFirstOmit(Version0.NewTypesToFirstOmit old)
        {
            var newClass =
                new NewTypesToFirstOmit
                {
                    Property = old.Property,
                    Type = old.Type
                };

            return newClass;
        }
    }

    #endregion
}

#endregion
