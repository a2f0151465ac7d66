/*
 * Holds the settings for one tracker task: the domain to scan, account and OU filters, day
 * thresholds with on/off flags for each action, the report schedule and SMTP delivery options. The
 * constructor fills defaults from the current session's DNS domain and user name. XmlSerializer
 * persists the public members, and the password travels only in encoded form through strCrptedPwd.
 * MinExpPeriod combines the enabled thresholds. ToString renders every setting except the password
 * as key=[value] lines.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.Permissions;
using System.Xml.Serialization;
using System.Text;


namespace PrivaLio.ADInactUserTracker
{
    public class CTaskInfo
    {
        public bool bTaskScgeduled;
        public string strDomainName;
        public int nDayExpPreiodNotify;
        /// <summary>
        /// Untyped list whose items are treated as strings; ToString's foreach casts each item to
        /// string, so a non-string item would fail there.
        /// </summary>
        public ArrayList lstAdminAddrs;
        public string strSmtpServer;
        public int nSmtpPort;
        public string strSmtpUser;
        public string strSmtpPass;
        public bool bFilterByAccountName;
        /// <summary>
        /// Starts with the single entry "*" from the constructor; like lstAdminAddrs, its items are
        /// read back as strings.
        /// </summary>
        public ArrayList lstUsersWildcards;
        public bool bDisableAccount;
        public TimeSpan DailyReportTime;
        public bool bUseAuth;
        public bool bUseSSL;
        public bool bUseSSLImplicit;
        public string strUserName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]// чтобы в дебагере переменная не показывалась, чтобы не передавались пароли
        private string m_strUserPassword;
        public bool bIsLocalMachine;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_DeleteTree;
        public bool bSendNotifyManags;
        public bool bPasswAccts;
        public bool bDeleteAccts;
        public bool bIncludeCompAccts;
        public bool bIncludeUserAccts;
        public bool bMoveToOU;
        public bool bIsOU;
        /// <summary>
        /// Day thresholds for the individual actions; each one counts toward MinExpPeriod only
        /// while its matching flag (bMoveToOU, bSendNotifyManags, bPasswAccts, bDeleteAccts,
        /// bDisableAccount) is set.
        /// </summary>
        public int nDayExpPeriodMoveTo;
        public int nDayExpPeriodSendToManags;
        public int nDayExpPeriodPasswAccts;
        public int nDayExpPeriodDeleteAccts;
        public int nDayExpPeriodDisableAccts;
        public bool bFilterByOU;
        /// <summary>
        /// OU entries listed by ToString under ManageListOUs; items are cast to string when read.
        /// </summary>
        public ArrayList lstOUs;
        public string strOU;
        public bool bTopmost;

        public CTaskInfo()
        {
			this.bTopmost = false;
            this.lstAdminAddrs = new ArrayList();
            this.lstUsersWildcards = new ArrayList();
            this.bTaskScgeduled = true;
            this.nSmtpPort = 25;
            lstUsersWildcards.Add("*"); //по-умолчанию проверяем всех.
            this.bFilterByAccountName = false;
            // When USERDNSDOMAIN is not set, strDomainName stays null, so the SMTP server default
            // below is null too and the sender falls back to the fixed report name.
            this.strDomainName = System.Environment.GetEnvironmentVariable("USERDNSDOMAIN");
            if (!string.IsNullOrEmpty(strDomainName))
            {
                strDomainName = strDomainName.ToLower();
            }
            // The SMTP server defaults to the lowercased domain name itself.
            this.strSmtpServer = strDomainName;
            if (!string.IsNullOrEmpty(strDomainName))
                this.strSmtpUser = System.Environment.UserName + "@" + strDomainName;
            else
                this.strSmtpUser = "Inactive_User_Tracker_Report";
            // The chosen sender is also added as the first admin recipient, so a fresh task has
            // exactly one address in lstAdminAddrs.
            this.lstAdminAddrs.Add(strSmtpUser);
            // Defaults in days are notify 30, manager report 40, password reset 55, disable 80,
            // move 120 and delete 360. Every action flag starts off, so only the 30-day notify
            // period feeds MinExpPeriod until a flag is set.
            this.nDayExpPreiodNotify = 30;
            this.bUseAuth = false;
            this.bUseSSL = false;
            this.bUseSSLImplicit = false;
            this.bIsLocalMachine = false;
            this.strUserName = string.Empty;
            this.strUserPassword = string.Empty;
            // The daily report time defaults to 03:00 (3 hours, 0 minutes, 0 seconds).
            this.DailyReportTime = new TimeSpan(3, 0, 0);
            this.nDayExpPeriodSendToManags = 40;
            this.nDayExpPeriodPasswAccts = 55;
            this.nDayExpPeriodDisableAccts = 80; 
            this.nDayExpPeriodDeleteAccts = 360;
            this.nDayExpPeriodMoveTo = 120;
            
            this.bIsOU = false;
            this.bSendNotifyManags = false;
            this.bPasswAccts = false;
            this.bDeleteAccts = false;
            this.bIncludeCompAccts = false;
            // By default user accounts are included and computer accounts are left out.
            this.bIncludeUserAccts = true;
            this.bMoveToOU = false;
            this.bFilterByOU = false;
            this.lstOUs = new ArrayList();
            this.strOU = string.Empty;
            this.bDisableAccount = false;

        }

        /// <summary>
        /// XmlIgnore keeps the plain password out of XmlSerializer output; it is stored through
        /// strCrptedPwd instead.
        /// </summary>
        [XmlIgnore]
        public string strUserPassword
        {
            get{return m_strUserPassword;}
            set{m_strUserPassword = value;}
        }

        /// <summary>
        /// Shares the backing field with strUserPassword. The getter passes the value through
        /// AD_Utils.EncodeString and the setter through AD_Utils.DecodeString, so deserializing
        /// this element sets the plain password.
        /// </summary>
        public string strCrptedPwd
        {
            get { return (AD_Utils.EncodeString(this.m_strUserPassword)); }
            set { this.m_strUserPassword = AD_Utils.DecodeString(value); }
        }

        /// <summary>
        /// Public wrapper over the debugger-hidden m_DeleteTree, so the value is still serialized
        /// and appears in ToString as DeleteSubTree.
        /// </summary>
        public bool DeleteTree
        {
            get { return m_DeleteTree; }
            set { m_DeleteTree = value; }
        }

        /// <summary>
        /// Returns the smallest day count among the notify period and every threshold whose action
        /// flag is on. Example: notify 30 with bPasswAccts on (55) and bDisableAccount on (80)
        /// gives 30; with notify set to 90, the same flags give 55.
        /// </summary>
        public int MinExpPeriod
        {
            get
            {
                int MinExpPeriod = nDayExpPreiodNotify;
                if (bMoveToOU)
                {
                    MinExpPeriod = Math.Min(MinExpPeriod, nDayExpPeriodMoveTo);
                }
                if (bSendNotifyManags)
                {
                    MinExpPeriod = Math.Min(MinExpPeriod, nDayExpPeriodSendToManags);
                }
                if (bPasswAccts)
                {
                    MinExpPeriod = Math.Min(MinExpPeriod, nDayExpPeriodPasswAccts);
                }
                if (bDeleteAccts)
                {
                    MinExpPeriod = Math.Min(MinExpPeriod, nDayExpPeriodDeleteAccts);
                }
                if (bDisableAccount)
                {
                    MinExpPeriod = Math.Min(MinExpPeriod, nDayExpPeriodDisableAccts);
                }
                return MinExpPeriod;
            }
        }


        /// <summary>
        /// Writes one key=[value] line per setting, using display keys that differ from the field
        /// names, such as DeleteAcctsText for nDayExpPeriodDeleteAccts. Each list item follows on
        /// its own bare [item] line, and a blank line closes each list. The admin addresses have no
        /// key line of their own and come right after DeleteSubTree.
        /// </summary>
        public override string ToString()
        {
            string val;
            StringBuilder sb = new StringBuilder(256);

            sb.AppendFormat("DomainName=[{0}]{1}", strDomainName, Environment.NewLine);
            sb.AppendFormat("UserName=[{0}]{1}", strUserName, Environment.NewLine);
            
            sb.AppendFormat("DeleteAccts=[{0}]{1}", bDeleteAccts, Environment.NewLine);
            sb.AppendFormat("DeleteAcctsText=[{0}]{1}", nDayExpPeriodDeleteAccts, Environment.NewLine);

            sb.AppendFormat("DisableAccount=[{0}]{1}", bDisableAccount, Environment.NewLine);
            sb.AppendFormat("DisableDays=[{0}]{1}", nDayExpPeriodDisableAccts, Environment.NewLine);
            /** @note management list */
            sb.AppendFormat("ManageList=[{0}]{1}", bFilterByAccountName, Environment.NewLine);

            foreach (string str in lstUsersWildcards)
            {
                val = str;
                sb.AppendFormat("[{0}]{1}", val, Environment.NewLine);
            }
            sb.AppendLine();

            /** @note management list */
            sb.AppendFormat("ManageListOUs=[{0}]{1}", bFilterByOU, Environment.NewLine);
            foreach (string str in lstOUs)
            {
                val = str;
                sb.AppendFormat("[{0}]{1}", val, Environment.NewLine);
            }
            sb.AppendLine();

            /** @note options */
            sb.AppendFormat("IncludeComputerAccounts=[{0}]{1}", bIncludeCompAccts, Environment.NewLine);
            sb.AppendFormat("IncludeUserAccounts=[{0}]{1}", bIncludeUserAccts, Environment.NewLine);
            sb.AppendFormat("Machine=[{0}]{1}", bIsLocalMachine, Environment.NewLine);
            sb.AppendFormat("IsOu=[{0}]{1}", bIsOU, Environment.NewLine);
            sb.AppendFormat("Move=[{0}]{1}", bMoveToOU, Environment.NewLine);
            sb.AppendFormat("OUName=[{0}]{1}", strOU, Environment.NewLine);
            sb.AppendFormat("TextBoxMove=[{0}]{1}", nDayExpPeriodMoveTo, Environment.NewLine);
            sb.AppendFormat("ResetPassword=[{0}]{1}", bPasswAccts, Environment.NewLine);
            sb.AppendFormat("TextBoxPassword=[{0}]{1}", nDayExpPeriodPasswAccts, Environment.NewLine);
            sb.AppendFormat("SendReport=[{0}]{1}", bSendNotifyManags, Environment.NewLine);
            sb.AppendFormat("TextBoxSend=[{0}]{1}", nDayExpPeriodSendToManags, Environment.NewLine);

            /** @note schedule */
            sb.AppendFormat("SendReportOnSchedule=[{0}]{1}", bTaskScgeduled, Environment.NewLine);
            sb.AppendFormat("Topmost=[{0}]{1}", bTopmost, Environment.NewLine);
			
            /** @note SMTP */
            sb.AppendFormat("SmtpServer=[{0}]{1}", strSmtpServer, Environment.NewLine);
            sb.AppendFormat("eMailFrom=[{0}]{1}", strSmtpUser, Environment.NewLine);
            sb.AppendFormat("AuthRequired=[{0}]{1}", bUseAuth, Environment.NewLine);
            sb.AppendFormat("SmtpPort=[{0}]{1}", nSmtpPort, Environment.NewLine);
            sb.AppendFormat("SSLEnable=[{0}]{1}", bUseSSL, Environment.NewLine);
            sb.AppendFormat("SSLImplicit=[{0}]{1}", bUseSSLImplicit, Environment.NewLine);
            sb.AppendFormat("ReportTimeTextbox=[{0}]{1}", DailyReportTime, Environment.NewLine);
            sb.AppendFormat("DeleteSubTree=[{0}]{1}", DeleteTree, Environment.NewLine);

            /** @note mail */
            if (lstAdminAddrs != null)
            {
                foreach (string str in lstAdminAddrs)
                {
                    val = str;
                    sb.AppendFormat("[{0}]{1}", val, Environment.NewLine);
                }
            }

            sb.AppendLine();

            /** @note days */
            sb.AppendFormat("TextBoxDays=[{0}]{1}", nDayExpPreiodNotify, Environment.NewLine);
            return sb.ToString();
        }
    }
}
