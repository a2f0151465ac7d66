/*
 * Parses a handle open/close event line into object type, object name, requested and used access
 * masks, handle id, logon id and process path, and overrides how user and domain are read.
 * Subclasses set the protected *Key properties to say which StrParts fields hold each value; a
 * null or empty key skips that step. SetLine calls the base SetLine and then runs the Init steps
 * in a fixed order. The subclass supplies the mask format (ParseAccessMask) and how handle and
 * logon ids are read (InitHandleId, InitLogonId).
 */
using System;
using FSCRLib.EventAnalysis.Common;
using FSCRLib.DatabaseManagement.NG;
using System.Globalization;

namespace FSCRLib.EventAnalysis
{
	/// <summary>
	/// Provides some common functionality
	/// for handle open/close event classes for windows XP and windows vista+
	/// </summary>
	[Serializable()]
	public abstract class OAEvent : W2k3ParsedEventBase
	{
        /// <summary>
        /// Values the ObjectType documentation expects for file handles and registry-key handles.
        /// </summary>
        public const string ObjectTypeFile = "File";
        public const string ObjectTypeRegistryKey = "Key";

        /// <summary>
        /// Names of StrParts fields, set by subclasses through the protected properties below; the
        /// primary/client pairs feed InitUser, InitDomain and the logon id steps.
        /// </summary>
        private string primaryUserKey;
        private string clientUserKey;
        private string primaryDomainKey;
        private string clientDomainKey;
        private string primaryLogonIdKey;
        private string clientLogonIdKey;
        private string objectTypeKey;
        private string objectNameKey;
        private string requestedMaskKey;
        private string usedMaskKey;
        private string handleIdKey;
        private string processPathKey;

        /// <summary>
        /// Parsed results; a fresh object holds null for the strings and 0 for the numbers until
        /// the Init steps assign them.
        /// </summary>
        private string objectName;
        private string objectType;
        private int requestedAccessMask;
        private int usedAccessMask;
        private long handleId;
        private long logonId;
        private string processPath;

		#region Ctor
		/// <summary>
		/// Default ctor.
		/// </summary>
		protected OAEvent()
		{
            // ValidEvents is cleared first so that only open/close ids remain: the pre-Vista ids,
            // then the Vista ids, so one subclass accepts lines in either format.
            ValidEvents.Clear();
            foreach (int ev in EventReader.PreVistaOaEvents)
            {
                ValidEvents.Add(ev);
            }
            foreach (int ev in EventReader.VistaOaEvents)
            {
                ValidEvents.Add(ev);
            }
		}
		#endregion

		#region Properties

        protected string PrimaryUserKey
        {
            get { return primaryUserKey; }
            set { primaryUserKey = value; }
        }

        protected string ClientUserKey
        {
            get { return clientUserKey; }
            set { clientUserKey = value; }
        }

        protected string PrimaryDomainKey
        {
            get { return primaryDomainKey; }
            set { primaryDomainKey = value; }
        }

        protected string ClientDomainKey
        {
            get { return clientDomainKey; }
            set { clientDomainKey = value; }
        }

        protected string PrimaryLogonIdKey
        {
            get { return primaryLogonIdKey; }
            set { primaryLogonIdKey = value; }
        }

        protected string ClientLogonIdKey
        {
            get { return clientLogonIdKey; }
            set { clientLogonIdKey = value; }
        }

        protected string ObjectTypeKey
        {
            get { return objectTypeKey; }
            set { objectTypeKey = value; }
        }

        protected string ObjectNameKey
        {
            get { return objectNameKey; }
            set { objectNameKey = value; }
        }

        protected string RequestedMaskKey
        {
            get { return requestedMaskKey; }
            set { requestedMaskKey = value; }
        }

        protected string UsedMaskKey
        {
            get { return usedMaskKey; }
            set { usedMaskKey = value; }
        }

        protected string HandleIdKey
        {
            get { return handleIdKey; }
            set { handleIdKey = value; }
        }

