using System;
using System.Globalization;
using System.Linq;
using SCMLib.EventAnalysis.Events;

namespace SCMLib.EventAnalysis.AuditTypes.FileShares
{
    /// <summary>
    /// This class represents an parsed event with added referring to filesystem change and file share security descriptor change.
    /// </summary>
    internal partial class FileShareEvent : ParsedEventBase
    {
        /// <summary>
        /// Set of allowed ids and eventSources
        /// </summary>
        protected static EventValidator validator = new FileSharePermissionValidator();

        /// <summary>
        /// Property with allowed ids and eventSources
        /// </summary>
        public static EventValidator Validator
        {
            get { return validator; }
        }

        /// <summary>
        /// Key used for <see cref="ParsedEventBase.user">user</see> value
        /// </summary>
        private string userFieldName;

        /// <summary>
        /// Key used for <see cref="ParsedEventBase.domain">domain</see> value
        /// </summary>
        private string domainFieldName;

        /// <summary>
        /// Key used for LogonId
        /// </summary>
        private string logonFieldName;

        /// <summary>
        /// Key used for ShareName
        /// </summary>
        private string shareNameFieldName;

        /// <summary>
        /// Key used for LocalPath
        /// </summary>
        private string localpathFieldName;

        /// <summary>
        /// Key used for OldRemark
        /// </summary>
        private string oldRemarkFieldName;

        /// <summary>
        /// Key used for NewRemark
        /// </summary>
        private string newRemarkFieldName;

        /// <summary>
        /// Key used for OldMaxUsers
        /// </summary>
        private string oldmaxUsersFieldName;

        /// <summary>
        /// Key used for NewMaxUsers
        /// </summary>
        private string newmaxUsersFieldName;

        /// <summary>
        /// Key used for OldShareFlags
        /// </summary>
        private string oldShareFlagsFieldName;

        /// <summary>
        /// Key used for NewShareFlags
        /// </summary>
        private string newShareFlagsFieldName;

        /// <summary>
        /// Key used for OldSDString
        /// </summary>
        private string oldSDStringFieldName;

        /// <summary>
        /// Key used for NewSDString
        /// </summary>
        private string newSDStringFieldName;

        /// <summary>
        /// Logon Id value
        /// </summary>
        private long logonId;

        /// <summary>
        /// ShareName value
        /// </summary>
        private string shareName;

        /// <summary>
        /// LocalPath value
        /// </summary>
        private string localpath;

        /// <summary>
        /// OldRemark value
        /// </summary>
        private string oldRemark;

        /// <summary>
        /// NewRemark value
        /// </summary>
        private string newRemark;

        /// <summary>
        /// OldMaxUsers value
        /// </summary>
        private int oldMaxUsers;

        /// <summary>
        /// NewMaxUsers value
        /// </summary>
        private int newMaxUsers;

        /// <summary>
        /// OldShareFlags value
        /// </summary>
        private int oldShareFlags;

        /// <summary>
        /// NewShareFlags value
        /// </summary>
        private int newShareFlags;

        /// <summary>
        /// OldSDString value
        /// </summary>
        private string oldSDString;

        /// <summary>
        /// NewSDString value
        /// </summary>
        private string newSDString;

        /// <summary>
        /// Builds a share event from an already parsed event; the Init calls rely on SetKeys having
        /// chosen the field names for this EventId, so they must run after the base constructor.
        /// </summary>
        public FileShareEvent(ParsedEventBase evt)
            : base(evt)
        {
            InitUser();
            InitDomain();
            InitLogonId();
            InitProperties();
        }

        /// <summary>
        /// Override of SetLine 
        /// set field fields.
        /// </summary>
        /// <param name="line">Parsing line.</param>
        public override void SetLine(string line)
        {
            // The base class re-parses the line first, so the key names and strParts must be
            // current before the share fields are read again.
            base.SetLine(line);

            // Lines whose id or source the validator rejects keep their previous share values;
            // only user and domain come from the base parse.
            if (!Validator.IsValidEvent(EventId, EventSource))
                return;

            InitLogonId();
            InitProperties();
        }

