/*
 * Turns one DNS server audit event into a change record. AnalyzeEvent reads the wrapped DnsEvent's
 * numeric id and sets the change type, a text form of the affected object and a list of details.
 * ConvertToChange packs those results, with the event's user, time and server, into an ScEvent.
 * The text form is what ObjectPath returns, and ConvertToChange appends it after the object type
 * and server name, or leaves it off when it is empty. Both methods switch on the event id, so a
 * new id may need a case in each, and ConvertToChange reads whatever the analysis has already
 * stored on the instance.
 */
using SCMLib.WMIObjects;
using SCMLib.DataCollecting.DNS_Api;
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;
using System.Runtime.InteropServices;
namespace SCMLib.EventAnalysis.AuditTypes
{
    /// <summary>
    /// Analysis of a DnsEvent; the event is reached through SomeEvent and the results go into
    /// fields inherited from the base class.
    /// </summary>
    public class AnalyzedDnsEvent : AnalyzedEventBase<DnsEvent> 
    {
        internal const string DynamicUpdateIPAddress = "Update from IP Address"; 
        private string _textValue;
        /// <summary>
        /// Starts empty, so an event id whose case never assigns it yields an empty ObjectPath and
        /// a two-part path in ConvertToChange.
        /// </summary>
        private string _textRepresentation = string.Empty;
        public AnalyzedDnsEvent(DnsEvent e)
 : base(e)
        { 
        }

        /// <summary>
        /// Reads and writes _textValue, a separate field from _textRepresentation, so setting this
        /// property does not change ObjectPath.
        /// </summary>
        protected string TextRepresentation
        {
            get{ return _textValue;}
            set{ _textValue = value; } 
        }

