/*
 * Detects whether a host runs the DHCP Server service, and turns DHCP Server event-log entries
 * into change records. DhcpHelper asks WMI for a matching service and, if that query throws, lists
 * services through ServiceController instead. DhcpInstance.Analyze wraps a downstream ExtChange
 * conveyer in a DhcpConveyer, which passes each incoming event through several steps. The event
 * must pass the static validator, then it is wrapped in a DhcpInstanceEvent that reads its role
 * text. That text must name a DHCP role, and DhcpInstanceAnalyzedEvent then maps the event id to a
 * change type. The resulting ScEvent is written downstream under the DHCP configuration audit
 * flag.
 */
using System;
using System.Management;
using System.Net;
using System.ServiceProcess;
using SCMLib.Impersonation;
using SCMLib.Properties;


namespace SCMLib.DataCollecting.DHCP
{
    internal class DhcpHelper
    {
        public static bool IsDhcpServer(string computerAddress, NetworkCredential credential, bool isWow64)
        {
            const string serviceClassName = "DHCPServer";
            try
            {
                var mgmntScope = new ManagementScope();
                mgmntScope.Path.Server = computerAddress;
                mgmntScope.Path.NamespacePath = @"root\cimv2";
                // Explicit credentials are set only for a non-service account; otherwise the scope
                // keeps no user name and WMI connects as the current process identity.
                if (credential != null &&
                    !ImpersonateHelper.IsServiceAccount(credential))
                {
                    mgmntScope.Options.Username = credential.UserName;
                    mgmntScope.Options.Password = credential.Password;
                }

                using (var dhcpSearcher =
                    new ManagementObjectSearcher(mgmntScope,
                        new SelectQuery(Resources.ServicesClassList, @"Where serviceType = '" + serviceClassName + "'")))
                using (var result = dhcpSearcher.Get())
                    foreach (ManagementObject _ in result) return true;
                return false;
            }
            catch (Exception e)
            {
                // A WMI failure is only traced, and detection falls through to the
                // ServiceController listing below.
                Tracer.TraceInfo(
                    @"Failed to get list of services with serviceType = " + serviceClassName + " for " + computerAddress +
                    @". Error: " + e.Message);
            }

            ServiceController dhcpService = null;
            try
            {
                // When isWow64 is true, the local machine's services are listed instead of those
                // on computerAddress; names are compared case-insensitively.
                dhcpService = Array.Find(isWow64 ? ServiceController.GetServices() : ServiceController.GetServices(computerAddress),
                                        service => string.Compare(service.ServiceName, serviceClassName, true) == 0);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(@"{0}Failed to get services for {2}: {1}", Environment.NewLine, e, computerAddress);
            }
            // Null here means either no service matched or the listing threw, and both give false.
            return dhcpService != null;
        }
    }

    /// <summary>
    /// Holds the instance name that every event analyzed through Analyze will carry.
    /// </summary>
    internal class DhcpInstance
    {
        private readonly string dhcpInstanceName;

        public DhcpInstance(string dhcpInstanceName)
        {
            this.dhcpInstanceName = dhcpInstanceName;
        }

        private string DhcpInstanceName { get { return dhcpInstanceName; } }

        public Streams.Util.IOutputConveyer<EventAnalysis.Events._ParsedEventBase> Analyze(Streams.Util.IOutputConveyer<WMIObjects.ExtChange> conveyer)
        {
            return new DhcpConveyer(conveyer, DhcpInstanceName);
        }

        /// <summary>
        /// Adapter that accepts parsed events, drops the ones that are not DHCP configuration
        /// changes, and forwards the rest as ExtChange items.
        /// </summary>
        sealed class DhcpConveyer : Streams.Util.IOutputConveyer<EventAnalysis.Events._ParsedEventBase>
        {
            readonly Streams.Util.IOutputConveyer<WMIObjects.ExtChange> conveyer;
            readonly string dhcpInstanceName;

