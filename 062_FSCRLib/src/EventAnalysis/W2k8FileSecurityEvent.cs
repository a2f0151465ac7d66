/*
 * Holds the old and new security descriptor strings of a file permission-change event. SetKeys
 * picks the field keys for event ids 4670 and 4907. SetLine runs the base parsing, then reads the
 * two descriptors from StrParts. OldRawSd and NewRawSd stay unset here; W2k8SecurityEventFilter
 * fills them after resolving SID strings.
 */
using System;
using System.Security.AccessControl;

namespace FSCRLib.EventAnalysis
{
    [Serializable]
    class W2k8FileSecurityEvent : W2k8FileEvent
    {
        /// <summary>
        /// Key names for the old and new descriptor entries. They stay null for event ids other
        /// than 4670 and 4907, and InitSd then leaves OldSd and NewSd null.
        /// </summary>
        protected string OldSdKey;
        protected string NewSdKey;

        private string oldSd;
        private RawSecurityDescriptor oldRawSd;
        private string newSd;
        private RawSecurityDescriptor newRawSd;

        public string OldSd
        {
            get { return oldSd; }
            protected set { oldSd = value; }
        }

        public RawSecurityDescriptor OldRawSd
        {
            get { return oldRawSd; }
            set { oldRawSd = value; }
        }

        public string NewSd
        {
            get { return newSd; }
            protected set { newSd = value; }
        }

        public RawSecurityDescriptor NewRawSd
        {
            get { return newRawSd; }
            set { newRawSd = value; }
        }

        public override void SetLine(string line)
        {
            base.SetLine(line);
            // Must come after base.SetLine, because InitSd reads StrParts.
            InitSd();
        }

        protected override void SetKeys()
        {
            if (EventId == 4670 || EventId == 4907)
            {
                ClientUserKey = "%%1532508";
                ClientDomainKey = "%%1532424";
                ClientLogonIdKey = "%%1532391";
                ObjectTypeKey = "%%1539607";
                ObjectNameKey = "%%1539659";
                HandleIdKey = "%%1532429";
                OldSdKey = "%%1532436";
                NewSdKey = "%%1532419";
                ProccesPathKey = "%%1532451";
            }
        }

        private void InitSd()
        {
            string rawSd;

            // If a key or its entry is missing, the stored string keeps its previous value instead
            // of being cleared.
            if (OldSdKey != null && StrParts.TryGetValue(OldSdKey, out rawSd))
            {
                oldSd = Funcs.UnescapeString(rawSd);
            }
            if (NewSdKey != null && StrParts.TryGetValue(NewSdKey, out rawSd))
            {
                newSd = Funcs.UnescapeString(rawSd);
            }
        }
    }
}
