/*
 * Holds one event log record parsed from a text form in which each field is a code, '~', a value,
 * then '#'. Parse walks the text once and tracks where the current field and its value begin. At
 * each '#' it unescapes the value and compares the field's leading characters, ignoring case, with
 * AD_Fa_XmlCodes constants to choose the target member. Each named member is set only from its
 * first matching field, and numbered fields fill the 1-based Strings list. When requested,
 * unrecognized fields are stored as key/value pairs in a private dictionary.
 */
using System;
using System.Collections.Generic;
using PrivaLio;

namespace RepositoryLib
{

    public class EventLogRecord
    {
        public int RecordNumber;
        public uint TimeGenereted;
        public uint TimeWritten;
        public uint EventID;
        public ushort EventType;
        public ushort EventCategory;
        public string EventSource = string.Empty;
        public string Computer = string.Empty;
        public string Sid = string.Empty;
        public string UserName = string.Empty;
        public string UserDomain = string.Empty;
        public List<string> Strings = new List<string>();
        /// <summary>
        /// Keyed by field code. A repeated key keeps its last value because AddUnknownData assigns
        /// through the indexer.
        /// </summary>
        private IDictionary<string, string> _unknownData = new Dictionary<string, string>();

        public EventLogRecord() { }

        internal void AddUnknownData(String key, String value)
        {
            _unknownData[key] = value;
        }

        public bool TryGetUnknownData(string key, out string data)
        {
            return _unknownData.TryGetValue(key, out data);
        }

        public IEnumerable<string> UnknowDataKeys
        {
            get { return _unknownData.Keys; }
        }

        /// <summary>
        /// Resets every public member. The unknown-data dictionary is left as it is.
        /// </summary>
        public void Clear()
        {
            RecordNumber = 0;
            TimeGenereted = 0;
            TimeWritten = 0;
            EventID = 0;
            EventType=0;
            EventCategory=0;
            EventSource = string.Empty;
            Computer = string.Empty;
            Sid = string.Empty;
            UserName = string.Empty;
            UserDomain = string.Empty;
            Strings.Clear();
        }

        public static EventLogRecord Parse(string strRecord)
        {
            return Parse(strRecord, false);
        }