        protected string ProccesPathKey
        {
            get { return processPathKey; }
            set { processPathKey = value; }
        }
		#endregion

		/// <summary>
		/// Overriden base version of SetLine method.
		/// </summary>
		/// <param name="line">line to set</param>
		public override void SetLine(string line)
		{
			// The Init steps read StrParts, so the base call comes first.
			base.SetLine(line);

            // Order: type, name, requested mask, used mask, handle id, logon id, path; subclass
            // overrides of the virtual and abstract steps run in this same order.
            InitObjectType();
            InitObjectName();
            InitRequestedAccessMask();
            InitUsedAccessMask();
            InitHandleId();
            InitLogonId();
            InitProcessPath();
		}

        #region initializers

        protected virtual void InitObjectName()
        {
            // On a miss TryGetValue still assigns its out argument, so objectName is overwritten
            // even though it is not unescaped; the field keeps its old value only when the key is
            // empty.
            if (!string.IsNullOrEmpty(objectNameKey)
                && StrParts.TryGetValue(objectNameKey, out objectName))
            {
                objectName = Funcs.UnescapeString(objectName);
            }
        }

        /// <summary>
        /// Handled object name: filesystem path or registry key name
        /// </summary>
		public string ObjectName
		{
			get { return objectName; }
			protected set { objectName = value; }
		}

        protected virtual void InitObjectType()
        {
            if (!string.IsNullOrEmpty(objectTypeKey))
            {
                // TryGetValue must assign objectType even when the field is absent, and that value
                // is then passed to UnescapeString.
                StrParts.TryGetValue(objectTypeKey, out objectType);
                objectType = Funcs.UnescapeString(objectType);
            }
        }
        /// <summary>
        /// Handled object type. one of the ObjectType* constants. 
        /// </summary>
		public string ObjectType
		{
			get { return objectType; }
			protected set { objectType = value; }
		}

		private void InitRequestedAccessMask()
		{
			string reqAccsMaskStr;
            // A missing key or field leaves requestedAccessMask at its earlier value (0 on a fresh
            // object); a found field is unescaped and then converted by the subclass's
            // ParseAccessMask.
            if (!string.IsNullOrEmpty(requestedMaskKey) 
                && StrParts.TryGetValue(requestedMaskKey, out reqAccsMaskStr))
			{
				requestedAccessMask = ParseAccessMask(Funcs.UnescapeString(reqAccsMaskStr));
			}
		}
		
		private void InitUsedAccessMask()
		{
            string usedAccsMaskStr;
            // Same rule as the requested mask: only a found field changes usedAccessMask.
            if (!string.IsNullOrEmpty(usedMaskKey)
                && StrParts.TryGetValue(usedMaskKey, out usedAccsMaskStr))
            {
                usedAccessMask = ParseAccessMask(Funcs.UnescapeString(usedAccsMaskStr));
            }
		}

        /// <summary>
        /// Filesystem or Registry open request actions
        /// </summary>
        public int RequestedAccessMask
        {
            get { return requestedAccessMask; }
            protected set { requestedAccessMask = value; }
        }

        /// <summary>
        /// System actions
        /// </summary>
        public int UsedAccessMask
        {
            get { return usedAccessMask; }
            set { usedAccessMask = value; }
        }

        /// <summary>
        /// A handle, used to identify an object instance
        /// </summary>
        public long HandleId
        {
            get { return handleId; }
            protected set { handleId = value; }
        }

        /// <summary>
        /// Converts unescaped mask text to an int; SetLine uses it for both the requested and the
        /// used mask.
        /// </summary>
        protected abstract int ParseAccessMask(string maskStr);

        /// <summary>
        /// Subclasses read their own field and set HandleId; SetLine runs this after both masks.
        /// </summary>
        protected abstract void InitHandleId();

