/*
 * Represents one event as a flat record and turns it into a delimited text string. Each typed
 * constructor stores the insertion strings and then calls AdevtEventInit. AdevtEventInit stamps
 * the type, ID and category, the UTC time, the seconds since 1970 in hex, and the machine name.
 * RecordNumber is set afterwards and keeps a hex copy of the number. BuildAdevtRecord writes each
 * non-null field in a fixed order, as name, DUMP_DELIM_FIELDNAME, escaped value, then
 * DUMP_DELIM_FIELD.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace PrivaLio
{
    public class AdevtEvent
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _rn;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _RnHex = "00000000";
        public string comp = string.Empty;
        public int eventID;
        public short eventCategory;
        public System.Diagnostics.EventLogEntryType eventType = System.Diagnostics.EventLogEntryType.Information;
        public string[] insertingStrings = new string[0];
        public string eventSource = string.Empty;
        public string sid = string.Empty;
        public string user = string.Empty;
        public string domain = string.Empty;
        /// <summary>
        /// timeGenerated and unixTime keep these initial texts unless AdevtEventInit runs, and the
        /// parameterless and string constructors do not call it.
        /// </summary>
        public string timeGenerated = "STW";
        public string unixTime = "00000000";

        public AdevtEvent()
        {
        }

        public AdevtEvent(string adevtRecord)
        {
        }

        public AdevtEvent(EventLogEntryType eventType, int eventID, short eventCategory, string insertingString, string insertingString2, string insertingString3)
        {
            this.insertingStrings = new string[3]
            {
        insertingString,
        insertingString2,
        insertingString3
            };
            this.AdevtEventInit(eventType, eventID, eventCategory);
        }

        public AdevtEvent(EventLogEntryType eventType, int eventID, short eventCategory, string insertingString, string insertingString2)
        {
            this.insertingStrings = new string[2]
            {
        insertingString,
        insertingString2
            };
            this.AdevtEventInit(eventType, eventID, eventCategory);
        }

        public AdevtEvent(EventLogEntryType eventType, int eventID, short eventCategory, string insertingString)
        {
            this.insertingStrings = new string[1] { insertingString };
            this.AdevtEventInit(eventType, eventID, eventCategory);
        }

        public AdevtEvent(EventLogEntryType eventType, int eventID, short eventCategory)
        {
            this.AdevtEventInit(eventType, eventID, eventCategory);
        }

        public AdevtEvent(EventLogEntryType eventType, int eventID, short eventCategory, string[] insertingStrings)
        {
            // A null array becomes an empty one, so the loop in BuildAdevtRecord always has a
            // Length to read; a non-null array is stored by reference.
            if (insertingStrings == null)
                insertingStrings = new string[0];
            this.insertingStrings = insertingStrings;
            this.AdevtEventInit(eventType, eventID, eventCategory);
        }

        private void AdevtEventInit(EventLogEntryType eventType, int eventID, short eventCategory)
        {
            this.eventType = eventType;
            this.eventID = eventID;
            this.eventCategory = eventCategory;
            // The current time is taken in UTC, and the epoch is built as a plain DateTime; their
            // difference gives the seconds count used below.
            DateTime dateTime = DateTime.Now.ToUniversalTime();
            DateTime dateTime2 = new DateTime(1970, 1, 1, 0, 0, 0);
            TimeSpan timeSpan = dateTime - dateTime2;
            this.timeGenerated = dateTime.ToString("yyMMddThhmmss") + "Z";
            // Convert.ToUInt32 rounds TotalSeconds to the nearest whole number, and x8 pads the
            // result to eight lowercase hex digits, e.g. 1700000000 seconds gives 6553f100.
            this.unixTime = Convert.ToUInt32(timeSpan.TotalSeconds).ToString("x8");
            this.comp = Environment.MachineName;
        }

        public static string DUMP_DELIM_FIELD = "(;)";
        public static string DUMP_DELIM_FIELDNAME = "(=)";

        public int RecordNumber
        {
            get => this._rn;
            set
            {
                this._rn = value;
                // For example, 7 becomes "00000007" and 255 becomes "000000ff"; a negative value
                // prints in two's-complement form, so -1 gives "ffffffff".
                this._RnHex = value.ToString("x8");
            }
        }

        /// <summary>
        /// Fields are written in a fixed order: TW, TWn, Rn, EID, ET, EC, ES, comp, then the
        /// optional user fields, then InsertionString1 to n. A record starts like
        /// "TW(=)...(;)TWn(=)6553f100(;)Rn(=)00000007(;)", with each value passed through
        /// AD_Utils.EscapeString.
        /// </summary>
        public string BuildAdevtRecord()
        {
            StringBuilder sb = new StringBuilder();
            AdevtEvent.AttachInsertStringRecord(sb, "TW", this.timeGenerated);
            AdevtEvent.AttachInsertStringRecord(sb, "TWn", this.unixTime);
            AdevtEvent.AttachInsertStringRecord(sb, "Rn", this._RnHex);
            AdevtEvent.AttachInsertStringRecord(sb, "EID", this.eventID.ToString());
            // The event type is written as its integer value, not its name.
            AdevtEvent.AttachInsertStringRecord(sb, "ET", Convert.ToInt32(this.eventType).ToString());
            AdevtEvent.AttachInsertStringRecord(sb, "EC", this.eventCategory.ToString());
            AdevtEvent.AttachInsertStringRecord(sb, "ES", this.eventSource);
            AdevtEvent.AttachInsertStringRecord(sb, "comp", this.comp);
            // The three user fields are written only when both sid and user are non-empty; domain
            // is then written even if it is empty.
            if (this.sid.Length > 0 && this.user.Length > 0)
            {
                AdevtEvent.AttachInsertStringRecord(sb, "user_sid", this.sid);
                AdevtEvent.AttachInsertStringRecord(sb, "user_name", this.user);
                AdevtEvent.AttachInsertStringRecord(sb, "user_domain", this.domain);
            }
            // Numbers follow the array index, and a null entry is skipped but still uses up its
            // number: {"a", null, "c"} yields InsertionString1 and InsertionString3.
            for (int index = 0; index < this.insertingStrings.Length; ++index)
                AdevtEvent.AttachInsertStringRecord(sb, "InsertionString" + (index + 1).ToString(), this.insertingStrings[index]);
            return sb.ToString();
        }

        private static void AttachInsertStringRecord(StringBuilder sb, string fieldName, string insertstring)
        {
            // A null value adds nothing, not even the field name; an empty string is still written
            // with its name and delimiters.
            if (insertstring == null)
                return;
            sb.Append(fieldName + AdevtEvent.DUMP_DELIM_FIELDNAME);
            sb.Append(AD_Utils.EscapeString(insertstring, false));
            sb.Append(AdevtEvent.DUMP_DELIM_FIELD);
        }
    }
}
