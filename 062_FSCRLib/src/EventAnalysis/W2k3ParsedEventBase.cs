/*
 * Parses one event line into a map of named string fields and fills the common event properties
 * from it. SetLine runs its steps in a fixed order: ID, event type, time and string count, then
 * the subclass's SetKeys, then user and domain. A field missing from the line leaves the matching
 * property unchanged.
 */
namespace FSCRLib.EventAnalysis {
    using System;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Collections.ObjectModel;

    [Serializable]
    public abstract class W2k3ParsedEventBase : ParsedEventBase {

        string user;
        string domain;
        int numStr;
        protected abstract void SetKeys();

        /// <summary>
        /// Starts empty and is replaced wholesale on each SetLine call.
        /// </summary>
        Dictionary<string, string> strParts = new Dictionary<string, string>();
        /// <summary>
        /// Starts empty, so IsValidEvent returns false until a subclass adds IDs through
        /// ValidEvents.
        /// </summary>
        Collection<int> validEvents = new Collection<int>();

        protected W2k3ParsedEventBase() { }

        protected Dictionary<string, string> StrParts {
            get { return strParts; }
        }

        public override void SetLine(string line) {
            strParts = AdevtParser.ParseAdevt(line);
            SetEventId();
            SetEType();
            SetTime();
            SetNumStr();
            // Runs after SetEventId and SetNumStr, so subclasses can pick keys by both ID and
            // string count.
            SetKeys();
            InitUser();
            InitDomain();
        }

        private void SetEventId() {
            string tmp;
            if (strParts.TryGetValue(Assignment.o, out tmp)) {
                // int.Parse throws FormatException or OverflowException when the value is not a
                // decimal Int32.
                EventId = int.Parse(tmp, CultureInfo.InvariantCulture);
            }
        }
 
        private void SetEType() {
            string tmp1;
            // Only two exact values map to Success or Failure; any other value leaves ETValue as
            // it was.
            if (strParts.TryGetValue(Assignment.p, out tmp1)) {
                if (tmp1 == Assignment.q) {
                    ETValue = FSCRLib.DatabaseManagement.NG.EventType.Success;
                } else if (tmp1 == Assignment.r) {
                    ETValue = FSCRLib.DatabaseManagement.NG.EventType.Failure;
                }
            }
        }

        private void SetTime() {
            string tmp;
            if (strParts.TryGetValue(Assignment.t, out tmp)) {
                // The time field is read as hexadecimal, e.g. "1A" gives 26, before ConvertTime
                // turns it into a time.
                uint time = uint.Parse(tmp, NumberStyles.AllowHexSpecifier, null);
                Time = FSCRLib.EventLogManagement.EventLogPosition.ConvertTime(time);
            }
        }

        protected virtual void InitUser() {
            user = inituser();
        }

        public string User {
            get { return user; }
            set { user = value; }
        }

        protected virtual void InitDomain() {
            domain = initdom();
        }

        public string Domain {
            get { return domain; }
            set { domain = value; }
        }

        string inituser() {
            string clientInfo = null;
            if (strParts.TryGetValue(Assignment.u, out clientInfo)) {
                clientInfo = Funcs.UnescapeString(clientInfo);
                if (!string.IsNullOrEmpty(clientInfo)) {
                    string[] username = clientInfo.Split('\\');
                    if (username.Length == 2) {
                        clientInfo = username[1];
                    }
                }
            }
            return clientInfo;
        }

        string initdom() {
            string clientInfo = null;
            if (strParts.TryGetValue(Assignment.u, out clientInfo)) {
                clientInfo = Funcs.UnescapeString(clientInfo);
                if (!string.IsNullOrEmpty(clientInfo)) {
                    string[] username = clientInfo.Split('\\');
                    if (username.Length == 2) {
                        clientInfo = username[0];
                    }
                }
            }
            return clientInfo;
        }

        private void SetNumStr() {
            string tmpNumStr = null;
            if (strParts.TryGetValue(Assignment.v, out tmpNumStr)) {
                NumStr = int.Parse(tmpNumStr, CultureInfo.InvariantCulture);
            }
        }

        public int NumStr {
            get { return numStr; }
            set { numStr = value; }
        }

        public bool IsValidEvent() {
            return ValidEvents.Contains(EventId);
        }

        protected Collection<int> ValidEvents {
            get { return validEvents; }
        }

        /// <summary>
        /// Runs a full SetLine on a throwaway parser whose SetKeys does nothing, so the whole line
        /// is parsed just to read its ID.
        /// </summary>
        public static int GetEventId(string line) {
            EventIdParser c = new EventIdParser();
            c.SetLine(line);
            return c.EventId;
        }

        sealed class EventIdParser : W2k3ParsedEventBase {
            protected override void SetKeys() {
            }
        }
    }
}
