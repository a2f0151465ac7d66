/*
 * Turns one XML event line from an Isilon audit stream into the file event fields that the base
 * class and its properties expose. SetLine keeps the raw text, loads it with external resolution
 * turned off, and hands over to ParseLine. ParseLine stops early on an unwanted level, ignored
 * service or non-file operation, and otherwise fills the fields in a set order, because
 * FixErrorCode needs ETValue to be set already. The static constructor builds the lookup tables
 * that every instance shares. User and Domain stay empty until InitUser is called with a
 * SidResolver.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FSCRLib.Streams.Util;
using FSCRLib.DatabaseManagement.NG;
using Ellavan;

namespace FSCRLib.Isilon
{
    internal class IsilonEvent : EventAnalysis.ParsedEventBase
    {

        private string rawXML;
        private XmlDocument eventXml;
        /// <summary>
        /// Service names whose events are dropped, compared case-insensitively; the static
        /// constructor fills it.
        /// </summary>
        static private FSCRLib.Streams.Util.HashSet20<string> ignoreEvents;

        /// <summary>
        /// User SID
        /// </summary>
        private string user;
        /// <summary>
        /// User Id
        /// </summary>
        private int userId;
        /// <summary>
        /// File operation
        /// </summary>
        private Operation operation;
        /// <summary>
        /// Error code
        /// </summary>
        private uint success;
        /// <summary>
        /// File system ID
        /// </summary>
        private long fsid;
        /// <summary>
        /// Object type
        /// </summary>
        private string objectType;
        /// <summary>
        /// OpenResult
        /// </summary>
        private EventAnalysis.FileEvent.OpenResult disposition;
        /// <summary>
        /// Object name
        /// </summary>
        private string objectName;
        /// <summary>
        /// Destination name (only for Rename event)
        /// </summary>
        private string destinationName;
        /// <summary>
        /// Requested access
        /// </summary>
        private int desiredAccess;
        /// <summary>
        /// Granted access
        /// </summary>
        private int accesses;
        /// <summary>
        /// Client IP address
        /// </summary>
        private string localIP;
        /// <summary>
        /// Client Session ID (not used)
        /// </summary>
        private string sessionId = "-1";

        /// <summary>
        /// Resolved user name
        /// </summary>
        private string userName;
        /// <summary>
        /// Client Domain
        /// </summary>
        private string domain;
        /// <summary>
        /// Dictinary for converting from event id to enum Operation
        /// </summary>
        static private Dictionary<string, Operation> operationFromString;

        /// <summary>
        /// Operations treated as file events
        /// </summary>
        static List<Operation> operatorDictionary;

        /// <summary>
        /// Default isilon version
        /// </summary>
        internal static readonly Version DefaultVersion = new Version(7, 0);
        internal static readonly Version Version82 = new Version(8, 2);

        /// <summary>
        /// Starts at 7.0 for each instance and is changed only through IsiVersion.
        /// </summary>
        private Version isiVersion = DefaultVersion;
        internal Version IsiVersion
        {
            get { return isiVersion; }
            set { this.isiVersion = value; }
        }

        #region Properties
        /// <summary>
        /// Returns initial event string
        /// </summary>
        protected string EventXmlString
        {
            get
            {
                return rawXML;
            }
        }

        /// <summary>
        /// Returns the parsed event XML
        /// </summary>
        public XmlDocument EventXml
        {
            get { return eventXml; }
        }
        #endregion

        /// <summary>
        /// Processes event line, extracts all the necessary information
        /// </summary>
        public override void SetLine(string line)
        {
            rawXML = line;
            // A new document is built on each call, so an instance can be reused for the next
            // line, but fields set by an earlier line stay unless ParseLine overwrites them.
            eventXml = new System.Xml.XmlDocument();
            // With a null resolver, LoadXml does not fetch any external DTD or entity that the
            // line refers to.
            eventXml.XmlResolver = null;
            eventXml.LoadXml(rawXML);
            ParseLine();
        }

        /// <summary>
        /// Extracts data from event XML
        /// </summary>
        public void ParseLine()
        {
            // Only level "4" events are parsed; for any other level every field, Time included,
            // keeps its value from before the call.
            if (eventXml["Event"]["Level"].InnerText != "4")
                return;

            Time = GetEventTw(eventXml);

            XmlNode uf = eventXml["Event"]["IsilonFileOperation"];

            // An operation name missing from the table throws, whereas a known name outside the
            // file set returns quietly at the IsFileEvent check.
            if (!operationFromString.TryGetValue(uf["operation"].InnerText, out operation))
                throw new ArgumentOutOfRangeException("uf[operation]");

            // The operation is looked up before the service is checked, so an unknown operation
            // throws even when the service is ignored.
            if (ignoreEvents.Contains(uf["service"].InnerText))
                return;

            if (!IsFileEvent())
                return;

            // user, userId, success, isDirectory and path are required here: a missing element
            // makes the indexer return null and throws, and text that does not parse throws from
            // Parse.
            user = uf["user"].InnerText;
            userId = int.Parse(uf["userId"].InnerText);
            localIP = uf["userSID"].InnerText;


            // Any nonzero value counts as a failure, for example 5 gives EventType.Failure.
            success = uint.Parse(uf["success"].InnerText);
            if (success == 0)
                ETValue = EventType.Success;
            else
                ETValue = EventType.Failure;

            // Runs before desiredAccess is read, so a desiredAccess element in the XML replaces
            // the mask that FixErrorCode put there for a failed event.
            FixErrorCode();

            if (uf["desiredAccess"] != null)
            {
                uint tmp;
                if (!uint.TryParse(uf["desiredAccess"].InnerText, out tmp))
                    throw new ArgumentOutOfRangeException("uf[desiredAccess]");
                // The element is parsed as uint and its bits are kept in an int, so in an
                // unchecked context 0x80000000 becomes int.MinValue.
                desiredAccess = (int) tmp;
            }
            
            if (!bool.Parse(uf["isDirectory"].InnerText))
                objectType = ShareAnalysis.DetailsType.File.ToString();
            else
                objectType = ShareAnalysis.DetailsType.Folder.ToString();


            if (uf["createDisposition"] != null)
            {
                string s = uf["createDisposition"].InnerText;

                // Each known disposition string maps to an OpenResult, and several strings can
                // share one result; an unknown string throws.
                if (s == CFsaIsilonEvent.FILE_OPENED_STRING)
                    disposition = EventAnalysis.FileEvent.OpenResult.Opened;
                else if (s == CFsaIsilonEvent.FILE_CREATED_STRING)
                    disposition = EventAnalysis.FileEvent.OpenResult.Created;
                else if (s == CFsaIsilonEvent.FILE_OVERWRITTEN_STRING)
                    disposition = EventAnalysis.FileEvent.OpenResult.Overwritten;
                else if (s == CFsaIsilonEvent.FILE_OPENED_NO_LOCKS_STRING)
                    disposition = EventAnalysis.FileEvent.OpenResult.Created;
                else if (s == CFsaIsilonEvent.FILE_OPENED_STRING_NEW)
                    disposition = EventAnalysis.FileEvent.OpenResult.Opened;
                else if (s == CFsaIsilonEvent.FILE_OVERWRITTEN_NO_LOCKS_STRING)
                    disposition = EventAnalysis.FileEvent.OpenResult.Overwritten;
                else
                    throw new ArgumentOutOfRangeException("uf[createDisposition]");
            }

            objectName = uf["path"].InnerText;
            // newPath below goes through the same Combine call, so both names share one form.
            objectName = FSCRLib.Funcs.Combine("\\\\", objectName);

            if (uf["newPath"] != null)
            {
                destinationName = uf["newPath"].InnerText;
                destinationName = FSCRLib.Funcs.Combine("\\\\", destinationName);
            }

            // When both elements are present, fileSystemId64 is parsed second and its value is the
            // one kept in fsid.
            if (uf["fileSystemId"] != null && !long.TryParse(uf["fileSystemId"].InnerText, out fsid))
                throw new ArgumentOutOfRangeException("uf[fileSystemId]");
            if (uf["fileSystemId64"] != null && !long.TryParse(uf["fileSystemId64"].InnerText, out fsid))
                throw new ArgumentOutOfRangeException("fileSystemId64");
        }

        /// <summary>
        /// Builds an access mask from the operation and stores it as the granted mask on success or
        /// the requested mask on failure. Operations without a case, Open and Close, store 0. For
        /// example, a failed Read sets desiredAccess to FILE_READ_DATA and leaves accesses as it
        /// was.
        /// </summary>
        private void FixErrorCode()
        {
            int value = 0;
            switch (operation)
            {
                case Operation.Delete:
                    value = 0x10000;
                    break;
                case Operation.GetSecurity:
                    value = (int) SDVisualizer.StandardRights.READ_CONTROL;
                    break;
                case Operation.Read:
                    value = (int) SDVisualizer.FileDirectoryRights.FILE_READ_DATA;
                    break;
                case Operation.Write:
                    value = (int) SDVisualizer.FileDirectoryRights.FILE_WRITE_DATA;
                    break;
                case Operation.Rename:
                    value = 0x10000;
                    break;
                case Operation.SetSecurity:
                    value = (int) SDVisualizer.StandardRights.WRITE_DAC | (int) SDVisualizer.StandardRights.WRITE_OWNER;
                    break;
            }

            // ETValue must be set before this is called; if it is neither Success nor Failure, no
            // mask is stored.
            if (ETValue == EventType.Success)
                accesses = value;
            else if (ETValue == EventType.Failure)
                desiredAccess = value;
        } 

        public IsilonEvent()
        {
        }
        #region Properties
        public Operation OpCode
        {
            get { return operation; }
            set { operation = value; }
        }
        public uint ErrorCode
        {
            // The raw success value from the XML, where 0 means success.
            get { return success; }
            set { success = value; }
        }
        
        public string FileObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }
        public EventAnalysis.FileEvent.OpenResult CreateDisposition
        {
            get { return disposition; }
            set { disposition = value; }
        }
        public string ObjectName
        {
            get { return objectName; }
            set { objectName = value; }
        }
        /// <summary>
        /// Destination name
        /// </summary>
        public string MovedObjectName
        {
            get { return destinationName; }
            set { destinationName = value; }
        }
        public int UsedAccessMask
        {
            get { return accesses; }
            set { accesses = value; }
        }
        public int RequestedAccessMask
        {
            get { return desiredAccess; }
            set { desiredAccess = value; }
        }
        public string SourceAddress
        {
            get { return localIP; }
            set { localIP = value; }
        }
        public string ObjectType
        {
            // Reads and writes the sessionId field, which starts as "-1" and is not set by
            // ParseLine.
            get { return sessionId; }
            set { sessionId = value; }
        }

        /// <summary>
        /// Turns the SID in user into a domain and a name. A resolved "DOM\name" gives domain DOM
        /// and userName name, and a resolved string with no backslash sets only domain. If the SID
        /// does not resolve, the SID itself becomes the user name and domain keeps its value.
        /// </summary>
        internal void InitUser(SidResolver rsidResolver)
        {
            string sid;
            if (rsidResolver.ResolveSid(user, out sid))
            {
                string[] buf = sid.Split(new char[] { '\\' });
                if (buf.Length > 0)
                    domain = buf[0];
                if (buf.Length > 1)
                    this.userName = buf[1];
            }
            else
            {
                this.userName = user;
            }
        }

        public string User
        {
            get { return userName; }
            set { userName = value; }
        }
        public string Domain
        {
            get { return domain; }
            set { domain = value; }
        }

        #endregion

        internal bool IsFileEvent()
        {
            // This is a linear search of an eight-entry list, and the list has no Logon, Logoff or
            // TreeConnect.
            return operatorDictionary.Contains(this.operation);
        }

        internal enum Operation
        {
            Open = 0,
            Close,
            Rename,
            Delete,
            Read,
            Write,
            SetSecurity,
            GetSecurity,
            Logon,
            Logoff,
            TreeConnect
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so two name constants with the same text, even
        /// differing only in case, would make this type fail to initialize.
        /// </summary>
        static IsilonEvent()
        {
            // This operations are not displayed
            // Logon, Logoff

            operationFromString = new Dictionary<string, Operation>(StringComparer.OrdinalIgnoreCase);

            operationFromString.Add(CFsaIsilonEvent.CLOSE_NAME, Operation.Close);
            operationFromString.Add(CFsaIsilonEvent.DELETE_NAME, Operation.Delete);
            operationFromString.Add(CFsaIsilonEvent.GETSECURITY_NAME, Operation.GetSecurity);
            operationFromString.Add(CFsaIsilonEvent.OPEN_NAME, Operation.Open);
            operationFromString.Add(CFsaIsilonEvent.READ_NAME, Operation.Read);
            operationFromString.Add(CFsaIsilonEvent.RENAME_NAME, Operation.Rename);
            operationFromString.Add(CFsaIsilonEvent.SETSECURITY_NAME, Operation.SetSecurity);
            operationFromString.Add(CFsaIsilonEvent.WRITE_NAME, Operation.Write);
            operationFromString.Add(CFsaIsilonEvent.LOGON_NAME, Operation.Logon);
            operationFromString.Add(CFsaIsilonEvent.LOGOFF_NAME, Operation.Logoff);
            operationFromString.Add(CFsaIsilonEvent.TRACONNECT_NAME, Operation.TreeConnect);

            // Logon, Logoff and TreeConnect are left out: they resolve to an Operation, but
            // ParseLine returns before reading their details.
            operatorDictionary = new List<Operation>(new Operation[] {
                Operation.Close,             Operation.Delete,     Operation.GetSecurity, Operation.Open,
                Operation.Read,              Operation.Rename,     Operation.SetSecurity, Operation.Write
            });

            ignoreEvents = new HashSet20<string>(StringComparer.OrdinalIgnoreCase);
            ignoreEvents.Put("ice-impl-mmcss-job");
        }

        /// <summary>
        /// Loads its own document from raw text, also with no resolver, for callers that hold only
        /// the string.
        /// </summary>
        internal static DateTime GetEventTw(string rawXML)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(rawXML);
            return GetEventTw(doc);
        }
        internal static DateTime GetEventTw(XmlDocument doc)
        {
            // The time is read under Event/UserData/IsilonFileOperation, and it is taken as
            // microseconds since the Unix epoch in UTC.
            long et = long.Parse(doc["Event"]["UserData"]["IsilonFileOperation"]["time"].InnerText);

            DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Integer division keeps whole seconds, e.g. 1500000000123456 gives 1500000000
            // seconds.
            origin = origin.AddSeconds(et / 1000000);

            // The remaining microseconds become ticks at 10 per microsecond, e.g. 123456 becomes
            // 1234560 ticks, so no sub-second precision is lost.
            return origin.AddTicks((et % 1000000) * 10);
        }
    }

}
