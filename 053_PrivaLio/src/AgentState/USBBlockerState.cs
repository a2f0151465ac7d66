/*
 * Describes the USB blocker's state as a tree that XmlSerializer maps to XML. Fields marked
 * XmlAttribute become attributes, and all others become child elements. The nested classes form
 * the sections (monitoring, machine, version, license, configuration, environ), and most of them
 * carry a Time string. USBBlockerConfig reuses the license and configuration types. XSGlobals
 * holds the date format that the license constructor uses for its default Time.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using PrivaLio.UB;

#endregion

namespace PrivaLio.AgentState
{
   /*Если свойство явно не помечено атрибутом 
   [XmlAttribute], XmlSerializer интерпретирует его как член XML-документа, который может иметь несколько дочерних элементов. 
   */
    public class USBBlockerState
    {
        /// <summary>
        /// Has no XmlAttribute, so it is written as a child element and not as an attribute of the
        /// root.
        /// </summary>
        public bool Installed;

        /// <summary>
        /// Written as an attribute whose text is the enum member's name.
        /// </summary>
        [XmlAttribute]
        public USBAgentStateEnum AgentState;

        /// <summary>
        /// The sections are created here, so a new state serializes with every section element
        /// present; a section element that is missing from the XML leaves this default object in
        /// place.
        /// </summary>
        public monitoring Monitoring = new monitoring();
        public machine Machine = new machine();
        public version Version = new version();
        public license License = new license();

        public configuration Configuration = new configuration();
        
        public environ Environ = new environ();

        public class monitoring
        {
            [XmlAttribute]
            public string Time;

            [XmlAttribute]
            public Int32 PeriodMinutes;
        }

        public class machine
        {
            [XmlAttribute] public string Name;
            public string Time;
        }

        public class version
        {
            [XmlAttribute]
            public string Version;
            public string Time;
        }

        public class license
        {

            [XmlAttribute]
            public bool FullVersion;
            [XmlAttribute]
            public bool Commercial;
            [XmlAttribute]
            public bool Eval;
            [XmlAttribute]
            public Int32 LeftDays;
            public string LicenseCode;
            public string LicenseName;
            public string LicenseCount;
            public string Time;

            /// <summary>
            /// Sets defaults for a license that was never filled in: LeftDays is -1, the code and
            /// name are empty, and Time is DateTime.MinValue formatted as "01.01.0001 00:00:00".
            /// </summary>
            public license()
            {
                this.LeftDays = -1;
                this.LicenseCode = string.Empty;
                this.LicenseName = string.Empty;
                this.LicenseCount = XSGlobals.sDateFormat;
                DateTime timeMinValue = DateTime.MinValue;
                this.Time = timeMinValue.ToString(XSGlobals.sDateFormat);
            }

            public class enableBrowseGroup
            {
                public string Name = string.Empty;
                public string Value = string.Empty;
            }

        }

        public enum GPOConfiguration
        {
            Computer = 0,
            User = 1
        }

        /// <summary>
        /// Unlike the top-level sections, the reference fields here (users, lists, excluded
        /// computers) have no initializer, so they stay null unless the XML supplies them, and
        /// readers must check for null.
        /// </summary>
        public class configuration
        {
            [XmlAttribute]
            public string Section;

            public string Time;
            public bool Block;

            [Obsolete("Only 3.5, 3.6 versions")]
            public string SupportedDevTypes;

            [Obsolete("Only 3.5, 3.6 versions")]
            public string BlockDevTypes;

            public DeviceTypes SupportedDevClasses;
            public DeviceTypes BlockDevClasses;

        public bool TamperingProtection;
        public bool UseAccessByPasscode;
            public string AccessByPasscode;

            public bool UseBlockMessage;
            public string BlockMessage;

            public bool UseSpecifiedUsers;

            public specified_users SpecifiedUsers;
            public specified_users DisabledUsers;

            public bool UseBWLists;

            /// <summary>
            /// Each list is serialized as a wrapper element with one child per device, and stays
            /// null when its element is absent.
            /// </summary>
            public List<BWDevice> BlackDevices;
            public List<BWDevice> WhiteDevices;

            public string DomainName;

            public bool BlockOU;
            public string BlockOUs;

            public bool UseExcludedComputers;
            public excluded_computers ExcludedComputers;

            public string DriverConfig;

            public string AuditingEvents;

            public class excluded_computers
            {
                /// <summary>
                /// Defaults to empty strings, so a new object writes empty SIDs and Names elements
                /// instead of omitting them.
                /// </summary>
                public string SIDs = string.Empty;
                public string Names = string.Empty;
            }

            public class specified_users
            {
                public string SIDs = string.Empty;
                public string Names = string.Empty;
            }
        }

        public class environ
        {
            public string TimeDevices;

            public string TimeRegistredUsers;
            /// <summary>
            /// Both lists stay null until deserialization fills them.
            /// </summary>
            public List<RegistredUser> RegistredUsers;
            public List<Device> Devices;
        }
    }

    public static class XSGlobals
    {
        /// <summary>
        /// Day first with a 24-hour clock: 5 March 2024 at 14:07:09 becomes "05.03.2024 14:07:09".
        /// </summary>
        public static readonly string sDateFormat = "dd.MM.yyyy HH:mm:ss";
    }
}
