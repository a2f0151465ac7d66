/*
 * Defines the XML shape of the power-saving agent's state. It reuses the monitoring, machine,
 * version and license types of USBBlockerState, which the constructor creates. Configuration and
 * Environ are created by field initializers. XmlSerializer writes AgentState as an attribute of
 * the root element and the other members as child elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaLio.AgentState
{
    public class PowerSavingState
    {
        public bool Installed;
        public PowerSavingState.configurationWpm Configuration = new PowerSavingState.configurationWpm();
        public USBBlockerState.monitoring Monitoring;
        public USBBlockerState.machine Machine;
        public USBBlockerState.version Version;
        public USBBlockerState.license License;
        [XmlAttribute]
        public USBAgentStateEnum AgentState;
        /// <summary>
        /// Power, WindowsUpdate and RegistredUsers inside Environ stay null until they are
        /// assigned.
        /// </summary>
        public PowerSavingState.environWpm Environ = new PowerSavingState.environWpm();

        public PowerSavingState()
        {
            this.Monitoring = new USBBlockerState.monitoring();
            this.Machine = new USBBlockerState.machine();
            this.Version = new USBBlockerState.version();
            this.License = new USBBlockerState.license();
        }

        public class environWpm
        {
            public PowerSavingState.environWpm.power Power;
            public PowerSavingState.environWpm.windowsUpdate WindowsUpdate;
            public string TimeRegistredUsers;
            public List<RegistredUser> RegistredUsers;

            public class power
            {
                [XmlAttribute]
                public int Id;
                [XmlAttribute]
                public string Desc;
                [XmlAttribute]
                public bool Success;
                public string Reason;
                public string PostponeBegin;
                public string PostponeEnd;
                public bool IsCountdown;
                public WURunningEnum UpdateRunningState;

                /// <summary>
                /// Defaults are Id -1, Success true, both postpone times as DateTime.MinValue
                /// written in XSGlobals.sDateFormat, and running state Unknown; IsCountdown stays
                /// false.
                /// </summary>
                public power()
                {
                    this.Id = -1;
                    this.Desc = string.Empty;
                    this.Success = true;
                    this.Reason = string.Empty;
                    this.PostponeBegin = DateTime.MinValue.ToString(XSGlobals.sDateFormat);
                    this.PostponeEnd = DateTime.MinValue.ToString(XSGlobals.sDateFormat);
                    this.UpdateRunningState = WURunningEnum.Unknown;
                }
            }

            public class windowsUpdate
            {
                [XmlAttribute]
                public int Id = -1;
                [XmlAttribute]
                public string Desc = string.Empty;
                public string Reason = string.Empty;

                /// <summary>
                /// Parameterless constructors like this one let XmlSerializer create the object
                /// when reading XML.
                /// </summary>
                public windowsUpdate()
                {
                }
            }
        }

        /// <summary>
        /// Every member is left at its type default, null or false, until it is set.
        /// </summary>
        public class configurationWpm
        {
            [XmlAttribute]
            public string Section;
            public string Time;
            public bool SavePower;
            public bool UseSpecifiedUsers;
            public USBBlockerState.configuration.specified_users SpecifiedUsers;
            public string DomainName;
            public bool SavePowerOU;
            public string SavePowerOUs;
            public bool UseExcludedComputers;
            public USBBlockerState.configuration.excluded_computers ExcludedComputers;
        }
    }
}