            public DhcpConveyer(Streams.Util.IOutputConveyer<WMIObjects.ExtChange> conveyer, string dhcpInstanceName)
            {
                this.conveyer = conveyer;
                this.dhcpInstanceName = dhcpInstanceName;
            }
            public void Flush()
            {
                conveyer.Flush();
            }

            public void Write(EventAnalysis.Events._ParsedEventBase item)
            {
                // Items that are not ParsedEventBase are dropped silently.
                var parsedEvent = item as EventAnalysis.Events.ParsedEventBase;
                if (parsedEvent == null) return;
                DhcpInstanceEvent dhcpInstanceEvent;

                // Validation comes before construction because the constructor runs InitRole,
                // which reads event parameters.
                if (DhcpInstanceEvent.Validator.IsValidEvent(parsedEvent.EventId, parsedEvent.EventSource))
                    dhcpInstanceEvent = new DhcpInstanceEvent(parsedEvent); else return;
                // Events whose role text names neither "Server Options" nor "Server Configuration"
                // are discarded.
                if (!dhcpInstanceEvent.IsDhcpRole()) return;

                DhcpInstanceAnalyzedEvent analyzedEvent = new DhcpInstanceAnalyzedEvent(
                    dhcpInstanceEvent, dhcpInstanceName);

                var ei = new WMIObjects.ExtChange
                {
                    Change = analyzedEvent.ConvertToChange(),
                    Audit = (TaskInfo.Version3.AuditType)TaskInfo.Version3.ReportFlags.DHCPConfiguration,
                };

                conveyer.Write(ei);
            }
        }
    }

    internal class DhcpInstanceAnalyzedEvent : EventAnalysis.Events.AnalyzedEventBase<DhcpInstanceEvent>
    {
        readonly string dhcpInstanceName;

        public DhcpInstanceAnalyzedEvent(DhcpInstanceEvent some, string dhcpInstanceName)
            : base(some)
        {
            this.dhcpInstanceName = dhcpInstanceName;
        }

        private string DhcpInstanceName
        {
            get { return dhcpInstanceName; }
        }


        public override string ObjectPath
        {
            get { return @"Server Configuration"; } //Is constant in this version: may be changed in the future, when new fields are introduced
        }

        protected override void AnalyzeEvent()
        {
            ObjectTypeValue = @"DHCP Configuration";
            // The id sets a Create or Modify type, for example 9 gives Create and 1618 gives
            // Modify; ids outside both lists leave ChangeTypeValue as it was.
            switch (SomeEvent.EventId)
            {
                case 9:
                case 1610:
                case 1611:
                case 1612:
                case 1613:
                case 1614:
                case 1615:
                case 1630:
                case 1631:
                    ChangeTypeValue = DatabaseManagement.ChangeType.Create;
                    break;
                case 10:
                case 1618:
                case 1619:
                case 1620:
                case 1621:
                case 1622:
                case 1623:
                case 1634:
                case 1635:
                    ChangeTypeValue = DatabaseManagement.ChangeType.Modify;
                    break;
                default:
                    break;
            }
        }

        internal DatabaseManagement.ScEvent ConvertToChange()
        {
            DatabaseManagement.ScEvent change = new DatabaseManagement.ScEvent
            {
                ObjectPath = Funcs.Combine(@"DHCP Configuration '", @"Server Configuration"),
                ObjectPathLocal = ObjectPath
            };
            DatabaseManagement.SubjectData data = new DatabaseManagement.SubjectData(System.IO.Path.Combine(SomeEvent.Domain, SomeEvent.User), SomeEvent.Time);
            data.WhoAccuracy = DatabaseManagement.PropertyAccuracy.Accurate;
            data.WhenAccuracy = DatabaseManagement.PropertyAccuracy.Accurate;
            change.WhoData.Add(data);
            change.ChangeType = ChangeTypeValue;
            change.ObjectType = ObjectTypeValue;
            return change;
        }
    }