        /// <summary>
        /// Fills ChangeTypeValue, _textRepresentation and the details from the event id; ids with
        /// no case leave everything but the object type as it was.
        /// </summary>
        protected override void AnalyzeEvent()
        {
            // Set before the switch, so every id, matched or not, gets this object type.
            ObjectTypeValue = Resources.GroupPolicyObjectType;            
            switch (SomeEvent.EventId)
            {
                // Zone creation and removal use the zone name alone as the object text.
                case 512: 
                    ChangeTypeValue = ChangeType.Created;
                    _textRepresentation = SomeEvent.ZoneName;
                    break; 
                case 513: 
                    ChangeTypeValue = ChangeType.Removed;
                    _textRepresentation = SomeEvent.ZoneName;
                    break; 
                case 514: 
                    ChangeTypeValue = ChangeType.Modified;
                    // ToUpper on a null SettingName throws. The upper-cased name is compared with
                    // ==, which is ordinal, so only an exact match with a resource value adds a
                    // detail; an unmatched name adds none but still sets the zone name below.
                    var settingname = SomeEvent.SettingName.ToUpper();
                    if (settingname == Resources.ZoneSetting1)
                        AddDetails(Resources.ZoneSetting1Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ZoneSetting2)
                        AddDetails(Resources.ZoneSetting2Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ZoneSetting3)
                        AddDetails(Resources.ZoneSetting3Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ZoneSetting4)
                        AddDetails(Resources.ZoneSetting4Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ZoneSetting5)
                        AddDetails(Resources.ZoneSetting5Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ZoneSetting6)
                        AddDetails(Resources.ZoneSetting6Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ZoneSetting7)
                        AddDetails(Resources.ZoneSetting7Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ZoneSetting8)
                    {
                        // This setting and the next one add several detail entries, in the order
                        // written.
                        AddDetails(Resources.ZoneSetting8Detail, ScDetailsTypes.SubjectCorrelDetail);
                        AddDetails(Resources.ZoneSetting8Detail2, ScDetailsTypes.SubjectCorrelDetail);
                    }
                    else if (settingname == Resources.ZoneSetting9)
                    {
                        AddDetails(Resources.ZoneSetting9Detail, ScDetailsTypes.SubjectCorrelDetail);
                        AddDetails(Resources.ZoneSetting9Detail2, ScDetailsTypes.SubjectCorrelDetail);
                        AddDetails(Resources.ZoneSetting9Detail3, ScDetailsTypes.SubjectCorrelDetail);
                        AddDetails(Resources.ZoneSetting9Detail4, ScDetailsTypes.SubjectCorrelDetail);
                    }
                    else if (settingname == Resources.ZoneSetting10)
                        AddDetails(Resources.ZoneSetting10Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ZoneSetting11)
                        AddDetails(Resources.ZoneSetting11Detail, ScDetailsTypes.SubjectCorrelDetail);
                    // Set after the chain, so every zone setting change, matched or not, names the
                    // zone.
                    _textRepresentation = SomeEvent.ZoneName;
                    break; 
                // Record additions; 519 is also handled by the second switch and by
                // ConvertToChange, which add the source IP and a different correlation id.
                case 515: case 519:
                    ChangeTypeValue = ChangeType.Created;
                    // rec is declared here and only assigned in the removal section, because all
                    // sections of one switch share a single declaration space.
                    SCMLib.DataCollecting.DNS_Api.DnsRecord rec = DnsRecord.GetRecord(SomeEvent.Data, SomeEvent.DnsType, SomeEvent.Ttl, SomeEvent.RecordName, SomeEvent.ZoneName);
                    // An SOA record is shown by its record text alone; every other type joins
                    // record text, domain name and SOA data through Funcs.Combine.
                    if (SomeEvent.DnsType == DnsType.SOA)
                        _textRepresentation = rec[DnsRecordConst.ACTUALRECORD].ToString();
                    else
                        _textRepresentation = Funcs.Combine(rec[DnsRecordConst.ACTUALRECORD].ToString(), SomeEvent.DomainName, rec[DnsRecordConst.SOADATA].ToString());
                    break; 
                // Removals always build the three-part text, SOA included.
                case 516: case 520:
                    ChangeTypeValue = ChangeType.Removed;
                    rec = DnsRecord.GetRecord(SomeEvent.Data, SomeEvent.DnsType, SomeEvent.Ttl, SomeEvent.RecordName, SomeEvent.ZoneName);
                    _textRepresentation = Funcs.Combine(rec[DnsRecordConst.ACTUALRECORD].ToString(), SomeEvent.DomainName, rec[DnsRecordConst.SOADATA].ToString());
                    // Removes the last place where the TTL digits occur and then trims trailing
                    // spaces; for example, with Ttl 300 and text ending in " 300", those three
                    // digits go and the space before them is trimmed. The match is on the digits
                    // anywhere in the text, not only at the end.
                    var ttlPosition = _textRepresentation.LastIndexOf(SomeEvent.Ttl.ToString());
                    // -1 means the TTL text was not found, and the text is kept unchanged.
                    if (ttlPosition != -1)
                        _textRepresentation = _textRepresentation.Remove(ttlPosition, SomeEvent.Ttl.ToString().Length).TrimEnd(' ');
                    break;

                // Uses the full record name as the object and adds the zone name as a named
                // detail.
                case 518:
                    ChangeTypeValue = ChangeType.Removed;
                    _textRepresentation = SomeEvent.FullRecordName;
					AddDetails(new PropertyNameValue { Name = Resources.ZoneCorrelDetailName, Value = SomeEvent.ZoneName });
                    break; 

                // Leaves the object text empty, so the change path has only the object type and
                // server.
                case 557:
                    ChangeTypeValue = ChangeType.Modified;
                    AddDetails(Resources.RecordCorrelDetailName, ScDetailsTypes.SubjectCorrelDetail);   
                    break; 
                // Both ids name the zone and add the same aging detail.
                case 559: case 560:
                    ChangeTypeValue = ChangeType.Modified;
                    _textRepresentation = SomeEvent.ZoneName;
                    AddDetails(Resources.AgingState, ScDetailsTypes.SubjectCorrelDetail);   
                    break;
                // These three ids differ only in the label paired with ParameterValue;
                // ConvertToChange also sets their object type to "Server".
                case 561: 
                    ChangeTypeValue = ChangeType.Modified;
                    _textRepresentation = SomeEvent.ZoneName;
                    AddDetails(new PropertyNameValue { Name = Resources.DnsAdministrationMessageLabel, Value = SomeEvent.ParameterValue });
                    break;                
                case 562:  
                    ChangeTypeValue = ChangeType.Modified;
                    _textRepresentation = SomeEvent.ZoneName;
                    AddDetails(new PropertyNameValue { Name = Resources.DnsAdministrationMessageLabel2, Value = SomeEvent.ParameterValue });
                    break;
                case 563: 
                    ChangeTypeValue = ChangeType.Modified;
                    _textRepresentation = SomeEvent.ZoneName;
                    AddDetails(new PropertyNameValue { Name = Resources.DnsAdministrationMessageLabel3, Value = SomeEvent.ParameterValue });
                    break;

                // These ids leave change type, text and details as they were.
                case 564:
                    break;

				case 565:
					break;
				case 566:
					break;

                case 567:
                    ChangeTypeValue = ChangeType.Modified;
                    _textRepresentation = SomeEvent.ZoneName;
                    AddDetails(Resources.ZoneChangeDetail, ScDetailsTypes.SubjectCorrelDetail);
                    break;

				// The full record name is the object; the two named details take their values from
				// the event's ZoneName and SettingName fields.
				case 573:
					ChangeTypeValue = ChangeType.Created;
					_textRepresentation=SomeEvent.FullRecordName;
					AddDetails(new PropertyNameValue { Name = Resources.RRtype, Value = SomeEvent.ZoneName });
					AddDetails(new PropertyNameValue { Name = Resources.RRdata, Value = SomeEvent.SettingName });
                    break;
				// Adds three fixed subject details and no object text.
				case 537:
					ChangeTypeValue = ChangeType.Modified;
					AddDetails(Resources.DnsGroupWhat, ScDetailsTypes.SubjectCorrelDetail);
					AddDetails(Resources.DnsWho, ScDetailsTypes.SubjectCorrelDetail);
					AddDetails(Resources.DnsWhere, ScDetailsTypes.SubjectCorrelDetail);
                    break;
                // Server setting changes: no object text, one detail chosen by matching the
                // upper-cased setting name as in the zone case.
                case 541:
                    ChangeTypeValue = ChangeType.Modified;
                    // Reuses the variable declared in the zone-setting section, since both
                    // sections share one scope.
                    settingname = SomeEvent.SettingName.ToUpper();
                    if (settingname == Resources.ServerSetting1)
                        AddDetails(Resources.ServerSetting1Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting2)
                        AddDetails(Resources.ServerSetting2Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting3)
                        AddDetails(Resources.ServerSetting3Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting4)
                        AddDetails(Resources.ServerSetting4Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting5)
                        AddDetails(Resources.ServerSetting5Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting6)
                        AddDetails(Resources.ServerSetting6Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting7)
                        AddDetails(Resources.ServerSetting7Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting8)
                        AddDetails(Resources.ServerSetting8Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting9)
                        AddDetails(Resources.ServerSetting9Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting10)
                        AddDetails(Resources.ServerSetting10Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting11)
                        AddDetails(Resources.ServerSetting11Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting12)
                        AddDetails(Resources.ServerSetting12Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting13)
                        AddDetails(Resources.ServerSetting13Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting14)
                        AddDetails(Resources.ServerSetting14Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting15)
                        AddDetails(Resources.ServerSetting15Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting16)
                        AddDetails(Resources.ServerSetting16Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting17)
                        AddDetails(Resources.DnsWhere, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting18)
                        AddDetails(Resources.ServerSetting18Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting19)
                        AddDetails(Resources.ServerSetting19Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting20)
                        AddDetails(Resources.ServerSetting20Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting21)
                        AddDetails(Resources.ServerSetting21Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting22)
                        AddDetails(Resources.ServerSetting22Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting23)
                        AddDetails(Resources.ServerSetting23Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting24)
                        AddDetails(Resources.ServerSetting24Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting25)
                        AddDetails(Resources.ServerSetting25Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting26)
                        AddDetails(Resources.ServerSetting26Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting27)
                        AddDetails(Resources.ServerSetting27Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting28)
                        AddDetails(Resources.ServerSetting28Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting29)
                        AddDetails(Resources.ServerSetting29Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting30)
                        AddDetails(Resources.ServerSetting30Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting31)
                        AddDetails(Resources.ServerSetting31Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ZoneSetting1)
                        AddDetails(Resources.ServerSetting32Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting33)
                        AddDetails(Resources.ServerSetting33Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting34)
                        AddDetails(Resources.ServerSetting34Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting35)
                        AddDetails(Resources.ServerSetting35Detail, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting36)
                        AddDetails(Resources.DnsWho, ScDetailsTypes.SubjectCorrelDetail);
                    else if (settingname == Resources.ServerSetting37)
                        AddDetails(Resources.ServerSetting37Detail, ScDetailsTypes.SubjectCorrelDetail);
                    break;
            }
            // Runs after the first switch, so for 519 and 520 the source IP detail comes after any
            // details added above.
            switch (SomeEvent.EventId) 
            {
                case 519: 
                case 520: 
                    AddDetails(new PropertyNameValue { Name = Resources.DNSFromIP, Value = SomeEvent.FromIP }); 
                    break; 
            } 
        }

