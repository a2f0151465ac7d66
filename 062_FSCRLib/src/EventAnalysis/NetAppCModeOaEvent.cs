/*
 * Turns one NetApp C-mode XML audit record into the fields the file-event pipeline reads. The
 * constructor limits ValidEvents to EventReader.NetappCModeOaEvents. SetLine lets the base class
 * parse the line, then fills the remaining fields in a fixed order. InitEventName and InitInfoSet
 * must run before InitUsedAccessMask, because the used mask for 4663 is chosen from the event name
 * and the information bits. Most fields come from a named data node, and a missing node leaves the
 * field as it was.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;
using System.Globalization;

namespace FSCRLib.EventAnalysis
{
    [Serializable]
    class NetAppCModeOaEvent : XmlOAEvent
    {
        public NetAppCModeOaEvent()
        {
            // Replaces whatever ValidEvents held after the base constructor, rather than adding to
            // it.
            ValidEvents.Clear();
            foreach (int e in EventReader.NetappCModeOaEvents)
                ValidEvents.Add(e);
        }

        #region workstation
        private string sourceAddress;
        #endregion
        #region file handle
        private string rawHandleId;
        #endregion

        #region Volume DSID
        private long volumeDSid;
        #endregion
        #region Moved object name
        private string movedObjectName;
        #endregion


        #region Information set
        /// <summary>
        /// Maps each token of the information-set field to one flag. It is built once in the static
        /// constructor, and tokens missing from it are ignored.
        /// </summary>
        private static Dictionary<string, InformationBits> s_InformationMap;
        private static InformationBits PRIMARY_INFORMATION_BITS;

        /// <summary>
        /// Each value is a distinct power of two, so flags combine with OR; for example, FileSize |
        /// CreatedTime is 12.
        /// </summary>
        [Flags]
        internal enum InformationBits : int
        {
            None =0,
            CifsAcl = 1,
            FileType = 2,
            FileSize = 4,
            CreatedTime = 8,
            LastAccessedTime = 16,
            LastMetadataModifiedTime = 32,
            LastModifiedTime = 64,
            AllocationSize = 128,
            DeleteOnLastClose = 256
        }


        static NetAppCModeOaEvent()
        {
            s_InformationMap = new Dictionary<string, InformationBits>();
            s_InformationMap.Add(v.mv( 912362899), InformationBits.CifsAcl);
            s_InformationMap.Add(v.mv( 912362880), InformationBits.FileType);
            s_InformationMap.Add(v.mv( 912362928), InformationBits.FileSize);
            s_InformationMap.Add(v.mv( 912362912), InformationBits.CreatedTime);
            s_InformationMap.Add(v.mv( 912362589), InformationBits.LastAccessedTime);
            s_InformationMap.Add(v.mv( 912362612), InformationBits.LastMetadataModifiedTime);
            s_InformationMap.Add(v.mv( 912362519), InformationBits.LastModifiedTime);
            s_InformationMap.Add(v.mv( 912362510), InformationBits.AllocationSize);
            s_InformationMap.Add(v.mv( 912362532), InformationBits.DeleteOnLastClose);

            // 4 + 8 + 16 + 32 + 64 = 124: the size and timestamp flags that InitUsedAccessMask
            // tests for.
            PRIMARY_INFORMATION_BITS =
                InformationBits.FileSize | InformationBits.CreatedTime | InformationBits.LastAccessedTime |
                InformationBits.LastMetadataModifiedTime | InformationBits.LastModifiedTime;
        }
        /// <summary>
        /// Starts at None and is only changed for event 4663.
        /// </summary>
        private InformationBits cifsInformationSet;
        #endregion
        #region event name
        private string eventName;
        #endregion
        #region file object type 
        private string fileObjectType;
        #endregion
        #region public properties


        public override void SetLine(string logLine)
        {
            base.SetLine(logLine);
            InitWorkstation();
            InitRawHandleId();
            InitEventName();
            InitInfoSet();
            InitRequestedAccessMask();
            InitUsedAccessMask();
            InitFileObjectType();
        }
        public string  SourceAddress
        {
            get { return sourceAddress ; }
            set { sourceAddress  = value ; }
        }

        public string  RawHandleId
        {
            get { return rawHandleId ; }
            set { rawHandleId  = value ; }
        }

        public long  VolumeDSid
        {
            get { return volumeDSid ; }
            set { volumeDSid  = value ; }
        }

        public string  MovedObjectName
        {
            get { return movedObjectName ; }
            set { movedObjectName  = value ; }
        }
        #endregion
        #region private methods
        /// <summary>
        /// Reads the raw handle id here, since the check below needs it. When that id equals a
        /// fixed string, neither the volume DSID nor the object name is read.
        /// </summary>
        protected override void InitObjectName()
        {
            InitRawHandleId();
            if(RawHandleId == v.mv( 912362713))
                return;
            InitVolumeDsid();

            string path;
            // Event 9999 also carries the moved object's name and keeps its object name under a
            // different data node.
            if (EventId == 9999)
            {
                System.Xml.XmlNode moveNode = GetDataNodeByName(v.mv( 912362723));
                if (moveNode != null)
                    MovedObjectName = moveNode.InnerText;

                path = v.mv( 912362641);
            }
            else
            {
                path = v.mv( 912362631);
            }
            System.Xml.XmlNode xmlNode = GetDataNodeByName(path);
            if (xmlNode != null) ObjectName = xmlNode.InnerText;
        }

        protected override void InitUser()
        {
            System.Xml.XmlNode userNode = GetDataNodeByName(v.mv( 912362678));
            if (userNode != null)
                User = userNode.InnerText;
        }
        protected override void InitDomain()
        {
            System.Xml.XmlNode domainNode = GetDataNodeByName(v.mv( 912362668));
            if (domainNode != null)
                Domain = domainNode.InnerText;
        }


        protected virtual void InitWorkstation()
        {
            System.Xml.XmlNode wsNode = GetDataNodeByName(v.mv( 912372548));
            if (wsNode!= null)
                sourceAddress = wsNode.InnerText;
        }

        /// <summary>
        /// Left empty, so HandleId keeps its default; the handle is only kept as the raw string.
        /// </summary>
        protected override void InitHandleId()
        {

        }
        protected void InitRawHandleId()
        {
            System.Xml.XmlNode rdNode = GetDataNodeByName(v.mv( 912372596));
            if (rdNode != null)
                RawHandleId = rdNode.InnerText;
        }

        protected void InitVolumeDsid()
        {
            // Non-9999 events take the DSID from the same node as the raw handle id, and 9999 uses
            // another node.
            string path = v.mv( 912372596);
            if (EventId == 9999)
                path = v.mv( 912372581);
            System.Xml.XmlNode moveNode = GetDataNodeByName(path);
            if (moveNode != null)
            {
                string valueWithPath = moveNode.InnerText;
                // Keeps the text before the first separator and parses it as hex, so "1f" gives
                // 31. A missing separator makes IndexOf return -1 and Substring throw
                // ArgumentOutOfRangeException. Non-hex text makes long.Parse throw
                // FormatException.
                string value =     valueWithPath .Substring(0, valueWithPath.IndexOf(v.mv( 912385541)));
                VolumeDSid = long.Parse(value,NumberStyles.AllowHexSpecifier );

            }
        }
        internal InformationBits CifsInformationSet
        {
            get { return cifsInformationSet ; }
        }
        protected string EventName
        {
            get { return eventName ; }
            set { eventName  = value ; }
        }

        protected void InitEventName()
        {
            // XmlNode's string indexer returns null for a missing child element, so a record
            // lacking any of the three elements throws NullReferenceException here.
            EventName = EventXml[v.mv( 912372502)][v.mv( 912360044)][v.mv( 912372506)].InnerText ;
        }

        protected void InitInfoSet()
        {
            if(EventId != 4663)
                return;

            System.Xml.XmlNode bitsNode = GetDataNodeByName(v.mv( 912372490));
            // Falls back to a second node name when the first is absent.
            if (bitsNode == null) bitsNode = GetDataNodeByName(v.mv( 912372513));
            if(bitsNode == null)
                return;

            // Splits on ';', trims each token and ORs in its flag. For example, tokens that map to
            // FileSize and CreatedTime give 12.
            string[] tokens = bitsNode.InnerText.Trim().Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0)
                cifsInformationSet = InformationBits.None;
            foreach (string s in tokens)
            {
                InformationBits bit;
                if (s_InformationMap.TryGetValue(s.Trim(), out bit))
                    cifsInformationSet |= bit;
            }
        }
        /// <summary>
        /// 4656 parses the access text with the C-mode parser; 4659 gets the fixed mask 65536;
        /// other ids leave the requested mask unchanged.
        /// </summary>
        private void InitRequestedAccessMask()
        {
            if (EventId == 4656)
            {
                System.Xml.XmlNode accessNode = GetDataNodeByName(v.mv( 912372698));
                if (accessNode != null)
                {
                    RequestedAccessMask = AdevtParser.ParseFileAccessForNetAppCMode(accessNode.InnerText);
                }
            }
            else if(EventId == 4659)
                RequestedAccessMask = 65536;
        }
        private void InitUsedAccessMask()
        {
            // Ids not listed here, and 4663 records with an unmatched name, leave UsedAccessMask
            // as it was.
            switch (EventId)
            {
                case 4656:
                    UsedAccessMask = 0;
                    break;
                case 4659:
                case 4660:
                case 9998:
                case 9999:
                    UsedAccessMask = 65536;
                    break;
                case 4663:
                    if (EventName == v.mv( 912372708))
                        UsedAccessMask = 1;
                    else if (EventName == v.mv( 912372630))
                        UsedAccessMask = 2;
                    else if (EventName == v.mv( 912372611))
                    {
                        // Set when no flags were reported or any of the flags in 124 is present.
                        // For example, CifsAcl | FileSize (5 & 124 = 4) gives 256, while
                        // AllocationSize alone matches neither test and leaves the mask unchanged.
                        if (cifsInformationSet == InformationBits.None || (cifsInformationSet & PRIMARY_INFORMATION_BITS) != InformationBits.None)
                            UsedAccessMask = 256;
                        // Only an information set of exactly CifsAcl gives 786432. Since that set
                        // has no flag in 124 and is not None, both tests cannot hold together.
                        if (cifsInformationSet == InformationBits.CifsAcl)
                            UsedAccessMask = 786432;
                    }
                    else if (EventName == v.mv( 912372647))
                    {
                        // Same tests as the branch above, giving 128 or 131072 instead.
                        if (cifsInformationSet == InformationBits.None || (cifsInformationSet & PRIMARY_INFORMATION_BITS) != InformationBits.None)
                            UsedAccessMask = 128;
                        else if (cifsInformationSet == InformationBits.CifsAcl)
                            UsedAccessMask = 131072;
                    }
                    else if (EventName == v.mv( 912372315))
                        UsedAccessMask = 1;
                    break;
            }
        }

        protected override void InitObjectType()
        {
            // Every record gets the same object type, the string that InitFileObjectType also
            // compares against.
            ObjectType = v.mv( 912384571);
        }
        /// <summary>
        /// Left empty, so LogonId keeps its default for C-mode records.
        /// </summary>
        protected override void InitLogonId()
        {

        }

        public string FileObjectType
        {
            get { return fileObjectType ; }
            set { fileObjectType  = value ; }
        }

        protected void InitFileObjectType()
        {
            System.Xml.XmlNode eventType = GetDataNodeByName(v.mv( 912372342));
            if(eventType != null)
            {
                // One value maps to File and another to Folder, stored as the enum names. Any
                // other value, or a missing node, leaves FileObjectType unchanged.
                if(eventType.InnerText == v.mv( 912384571))
                    fileObjectType = FSCRLib.ShareAnalysis.DetailsType.File.ToString();
                else if(eventType.InnerText == v.mv( 912372321))
                    fileObjectType = FSCRLib.ShareAnalysis.DetailsType.Folder.ToString();
            }
        }
        #endregion
    }
}
