/*
 * Turns one delimited text record into an EventLogRecord. Parse walks the string once: a record
 * separator marks where the current field's value begins, and each field separator closes the
 * field. The value is passed through FieldValueDecoder when it holds the encoded-string prefix,
 * then stored according to the tag at the field's start. Numeric tags fill the number fields, text
 * tags fill the string fields and indexed string tags fill the Strings list. Unrecognized fields
 * can be kept as key/value pairs, read back through TryGetUnknownData and UnknowDataKeys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LogonSessionManagement.Events
{
    public partial class EventLogRecord
    {
        // int Event Log Record Number
        public Int32 RecordNumber;

        // Generation time
        public UInt32 TimeGenereted;

        // Write Time
        public UInt32 TimeWritten;

        // Event Identifier.
        // The descriptions for Event IDs are contained in the message resource file
        // that is located in the System Root\System32 directory. 
        // An event identifier, defined in the event template (MC file).
        public UInt32 EventID;

        // Specifies whether the event type is error, warning, information, 
        // success audit, or failure audit.
        public UInt16 EventType;

        // Application-specific subcategory associated with the event. 
        // This value is zero if the subcategory is not used.
        public UInt16 EventCategory;

        public string EventSource = String.Empty;

        // Name of the computer on which the event occurred. 
        public string Computer = String.Empty;

        // Security identifier (SID) for the user
        public string Sid = String.Empty;

        public string UserName = String.Empty;
        public string UserDomain = String.Empty;

        // List of strings that represent the insertion strings stored in the message file. 
        public List<string> Strings = new List<string>();

        /// <summary>
        /// Filled by Parse only when collectUnkown is true; holds the raw tag and value text of
        /// fields no branch recognized.
        /// </summary>
        private IDictionary<string, string> unknownData = new Dictionary<string, string>();
        internal void AddUnknownData(String key, String data)
        {
            // The indexer overwrites, so a repeated key keeps the last value seen.
            this.unknownData[key] = data;
        }

        public bool TryGetUnknownData(String key, out String data)
        {
            return this.unknownData.TryGetValue(key, out data);
        }

        public IEnumerable<String> UnknowDataKeys
        {
            get
            {
                // This is the dictionary's live key view, so keys added later also appear through
                // a reference taken earlier.
                return this.unknownData.Keys;
            }
        }


        /// <summary>
        /// Resets all public fields
        /// </summary>
        public void Clear()
        {
            // unknownData is not reset, so pairs collected earlier survive a Clear.
            this.RecordNumber = 0;
            this.TimeGenereted = 0;
            this.TimeWritten = 0;
            this.EventID = 0;
            this.EventType = 0;
            this.EventCategory = 0;
            this.EventSource = String.Empty;
            this.Computer = String.Empty;
            this.Sid = String.Empty;
            this.UserName = String.Empty;
            this.UserDomain = String.Empty;
            this.Strings.Clear();
        }

        /// <summary>
        /// Parser the given record.
        ///   .a string item will be formated :
        ///      [tag][record separator][EncodedString][field separator]
        ///   .a string containing '^' is decoded before it is stored.
        /// </summary>
        /// <returns>the parsed record</returns>
        public static EventLogRecord Parse(String strRecord)
        {
            // Unknown fields are dropped with this overload.
            return EventLogRecord.Parse(strRecord, false);
        }

        public static EventLogRecord Parse(String strRecord, Boolean collectUnkown)
        {
            EventLogRecord logRecord = new EventLogRecord();
            logRecord.Clear();

            // state is where the current field and its tag start; endIndex is where its value
            // starts, and it moves just past each record separator seen inside the field.
            Int32 state = 0;
            Int32 endIndex = 0;
            Int32 recordLength = strRecord.Length;

            // booleans for processing only the first instance of a tag
            Boolean bTs = false, bT = false, bR = false, bId = false, bType = false;  // string, timestamp, recordnumber identifier,evetnt, eventtype tags
            Boolean bCat = false, bSrc = false, bMc = false, bMid = false, bSid = false; // Category, sourcename, computername, messageid, sid
            Boolean bUsr = false, bDom = false;    // username, domain name
            String tempData = null;
            // Only field separators complete a field, so text after the last one is ignored; a
            // null record has already thrown at the Length read.
            for (int i = 0; i < recordLength; i++)
            {
                if (strRecord[i] == EventLogRecord.RECORD_SEPARATOR)
                {
                    // With several record separators in one field, the value starts after the last
                    // one: tag, separator, a, separator, b gives the value b.
                    endIndex = i + 1;
                }
                else if (strRecord[i] == EventLogRecord.FIELD_SEPARATOR)
                {
                    tempData = null;
                    // Only the value span is searched for the prefix; when found, the whole value
                    // is decoded, otherwise it is copied unchanged.
                    if (strRecord.IndexOf(EventLogRecord.ENCODED_STRING_PREFIX, endIndex, i - endIndex) >= 0)
                    {
                        tempData = FieldValueDecoder.DecodeString(strRecord.Substring(endIndex, i - endIndex));
                    }
                    else
                    {
                        tempData = strRecord.Substring(endIndex, i - endIndex);
                    }

                    // Tags are matched case-insensitively on their first two characters, or three
                    // for the time tag, at the field start. Each flag lets only the first field
                    // with that tag be handled, and a repeated tag falls through to later
                    // branches. A timestamp field is only marked as seen, and its value is not
                    // kept.
                    if (!bTs && String.Compare(EventLogRecord.TIMESTAMP_TAG, 0, strRecord, state, 2, true) == 0)
                    {
                        bTs = true;
                    }
                    else if (!bT && String.Compare(EventLogRecord.TIME_TAG, 0, strRecord, state, 3, true) == 0)
                    {
                        // Read as hex, so 1A gives 26; on failure TryParse leaves 0, and the same
                        // value is copied to the generation time.
                        UInt32.TryParse(tempData, NumberStyles.AllowHexSpecifier, null, out logRecord.TimeWritten);
                        logRecord.TimeGenereted = logRecord.TimeWritten;
                        bT = true;
                    }
                    else if (!bR && String.Compare(EventLogRecord.RECORD_TAG, 0, strRecord, state, 2, true) == 0)
                    {
                        bR = true;
                        // Also hex, so 10 gives 16; a value that fails to parse leaves 0.
                        Int32.TryParse(tempData, NumberStyles.AllowHexSpecifier, null, out logRecord.RecordNumber);
                    }
                    else if (!bId && String.Compare(EventLogRecord.EID_TAG, 0, strRecord, state, 2, true) == 0)
                    {
                        // Decimal conversion: a non-numeric value throws FormatException and an
                        // out-of-range one throws OverflowException, which ends the whole parse.
                        logRecord.EventID = Convert.ToUInt32(tempData);
                        bId = true;
                    }
                    else if (!bType && String.Compare(EventLogRecord.TYPE_TAG, 0, strRecord, state, 2, true) == 0)
                    {
                        // Converted to UInt16, so a value such as 70000 throws OverflowException.
                        logRecord.EventType = Convert.ToUInt16(tempData);
                        bType = true;
                    }
                    else if (!bCat && String.Compare(EventLogRecord.CTG_TAG, 0, strRecord, state, 2, true) == 0)
                    {
                        logRecord.EventCategory = Convert.ToUInt16(tempData);
                        bCat = true;
                    }
                    else if (!bSrc && String.Compare(EventLogRecord.SOURCE_TAG, 0, strRecord, state, 2, true) == 0)
                    {
                        logRecord.EventSource = tempData;
                        bSrc = true;
                    }
                    else if (!bMc && String.Compare(EventLogRecord.MC_TAG, 0, strRecord, state, 2, true) == 0)
                    {
                        logRecord.Computer = tempData;
                        bMc = true;
                    }
                    else if (!bSid && String.Compare(EventLogRecord.SID_TAG, 0, strRecord, state, 2, true) == 0)
                    {
                        logRecord.Sid = tempData;
                        bSid = true;
                    }
                    else if (!bUsr && String.Compare(EventLogRecord.USR_TAG, 0, strRecord, state, 2, true) == 0)
                    {
                        logRecord.UserName = tempData;
                        bUsr = true;
                    }
                    else if (!bDom && String.Compare(EventLogRecord.DOMAIN_TAG, 0, strRecord, state, 2, true) == 0)
                    {
                        logRecord.UserDomain = tempData;
                        bDom = true;
                    }
                    else if (String.Compare(EventLogRecord.STRING_TAG, 0, strRecord, state, 2, true) == 0)
                    {
                        // The digits between the two-character tag and the record separator give
                        // the index. For example, with state 10, digit 3 at 12 and the separator
                        // at 13, endIndex is 14 and the length is 14-10-3=1, giving "3". No digits
                        // means an empty string, which throws FormatException.
                        Int32 index = Convert.ToInt32(strRecord.Substring(state + 2, endIndex - state - 3));
                        // An index of zero or below, or above the record length, is skipped; the
                        // length cap bounds how far the list can be padded.
                        if (index > 0 && index <= recordLength)
                        {
                            if (index > logRecord.Strings.Count)
                            {
                                // Padding with empty strings lets a string arrive before
                                // lower-numbered ones: index 3 into an empty list adds three
                                // empties, then slot 2 is set.
                                for (Int32 j = logRecord.Strings.Count; j < index; j++)
                                    logRecord.Strings.Add(String.Empty);
                            }
                            logRecord.Strings[index - 1] = tempData;
                        }
                    }
                    else if (collectUnkown)
                    {
                        // The first field separator at or after state is the current one at i, so
                        // only this field's raw, undecoded text is split. A piece is kept only
                        // when the record separator splits it into exactly two parts, so a field
                        // with none or several is dropped.
                        Int32 last = strRecord.IndexOf(EventLogRecord.FIELD_SEPARATOR, state);
                        foreach (String extractData in strRecord.Substring(state, last - state).Split(EventLogRecord.FIELD_SEPARATOR))
                        {
                            String[] keyVal = extractData.Split(EventLogRecord.RECORD_SEPARATOR);
                            if (keyVal.Length == 2)
                            {
                                logRecord.AddUnknownData(keyVal[0], keyVal[1]);
                            }
                        }
                    }

                    // The next field starts after this separator; endIndex is reset too, so a
                    // field with no record separator takes its whole text as the value.
                    state = i + 1;
                    endIndex = state;
                }

            }
            return logRecord;
        }
    }
}
