/*
 * Turns one Isilon audit syslog line into the fields of a file-access event. There are two parsing
 * routes. Parse(IParseConfig) matches the stored line with configurable regexes and reads named
 * groups. The private Parse(string) takes the text after "smbd[pid]:", splits it on '|' and reads
 * fields by position, using the positions that SetFields sets for each operation. Both routes set
 * Time, the operation, success or failure, the access masks, the object type and the paths;
 * InitUser can afterwards turn the SID into a domain and user. SetLine must come before
 * Parse(IParseConfig), and within each route the operation and ETValue must be known before
 * SetAccessMask runs.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using FSCRLib.EventAnalysis;
using FSCRLib.ShareAnalysis;
using Ellavan.Utils;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.Isilon
{
    /// <summary>
    /// Holds the values of one parsed event in private fields; parsing fills them and the
    /// read-write properties below expose them.
    /// </summary>
    class IsilonSyslogEvent : ParsedEventBase
    {
        /// <summary>
        /// Set by SetLine and read by Parse(IParseConfig). If SetLine is not called first, the
        /// regex is given null and throws.
        /// </summary>
        private string m_Line = null;
        #region Nested Types
        /// <summary>
        /// Configuration to parse Isilon events.
        /// </summary>
        internal interface IParseConfig
        {
            /// <summary>
            /// Zero-based index in the raw line where the timestamp begins.
            /// </summary>
            Int32 TimeStampOffset { get; }
            /// <summary>
            /// Exact timestamp format; its length also sets how many characters are cut from the
            /// line, so it must match the timestamp width exactly.
            /// </summary>
            String TimeStampFormat { get; }
            /// <summary>
            /// Must define a group named EventData; the rest of the line is used only for the
            /// timestamp.
            /// </summary>
            Regex LineRegExp { get; }
            /// <summary>
            /// Applied to the EventData text; ParseData(Match) reads named groups such as
            /// SourceUserSID, DataNumber, SrcClientAddress, PathName and ResponseCode, plus
            /// optional groups for flags, disposition, paths and offset.
            /// </summary>
            Regex LineDataRegExp { get; }
        }
        #endregion
        #region Constructors
        public IsilonSyslogEvent()
            : base()
        {
        }
        #endregion
        #region Properties
        internal string RawString { get { return m_Line; } }
        #endregion
        #region Methods
        public override void SetLine(string line)
        {
            m_Line = line;
        }

        #region Parsing
        /// <summary>
        /// Returns false when either regex fails to match, but throws when the line matches and the
        /// timestamp or a data value cannot be read. So false means a line of another kind, and an
        /// exception means a malformed event.
        /// </summary>
        public bool Parse(IParseConfig config)
        {
            Match match = config.LineRegExp.Match(m_Line);
            if (!match.Success)
            {
                return false;
            }

            DateTime eventTimestamp;
            // The timestamp is cut from the raw line by position, not taken from a regex group,
            // and is stored as UTC.
            if (TryGetEventTw(m_Line, config.TimeStampOffset, config.TimeStampFormat, out eventTimestamp))
            {
                Time = eventTimestamp;
            }
            else
            {
                throw new ArgumentOutOfRangeException("Failed to parse date and time");
            }

            Match dataMatch = config.LineDataRegExp.Match(match.Groups["EventData"].Value);
            return dataMatch.Success && ParseData(dataMatch);
        }

        /// <summary>
        /// The order of steps matters: SetAccessMask needs op and ETValue, and a matched ObjectType
        /// group then overwrites the requested mask that SetAccessMask set for a failure.
        /// </summary>
        private Boolean ParseData(Match match)
        {
            sUserSID = match.Groups["SourceUserSID"].Value;

            if (!Int32.TryParse(match.Groups["DataNumber"].Value, out iDataNumber))
            {
                throw new ArgumentOutOfRangeException("Constant number");
            }

            sInitiatorHostAddress = match.Groups["SrcClientAddress"].Value;

            // PathName must be one of the lowercase operation names in m_OpCodesMap; the lookup is
            // case-sensitive, so any other text throws.
            if (!m_OpCodesMap.TryGetValue(match.Groups["PathName"].Value, out op))
            {
                throw new ArgumentOutOfRangeException("Unexpected PathName");
            }
            // Only "OK" and "error" are accepted; any other response code throws.
            switch (match.Groups["ResponseCode"].Value)
            {
                case "OK":
                    this.ETValue = EventType.Success;

                    break;
                case "error":
                    this.ETValue = EventType.Failure;


                    if (match.Groups["CommityError"] != null)
                    {
                        this.ETValue = EventType.Failure;

                        // A non-numeric error code throws here.
                        if (!UInt32.TryParse(match.Groups["CommityError"].Value, out iErrorCode))
                        {
                            throw new ArgumentOutOfRangeException("Unexpected Commity Error");
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected result code");
            }

            SetAccessMask();

            if (match.Groups["ObjectType"].Success)
            {
                if (!Int32.TryParse(match.Groups["ObjectType"].Value, out iRequestedAccessMask))
                {
                    throw new ArgumentOutOfRangeException("Unexpected Access Flags");
                }
            }
            // Any other object type leaves sFileObjectType as it was.
            if (match.Groups["FileObjectType"].Value == "f")
            {
                sFileObjectType = DetailsType.File.ToString();
            }
            else if (match.Groups["FileObjectType"].Value == "d")
            {
                sFileObjectType = DetailsType.Folder.ToString();
            }


            // Lowercase and uppercase spellings of opened and created map to the same result;
            // overwritten is accepted only in lowercase, and any other text throws.
            if (match.Groups["ResultCode"].Success)
            {
                String createDisposition = match.Groups["ResultCode"].Value;
                if (createDisposition == "opened")
                {
                    sCreateDisposition = FileEvent.OpenResult.Opened;
                }
                else if (createDisposition == "created")
                {
                    sCreateDisposition = FileEvent.OpenResult.Created;
                }
                else if (createDisposition == "overwritten")
                {
                    sCreateDisposition = FileEvent.OpenResult.Overwritten;
                }
                else if (createDisposition == "CREATED")
                {
                    sCreateDisposition = FileEvent.OpenResult.Created;
                }
                else if (createDisposition == "OPENED")
                {
                    sCreateDisposition = FileEvent.OpenResult.Opened;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Unexpected CreateDispoition");
                }
            }

            sObjectName = match.Groups["SrcFilePath"].Value;
            // Forward slashes become backslashes, so /ifs/data/a.txt becomes \ifs\data\a.txt, and
            // the result is passed to Funcs.Combine after Funcs.EndPath.
            sObjectName = Funcs.Combine(Funcs.EndPath, sObjectName.Replace('/', '\\'));

            // The move target is set only when the destination group matched; otherwise it keeps
            // its previous value.
            if (match.Groups["DestinationFilePath"].Success)
            {
                sMoveToObjectName = match.Groups["DestinationFilePath"].Value;
                sMoveToObjectName = Funcs.Combine(Funcs.EndPath, sMoveToObjectName.Replace('/', '\\'));
            }

            if (match.Groups["FileOffset"].Success)
            {
                if (!Int64.TryParse(match.Groups["FileOffset"].Value, out sFileOffset))
                {
                    throw new ArgumentOutOfRangeException("Constant number");
                }
            }

            return true;
        }

        /// <summary>
        /// Fixed-layout route. Group 1 is the timestamp, group 2 is whatever precedes "smbd[pid]:",
        /// and group 3 is the pipe-separated data. A line that does not match is only traced at
        /// Level50 and otherwise ignored.
        /// </summary>
        private void Parse(string body)
        {
            Match match = coRexl.Match(body);
            if (match.Success)
            {
                DateTime dtTW;
                if (TryParseEventTimestamps(match.Groups[1].Value, out dtTW))
                {
                    Time = dtTW;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Failed to parse date and time");
                }

                ParseData(match.Groups[3].Value);
            }
            else
                Tracer.TraceFormatInfo(TraceLevel.Level50, Funcs.CurrentCultureFormatter("Ignored: {0}", body));
        }

        /// <summary>
        /// Reads the SID at m_ExtraZoneOffset, the data number at 1, the client address at 2, the
        /// operation name at 3 and the response code at 4. The remaining positions depend on the
        /// operation and are assigned by SetFields before they are read.
        /// </summary>
        private void ParseData(string dataPart)
        {
            string[] dataPartItems = dataPart.Split('|');
            sUserSID = dataPartItems[m_ExtraZoneOffset].Trim();
            // The user defaults to the raw SID until InitUser resolves it.
            sUser = sUserSID;

            if (!Int32.TryParse(dataPartItems[FieldDataNumber], out iDataNumber))
            {
                throw new ArgumentOutOfRangeException("Constant number");
            }

            sInitiatorHostAddress = dataPartItems[FieldSrcClientAddress];

            if (!m_OpCodesMap.TryGetValue(dataPartItems[FieldPathName], out op))
            {
                throw new ArgumentOutOfRangeException("Unexpected PathName");
            }

            if (dataPartItems[FieldResponseCode] == "OK")
            {
                this.ETValue = EventType.Success;
            }
            else
            {
                // A failure has the form "error:code"; for "error:5" the split gives two parts and
                // iErrorCode becomes 5. A non-numeric code leaves iErrorCode at 0 without
                // throwing, unlike the regex route, and any other shape throws.
                string[] responseCodeParts = dataPartItems[FieldResponseCode].Split(':');

                if (responseCodeParts.Length == 2 && responseCodeParts[0] == "error")
                {
                    this.ETValue = EventType.Failure;
                    UInt32.TryParse(responseCodeParts[1], out iErrorCode);
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Unexpected result code");
                }
            }

            // Must run after op is known. It only writes positions, and a position still at -1
            // means the field is absent for this operation.
            SetFields(op, dataPartItems.Length);
            SetAccessMask();

            if (FieldAccessFlags != -1)
            {
                if (!Int32.TryParse(dataPartItems[FieldAccessFlags], out iRequestedAccessMask))
                {
                    throw new ArgumentOutOfRangeException("Unexpected Access Flags");
                }
            }
            if (dataPartItems[FieldFileObjectType] == "f")
            {
                sFileObjectType = DetailsType.File.ToString();
            }
            else if (dataPartItems[FieldFileObjectType] == "d")
            {
                sFileObjectType = DetailsType.Folder.ToString();
            }


            if (FieldCreateDispoition != -1)
            {
                if (dataPartItems[FieldCreateDispoition] == "opened")
                {
                    sCreateDisposition = FileEvent.OpenResult.Opened;
                }
                else if (dataPartItems[FieldCreateDispoition] == "created")
                {
                    sCreateDisposition = FileEvent.OpenResult.Created;
                }
                else if (dataPartItems[FieldCreateDispoition] == "overwritten")
                {
                    sCreateDisposition = FileEvent.OpenResult.Overwritten;
                }
                else if (dataPartItems[FieldCreateDispoition] == "CREATED")
                {
                    sCreateDisposition = FileEvent.OpenResult.Created;
                }
                else if (dataPartItems[FieldCreateDispoition] == "OPENED")
                {
                    sCreateDisposition = FileEvent.OpenResult.Opened;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Unexpected CreateDispoition");
                }
            }

            sObjectName = dataPartItems[FieldObjectName];
            sObjectName = Funcs.Combine(Funcs.EndPath, sObjectName.Replace('/', '\\'));

            if (FieldDestinationFilePath != -1)
            {
                sMoveToObjectName = dataPartItems[FieldDestinationFilePath];
                sMoveToObjectName = Funcs.Combine(Funcs.EndPath, sMoveToObjectName.Replace('/', '\\'));
            }

            if (FieldOffset != -1)
            {
                if (!Int64.TryParse(dataPartItems[FieldOffset], out sFileOffset))
                {
                    throw new ArgumentOutOfRangeException("Constant number");
                }
            }
        }

        /// <summary>
        /// Maps the operation to a fixed mask. Open and Close have no case and give 0, and Rename
        /// uses the same mask as Delete. A success stores the mask as the used mask and a failure
        /// as the requested mask, so ETValue must already be set.
        /// </summary>
        private void SetAccessMask()
        {
            int accessMask = 0;

            //Parse file access rights
            switch (op)
            {
                case Operation.Delete:
                    {
                        accessMask = 0x00010000;
                        break;
                    }
                case Operation.GetSecurity:
                    {
                        accessMask = 0x00020000;
                        break;
                    }
                case Operation.Read:
                    {
                        accessMask = 0x0001;
                        break;
                    }
                case Operation.Write:
                    {
                        accessMask = 0x0002;
                        break;
                    }
                case Operation.Rename:
                    {
                        accessMask = 0x00010000;
                        break;
                    }
                case Operation.SetSecurity:
                    {
                        accessMask = 0x000C0000;
                        break;
                    }
            }

            if (ETValue == EventType.Success)
            {
                iUsedAccessMask = accessMask;
            }
            else if (ETValue == EventType.Failure)
            {
                iRequestedAccessMask = accessMask;
            }
        }

        /// <summary>
        /// Sets the positions of the operation specific fields in EventData.
        /// </summary>
        /// <param name="op">Code of operation.</param>
        /// <param name="numOfFields">Number of fields in EventData.</param>
        private void SetFields(Operation op, int numOfFields)
        {
            // Positions are zero-based indexes into the split data. Open uses 5 to 8 for access
            // flags, object type, disposition and name. Read or Write with eight fields (indexes 0
            // to 7) has the offset at 6 and the name at 7; with any other count the name is at 6.
            // Close assigns no positions.
            switch (op)
            {
                case Operation.Open:
                    FieldAccessFlags = 5;
                    FieldFileObjectType = 6;
                    FieldCreateDispoition = 7;
                    FieldObjectName = 8;
                    break;
                case Operation.Rename:
                    FieldFileObjectType = 5;
                    FieldObjectName = 6;
                    FieldDestinationFilePath = 7;
                    break;
                case Operation.Read:
                case Operation.Write:
                    FieldFileObjectType = 5;
                    if (numOfFields == 8)
                    {
                        FieldOffset = 6;
                        FieldObjectName = 7;
                    }
                    else //7
                    {
                        FieldObjectName = 6;
                    }
                    break;
                case Operation.Delete:
                case Operation.SetSecurity:
                case Operation.GetSecurity:
                    FieldFileObjectType = 5;
                    FieldObjectName = 6;
                    break;
            }
        }

        public Operation OpCode
        {
            get { return op; }
            set { op = value; }
        }

        public UInt32 ErrorCode
        {
            get { return iErrorCode; }
            set { iErrorCode = value; }
        }

        public string FileObjectType
        {
            get { return sFileObjectType; }
            set { sFileObjectType = value; }
        }
        public FileEvent.OpenResult CreateDisposition
        {
            get { return sCreateDisposition; }
            set { sCreateDisposition = value; }
        }

        public string ObjectName
        {
            get { return sObjectName; }
            set { sObjectName = value; }
        }

        public string MovedObjectName
        {
            get { return sMoveToObjectName; }
            set { sMoveToObjectName = value; }
        }
        public int UsedAccessMask
        {
            get { return iUsedAccessMask; }
            set { iUsedAccessMask = value; }
        }
        public int RequestedAccessMask
        {
            get { return iRequestedAccessMask; }
            set { iRequestedAccessMask = value; }
        }

        public string SourceAddress
        {
            get { return sInitiatorHostAddress; }
            set { sInitiatorHostAddress = value; }
        }

        public string ObjectType
        {
            get { return sObjectType; }
            set { sObjectType = value; }
        }


        /// <summary>
        /// Reads sUserSID, so call it after parsing. A resolved name such as "DOMAIN\name" gives
        /// domain DOMAIN and user name; a name without a backslash sets only the domain and keeps
        /// the current user. If resolution fails, the user falls back to the raw SID.
        /// </summary>
        internal void InitUser(SidResolver sidresolver)
        {
            string dn;

            if (sidresolver.ResolveSid(sUserSID, out dn))
            {
                string[] sa = dn.Split('\\');
                if (sa.Length > 0)
                    sSourceDomain = sa[0];
                if (sa.Length > 1)
                    sUser = sa[1];
            }
            else
                sUser = sUserSID;
        }
        public string User
        {
            get { return sUser; }
            set { sUser = value; }
        }

        public string Domain
        {
            get { return sSourceDomain; }
            set { sSourceDomain = value; }
        }
        #endregion


        #region Parsing

        /// <summary>
        /// Takes the first 20 characters, exactly the width of "MMM dd HH:mm:ss yyyy"
        /// (3+1+2+1+8+1+4). The time is read as UTC and returned as UTC.
        /// </summary>
        private static bool TryParseEventTimestamps(string sTS, out DateTime dtTW)
        {
            return DateTime.TryParseExact(sTS.Substring(0, 20), "MMM dd HH:mm:ss yyyy", null,
                System.Globalization.DateTimeStyles.AdjustToUniversal
                | System.Globalization.DateTimeStyles.AssumeUniversal,
                out dtTW);
        }

        /// <summary>
        /// Cuts format.Length characters starting at offset; if the line is too short, Substring
        /// throws instead of the method returning false.
        /// </summary>
        internal static bool TryGetEventTw(string src, int offset, string format, out DateTime toStore)
        {
            return DateTime.TryParseExact(src.Substring(offset, format.Length), format, null,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
                out toStore);
        }
        #endregion
        #endregion
        internal enum Operation
        {
            Open,
            Close,
            Rename,
            Delete,
            Read,
            Write,
            SetSecurity,
            GetSecurity
        }


        #region Fields

        /// <summary>
        /// Group 1 requires the year after the time, so it lines up with the 20-character format
        /// read by TryParseEventTimestamps.
        /// </summary>
        private static readonly Regex coRexl = new Regex(@"^(\w{3}\s+\d{1,2} \d{2}:\d{2}:\d{2} \d{4})(.*)smbd\[\d{1,}\]\:(.*)$", RegexOptions.Compiled);
        private int m_ExtraZoneOffset;
        /// <summary>
        /// Fixed positions of the fields every operation shares; the -1 defaults that follow mean a
        /// field is absent until SetFields assigns it.
        /// </summary>
        int FieldDataNumber = 1;
        int FieldSrcClientAddress = 2;
        int FieldPathName = 3;
        int FieldResponseCode = 4;
        int FieldAccessFlags = -1;
        int FieldFileObjectType = -1;
        int FieldCreateDispoition = -1;
        int FieldObjectName = -1;
        int FieldDestinationFilePath = -1;
        int FieldOffset = -1;

        private string sUserSID;
        private int iDataNumber;
        private Int32 iRequestedAccessMask;
        private string sInitiatorHostAddress;
        private Operation op;
        private UInt32 iErrorCode;
        private int iUsedAccessMask;
        private Int64 sFileOffset;
        private string sFileObjectType;
        private FileEvent.OpenResult sCreateDisposition;
        private string sObjectName;
        private string sMoveToObjectName;

        private string sUser;
        private string sSourceDomain;

        private string sObjectType = Constants.FILE;
        /// <summary>
        /// Maps the lowercase operation names found in the log to Operation; the static constructor
        /// fills it once, and afterwards it is only read.
        /// </summary>
        private static Dictionary<string, Operation> m_OpCodesMap;
        static IsilonSyslogEvent()
        {
            m_OpCodesMap = new Dictionary<string, Operation>();
            m_OpCodesMap.Add("close", Operation.Close);
            m_OpCodesMap.Add("delete", Operation.Delete);
            m_OpCodesMap.Add("getsecinfo", Operation.GetSecurity);
            m_OpCodesMap.Add("open", Operation.Open);
            m_OpCodesMap.Add("read", Operation.Read);
            m_OpCodesMap.Add("rename", Operation.Rename);
            m_OpCodesMap.Add("setsecinfo", Operation.SetSecurity);
            m_OpCodesMap.Add("write", Operation.Write);
        }
        #endregion
    }
}
