/*
 * Models a local or domain account found on an analysed server and keeps every value in the
 * inherited values dictionary, under keys such as SID, Name, Domain, Caption, Local, Description
 * and Member, so that the base class can list and export them. Three constructors build an account
 * from a SID plus a translator, from a name string, or from an ADSI object. Each one works out the
 * name and domain and decides whether the account belongs to the server. ToString and
 * ToEscapedString return path strings, which are set either by the name-string constructor or by
 * FillPath using the subclass's className.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Security.Principal;
using PrivaLio;
using SCMLib.ServerAnalysis;
using SCMLib.Win32Api;
using SCMLib.Diagnostics;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Base class for all local accounts. Support the WMI-like dictionary behavior
    /// </summary>
    public abstract class Win32_Account : Win32_Class
    {
        protected string path;
        protected string escapedPath;

        protected abstract string className { get; }
        
        protected const int NoMappingBetweenAccAndSid = 1332;
        protected const int TheUsrNameCouldNotBeFound = 2221;
        protected const int TheGrpNameCouldNotBeFound = 2220;

        #region ctors

        /// <summary>
        /// Stores the SID before Initialization runs, so Initialization's SID comparison can read
        /// it.
        /// </summary>
        protected Win32_Account(ServerData server, SecurityIdentifier sid,
            EllaVan.Parsers.IIdentityTranslator it)
        {
            SID = sid;
            string accName = it.Sid2Name(sid);
            Initialization(server, accName);
        }

        protected Win32_Account( ServerData server, string accName ) 
        {
            try
            {
                Domain = string.Empty; Name = accName;
                Initialization(server, accName);
            } catch{ Initialization(server,accName); }
            // Adds a Member key with a null value, so PropertyNames and the RecordBuilder
            // conversion include it.
            values["Member"] = null;
            // Produces a path such as "SRV/?//SRV\Admin"; escapedPath is not assigned here.
            path = string.Format("{0}/?//{1}\\{2}", 
                server.ServerName,Domain,Name);
        }

        protected Win32_Account(
            ServerData server, ActiveDs.IADs account) 
        {
            // Returns without setting any values, so the property getters have no keys to read.
            if (server == null || account == null) return;
            byte[] sid = account.Get("ObjectSid") as byte[];
            SID = new SecurityIdentifier(sid, 0);

            string domain; string name;
            Win32Exception ex = Authorization.LookupAccountBySid(
                    server.ServerName, sid, out domain, out name);
            if (ex == null)
            {
                Domain = domain;
                Name = name;
                // Reads the Description attribute only for local accounts; otherwise the
                // Description key is never set.
                Caption = Domain + Path.Delimiter + Name;
            }
            else Tracer.TraceFormatInfo(
                    "Win32_Account - can't looking {0} - {1}", SID.Value, ex);
            // An account counts as local when its SID has no account-domain part or shares the
            // server's account domain.
            LocalAccount = SID.AccountDomainSid == null ||
                 server.AccountDomainSid.IsEqualDomainSid(SID);
            if (LocalAccount) Description = account.Get("Description").ToString();
            
            values["Member"] = null;
        }

        public override string ToString()
        {
            return this.path;
        }

        public override string ToEscapedString()
        {
            return this.escapedPath;
        }
        #endregion ctors
        
        #region parse names

        private void Initialization(ServerData server,string accName)
        {
            // Examples: with NetBiosName "SRV", "srv\Admin" is local (Domain "srv", Name "Admin"),
            // "Admin" becomes Domain "SRV" and Caption "SRV\Admin", and "CORP\Bob" is not local.
            // Only the first two parts of the split are used.
            string[] names = accName.Split('\\');
            LocalAccount =
                (names.Length < 2) ||
                (String.Compare(names[0], server.NetBiosName, true) == 0);
            if (accName.ToUpper().StartsWith("BUILTIN") &&
                values.ContainsKey("SID") &&
                string.Compare(accName, SID.Value, true) == 0) // account not found
            {
                LocalAccount = false;
                Caption = Name = accName;
                Domain = string.Empty;
            }
            else if (names.Length < 2)
            {
                Domain = server.NetBiosName;
                Name = accName;
                Caption = string.Format(@"{0}\{1}", Domain, Name);
            }
            else
            {
                Name = names[1];
                Domain = names[0];
                Caption = accName;
            }
        } // Initialization()

        protected void FillPath(ServerData server)
        {
            // Builds a WMI-style object path, for example
            // "SRV:Win32_UserAccount.Domain='SRV',Name='Admin'" when className is
            // "Win32_UserAccount". The escaped copy passes Domain and Name to
            // AD_Utils.EscapeString with the characters & and \.
            this.path = string.Format("{0}:{1}.Domain='{2}',Name='{3}'",
                server.ServerName, this.className, this.Domain,
                this.Name);
            this.escapedPath = string.Format("{0}:{1}.Domain='{2}',Name='{3}'",
                server.ServerName, this.className, AD_Utils.EscapeString(this.Domain, @"&\"),
                AD_Utils.EscapeString(this.Name, @"&\"));
        }
        #endregion parse names

        #region properties

        public bool LocalAccount
        {
            // Like every getter here, this indexes the dictionary directly, so it throws
            // KeyNotFoundException until the setter has run. The bool cast also fails on a null
            // value.
            get { return (bool)this.values["Local"]; }
            protected set { this.values["Local"] = value; }
        }

        public SecurityIdentifier SID
        {
            get { return this.values["SID"] as SecurityIdentifier; }
            protected set { this.values["SID"] = value; }
        }

        public string Name
        {
            get { return this.values["Name"] as string; }
            protected set { this.values["Name"] = value; }
        }

        public string Caption
        {
            get { return this.values["Caption"] as string; }
            protected set { this.values["Caption"] = value; }
        }

        public string Description
        {
            get { return this.values["Description"] as string; }
            protected set { this.values["Description"] = value; }
        }

        public string Domain
        {
            get { return this.values["Domain"] as string; }
            protected set { this.values["Domain"] = value; }
        } 
        #endregion properties

    } //class
}
