/*
 * Adds an unescaped relative target name to share access events. SetKeys assigns the client keys
 * for every event id, and the object, path, target and mask keys only for event id 5145. SetLine
 * lets the share base class fill StrParts and LocalPath, then reads the target name.
 */
using System;
using FSCRLib.UFunctions;

namespace FSCRLib.EventAnalysis
{
    [Serializable]
    class W2k8FileShareAccessEvent : W2k8FileShareEvent
    {
        protected string RelativeTargetPathNameKey;
        private string relativeTargetName;

        public string RelativeTargetName
        {
            get { return relativeTargetName; }
            set { relativeTargetName = value; }
        }

        public override void SetLine(string line)
        {
            base.SetLine(line);
            InitRelativeTargetName();
        }

        protected override void SetKeys()
        {
            ClientUserKey = "%%1532508";
            ClientDomainKey = "%%1532424";
            ClientLogonIdKey = "%%1532391";

            if (EventId == 5145)
            {
                ObjectTypeKey = "%%1539382";
                ObjectNameKey = "%%1532429";
                LocalPathKey = "%%1532436";
                RelativeTargetPathNameKey = "%%1532419";
                RequestedMaskKey = "%%1532500";
            }
        }

        private void InitRelativeTargetName()
        {
            string relativeTargetName = null;
            // With no key (any event id other than 5145) or no matching entry, RelativeTargetName
            // keeps its previous value, which is null on a new instance.
            if (RelativeTargetPathNameKey != null)
            {
                if (StrParts.TryGetValue(RelativeTargetPathNameKey, out relativeTargetName))
                {
                    this.relativeTargetName = Funcs.UnescapeString(relativeTargetName);
                }
            }
        }
    }
}
