/*
 * Turns one collected DHCP scope event into an analyzed change record. AnalyzeEvent switches on
 * the event's numeric id to pick several things: a change type, a display name ("DHCP scope" or
 * "DHCP scope for DNS"), at most one detail entry built from the event's Value1–Value4 strings,
 * and an optional suffix. From the suffix and the event's Scope it then works out the object type
 * and a backslash-separated object path. The path is kept in _objectPath and the type values in
 * inherited properties. ConvertToChange reads that state back into an ScEvent with who/when data,
 * so AnalyzeEvent must run before it is called.
 */
using System;
using SCMLib.EventAnalysis.Events;
using SCMLib.DatabaseManagement;
namespace SCMLib.DataCollecting.DHCP
{
    /// <summary>
    /// Analyzed form of a DhcpScopeEvent. SomeEvent, AddDetails, DetailsList, ChangeTypeValue and
    /// ObjectTypeValue are inherited from AnalyzedEventBase; this class fills them from the event
    /// and adds its own path field.
    /// </summary>
    class DhcpScopeAnalyzedEvent : AnalyzedEventBase<DhcpScopeEvent>
    {
        /// <summary>
        /// Object type string handed in by the caller. It is read only through the private
        /// ObjectType property; the object type that AnalyzeEvent reports is worked out from the
        /// suffix and scope instead.
        /// </summary>
        string _objectType;
        /// <summary>
        /// Backslash-separated path assembled at the end of AnalyzeEvent; it stays null until that
        /// method has run.
        /// </summary>
        string _objectPath;

        /// <summary>
        /// Passes the event to the base constructor and records objectType. No analysis happens
        /// here, so ObjectPath is still null when construction finishes.
        /// </summary>
        public DhcpScopeAnalyzedEvent(DhcpScopeEvent evt, string objectType)
            : base(evt)
        {
            this._objectType = objectType;
        }

        string ObjectType { get { return _objectType; } }

        /// <summary>
        /// Exposes the path computed by AnalyzeEvent; reading it earlier yields null.
        /// ConvertToChange copies whatever this returns into the ScEvent.
        /// </summary>
        public override string ObjectPath
        {
            get
            {
                return _objectPath;
            }
        }