        /// <summary>
        /// Returns the text chosen in AnalyzeEvent; it is empty until an analyzed case sets it.
        /// </summary>
        public override string ObjectPath
        {
            get
            {
                return _textRepresentation; 
            }
        }

        /// <summary>
        /// Builds a new ScEvent from the analyzed fields each time it is called; it does not change
        /// the analysis.
        /// </summary>
        internal ScEvent ConvertToChange()
        {
            ScEvent change = new ScEvent(); 
            // Who is "Domain\User" and When is the event time, both marked as precise.
            SubjectData sc = new SubjectData(SomeEvent.Domain + "\\" + SomeEvent.User, SomeEvent.Time); 
            sc.WhoAccuracy = PropertyAccuracy.Precise; 
            sc.WhenAccuracy = PropertyAccuracy.Precise; 
            change.WhoData.Add(sc); 
            // An empty ObjectPath gives "type, server"; otherwise the unescaped text is appended
            // as a third part.
            change.ObjectPath = string.IsNullOrEmpty(ObjectPath) ? Funcs.Combine(ObjectTypeValue, SomeEvent.ServerName) :
                Funcs.Combine(ObjectTypeValue, SomeEvent.ServerName, Funcs.UnescapeString(ObjectPath)); 
            // Details are copied one by one into the change's own list, in the order they were
            // added.
            foreach (var v in DetailsList)
                change.Details.Add(v); 
            change.ChangeType = ChangeTypeValue; 
            change.ObjectType = ObjectTypeValue; 
            // Switches on the id again for values that are not stored during analysis.
            switch (SomeEvent.EventId) 
            {
                case 515:
                case 516:
                    // new Guid parses the resource string and throws FormatException if it is not
                    // a valid GUID.
                    change.SubjectCorrelationId = new System.Guid(Resources.RequestForResolution);
                    break;
                case 519:
                case 520:
                    change.SubjectCorrelationId = new System.Guid(Resources.DynamicUpdatesRequest);
                    break; 
                // Overrides the object type set just above, so the order of these two assignments
                // matters.
                case 561:
                case 562:
                case 563: 
                    change.ObjectType = "Server";
                    break; 
            } 
            return change; 
        }
    }
}
