/*
 * Holds the settings object for a scheduled task: SMTP mail settings, the servers to process, save
 * and history options, and nested DML audit and advanced settings. XmlElement attributes map
 * several properties to fixed element names for XML serialization. DMLConfig owns a list of
 * DMLRule entries that use "*" as a wildcard, and GetDefaultRules supplies a starting set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

namespace SQLCRLib.ServerSessions.Version0
{
    /// <summary>
    /// Groups the report result type and the archive-attach flag for a task.
    /// </summary>
    public class AdvancedConfig  {
        private ReportResultType m_ReportResultType;
        private bool m_IsArchiveAttach;

        public ReportResultType ReportResultType { get {return m_ReportResultType;} set {m_ReportResultType=value;} }
        public bool IsArchiveAttach { get {return m_IsArchiveAttach;} set {m_IsArchiveAttach=value;} }
    }
    public class CTaskInfo
    {
		/// <summary>
		/// Defaults: results are saved to the database, the task is scheduled, SMTP uses port 25,
		/// history saving is off, and 24 months is the retention value.
		/// </summary>
		public CTaskInfo()
		{
			lstAdminAddrs = new ArrayList();
			lstPolicyAdminAddrs = new ArrayList();
			bSaveToDB = true;
			bTaskScheduled = true;
			nSmtpPort = 25;
			bSaveHistory = false;
			iMonthsToSave = 24;
		}

        private string strSmtpServer = string.Empty;
        private string strSmtpUser = string.Empty;
        private string strSmtpUserName = string.Empty;
        private string strSmtpPass = string.Empty;
        public List<string> ServerList = new List<string>();
        public bool bTaskScheduled;
		/// <summary>
		/// Static, so one error string is shared by every CTaskInfo instance.
		/// </summary>
		public static string strError = string.Empty;
		public string strManagmentObjectName = string.Empty;	
		public string strDomainName;
		public bool useAdminShares;
		public System.Collections.ArrayList lstAdminAddrs;
		public System.Collections.ArrayList lstPolicyAdminAddrs;
		private string localSavePath = string.Empty;
        public DMLConfig DMLConfig = new DMLConfig();
        public AdvancedConfig AdvancedConfig = new AdvancedConfig();
        private int nSmtpPort;
        private bool smtpAuth, smtpUseSSL, useSSLImplicit;
		public bool bSaveHistory;
		public int iMonthsToSave;
		public bool bTopmost;
		public bool bSaveToDB;

        public string LocalSavePath { get { return localSavePath; } set { localSavePath = value; } }

        static string _dumpDirCommon;
        /// <summary>
        /// The getter rebuilds the path on each read from the running executable's folder, e.g.
        /// C:\App\run.exe gives C:\App\DUMP. A value passed to the setter is therefore replaced on
        /// the next read.
        /// </summary>
        static private string DumpDirCommon
        {
            get
            {
                _dumpDirCommon = Process.GetCurrentProcess().MainModule.FileName;
                _dumpDirCommon = _dumpDirCommon.Remove(_dumpDirCommon.LastIndexOf(@"\"));                
                _dumpDirCommon += @"\DUMP";
                return _dumpDirCommon;
            }
            set
            {
                _dumpDirCommon = value;
            }
        }
		public void DefaultLoad()
		{
			// USERDOMAIN may be unset; the domain is lowercased only when present, and otherwise
			// stays null. That null value is then also copied into the SMTP server.
			strDomainName = Environment.GetEnvironmentVariable("USERDOMAIN");
			if(!string.IsNullOrEmpty(strDomainName))
				strDomainName = strDomainName.ToLower();

			strSmtpServer = strDomainName;
			// The sender becomes user@domain when a domain is known, else the literal "Query".
			if(!string.IsNullOrEmpty(strDomainName))
				strSmtpUser = Environment.UserName +"@" + strDomainName;
			else
				strSmtpUser ="Query";
			LocalSavePath = DumpDirCommon;			
			// Each call appends another copy of the sender to both address lists, so calling this
			// twice leaves duplicates.
			lstAdminAddrs.Add(strSmtpUser);
			lstPolicyAdminAddrs.Add(strSmtpUser);

		}
        public List<string> GetServerList() {
            // Deduplicates without regard to case by using a case-insensitive dictionary. When
            // spellings collide, the first one is kept as the key. For example, "SrvA", "srva",
            // "SrvB" gives two servers, "SrvA" and "SrvB".
            Dictionary<string, int> servers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (string o in ServerList) {
                servers[o] = 0;
            }

            return new List<string>(servers.Keys);
        }
        
        /// <summary>
        /// These element names keep the XML field names stable while the properties use different
        /// C# names. SmtpPass and SmtpUserName have no attribute, so their property names are used
        /// as element names.
        /// </summary>
        [XmlElement(ElementName = "SmtpAuth")]
        public bool SmtpAuth {
            get {
                return smtpAuth;
            }
            set {
                smtpAuth = value;
            }
        }

        public string SmtpPass {
            get {
                return strSmtpPass;
            }
            set {
                strSmtpPass = value;
            }
        }

        [XmlElement(ElementName = "nSmtpPort")]
        public int SmtpPort {
            get {
                return nSmtpPort;
            }
            set {
                nSmtpPort = value;
            }
        }

        [XmlElement(ElementName = "SmtpUseSSL")]
        public bool SmtpUseSSL {
            get {
                return smtpUseSSL;
            }
            set {
                smtpUseSSL = value;
            }
        }

        [XmlElement(ElementName = "strSmtpUser")]
        public string SmtpUserFrom {
            get {
                return strSmtpUser;
            }
            set {
                strSmtpUser = value;
            }
        }

        public string SmtpUserName {
            get {
                return strSmtpUserName;
            }
            set {
                strSmtpUserName = value;
            }
        }

        [XmlElement(ElementName = "UseSSLImplicit")]
        public bool UseSSLImplicit {
            get {
                return useSSLImplicit;
            }
            set {
                useSSLImplicit = value;
            }
        }

        [XmlElement(ElementName = "strSmtpServer")]
        public string SmtpServer {
            get {
                return strSmtpServer;
            }
            set {
                strSmtpServer = value;
            }
        }

        /// <summary>
        /// Drops every ServerList entry that matches, ignoring case, any name in the servers list.
        /// For example, removing "srvb" from "SrvA", "SrvB" leaves "SrvA".
        /// </summary>
        public void RemoveOddServers(List<string> servers) {
            List<string> newServerList = new List<string>();
            foreach (string s in ServerList) {
                bool found = false;
                foreach (string svr in servers) {
                    if (s.Equals(svr, StringComparison.OrdinalIgnoreCase)) {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    newServerList.Add(s);
            }

            // ServerList is replaced by a new list rather than edited, so any other reference to
            // the old list keeps its old contents.
            ServerList = newServerList;
        }

    }

    [Serializable()]
    public class DMLAuditInfo {
        private string m_AuditFileName = string.Empty;
        private string m_TriggersFileName = string.Empty;
        private bool m_isAuditRemoved;

        public DMLAuditInfo() {
        }

        public string AuditFileName {
            get { return m_AuditFileName; }
            set {
                // A null assignment is stored as an empty string, so the getter never returns
                // null.
                m_AuditFileName = value ?? string.Empty;
            }
        }
        public string TriggersFileName {
            get {
                return m_TriggersFileName;
            }
            set {
                m_TriggersFileName = value ?? string.Empty;
            }
        }

        public bool IsAuditRemoved {
            get { return m_isAuditRemoved; }
            set { m_isAuditRemoved = value; }
        }
    }

    public class DMLConfig {
        private bool m_Enabled;
        private List<string> m_AdminAddrs = new List<string>();
        private DMLAuditMaximumRows m_MaxRows;
        private List<DMLRule> m_Rules = new List<DMLRule>();

        public DMLConfig() {
        }

        public bool Enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public List<string> AdminAddrs { get { return m_AdminAddrs; } set { m_AdminAddrs = value; } }

        public DMLAuditMaximumRows MaxRows { get { return m_MaxRows; } set { m_MaxRows = value; } }
        public List<DMLRule> Rules { get { return m_Rules; } set { m_Rules = value; } }
        /// <summary>
        /// Builds two rules: a first rule with the enum's default type and wildcards in every
        /// field, and a second that excludes tempdb on any server, table and column.
        /// </summary>
        public static List<DMLRule> GetDefaultRules() {
            List<DMLRule> list = new List<DMLRule>();
            list.Add(new DMLRule());
            DMLRule rule = new DMLRule();
            rule.Type = DMLRuleType.Exclude;
            rule.DatabaseName = "tempdb";
            list.Add(rule);
            return list;
        }
    }

    public class DMLRule {
        private DMLRuleType m_Type;
        /// <summary>
        /// "*" is the wildcard for each name part, and ToString prints it as "all".
        /// </summary>
        private string m_ServerName = "*";
        private string m_DatabaseName = "*";
        private string m_TableName = "*";
        private string m_ColumnName = "*";

        public DMLRule() {

        }

        public DMLRuleType Type { get { return m_Type; } set { m_Type = value; } }
        public string ServerName { get { return m_ServerName; } set { m_ServerName = value; } }
        public string DatabaseName { get { return m_DatabaseName; } set { m_DatabaseName = value; } }
        public string TableName { get { return m_TableName; } set { m_TableName = value; } }
        public string ColumnName { get { return m_ColumnName; } set { m_ColumnName = value; } }

        /// <summary>
        /// obj must not be null; Equals is called on it directly, so a null name makes ToString
        /// throw.
        /// </summary>
        private string StringToAll(string obj) {
            if (obj.Equals("*", StringComparison.OrdinalIgnoreCase))
                return "all";
            return obj;
        }

        public override string ToString() {
            // Formats as type followed by the dotted path, e.g. the tempdb default rule prints
            // "Exclude all.tempdb.all.all".
            return string.Format("{0} {1}.{2}.{3}.{4}", Type.ToString(), StringToAll(ServerName), StringToAll(DatabaseName), StringToAll(TableName), StringToAll(ColumnName));
        }
    }

    [Serializable()]
    public class NewTypesToFirstOmit
    {
        private string m_type = string.Empty;
        private string m_property = string.Empty;

        public NewTypesToFirstOmit(string type, string property)
        {
            m_type = type;
            m_property = property;
        }

        public string Type { get { return m_type; } set { m_type = value; } }
        public string Property { get { return m_property; } set { m_property = value; } }
    }
}