    internal class DhcpInstanceEvent : EventAnalysis.Events.ParsedEventBase
    {
        /// <summary>
        /// Despite its name, this holds the key into strParts that SetKeys picks for the event id.
        /// </summary>
        private string dhcpInstanceName;
        /// <summary>
        /// Role names are matched as case-insensitive substrings of the parameter text.
        /// </summary>
        private string[] roleNames = new[] { "Server Options", "Server Configuration" };
        /// <summary>
        /// Starts empty so that IsDhcpRole can run on an instance where InitRole has not been
        /// called.
        /// </summary>
        private string namespaceParamName = String.Empty;

        public DhcpInstanceEvent() { }

        public DhcpInstanceEvent(EventAnalysis.Events.ParsedEventBase someEvent)
            : base(someEvent)
        {
            InitRole();
        }

        /// <summary>
        /// A single validator instance is shared by all DhcpInstanceEvent objects; the Validator
        /// property below hides the base one.
        /// </summary>
        protected static EventAnalysis.Events.EventValidator validator = new DhcpEventValidator();

        public static new EventAnalysis.Events.EventValidator Validator { get { return validator; } }

        /// <summary>
        /// If no key was chosen, rt stays empty and no lookup happens; if the key is absent from
        /// strParts, TryGetValue overwrites rt with null.
        /// </summary>
        protected virtual void InitRole()
        {
            var rt = string.Empty;
            if (!string.IsNullOrEmpty(dhcpInstanceName))
                strParts.TryGetValue(dhcpInstanceName, out rt);
            namespaceParamName = Funcs.UnescapeString(rt);
        }

        /// <summary>
        /// Events 9 and 10 keep their role text under "OperationalEventKey", and the 16xx events
        /// keep it under "Param1"; other ids assign no key.
        /// </summary>
        protected override void SetKeys()
        {
            switch (EventId)
            {
                case 9:
                case 10:
                    dhcpInstanceName = "OperationalEventKey";
                    break;
                case 1610:
                case 1611:
                case 1612:
                case 1613:
                case 1614:
                case 1615:
                case 1618:
                case 1619:
                case 1620:
                case 1621:
                case 1622:
                case 1623:
                case 1630:
                case 1631:
                case 1634:
                case 1635:
                    dhcpInstanceName = "Param1";
                    break;
                default:
                    return;
            }
        }

        public override void SetLine(string line)
        {
            // The role is derived again after each parse, because SetLine replaces the parsed
            // parts that InitRole reads.
            base.SetLine(line);
            InitRole();
        }

        /// <summary>
        /// For example, text containing "server configuration" matches the second role name and
        /// returns true.
        /// </summary>
        public bool IsDhcpRole()
        {
            foreach (string r in roleNames)
            {
                if (namespaceParamName.IndexOf(r, StringComparison.OrdinalIgnoreCase) != -1)
                    return true;
            }
            return false;
        }

        private sealed class DhcpEventValidator : EventAnalysis.Events.EventValidator
        {
            /// <summary>
            /// Ids 9 and 10 are accepted only from the Operational channel.
            /// </summary>
            private readonly int[] DhcpNonEscaping = new int[] { 9, 10 };
            /// <summary>
            /// Only these even 16xx ids are accepted from the Admin channel, so odd ids such as
            /// 1611 never reach the conveyer's analysis.
            /// </summary>
            private readonly int[] DhcpEscaping = new int[] { 1610, 1612, 1614, 1618, 1620, 1622, 1630, 1634 };

            public DhcpEventValidator()
            {
                // Clearing first leaves these DHCP channel and id pairs as the only ones the
                // validator accepts.
                ValidEvents.Clear();
                foreach (int dhcpEvent in DhcpNonEscaping)
                    ValidEvents.Add(new EventAnalysis.Events.QualifiedEvent(dhcpEvent, @"Microsoft-Windows-DHCP-Server/Operational"));
                foreach (int dhcpEvent in DhcpEscaping)
                    ValidEvents.Add(new EventAnalysis.Events.QualifiedEvent(dhcpEvent, @"Microsoft-Windows-DHCP-Server/Admin"));
            }
        }
    }
}