        public static EventLogRecord Parse(string strRecord, bool collectUnkown)
        {
            EventLogRecord record = new EventLogRecord();
            record.Clear();
            // idxs marks where the current field (its code) starts, and idxe marks where its value
            // starts, just after a '~'.
            int idxs = 0;
            int idxe = 0;
            string strLiteral;
            int stringIdx;

            bool haveMSorQueueTimeStamp = false;
            bool haveTimeGenereted = false;
            bool haveRecNumber = false;
            bool haventId = false;
            bool haveType = false;
            bool haveCategory = false;
            bool haveEventSource = false;
            bool haveComputer = false;
            bool haveSid = false;
            bool haveUserName = false;
            bool haveUserDomain = false;

            int strRecordLength = strRecord.Length;

            for (int i = 0; i < strRecordLength; i++)
            {
                // If a field holds several '~', the last one wins, so the value is the text after
                // it.
                if ('~' == strRecord[i]) //finded end of opcode
                    idxe = i + 1; //for subsctring index = after endsymbol
                else if ('#' == strRecord[i]) //finded end of operand
                {
                    // When the field has no '~', idxe still equals idxs, so the whole field, code
                    // included, becomes the value.
                    strLiteral = AD_Utils.UnescapeString(strRecord.Substring(idxe, i - idxe));
                    //definition of current operand
                    if (!haveMSorQueueTimeStamp &&
                        string.Compare(AD_Fa_XmlCodes.MS, 0, strRecord, idxs, 2, true) == 0)
                    {
                          // The value is not stored. The flag only makes later fields with this
                          // code skip this branch and be tested against the branches below.
                          haveMSorQueueTimeStamp = true;

                    } else if (!haveTimeGenereted &&
                               string.Compare(AD_Fa_XmlCodes.TW, 0, strRecord, idxs, 3, true) == 0)
                    {
                          // The value is parsed as hex, and TryParse leaves 0 on failure. The
                          // generated time is set to the same value as the written time.
                          uint.TryParse(strLiteral, System.Globalization.NumberStyles.AllowHexSpecifier, null, out record.TimeWritten);
                          record.TimeGenereted = record.TimeWritten;
                        haveTimeGenereted = true;
                    }
                    else if (!haveRecNumber &&
                             string.Compare(AD_Fa_XmlCodes.RN, 0, strRecord, idxs, 2, true) == 0)
                    {
                        haveRecNumber = true;
                        // The record number is also read as hex into a signed int, giving 0 on
                        // failure.
                        int.TryParse(strLiteral, System.Globalization.NumberStyles.AllowHexSpecifier, null,out record.RecordNumber);
                    }
                    else if (!haventId &&
                             string.Compare(AD_Fa_XmlCodes.ID, 0, strRecord, idxs, 2, true) == 0)
                    {
                         // Unlike the hex fields, this uses Convert, which reads decimal and
                         // throws FormatException or OverflowException on bad text; the same holds
                         // for the type and category below.
                         record.EventID = Convert.ToUInt32(strLiteral);
                        haventId = true;
                    }
                    else if (!haveType &&
                             string.Compare(AD_Fa_XmlCodes.OP, 0, strRecord, idxs, 2, true) == 0)
                    {
                         record.EventType = Convert.ToUInt16(strLiteral);
                        haveType = true;
                    }
                    else if (!haveCategory &&
                             string.Compare(AD_Fa_XmlCodes.CA, 0, strRecord, idxs, 2, true) == 0)
                    {
                          record.EventCategory = Convert.ToUInt16(strLiteral);
                        haveCategory = true;
                    }
                    else if (!haveEventSource &&
                             string.Compare(AD_Fa_XmlCodes.SR, 0, strRecord, idxs, 2, true) == 0)
                    {
                         record.EventSource = strLiteral;
                        haveEventSource = true;
                    }
                    else if (!haveComputer &&
                             string.Compare(AD_Fa_XmlCodes.CO, 0, strRecord, idxs, 2, true) == 0)
                    {
                          record.Computer = strLiteral;
                        haveComputer = true;
                    }
                    else if (!haveSid &&
                             string.Compare(AD_Fa_XmlCodes.SD, 0, strRecord, idxs, 2, true) == 0)
                    {
                         record.Sid = strLiteral;
                        haveSid = true;
                    }
                    else if (!haveUserName &&
                             string.Compare(AD_Fa_XmlCodes.SU, 0, strRecord, idxs, 2, true) == 0)
                    {
                         record.UserName = strLiteral;
                        haveUserName = true;
                    }
                    else if (!haveUserDomain &&
                             string.Compare(AD_Fa_XmlCodes.SG, 0, strRecord, idxs, 2, true) == 0)
                    {
                         record.UserDomain = strLiteral;
                        haveUserDomain = true;
                    }
                    else if (string.Compare(AD_Fa_XmlCodes.S, 0, strRecord, idxs, 2, true) == 0)
                    {
                        // The index sits between the two code characters and the '~'. For a field
                        // at idxs 0 with two code characters then "12~", '~' is at 4 and idxe is
                        // 5, so Substring(2, 5-0-3) gives "12".
                        stringIdx = Convert.ToInt32(strRecord.Substring(idxs + 2, idxe - idxs - 3));
                        // Indexes are 1-based. Values from 1 to 65535 are kept, and anything else
                        // is dropped silently.
                        if (stringIdx > 0 && stringIdx <= ushort.MaxValue)
                        {
                            // Gaps are padded with empty strings. Index 3 on an empty list adds
                            // three entries and then sets entry 2.
                            if (stringIdx > record.Strings.Count)
                            {
                                for (int cnt = record.Strings.Count; cnt < stringIdx; cnt++)
                                    record.Strings.Add(string.Empty);
                            }
                             record.Strings[stringIdx - 1] = strLiteral;
                        }
                    }
                    else if (collectUnkown)
                    {
                        // The first '#' from idxs is the current field's own end, so the split
                        // yields just this field. A pair is kept only when it has exactly one '~',
                        // and its value is stored without unescaping.
                        int endUnknownIndex = strRecord.IndexOf('#', idxs);
                        foreach (var unknowDataPair in strRecord.Substring(idxs, endUnknownIndex - idxs)
                                                                .Split(new char[]{ '#' }))
                        {
                            var keyValue = unknowDataPair.Split(new char[] { '~' });
                            if (keyValue.Length == 2)
                                record.AddUnknownData(keyValue[0], keyValue[1]);
                        }
                    }

                    //initialize for next operand
                    idxs = i + 1;
                    idxe = idxs;
                }
            }
            // Text after the last '#' is ignored, and an empty input returns a cleared record.
            return record;
        }
    }
}