        /// <summary>
        /// User authentication session id, used to map events onto LogonEvents
        /// </summary>
        public long LogonId
        {
            get { return logonId; }
            protected set { logonId = value; }
        }
        /// <summary>
        /// Subclasses set LogonId; ParseLogonId and TryParseLogonId below read an id from a
        /// comma-separated value.
        /// </summary>
        protected abstract void InitLogonId();

        protected virtual void InitProcessPath()
        {
            // As in InitObjectType, processPath is overwritten whenever the key is set, even if
            // the field is absent.
            if (!string.IsNullOrEmpty(processPathKey))
            {
                StrParts.TryGetValue(processPathKey, out processPath);
                processPath = Funcs.UnescapeString(processPath);
            }
        }
        public string ProcessPath
        {
            get { return processPath; }
            protected set { processPath = value; }
        }
        #endregion

        #region base overrides
        protected override void InitUser()
        {
            // The base user runs first and the primary field then replaces it, even if that lookup
            // fails. A client value that is non-empty and not FSConsts.MissedValue wins over the
            // primary one. The check is made on the raw text, before unescaping. Example: primary
            // A and client MissedValue give User A unescaped, while client B gives B.
            base.InitUser();

            string user = null;
            if (!string.IsNullOrEmpty(primaryUserKey))
            {
                string tmpUser;
                StrParts.TryGetValue(primaryUserKey, out tmpUser);
                User = Funcs.UnescapeString(tmpUser);
            }

            if (!string.IsNullOrEmpty(clientUserKey))
            {
                StrParts.TryGetValue(clientUserKey, out user);
            }
            if(!string.IsNullOrEmpty(user) && !string.Equals(user, FSConsts.MissedValue))
            {
                User = Funcs.UnescapeString(user);
            }
        }

        protected override void InitDomain()
        {
            // Same precedence as InitUser: the base domain, then the primary field, then a client
            // field that is non-empty and not FSConsts.MissedValue.
            base.InitDomain();

            string domain = null;
            if (!string.IsNullOrEmpty(primaryDomainKey))
            {
                string tmpDomain;
                StrParts.TryGetValue(primaryDomainKey, out tmpDomain);
                Domain = Funcs.UnescapeString(tmpDomain);
            }

            if (!string.IsNullOrEmpty(clientDomainKey))
            {
                StrParts.TryGetValue(clientDomainKey, out domain);
            }
            if (!string.IsNullOrEmpty(domain) && !string.Equals(domain, FSConsts.MissedValue))
            {
                Domain = Funcs.UnescapeString(domain);
            }
        }
        #endregion


        #region private helpera

        protected static long ParseLogonId(string str)
        {
            // Takes the text after the first comma, strips trailing ')' characters, trims it,
            // removes every "0x" and parses the rest as hex. Example: "(0x0,0x3E7)" gives
            // "0x3E7)", then "3E7", which is 999. Text with no comma throws ArgumentException and
            // bad hex throws FormatException. More than 16 hex digits throws OverflowException,
            // while 16 digits with a high bit set give a negative value.
            if (str == null)
                throw new ArgumentNullException("str");

            string[] splitted = str.Split(new[] { ',' });
            if (splitted.Length > 1)
            {
                return Int64.Parse(splitted[1].TrimEnd(new[] { ')' }).Trim().Replace(@"0x", string.Empty), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            }
            throw new ArgumentException(str, "str");
        }

        protected static bool TryParseLogonId(string str, out long id)
        {
            // Same extraction as ParseLogonId, but it returns false instead of throwing: id is -1
            // when there is no comma and 0 when the hex does not parse. A null input still throws.
            if (str == null)
                throw new ArgumentNullException("str");

            string[] splitted = str.Split(new[] { ',' });
            if (splitted.Length > 1)
            {
                return Int64.TryParse(splitted[1].TrimEnd(new[] { ')' }).Trim().Replace(@"0x", string.Empty), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out id);
            }
            id = -1;
            return false;
        }
        #endregion private helpera
    }
}