        /// <summary>
        /// Set fields names for parsing event.
        /// </summary>
        protected override void SetKeys()
        {
            userFieldName = StringEntities.SubjectUserName;
            domainFieldName = StringEntities.SubjectDomainName;
            logonFieldName = StringEntities.SubjectLogonID;
            // Events 5142 and 5144 carry only the share name and path; 5143 adds the remark,
            // max-users, flags and security descriptor pairs. Every other id leaves all the share
            // key names unset.
            if (EventId == 5142 || EventId == 5144)
            {
                shareNameFieldName = StringEntities.ShareName;
                localpathFieldName = StringEntities.SharePath;
            }
            else if (EventId == 5143)
            {
                shareNameFieldName = StringEntities.ShareName;
                localpathFieldName = StringEntities.SharePath;
                oldRemarkFieldName = StringEntities.OldRemark;
                newRemarkFieldName = StringEntities.NewRemark;
                oldmaxUsersFieldName = StringEntities.OldMaxUsers;
                newmaxUsersFieldName = StringEntities.NewMaxUsers;
                oldShareFlagsFieldName = StringEntities.OldShareFlags;
                newShareFlagsFieldName = StringEntities.NewShareFlags;
                oldSDStringFieldName = StringEntities.SDOldValue;
                newSDStringFieldName = StringEntities.SDNewValue;
            }
        }

        /// <summary>
        /// Log on id taken from <see cref="ParsedEventBase.strParts">strParts</see> dictionary.
        /// </summary>
        public long LogonId
        {
            get { return logonId; }
        }

        /// <summary>
        /// Share Name taken from <see cref="ParsedEventBase.strParts">strParts</see> dictionary
        /// </summary>
        public string ShareName
        {
            get { return shareName; }
        }

        /// <summary>
        /// Local Path taken from <see cref="ParsedEventBase.strParts">strParts</see> dictionary
        /// </summary>
        public string LocalPath
        {
            get { return localpath; }
        }

        /// <summary>
        /// Old Remark taken from <see cref="ParsedEventBase.strParts">strParts</see> dictionary
        /// </summary>
        public string OldRemark
        {
            get { return oldRemark; }
        }

        /// <summary>
        /// New Remark taken from <see cref="ParsedEventBase.strParts">strParts</see> dictionary
        /// </summary>
        public string NewRemark
        {
            get { return newRemark; }
        }

        /// <summary>
        /// Old Max Users taken from <see cref="ParsedEventBase.strParts">strParts</see> dictionary
        /// </summary>
        public int OldMaxUsers
        {
            get { return oldMaxUsers; }
        }

        /// <summary>
        /// New Max Users taken from <see cref="ParsedEventBase.strParts">strParts</see> dictionary
        /// </summary>
        public int NewMaxUsers
        {
            get { return newMaxUsers; }
        }

        /// <summary>
        /// Old ShareFlags taken from <see cref="ParsedEventBase.strParts">strParts</see> dictionary
        /// </summary>
        public int OldShareFlags
        {
            get { return oldShareFlags; }
        }

        /// <summary>
        /// New ShareFlags taken from <see cref="ParsedEventBase.strParts">strParts</see> dictionary
        /// </summary>
        public int NewShareFlags
        {
            get { return newShareFlags; }
        }

        /// <summary>
        /// Old SDString taken from <see cref="ParsedEventBase.strParts">strParts</see> dictionary
        /// </summary>
        public string OldSDString
        {
            get { return oldSDString; }
        }

        /// <summary>
        /// New SDString taken from <see cref="ParsedEventBase.strParts">strParts</see> dictionary
        /// </summary>
        public string NewSDString
        {
            get { return newSDString; }
        }

