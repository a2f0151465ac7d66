/*
 * Extends the share event with before-and-after values for remark, maximum users, share flags and
 * descriptor string. SetKeys sets the client keys for every event id, and the object name and
 * local path keys for 5142 and 5144. The full set of change keys is set only for 5143. SetLine
 * runs the base parsing, then InitChangeProps fills the change fields from StrParts. For other ids
 * those fields keep their defaults: null strings and zero numbers.
 */
using System;
using System.Globalization;
using FSCRLib.UFunctions;

namespace FSCRLib.EventAnalysis
{
    [Serializable]
    class W2k8FileShareModifyEvent : W2k8FileShareEvent
    {
        /// <summary>
        /// These change keys stay null unless the event id is 5143, and InitChangeProps then skips
        /// each of them.
        /// </summary>
        protected string oldRemarkKey;
        protected string newRemarkKey;
        protected string oldMaxUsersKey;
        protected string newMaxUsersKey;
        protected string oldShareFlagsKey;
        protected string newShareFlagsKey;
        protected string oldSDKey;
        protected string newSDKey;

        private string oldRemark;
        private string newRemark;
        /// <summary>
        /// Both stay zero unless their key is set and the entry exists.
        /// </summary>
        private int oldMaxUsers;
        private int newMaxUsers;
        private int oldShareFlags;
        private int newShareFlags;
        private string oldSDString;
        private string newSDString;

        public override void SetLine(string line)
        {
            base.SetLine(line);
            InitChangeProps();
        }

        protected override void SetKeys()
        {
            ClientUserKey = "%%1532508";
            ClientDomainKey = "%%1532424";
            ClientLogonIdKey = "%%1532391";
            if (EventId == 5142 || EventId == 5144)
            {
                ObjectNameKey = "%%1539382";
                LocalPathKey = "%%1539607";
            } else if (EventId == 5143)
            {
                ObjectTypeKey = "%%1539382";
                ObjectNameKey = "%%1539607";
                LocalPathKey = "%%1539659";

                oldRemarkKey = "%%1532429";
                newRemarkKey = "%%1532436";
                oldMaxUsersKey = "%%1532419";
                newMaxUsersKey = "%%1532500";
                oldShareFlagsKey = "%%1532451";
                newShareFlagsKey = "%%1532420";
                oldSDKey = "%%1532385";
                newSDKey = "%%1539694";
            }
        }

        public string OldRemark
        {
            get { return oldRemark; }
        }

        public string NewRemark
        {
            get { return newRemark; }
        }

        public int OldMaxUsers
        {
            get { return oldMaxUsers; }
        }

        public int NewMaxUsers
        {
            get { return newMaxUsers; }
        }

        public int OldShareFlags
        {
            get { return oldShareFlags; }
        }

        public int NewShareFlags
        {
            get { return newShareFlags; }
        }

        public string OldSDString
        {
            get { return oldSDString; }
        }

        public string NewSDString
        {
            get { return newSDString; }
        }

        /// <summary>
        /// Stores the name exactly as it appears in StrParts, and leaves ObjectName unchanged when
        /// the entry is missing.
        /// </summary>
        protected override void InitObjectName()
        {
            string objectName;
            if (StrParts.TryGetValue(ObjectNameKey, out objectName))
                ObjectName = objectName;
        }

        private void InitChangeProps()
        {
            if (oldRemarkKey != null)
            {
                // The TryGetValue result is ignored, so whatever the out argument receives is
                // passed straight to UnescapeString.
                StrParts.TryGetValue(oldRemarkKey, out oldRemark);
                oldRemark = Funcs.UnescapeString(oldRemark);
            }
            if (newRemarkKey != null)
            {
                StrParts.TryGetValue(newRemarkKey, out newRemark);
                newRemark = Funcs.UnescapeString(newRemark);
            }
            string maxUserString;
            // Parsed only when both the key and the entry exist. Otherwise the field keeps zero,
            // or the value from an earlier SetLine.
            if (oldMaxUsersKey != null && StrParts.TryGetValue(oldMaxUsersKey, out maxUserString))
            {
                // Max users arrives as hex text: "0x14" becomes 20 once "0x" is stripped and the
                // rest is parsed as hexadecimal.
                oldMaxUsers = int.Parse(maxUserString.Replace("0x", string.Empty), NumberStyles.AllowHexSpecifier,
                    CultureInfo.InvariantCulture);
            }
            if (newMaxUsersKey != null && StrParts.TryGetValue(newMaxUsersKey, out maxUserString))
            {
                newMaxUsers = int.Parse(maxUserString.Replace("0x", string.Empty), NumberStyles.AllowHexSpecifier,
                     CultureInfo.InvariantCulture);
            }
            // Descriptor strings are kept only as unescaped text. Unlike W2k8FileSecurityEvent, no
            // raw descriptor is built for them.
            if (oldSDKey != null)
            {
                StrParts.TryGetValue(oldSDKey, out oldSDString);
                oldSDString = Funcs.UnescapeString(oldSDString);
            }
            if (newSDKey != null)
            {
                StrParts.TryGetValue(newSDKey, out newSDString);
                newSDString = Funcs.UnescapeString(newSDString);
            }
            string shareFlags;
            // Share flags use the same hex parsing, e.g. "0x800" gives 2048, but they are parsed
            // whenever the key is set, without checking the lookup result.
            if (oldShareFlagsKey != null)
            {
                StrParts.TryGetValue(oldShareFlagsKey, out shareFlags);
                oldShareFlags = int.Parse(shareFlags.Replace("0x", string.Empty), NumberStyles.AllowHexSpecifier,
                     CultureInfo.InvariantCulture);
            }
            if (newShareFlagsKey != null)
            {
                StrParts.TryGetValue(newShareFlagsKey, out shareFlags);
                newShareFlags = int.Parse(shareFlags.Replace("0x", string.Empty), NumberStyles.AllowHexSpecifier,
                     CultureInfo.InvariantCulture);
            }
        }
    }
}