        /// <summary>
        /// Maps the event to a change type, details, an object type and a path. Every listed case
        /// sets changeType and name.Value; most add exactly one detail through AddDetails, and some
        /// also set suffix. After the switch, the suffix's leading text chooses the object type,
        /// and the path is assembled as name\scope\suffix with trailing backslashes cut off.
        /// </summary>
        protected override void AnalyzeEvent()
        {
            // Starts empty rather than null, so the StartsWith tests after the switch work for ids
            // that never set it, and the path join adds nothing. An empty suffix leaves a trailing
            // backslash that the final TrimEnd removes.
            string suffix = "";
            // Only name.Value is read later, as the first path segment; this object itself is
            // never passed to AddDetails, so "Scope name" does not appear in the details.
            PropertyNameValue name = new PropertyNameValue() { Name = "Scope name" };

            // Value kept for ids that match no case below; ChangeTypeValue then receives it
            // unchanged.
            ChangeType changeType = new ChangeType();
            // Handled ids fall into two numeric bands, 20220–20316 and 70–171. Gaps inside them,
            // such as 20240, 20314, 144 and 146, have no case and reach default. Many neighbouring
            // ids share a body and differ only in a Detected/Undetected value, or not at all.
            switch (SomeEvent.EventId)
            {
                // For ids 20220–20239 and 20315–20316 the suffix is " to " plus one of the value
                // strings, which later makes the object type DHCPScopeDNS. Example: Value1 "w" and
                // Value2 "srv" give a Warning detail "w" and suffix " to srv". A null Value2 still
                // leaves " to ", because string concatenation treats null as empty, so the object
                // type does not change.
                case 20220:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Value1 goes into the detail unchanged, not coalesced, so a missing Value1
                    // gives a Warning detail whose value is null.
                    AddDetails(new PropertyNameValue() { Name = "Warning", Value = SomeEvent.Value1 });
                    suffix = " to " + SomeEvent.Value2 ;
                    break;
                case 20221:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning", Value = SomeEvent.Value1 });
                    suffix = " to " + SomeEvent.Value2;
                    break;
                case 20222:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // The Setting detail joins two values with " [" between them: Value1 "a" and
                    // Value2 "b" give "a [b". Because both are used here, the suffix takes Value3
                    // instead of Value2.
                    AddDetails(new PropertyNameValue() { Name = "Setting", Value = SomeEvent.Value1 + " [" + SomeEvent.Value2 });
                    suffix = " to " + SomeEvent.Value3;
                    break;
                case 20223:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Setting", Value = SomeEvent.Value1 + " [" + SomeEvent.Value2 });
                    suffix = " to " + SomeEvent.Value3;
                    break;
                case 20224:
                    changeType = ChangeType.Informational;
                    name.Value = "DHCP scope";
                    // Value2 is coalesced to an empty string, so this detail never holds null. The
                    // suffix uses the other field, Value1.
                    AddDetails(new PropertyNameValue() { Name = "IP address of the client", Value = SomeEvent.Value2 ?? string.Empty });
                    suffix = " to " + SomeEvent.Value1;
                    break;
                case 20225:
                    changeType = ChangeType.Informational;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "IP address of the client", Value = SomeEvent.Value2 ?? string.Empty });
                    suffix = " to " + SomeEvent.Value1;
                    break;
                case 20226:
                    // Modified, with no detail: only the " to " suffix built from Value1
                    // distinguishes the path, and it still selects DHCPScopeDNS.
                    changeType = ChangeType.Modified;
                    name.Value = "DHCP scope";
                    suffix = " to " + SomeEvent.Value1;
                    break;
                case 20227:
                    changeType = ChangeType.Modified;
                    name.Value = "DHCP scope";
                    suffix = " to " + SomeEvent.Value1;
                    break;
                case 20228:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Value1 is appended straight onto the detail name, so the name varies per
                    // event, while the value is the fixed text "Detected" here and "Undetected" in
                    // 20229.
                    AddDetails(new PropertyNameValue() { Name = "IP address of BOOTP client" + SomeEvent.Value1, Value = "Detected" });
                    suffix = " to " + SomeEvent.Value2;
                    break;
                case 20229:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "IP address of BOOTP client" + SomeEvent.Value1, Value = "Undetected" });
                    suffix = " to " + SomeEvent.Value2;
                    break;
                case 20230:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Event fields appear in both the detail name and its value: Value1 joins the
                    // "Warning" name and Value2 follows the fixed MAC text. That leaves Value3 for
                    // the suffix, as in 20231–20233.
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1, Value = "MAC Address of the client " + SomeEvent.Value2 });
                    suffix = " to " + SomeEvent.Value3;
                    break;
                case 20231:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1, Value = "MAC Address of the client " + SomeEvent.Value2 });
                    suffix = " to " + SomeEvent.Value3;
                    break;
                case 20232:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1, Value = "MAC Address of the request " + SomeEvent.Value2 });
                    suffix = " to " + SomeEvent.Value3;
                    break;
                case 20233:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1, Value = "MAC Address of the request " + SomeEvent.Value2 });
                    suffix = " to " + SomeEvent.Value3;
                    break;
                case 20234:
                    changeType = ChangeType.Renamed;
                    name.Value = "DHCP scope";
                    // Value1 becomes NewValue and Value2 OldValue, each coalesced to empty. The
                    // suffix also uses Value2, so the path ends with the same text stored as
                    // OldValue.
                    AddDetails(new PropertyChange() { Name = "Name of authorized server", NewValue = SomeEvent.Value1 ?? string.Empty, OldValue = SomeEvent.Value2 ?? string.Empty });
                    suffix = " to " + SomeEvent.Value2;
                    break;
                case 20235:
                    changeType = ChangeType.Renamed;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyChange() { Name = "Name of authorized server", NewValue = SomeEvent.Value1 ?? string.Empty, OldValue = SomeEvent.Value2 ?? string.Empty });
                    suffix = " to " + SomeEvent.Value2;
                    break;
                case 20236:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // The FQDN is coalesced to empty for the detail, and Value2 supplies the " to
                    // " suffix; 20237 is handled identically.
                    AddDetails(new PropertyNameValue() { Name = "FQDN of the Name Protection client", Value = SomeEvent.Value1 ?? string.Empty });
                    suffix = " to " + SomeEvent.Value2;
                    break;
                case 20237:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "FQDN of the Name Protection client", Value = SomeEvent.Value1 ?? string.Empty });
                    suffix = " to " + SomeEvent.Value2;
                    break;
                case 20238:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Unlike 20234 and 20235, neither value is coalesced, so OldValue or NewValue
                    // is null when the event lacks Value2 or Value1.
                    AddDetails(new PropertyChange() { Name = "IP address of the client", OldValue = SomeEvent.Value2, NewValue = SomeEvent.Value1 });
                    suffix = " to " + SomeEvent.Value3;
                    break;
                case 20239:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyChange() { Name = "IP address of the client", OldValue = SomeEvent.Value2, NewValue = SomeEvent.Value1 });
                    suffix = " to " + SomeEvent.Value3;
                    break;
                // From here through 20313 no suffix is set. The object type therefore falls to the
                // scope test (Directory for a root scope "\", otherwise DHCPScope), and the path
                // ends at the scope.
                case 20241:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Name and value wrap fields in brackets. With Value3 "z", Value1 "r" and
                    // Value2 "h", the name is "Host DNS Zone [z]" and the value is " [r] h". The
                    // 20242 name differs only by a trailing space, so the two detail names do not
                    // compare equal.
                    AddDetails(new PropertyNameValue() { Name = "Host DNS Zone [" + SomeEvent.Value3 + "]", Value = " [" + SomeEvent.Value1 + "] " + SomeEvent.Value2 });
                    break;
                case 20242:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Host DNS Zone [" + SomeEvent.Value3 + "] ", Value = " [" + SomeEvent.Value1 + "] " + SomeEvent.Value2 });
                    break;
                case 20243:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // The zone name comes from Value2 here, not Value3, and the value carries
                    // Value3 after the fixed "Client name " text.
                    AddDetails(new PropertyNameValue() { Name = "Host DNS Zone [" + SomeEvent.Value2 + "]", Value = "Client name " + SomeEvent.Value3 });
                    break;
                case 20244:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Host DNS Zone [" + SomeEvent.Value2 + "] ", Value = "Client name " + SomeEvent.Value3 });
                    break;
                case 20245:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Four event fields are used: Value1 and Value2 go into the name, Value3
                    // becomes OldValue and Value4 NewValue, and none are coalesced.
                    AddDetails(new PropertyChange() { Name = "Host DNS Zone [" + SomeEvent.Value1 + "] [" + SomeEvent.Value2 + "]", OldValue = SomeEvent.Value3, NewValue = SomeEvent.Value4 });
                    break;
                case 20246:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyChange() { Name = "Host DNS Zone [" + SomeEvent.Value1 + "] [" + SomeEvent.Value2 + "] ", OldValue = SomeEvent.Value3, NewValue = SomeEvent.Value4 });
                    break;
                case 20247:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyChange() { Name = "Host DNS Zone [" + SomeEvent.Value1 + "] [" + SomeEvent.Value2 + "] Error code", OldValue = SomeEvent.Value3, NewValue = SomeEvent.Value4 });
                    break;
                case 20248:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyChange() { Name = "Host DNS Zone [" + SomeEvent.Value1 + "] [" + SomeEvent.Value2 + "] Error code", OldValue = SomeEvent.Value3, NewValue = SomeEvent.Value4 });
                    break;
                case 20249:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Old and new values are fixed texts rather than event fields; 20250 carries
                    // the same two texts in the opposite slots.
                    AddDetails(new PropertyChange() { Name = "Host DNS Zone [" + SomeEvent.Value1 + "] [" + SomeEvent.Value2 + "] Error code", OldValue = "Old value of the backup path is not valid.", NewValue = "Current value of the backup path is not valid." });
                    break;
                case 20250:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyChange() { Name = "Host DNS Zone [" + SomeEvent.Value1 + "] [" + SomeEvent.Value2 + "] Error code", OldValue = "Current value of the backup path is not valid.", NewValue = "Old value of the backup path is not valid." });
                    break;
                case 20311:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // One fixed text is recorded as a plain name/value detail, whereas 20312 and
                    // 20313 record a Detected/Undetected transition as a PropertyChange.
                    AddDetails(new PropertyNameValue() { Name = "Host DNS Zone [" + SomeEvent.Value1 + "] [" + SomeEvent.Value2 + "] Backup DIRECTORY", Value = "Old value of the backup path is not valid. Is inaccessible." });
                    break;
                case 20312:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyChange() { Name = "Host DNS Zone [" + SomeEvent.Value1 + "] [" + SomeEvent.Value2 + "] Backup DIRECTORY", OldValue = "Undetected", NewValue = "Detected" });
                    break;
                case 20313:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyChange() { Name = "Host DNS Zone [" + SomeEvent.Value1 + "] [" + SomeEvent.Value2 + "] Backup DIRECTORY", OldValue = "Detected", NewValue = "Undetected" });
                    break;
                case 20315:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Value1 is coalesced to empty for the detail, and Value2 forms the " to "
                    // suffix, as in the 20220 range, so these two ids also get DHCPScopeDNS.
                    AddDetails(new PropertyNameValue() { Name = "Warning after DHCP server restart.", Value = SomeEvent.Value1 ?? string.Empty });
                    suffix = " to " + SomeEvent.Value2;
                    break;
                case 20316:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning after DHCP server restart.", Value = SomeEvent.Value1 ?? string.Empty });
                    suffix = " to " + SomeEvent.Value2;
                    break;
                // Ids in the 70–171 band that set no suffix end the path at the scope. Several of
                // them, such as 70, 71, 72, 98, 99 and 103, record only the change type and name,
                // with no detail.
                case 70:
                    changeType = ChangeType.Informational;
                    name.Value = "DHCP scope";
                    break;
                case 95:
                    changeType = ChangeType.Informational;
                    name.Value = "DHCP scope";
                    // The detail stores two fixed label texts rather than event fields; 96 records
                    // the same detail under Modified.
                    AddDetails(new PropertyNameValue() { Name = "Scope name", Value = "IP address of the client" });
                    break;
                case 98:
                    changeType = ChangeType.Informational;
                    name.Value = "DHCP scope";
                    break;
                // This id and the others labelled "DHCP scope for DNS" change only the first path
                // segment, for example "DHCP scope for DNS\S1" instead of "DHCP scope\S1". The
                // object type still follows the suffix and scope rules.
                case 129:
                    changeType = ChangeType.Informational;
                    name.Value = "DHCP scope for DNS";
                    break;
                case 72:
                    changeType = ChangeType.Modified;
                    name.Value = "DHCP scope";
                    break;
                case 96:
                    changeType = ChangeType.Modified;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Scope name", Value = "IP address of the client" });
                    break;
                case 99:
                    changeType = ChangeType.Modified;
                    name.Value = "DHCP scope";
                    break;
                case 103:
                    changeType = ChangeType.Modified;
                    name.Value = "DHCP scope";
                    break;
                case 130:
                    changeType = ChangeType.Modified;
                    name.Value = "DHCP scope for DNS";
                    break;
                case 97:
                    changeType = ChangeType.Remediation;
                    name.Value = "DHCP scope";
                    // NewValue joins Value2 and Value1 with a backslash, so Value2 "d" and Value1
                    // "t" give "d\t", with OldValue "t". A null Value1 becomes "" only in
                    // OldValue, while NewValue would read "d\".
                    AddDetails(
                        new PropertyChange()
                        {
                            Name = "Lease Expiry Date",
                            NewValue = SomeEvent.Value2 + "\\" + SomeEvent.Value1,
                            OldValue = (SomeEvent.Value1 ?? string.Empty)
                        }
                    );
                    break;
                case 71:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    break;
                case 73:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Fixed warning text with no event fields; ids 100 and 131 add the same
                    // detail, and 74, 101 and 132 add the 'Probation' variant.
                    AddDetails(new PropertyNameValue() { Name = "Warning", Value = "Assignment 'Lease' is denied by NAP " });
                    break;
                case 74:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning", Value = "Assignment 'Probation' is denied by NAP " });
                    break;
                case 75:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Value4 is stored as the old expiry and Value2 as the new one; Value1 and
                    // Value3 are not read for this id.
                    AddDetails(new PropertyChange() { Name = "Lease expires", OldValue = SomeEvent.Value4, NewValue = SomeEvent.Value2 });
                    break;
                case 76:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Value2 is appended directly to "Warning" in the detail name, while the value
                    // is fixed text. Ids 76, 105, 116, 135 and 154 vary only in which field is
                    // appended.
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value2, Value = "Assignment 'Lease' is denied by NAP" });
                    break;
                case 77:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Mask", Value = "Detected" });
                    break;
                case 78:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Mask", Value = "Undetected" });
                    break;
                case 79:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Setting", Value = "Router" });
                    break;
                case 80:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Setting", Value = "Routers" });
                    break;
                case 81:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Timeserver", Value = "Detected" });
                    break;
                case 82:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Timeserver", Value = "Undetected" });
                    break;
                case 83:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Server", Value = "Detected" });
                    break;
                case 84:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Server", Value = "Undetected" });
                    break;
                case 85:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "DNS Servers", Value = "Undetected" });
                    break;
                case 86:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "DNS Servers", Value = "Detected" });
                    break;
                case 87:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "NBNS Servers", Value = "Detected" });
                    break;
                case 88:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "NBNS Servers", Value = "Undetected" });
                    break;
                case 89:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Host Name change taken from Value4 (old) and Value2 (new), the same field
                    // pairing used by 75, 133 and 134; neither side is coalesced.
                    AddDetails(
                        new PropertyChange()
                        {
                            Name = "Host Name",
                            OldValue = SomeEvent.Value4,
                            NewValue = SomeEvent.Value2
                        }
                    );
                    break;
                case 90:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Message", Value = "Detected" });
                    break;
                case 91:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Message", Value = "Undetected" });
                    break;
                case 92:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // For 92 and 94 the vendor class detail name embeds Value2 and the value is a
                    // fixed Detected/Undetected. 93 instead puts Value4 into the name and Value2,
                    // coalesced, into the value.
                    AddDetails(new PropertyNameValue() { Name = "Vendor Class " + SomeEvent.Value2 + " (hex)", Value = "Detected" });
                    break;
                case 93:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Vendor Class " + SomeEvent.Value4 + "as ASCII", Value = SomeEvent.Value2 ?? string.Empty });
                    break;
                case 94:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Vendor Class " + SomeEvent.Value2 + " (hex)", Value = "Undetected" });
                    break;
                case 100:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning", Value = "Assignment 'Lease' is denied by NAP " });
                    break;
                case 101:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning", Value = "Assignment 'Probation' is denied by NAP " });
                    break;
                case 102:
                    changeType = ChangeType.Remediation;
                    name.Value = "DHCP scope";
                    // Remediation like 97, but the joined Value2\Value1 text becomes the OldValue
                    // and Value1 alone, coalesced, becomes the NewValue.
                    AddDetails(
                        new PropertyChange()
                        {
                            Name = "Lease Expiry Date",
                            NewValue = SomeEvent.Value1 ?? string.Empty,
                            OldValue = SomeEvent.Value2 + "\\" + SomeEvent.Value1
                        }
                    );
                    break;
                case 104:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Value3 and Value1 are both coalesced, so this change always has non-null old
                    // and new strings.
                    AddDetails(
                        new PropertyChange()
                        {
                            Name = "Previous state ip",
                            OldValue = (SomeEvent.Value3 ?? string.Empty),
                            NewValue = (SomeEvent.Value1 ?? string.Empty)
                        }
                    );
                    break;
                case 105:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1, Value = "Assignment 'Lease' is denied by NAP" });
                    break;
                case 106:
                    changeType = ChangeType.Informational;
                    name.Value = "DHCP scope";
                    // A suffix starting with "Lease expires for " selects the DHCPScopeOption
                    // object type. With Value1 "c1" and Scope "S1", the path becomes "DHCP
                    // scope\S1\Lease expires for c1".
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 107:
                    changeType = ChangeType.Modified;
                    name.Value = "DHCP scope";
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 108:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Ids 108–115 add the same details as 77–84 but also set the lease suffix, so
                    // their object type becomes DHCPScopeOption instead of depending on the scope.
                    AddDetails(new PropertyNameValue() { Name = "Mask", Value = "Detected" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 109:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Mask", Value = "Undetected" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 110:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Setting", Value = "Router" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 111:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Setting", Value = "Routers" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 112:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Timeserver", Value = "Detected" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 113:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Timeserver", Value = "Undetected" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 114:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Server", Value = "Detected" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 115:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Server", Value = "Undetected" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 116:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // The Warning name takes Value3 here because Value1 is already used in the
                    // suffix.
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value3, Value = "Assignment 'Lease' is denied by NAP" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 117:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Ids 117–120 set no suffix, so a root scope gives Directory and any other
                    // scope gives DHCPScope.
                    AddDetails(new PropertyNameValue() { Name = "IP Address", Value = "Detected" });
                    break;
                case 118:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "IP Address", Value = "Undetected" });
                    break;
                case 119:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1, Value = "Detected" });
                    break;
                case 120:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1, Value = "Undetected" });
                    break;
                case 121:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "IP Address", Value = "Detected" });
                    // The suffix " to" is three characters with no trailing space, so StartsWith("
                    // to ") is false. The object type comes from the scope test instead, and the
                    // path ends in "\ to", for example "DHCP scope\S1\ to".
                    suffix = " to";
                    break;
                case 122:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "IP Address", Value = "Undetected" });
                    suffix = " to";
                    break;
                case 123:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    // Value1 is appended directly after "Warning", and Value3 follows the " for IP
                    // " text; 124, 127 and 128 build the name the same way.
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1 + " for IP " + SomeEvent.Value3, Value = "Detected" });
                    suffix = " to";
                    break;
                case 124:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1 + " for IP " + SomeEvent.Value3, Value = "Undetected" });
                    suffix = " to";
                    break;
                case 125:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "IP Address", Value = "Detected" });
                    // This suffix matches neither prefix test, so the object type again depends
                    // only on the scope. The path keeps the trailing space: "DHCP
                    // scope\S1\Reallocate IP Address of subnet ".
                    suffix = "Reallocate IP Address of subnet ";
                    break;
                case 126:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "IP Address", Value = "Undetected" });
                    suffix = "Reallocate IP Address of subnet ";
                    break;
                case 127:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1 + " for IP " + SomeEvent.Value3, Value = "Detected" });
                    suffix = "Reallocate IP Address of subnet ";
                    break;
                case 128:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1 + " for IP " + SomeEvent.Value3, Value = "Undetected" });
                    suffix = "Reallocate IP Address of subnet ";
                    break;
                case 131:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Warning", Value = "Assignment 'Lease' is denied by NAP " });
                    break;
                case 132:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Warning", Value = "Assignment 'Probation' is denied by NAP " });
                    break;
                case 133:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(
                        new PropertyChange()
                        {
                            Name = "Domain Name",
                            OldValue = SomeEvent.Value4,
                            NewValue = SomeEvent.Value2
                        }
                    );
                    break;
                case 134:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(
                        new PropertyChange()
                        {
                            Name = "DNS Server onIP",
                            OldValue = SomeEvent.Value4,
                            NewValue = SomeEvent.Value2
                        }
                    );
                    break;
                case 135:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value2, Value = "Assignment 'Lease' is denied by NAP" });
                    break;
                case 136:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Mask", Value = "Detected" });
                    break;
                case 137:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Mask", Value = "Undetected" });
                    break;
                case 138:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Setting", Value = "Domain Name" });
                    break;
                case 139:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Setting", Value = "Domain Server" });
                    break;
                case 140:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "DNS Server", Value = "Detected" });
                    break;
                case 141:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "DNS Server", Value = "Undetected" });
                    break;
                case 142:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "NBNS Servers", Value = "Detected" });
                    break;
                case 143:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "NBNS Servers", Value = "Undetected" });
                    break;
                case 145:
                    changeType = ChangeType.Informational;
                    name.Value = "DHCP scope for DNS";
                    // Same "Lease expires for " rule as 106, so these DNS-labelled ids also get
                    // DHCPScopeOption, with a path such as "DHCP scope for DNS\S1\Lease expires
                    // for c1".
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 147:
                    changeType = ChangeType.Modified;
                    name.Value = "DHCP scope for DNS";
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 148:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Mask", Value = "Detected" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 149:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Mask", Value = "Undetected" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 150:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Setting", Value = "Domain Name" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 151:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Setting", Value = "Routers" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 152:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Timeserver", Value = "Detected" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 153:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Timeserver", Value = "Undetected" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 154:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value3, Value = "Assignment 'Lease' is denied by NAP" });
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 155:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1, Value = "Detected" });
                    break;
                case 156:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1, Value = "Undetected" });
                    break;
                case 157:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    break;
                case 158:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    // Ids 158 and 160 add the same detail, as do 159 and 161, so the detail alone
                    // does not tell these ids apart.
                    AddDetails(new PropertyNameValue() { Name = "NetBIOS Name", Value = "Detected" });
                    break;
                case 159:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "NetBIOS Name", Value = "Undetected" });
                    break;
                case 160:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "NetBIOS Name", Value = "Detected" });
                    break;
                case 161:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "NetBIOS Name", Value = "Undetected" });
                    break;
                case 162:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    // Value2 is stored without coalescing, so the detail value is null when the
                    // event has no Value2.
                    AddDetails(new PropertyNameValue() { Name = "Domain's name for FQDN", Value = SomeEvent.Value2 });
                    break;
                case 163:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Domain's name for FQDN", Value = SomeEvent.Value2 });
                    break;
                case 164:
                    changeType = ChangeType.Threat;
                    // 164 and 165 use the plain "DHCP scope" name, unlike the DNS-labelled ids
                    // around them, so their paths start with "DHCP scope".
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "FQDN Protection", Value = "Undetected" });
                    break;
                case 165:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "FQDN Protection", Value = "Detected" });
                    break;
                case 166:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    // The detail name is "Warning", then Value1, then the literal "url]"; Value2
                    // goes in as the value unchanged.
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1 + "url]", Value = SomeEvent.Value2 });
                    break;
                case 167:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1, Value = "Undetected" });
                    break;
                case 168:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value2, Value = "Undetected" });
                    break;
                case 169:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value3, Value = "Undetected" });
                    // In the 167–171 run only this id sets a suffix, so it alone gets
                    // DHCPScopeOption.
                    suffix = "Lease expires for " + SomeEvent.Value1;
                    break;
                case 170:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value1, Value = "Undetected" });
                    break;
                case 171:
                    changeType = ChangeType.Threat;
                    name.Value = "DHCP scope for DNS";
                    AddDetails(new PropertyNameValue() { Name = "Warning" + SomeEvent.Value2, Value = "Undetected" });
                    break;
                // Unlisted ids leave every local at its starting value: no details, an empty
                // suffix, and name.Value as PropertyNameValue initialises it. If that is null, the
                // path reduces to "\" plus the scope, or to an empty string when the scope is "\".
                default:
                    break;
            }

            // Stored in the inherited property that ConvertToChange later casts back to
            // ChangeType.
            ChangeTypeValue = changeType;
            // The suffix tests run before the scope test, so a root-scope event with a " to " or
            // "Lease expires for " suffix gets DHCPScopeDNS or DHCPScopeOption, never Directory.
            // Directory is reached only for scope "\" with any other suffix, including an empty
            // one.
            if (suffix.StartsWith(" to "))
                ObjectTypeValue = ObjectTypes.DHCPScopeDNS;
            else if (suffix.StartsWith("Lease expires for "))
                ObjectTypeValue = ObjectTypes.DHCPScopeOption;
            else if (SomeEvent.Scope == "\\")
                ObjectTypeValue = SharedConstants.Directory;
            else
                ObjectTypeValue = ObjectTypes.DHCPScope;

            // A root scope "\" is not repeated in the path. Scope "\" with suffix "" gives "DHCP
            // scope\", which TrimEnd turns into "DHCP scope"; scope "S1" with suffix " to srv"
            // gives "DHCP scope\S1\ to srv". TrimEnd removes every trailing backslash, so a suffix
            // value ending in "\" loses it too.
            _objectPath = (SomeEvent.Scope == @"\" ? (name.Value) + @"\" + suffix : (name.Value) + @"\" + SomeEvent.Scope + @"\" + suffix).TrimEnd('\\');
        }

        /// <summary>
        /// Packages the analyzed state into a new ScEvent. It reads ObjectPath, DetailsList,
        /// ChangeTypeValue and ObjectTypeValue, so AnalyzeEvent must run first; otherwise the path
        /// is null.
        /// </summary>
        internal ScEvent ConvertToChange()
        {
            ScEvent change = new ScEvent();

            SubjectData subject = new SubjectData(System.IO.Path.Combine(this.SomeEvent.Domain, SomeEvent.User), SomeEvent.Time);
            // Both the who and the when are taken directly from the event's Domain, User and Time
            // fields, and both are marked Exact.
            subject.WhoAccuracy = PropertyAccuracy.Exact;
            subject.WhenAccuracy = PropertyAccuracy.Exact;
            // The change receives a single subject entry.
            change.WhoData.Add(subject);

            change.ObjectPath = ObjectPath;
            // Details are copied in the order AddDetails added them; AnalyzeEvent adds at most
            // one.
            foreach (IScDetail detail in DetailsList)
                change.Details.Add((IScDetail)detail);

            // Casts back the values AnalyzeEvent stored. ObjectTypeValue holds one of
            // DHCPScopeDNS, DHCPScopeOption, Directory or DHCPScope.
            change.ChangeType = (ChangeType)ChangeTypeValue;
            change.ObjectType = (string)ObjectTypeValue;

            return change;
        }
    }
}