        /// <summary>
        /// Set <see cref="ParsedEventBase.user">user</see> value
        /// </summary>
        protected override void InitUser()
        {
            // A missing key leaves user null, and the null goes straight to UnescapeString.
            strParts.TryGetValue(userFieldName, out user);
            user = Funcs.UnescapeString(user);
        }

        /// <summary>
        /// Set <see cref="ParsedEventBase.domain">domain</see> value
        /// </summary>
        protected override void InitDomain()
        {
            // Same rule as for the user: a missing key passes a null domain to UnescapeString.
            strParts.TryGetValue(domainFieldName, out domain);
            domain = Funcs.UnescapeString(domain);
        }

        /// <summary>
        /// Set Log on id value
        /// </summary>
        protected virtual void InitLogonId()
        {
            // The logon id is required. A missing key leaves valStr null and the Replace call
            // throws; a value that is not hex makes Parse throw.
            string valStr;
            strParts.TryGetValue(logonFieldName, out valStr);
            // The "0x" prefix must be removed because AllowHexSpecifier accepts bare hex digits
            // only; for example "0x3e7" parses to 999.
            logonId = Int64.Parse(valStr.Replace(@"0x", string.Empty), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Set all FileSharePermission properties
        /// </summary>
        private void InitProperties()
        {
            // TryGetValue throws on a null key, so this line assumes SetKeys gave
            // shareNameFieldName a value.
            if (strParts.TryGetValue(shareNameFieldName, out shareName))
            {
                // Drops the leading "\\*\" (four characters), so "\\*\Data" becomes "Data". A
                // value shorter than four characters makes Substring throw.
                shareName = shareName.Substring(@"\\*\".Length);
                shareName = Funcs.UnescapeString(shareName);
            }

            if (strParts.TryGetValue(localpathFieldName, out localpath))
                localpath = Funcs.UnescapeString(localpath);

            // The remark and descriptor keys are set only for 5143. When the key is set but
            // missing from the line, the value becomes null before it is unescaped.
            if (oldRemarkFieldName != null)
            {
                strParts.TryGetValue(oldRemarkFieldName, out oldRemark);
                oldRemark = Funcs.UnescapeString(oldRemark);
            }

            if (newRemarkFieldName != null)
            {
                strParts.TryGetValue(newRemarkFieldName, out newRemark);
                newRemark = Funcs.UnescapeString(newRemark);
            }

            string oldUsers;
            // Max users is read only when both the key name and the value exist; otherwise it
            // stays 0, or keeps the value from the previous line when SetLine reuses the object.
            if (oldmaxUsersFieldName != null && strParts.TryGetValue(oldmaxUsersFieldName, out oldUsers))
                oldMaxUsers = Int32.Parse(oldUsers.Replace(@"0x", string.Empty), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);

            string newUsers;
            if (newmaxUsersFieldName != null && strParts.TryGetValue(newmaxUsersFieldName, out newUsers))
                newMaxUsers = Int32.Parse(newUsers.Replace(@"0x", string.Empty), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);

            if (oldSDStringFieldName != null)
            {
                strParts.TryGetValue(oldSDStringFieldName, out oldSDString);
                oldSDString = Funcs.UnescapeString(oldSDString);
            }

            if (newSDStringFieldName != null)
            {
                strParts.TryGetValue(newSDStringFieldName, out newSDString);
                newSDString = Funcs.UnescapeString(newSDString);
            }

            // Unlike max users, the flags are parsed without checking that the value exists, so a
            // 5143 line without flags throws here.
            if (oldShareFlagsFieldName != null)
            {
                string oldFlags;
                strParts.TryGetValue(oldShareFlagsFieldName, out oldFlags);
                oldShareFlags = Int32.Parse(oldFlags.Replace(@"0x", string.Empty), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            }
            if (newShareFlagsFieldName != null)
            {
                string newFlags;
                strParts.TryGetValue(newShareFlagsFieldName, out newFlags);
                newShareFlags = Int32.Parse(newFlags.Replace(@"0x", string.Empty), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            }
        }
    }
}
