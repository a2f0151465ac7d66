/*
 * Defines a log-processing rule: a named set of including and excluding event filters, an enabled
 * switch, a rule type and alert settings such as recipients, alerts per message and a custom
 * template. Rules compare equal by name alone, ignoring case. A rule is copied by a data-contract
 * serialization round trip that leaves out the link to its owning collection. Static factories
 * build the stock rules: one archiving rule whose filter set depends on whether the product
 * reports a full version, and two disabled real-time alert rules that share one recipient list.
 */
namespace ELMLib
{
  using RepositoryLib;
  using LogonSessionManagement.Events;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Xml.Serialization;

  /// <summary>
  /// Marked [Serializable], so the DataContractSerializer used by Clone works on the private fields
  /// rather than the properties. A copy made that way takes its field values from the stream, not
  /// from the initializers below.
  /// </summary>
  [Serializable]
  public class Rule : IEquatable<Rule>, ICloneable
  {
    /// <summary>
    /// Kept out of both field serialization and XML serialization. A cloned or deserialized rule
    /// therefore has null here until a caller sets RuleCollection again.
    /// </summary>
    [NonSerialized]
    [XmlIgnore]
    private RuleCollection _ruleCollection = null;
    /// <summary>
    /// Eleven entries in a public, static, writable array, so changing an element changes it for
    /// every reader. GetDefaultArchivingRule and GetDefaultAlertRules pass the same ac.iz arguments
    /// as the first three entries and the last entry for their filters' EventLog values.
    /// </summary>
    public static string[] DefaultLogNames = new string[] { ac.iz(1664231781), ac.iz(1664231747), ac.iz(1664231812), ac.iz(1664226242), ac.iz(1664226262), ac.iz(1664226272), ac.iz(1664226299), ac.iz(1664226314), ac.iz(1664226338), ac.iz(1664226373), ac.iz(1664235079) };
    private bool _sendAlerts;
    /// <summary>
    /// Starts as an empty list, but the AdminEmails setter stores whatever reference it is given,
    /// null included. GetDefaultAlertRules hands one list to two rules.
    /// </summary>
    private List<string> _adminEmails = new List<string>();
    /// <summary>
    /// Default of one, exposed through AlertsPerMassage without any range check.
    /// </summary>
    private int _alertsPerMessage = 1;
    private CustomAlertTemplate _customTemplate = new CustomAlertTemplate();
    private string _description = ac.iz(1664226202);
    /// <summary>
    /// A new rule starts enabled and of type RealTimeAlerts. Each factory below sets both values
    /// itself.
    /// </summary>
    private bool _enabled = true;
    private List<Filter> _excludingFilters = new List<Filter>();
    private List<Filter> _includingFilters = new List<Filter>();
    /// <summary>
    /// Default name. Because Equals compares only names, two new rules left at this default are
    /// equal to each other.
    /// </summary>
    private string _name = ac.iz(1664226226);
    private RuleType _type = RuleType.RealTimeAlerts;
    private bool _useDefaultAdmin = true;

    public Rule()
    {
    }

    /// <summary>
    /// Deep-copies the rule by writing it to a memory stream and reading it back. The filters,
    /// lists and template in the copy are new objects, not shared with the source. Because the type
    /// is [Serializable], fields are copied, so the [NonSerialized] _ruleCollection comes back null
    /// in the copy. The result is typed object, and callers must cast it to Rule.
    /// </summary>
    public object Clone()
    {
      MemoryStream serializationStream = new MemoryStream();
      // Arguments: no extra known types; a graph limit of int.MaxValue so large filter lists are
      // not rejected; extension data kept; and preserveObjectReferences on. With that last
      // setting, an object reached twice, such as one Filter placed in both filter lists, stays a
      // single shared object in the copy.
      System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(ELMLib.Rule), null, int.MaxValue, false, true, null);
      serializer.WriteObject(serializationStream, this);
      // Rewinds to the start, otherwise ReadObject would begin reading at the end of the data just
      // written.
      serializationStream.Position = 0L;
      object obj2 = serializer.ReadObject(serializationStream);
      serializationStream.Close();
      return obj2;
    }

    /// <summary>
    /// Identity is the Name alone, compared ordinally ignoring case, so "Audit" and "AUDIT" match
    /// even if every other setting differs. A null other, or a null or empty Name on either side,
    /// gives false, so a rule with an empty Name is not even equal to itself. List&lt;Rule&gt;
    /// methods such as Contains, IndexOf and Remove go through this IEquatable overload.
    /// </summary>
    public bool Equals(ELMLib.Rule other)
    {
      if ((other == null) || string.IsNullOrEmpty(other.Name))
      {
        return false;
      }
      if (string.IsNullOrEmpty(this.Name))
      {
        return false;
      }
      return this.Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Builds a new enabled Archiving rule with alerts off; each call creates a fresh rule and
    /// fresh filters. Its filters depend on ProductInfo. Without the full version it gets three
    /// enabled including filters, one per log. With the full version it gets 25 disabled including
    /// filters and 12 enabled excluding filters.
    /// </summary>
    public static ELMLib.Rule GetDefaultArchivingRule()
    {
      ELMLib.Rule rule = new ELMLib.Rule
      {
        Type = RuleType.Archiving,
        Name = ac.iz(1664226397),
        SendAlerts = false,
        Enabled = true,
        Description = ac.iz(1664226409)
      };
      // Checked once per call. The non-full branch adds no excluding filters and sets no Flags on
      // its three filters.
      if (!ProductInfo.GetProductInfo().IsFullVersion)
      {
        // EventLog and Name both use the ac.iz argument of DefaultLogNames[0]. The next two
        // filters do the same with the second and third entries.
        Filter item = new Filter
        {
          EventLog = ac.iz(1664231781),
          Name = ac.iz(1664231781),
          Description = ac.iz(1664226461),
          SaveToDataBase = false,
          Enabled = true
        };
        rule.IncludingFilters.Add(item);
        Filter filter3 = new Filter
        {
          EventLog = ac.iz(1664231747),
          Name = ac.iz(1664231747),
          Description = ac.iz(1664226515),
          SaveToDataBase = false,
          Enabled = true
        };
        rule.IncludingFilters.Add(filter3);
        Filter filter4 = new Filter
        {
          EventLog = ac.iz(1664231812),
          Name = ac.iz(1664231812),
          Description = ac.iz(1664226572),
          SaveToDataBase = false,
          Enabled = true
        };
        rule.IncludingFilters.Add(filter4);
      }
      else
      {
        // Every including filter in this branch is created with Enabled and SaveToDataBase off.
        // Most follow one pattern: set the log, name and description, fill one criterion such as
        // an EventID list, then OR in the matching FILTER_USE_* bit.
        Filter data = new Filter();
        data.Enabled = false;
        data.EventLog = ac.iz(1664231747);
        data.Name = ac.iz(1664226631);
        data.Description = ac.iz(1664226658);
        data.SaveToDataBase = false;
        data.EventID = new List<int> { 628, 4724 };
        // filter2 is the same object as data, not a copy, and the same alias step repeats below.
        // The |= keeps whatever Flags a new Filter starts with and adds one bit.
        Filter filter2 = data;
        filter2.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter2);
        Filter filter5 = new Filter();
        filter5.Enabled = false;
        filter5.EventLog = ac.iz(1664231812);
        filter5.Name = ac.iz(1664226729);
        filter5.Description = ac.iz(1664226763);
        filter5.SaveToDataBase = false;
        Filter filter6 = filter5;
        // Adds three bits, each backed by a value set on the following lines: EventType, Level and
        // Source. FullEventType is set to Error alongside EventType.
        filter6.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_TYPE | ELMLib.FilterFlags.FILTER_USE_SOURCE | ELMLib.FilterFlags.FILTER_USE_LEVEL;
        filter6.EventType = ELMLib.EventType.EVENTLOG_ERROR_TYPE;
        filter6.Level = ac.iz(1664226801);
        filter6.Source = ac.iz(1664226823);
        filter6.FullEventType = NewEventLogRecord.EventTypeList.Error;
        rule.IncludingFilters.Add(filter6);
        Filter filter7 = new Filter();
        filter7.Enabled = false;
        filter7.EventLog = ac.iz(1664231812);
        filter7.Name = ac.iz(1664226826);
        filter7.Description = ac.iz(1664226860);
        filter7.SaveToDataBase = false;
        filter7.Source = ac.iz(1664226823);
        Filter filter8 = filter7;
        filter8.Flags |= ELMLib.FilterFlags.FILTER_USE_SOURCE;
        rule.IncludingFilters.Add(filter8);
        Filter filter9 = new Filter();
        filter9.Enabled = false;
        filter9.EventLog = ac.iz(1664231812);
        filter9.Name = ac.iz(1664226888);
        filter9.Description = ac.iz(1664226924);
        filter9.SaveToDataBase = false;
        filter9.EventID = new List<int> { 0x432 };
        Filter filter10 = filter9;
        filter10.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter10);
        Filter filter11 = new Filter();
        filter11.Enabled = false;
        filter11.EventLog = ac.iz(1664231812);
        filter11.Name = ac.iz(1664226964);
        filter11.Description = ac.iz(1664226987);
        filter11.SaveToDataBase = false;
        filter11.Level = ac.iz(1664226801);
        filter11.EventType = ELMLib.EventType.EVENTLOG_ERROR_TYPE;
        // Unlike its neighbours, this filter assigns Flags with = rather than |=. Any flags a new
        // Filter starts with are therefore replaced by exactly these three bits.
        filter11.Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_TYPE | ELMLib.FilterFlags.FILTER_USE_SOURCE | ELMLib.FilterFlags.FILTER_USE_LEVEL;
        filter11.Source = ac.iz(1664227030);
        filter11.FullEventType = NewEventLogRecord.EventTypeList.Error;
        rule.IncludingFilters.Add(filter11);
        Filter filter12 = new Filter();
        filter12.Enabled = false;
        filter12.EventLog = ac.iz(1664231812);
        filter12.Name = ac.iz(1664227063);
        filter12.Description = ac.iz(1664227080);
        filter12.SaveToDataBase = false;
        filter12.EventID = new List<int> { 1076 };
        Filter filter13 = filter12;
        filter13.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter13);
        Filter filter14 = new Filter();
        filter14.Enabled = false;
        filter14.EventLog = ac.iz(1664231747);
        filter14.Name = ac.iz(1664237064);
        filter14.Description = ac.iz(1664227133);
        filter14.SaveToDataBase = false;
        filter14.EventID = new List<int> { 0x205, 0x44e };
        Filter filter15 = filter14;
        filter15.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter15);
        Filter filter16 = new Filter();
        filter16.Enabled = false;
        filter16.EventLog = ac.iz(1664231747);
        filter16.Name = ac.iz(1664227349);
        filter16.Description = ac.iz(1664227382);
        filter16.SaveToDataBase = false;
        filter16.EventID = new List<int> { 645, 647, 685, 4741, 4743, 4781, 646, 4742 };
        Filter filter17 = filter16;
        filter17.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter17);
        Filter filter18 = new Filter();
        filter18.Enabled = false;
        filter18.EventLog = ac.iz(1664231747);
        filter18.Name = ac.iz(1664227453);
        filter18.Description = ac.iz(1664227478);
        filter18.SaveToDataBase = false;
        filter18.EventID = new List<int> {
                    631, 634, 635, 638, 639, 641, 658, 659, 662, 648, 649, 652, 653, 654, 657, 663, 664, 667, 685, 668,
                    685, 4727, 4730, 4731, 4734, 4735, 4737, 4754, 4755, 4758, 4744, 4745, 4748, 4749, 4750, 4753, 4759, 4760, 4763, 4781,
                    4764
                 };
        Filter filter19 = filter18;
        filter19.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter19);
        Filter filter20 = new Filter();
        filter20.Enabled = false;
        filter20.EventLog = ac.iz(1664231747);
        filter20.Name = ac.iz(1664227565);
        filter20.Description = ac.iz(1664227595);
        filter20.SaveToDataBase = false;
        filter20.EventID = new List<int> {
                    632, 633, 636, 637, 650, 651, 655, 656, 660, 661, 665, 666, 4728, 4729, 4732, 4733, 4746, 4747, 4751, 4752,
                    4756, 4757, 4761, 4762
                 };
        Filter filter21 = filter20;
        filter21.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter21);
        Filter filter22 = new Filter();
        filter22.Enabled = false;
        filter22.EventLog = ac.iz(1664231747);
        filter22.Name = ac.iz(1664237132);
        filter22.Description = ac.iz(1664227666);
        filter22.SaveToDataBase = false;
        filter22.EventID = new List<int> { 529, 530, 531, 532, 533, 534, 535, 536, 537, 539, 548, 549, 680, 681, 4625, 4776, 4777 };
        Filter filter23 = filter22;
        filter23.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter23);
        // Added inline, without the alias step, and with no Flags, event IDs or source. It sets
        // only the log (its own ac.iz argument), name and description.
        rule.IncludingFilters.Add(new Filter
        {
          Enabled = false,
          EventLog = ac.iz(1664227945),
          Name = ac.iz(1664237397),
          Description = ac.iz(1664227995),
          SaveToDataBase = false
        });
        Filter filter24 = new Filter();
        filter24.Enabled = false;
        filter24.EventLog = ac.iz(1664231747);
        filter24.Name = ac.iz(1664237101);
        filter24.Description = ac.iz(1664228069);
        filter24.SaveToDataBase = false;
        filter24.EventID = new List<int> { 612, 4719 };
        Filter filter25 = filter24;
        filter25.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter25);
        Filter filter26 = new Filter();
        filter26.Enabled = false;
        filter26.EventLog = ac.iz(1664231747);
        filter26.Name = ac.iz(1664237274);
        filter26.Description = ac.iz(1664228227);
        filter26.SaveToDataBase = false;
        filter26.EventID = new List<int> { 551, 538, 4647, 4634 };
        Filter filter27 = filter26;
        filter27.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter27);
        // Also sets no criteria flags. Its log uses the ac.iz argument of the last DefaultLogNames
        // entry, and its Description comes from v.gr() instead of ac.iz.
        Filter filter28 = new Filter
        {
          Enabled = false,
          EventLog = ac.iz(1664235079),
          Name = ac.iz(1664237246),
          SaveToDataBase = false,
          Description = v.gr()
        };
        rule.IncludingFilters.Add(filter28);
        Filter filter30 = new Filter();
        filter30.Enabled = false;
        filter30.EventLog = ac.iz(1664231747);
        filter30.Name = ac.iz(1664228371);
        filter30.SaveToDataBase = false;
        filter30.Description = ac.iz(1664228404);
        filter30.EventID = new List<int> { 627, 4723 };
        Filter filter31 = filter30;
        filter31.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter31);
        Filter filter32 = new Filter();
        filter32.Enabled = false;
        filter32.EventLog = ac.iz(1664231747);
        filter32.Name = ac.iz(1664237152);
        filter32.SaveToDataBase = false;
        filter32.Description = ac.iz(1664228534);
        filter32.EventID = new List<int> { 528, 538, 4624, 4634 };
        Filter filter33 = filter32;
        filter33.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter33);
        Filter filter34 = new Filter();
        filter34.Enabled = false;
        filter34.EventLog = ac.iz(1664231747);
        filter34.Name = ac.iz(1664228637);
        filter34.SaveToDataBase = false;
        filter34.Description = ac.iz(1664228665);
        filter34.EventID = new List<int> { 601, 4697 };
        Filter filter35 = filter34;
        filter35.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter35);
        Filter filter36 = new Filter();
        filter36.Enabled = false;
        filter36.EventLog = ac.iz(1664231812);
        filter36.Name = ac.iz(1664237186);
        filter36.SaveToDataBase = false;
        filter36.Description = ac.iz(1664228747);
        filter36.Source = ac.iz(1664227030);
        Filter filter37 = filter36;
        filter37.Flags |= ELMLib.FilterFlags.FILTER_USE_SOURCE;
        rule.IncludingFilters.Add(filter37);
        Filter filter38 = new Filter();
        filter38.Enabled = false;
        filter38.EventLog = ac.iz(1664231812);
        filter38.Name = ac.iz(1664237213);
        filter38.Description = ac.iz(1664228780);
        filter38.SaveToDataBase = false;
        filter38.EventID = new List<int> { 7035, 7036 };
        Filter filter39 = filter38;
        // Sets both the event-ID and source bits, pairing IDs 7035 and 7036 with the Source
        // assigned on the next line.
        filter39.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID | ELMLib.FilterFlags.FILTER_USE_SOURCE;
        filter39.Source = ac.iz(1664228838);
        rule.IncludingFilters.Add(filter39);
        Filter filter40 = new Filter();
        filter40.Enabled = false;
        // The only including filter in this branch that uses the first DefaultLogNames argument as
        // its log.
        filter40.EventLog = ac.iz(1664231781);
        filter40.Name = ac.iz(1664228856);
        filter40.Description = ac.iz(1664228896);
        filter40.SaveToDataBase = false;
        filter40.EventID = new List<int> { 1033, 1036, 11707, 1022, 1034, 1037, 11724, 1013 };
        Filter filter41 = filter40;
        filter41.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter41);
        Filter filter42 = new Filter();
        filter42.Enabled = false;
        filter42.EventLog = ac.iz(1664231747);
        filter42.Name = ac.iz(1664237300);
        filter42.Description = ac.iz(1664228983);
        filter42.SaveToDataBase = false;
        filter42.EventID = new List<int> { 540, 528, 4624 };
        Filter filter43 = filter42;
        filter43.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter43);
        Filter filter44 = new Filter();
        filter44.Enabled = false;
        filter44.EventLog = ac.iz(1664231747);
        filter44.Name = ac.iz(1664237332);
        filter44.Description = ac.iz(1664229111);
        filter44.SaveToDataBase = false;
        filter44.EventID = new List<int> { 520, 4616 };
        Filter filter45 = filter44;
        filter45.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter45);
        Filter filter46 = new Filter();
        filter46.Enabled = false;
        filter46.EventLog = ac.iz(1664231747);
        filter46.Name = ac.iz(1664237354);
        filter46.Description = ac.iz(1664229171);
        filter46.SaveToDataBase = false;
        filter46.EventID = new List<int> { 644, 671, 4740, 4767 };
        Filter filter47 = filter46;
        filter47.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter47);
        Filter filter48 = new Filter();
        filter48.Enabled = false;
        filter48.EventLog = ac.iz(1664231747);
        filter48.Name = ac.iz(1664229231);
        filter48.Description = ac.iz(1664229249);
        filter48.SaveToDataBase = false;
        filter48.EventID = new List<int> { 624, 626, 629, 630, 642, 4720, 4722, 4725, 4726, 4738 };
        Filter filter49 = filter48;
        filter49.Flags |= ELMLib.FilterFlags.FILTER_USE_EVENT_ID;
        rule.IncludingFilters.Add(filter49);
        // From here the rule gets 12 enabled excluding filters, all on the second DefaultLogNames
        // log. Each matches a single event ID and sets FILTER_USE_STRINGS with one InsertionString
        // built from a value and an index. Unlike the including filters, they set SaveToDataBase
        // and SaveToRepository to true. Their Flags are assigned outright, so any starting flags
        // are replaced.
        List<Filter> excludingFilters = rule.ExcludingFilters;
        Filter item = new Filter
        {
          Enabled = true,
          EventLog = ac.iz(1664231747),
          Name = ac.iz(1664229324),
          Description = ac.iz(1664229337),
          EventID = new List<int> { 4624 },
          Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_ID | ELMLib.FilterFlags.FILTER_USE_STRINGS,
          InsertionStrings = new List<InsertionString> { new InsertionString(ac.iz(1664235891), 9) },
          SaveToDataBase = true,
          SaveToRepository = true
        };
        excludingFilters.Add(item);
        List<Filter> list3 = rule.ExcludingFilters;
        Filter filter59 = new Filter
        {
          Enabled = true,
          EventLog = ac.iz(1664231747),
          Name = ac.iz(1664221352),
          Description = ac.iz(1664221380),
          EventID = new List<int> { 4634 },
          Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_ID | ELMLib.FilterFlags.FILTER_USE_STRINGS,
          InsertionStrings = new List<InsertionString> { new InsertionString(ac.iz(1664235891), 5) },
          SaveToDataBase = true,
          SaveToRepository = true
        };
        list3.Add(filter59);
        List<Filter> list4 = rule.ExcludingFilters;
        Filter filter61 = new Filter
        {
          Enabled = true,
          EventLog = ac.iz(1664231747),
          Name = ac.iz(1664221586),
          Description = ac.iz(1664221613),
          EventID = new List<int> { 4624 },
          Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_ID | ELMLib.FilterFlags.FILTER_USE_STRINGS,
          InsertionStrings = new List<InsertionString> { new InsertionString(ac.iz(1664235899), 9) },
          SaveToDataBase = true,
          SaveToRepository = true
        };
        list4.Add(filter61);
        List<Filter> list5 = rule.ExcludingFilters;
        Filter filter63 = new Filter
        {
          Enabled = true,
          EventLog = ac.iz(1664231747),
          Name = ac.iz(1664221852),
          Description = ac.iz(1664221878),
          EventID = new List<int> { 4634 },
          Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_ID | ELMLib.FilterFlags.FILTER_USE_STRINGS,
          InsertionStrings = new List<InsertionString> { new InsertionString(ac.iz(1664235899), 5) },
          SaveToDataBase = true,
          SaveToRepository = true
        };
        list5.Add(filter63);
        List<Filter> list6 = rule.ExcludingFilters;
        Filter filter65 = new Filter
        {
          Enabled = true,
          EventLog = ac.iz(1664231747),
          Name = ac.iz(1664222116),
          Description = ac.iz(1664222143),
          EventID = new List<int> { 4624 },
          Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_ID | ELMLib.FilterFlags.FILTER_USE_STRINGS,
          InsertionStrings = new List<InsertionString> { new InsertionString(ac.iz(1664235923), 9) },
          SaveToDataBase = true,
          SaveToRepository = true
        };
        list6.Add(filter65);
        List<Filter> list7 = rule.ExcludingFilters;
        Filter filter67 = new Filter
        {
          Enabled = true,
          EventLog = ac.iz(1664231747),
          Name = ac.iz(1664222320),
          Description = ac.iz(1664222345),
          EventID = new List<int> { 4634 },
          Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_ID | ELMLib.FilterFlags.FILTER_USE_STRINGS,
          InsertionStrings = new List<InsertionString> { new InsertionString(ac.iz(1664235923), 5) },
          SaveToDataBase = true,
          SaveToRepository = true
        };
        list7.Add(filter67);
        List<Filter> list8 = rule.ExcludingFilters;
        // This filter and the five after it all use ID 4624 and index 18, each with its own value.
        // They also add the event-type and level bits, with EventType set to audit success OR
        // audit failure.
        Filter filter69 = new Filter
        {
          Enabled = true,
          EventLog = ac.iz(1664231747),
          Name = ac.iz(1664222537),
          Description = ac.iz(1664222595),
          EventID = new List<int> { 4624 },
          EventType = ELMLib.EventType.EVENTLOG_AUDIT_SUCCESS | ELMLib.EventType.EVENTLOG_AUDIT_FAILURE,
          Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_ID | ELMLib.FilterFlags.FILTER_USE_EVENT_TYPE | ELMLib.FilterFlags.FILTER_USE_STRINGS | ELMLib.FilterFlags.FILTER_USE_LEVEL,
          InsertionStrings = new List<InsertionString> { new InsertionString(ac.iz(1664222817), 18) },
          SaveToDataBase = true,
          SaveToRepository = true
        };
        list8.Add(filter69);
        List<Filter> list9 = rule.ExcludingFilters;
        Filter filter71 = new Filter
        {
          Enabled = true,
          EventLog = ac.iz(1664231747),
          Name = ac.iz(1664222868),
          Description = ac.iz(1664222922),
          EventID = new List<int> { 4624 },
          EventType = ELMLib.EventType.EVENTLOG_AUDIT_SUCCESS | ELMLib.EventType.EVENTLOG_AUDIT_FAILURE,
          Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_ID | ELMLib.FilterFlags.FILTER_USE_EVENT_TYPE | ELMLib.FilterFlags.FILTER_USE_STRINGS | ELMLib.FilterFlags.FILTER_USE_LEVEL,
          InsertionStrings = new List<InsertionString> { new InsertionString(ac.iz(1664223191), 18) },
          SaveToDataBase = true,
          SaveToRepository = true
        };
        list9.Add(filter71);
        List<Filter> list10 = rule.ExcludingFilters;
        Filter filter73 = new Filter
        {
          Enabled = true,
          EventLog = ac.iz(1664231747),
          Name = ac.iz(1664223238),
          Description = ac.iz(1664223294),
          EventID = new List<int> { 4624 },
          EventType = ELMLib.EventType.EVENTLOG_AUDIT_SUCCESS | ELMLib.EventType.EVENTLOG_AUDIT_FAILURE,
          Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_ID | ELMLib.FilterFlags.FILTER_USE_EVENT_TYPE | ELMLib.FilterFlags.FILTER_USE_STRINGS | ELMLib.FilterFlags.FILTER_USE_LEVEL,
          InsertionStrings = new List<InsertionString> { new InsertionString(ac.iz(1664223523), 18) },
          SaveToDataBase = true,
          SaveToRepository = true
        };
        list10.Add(filter73);
        List<Filter> list11 = rule.ExcludingFilters;
        Filter filter75 = new Filter
        {
          Enabled = true,
          EventLog = ac.iz(1664231747),
          Name = ac.iz(1664223549),
          Description = ac.iz(1664223615),
          EventID = new List<int> { 4624 },
          EventType = ELMLib.EventType.EVENTLOG_AUDIT_SUCCESS | ELMLib.EventType.EVENTLOG_AUDIT_FAILURE,
          Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_ID | ELMLib.FilterFlags.FILTER_USE_EVENT_TYPE | ELMLib.FilterFlags.FILTER_USE_STRINGS | ELMLib.FilterFlags.FILTER_USE_LEVEL,
          InsertionStrings = new List<InsertionString> { new InsertionString(ac.iz(1664223867), 18) },
          SaveToDataBase = true,
          SaveToRepository = true
        };
        list11.Add(filter75);
        List<Filter> list12 = rule.ExcludingFilters;
        Filter filter77 = new Filter
        {
          Enabled = true,
          EventLog = ac.iz(1664231747),
          Name = ac.iz(1664223883),
          Description = ac.iz(1664223938),
          EventID = new List<int> { 4624 },
          EventType = ELMLib.EventType.EVENTLOG_AUDIT_SUCCESS | ELMLib.EventType.EVENTLOG_AUDIT_FAILURE,
          Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_ID | ELMLib.FilterFlags.FILTER_USE_EVENT_TYPE | ELMLib.FilterFlags.FILTER_USE_STRINGS | ELMLib.FilterFlags.FILTER_USE_LEVEL,
          InsertionStrings = new List<InsertionString> { new InsertionString(ac.iz(1664224194), 18) },
          SaveToDataBase = true,
          SaveToRepository = true
        };
        list12.Add(filter77);
        List<Filter> list13 = rule.ExcludingFilters;
        Filter filter79 = new Filter
        {
          Enabled = true,
          EventLog = ac.iz(1664231747),
          Name = ac.iz(1664224225),
          Description = ac.iz(1664224283),
          EventID = new List<int> { 4624 },
          EventType = ELMLib.EventType.EVENTLOG_AUDIT_SUCCESS | ELMLib.EventType.EVENTLOG_AUDIT_FAILURE,
          Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_ID | ELMLib.FilterFlags.FILTER_USE_EVENT_TYPE | ELMLib.FilterFlags.FILTER_USE_STRINGS | ELMLib.FilterFlags.FILTER_USE_LEVEL,
          InsertionStrings = new List<InsertionString> { new InsertionString(ac.iz(1664224515), 18) },
          SaveToDataBase = true,
          SaveToRepository = true
        };
        list13.Add(filter79);
      }
      // In both branches RuleCollection is still null at this point.
      return rule;
    }

    /// <summary>
    /// Passes a new empty list, which both returned rules then hold as the same reference.
    /// </summary>
    public static List<ELMLib.Rule> GetDefaultAlertRules()
    {
      return GetDefaultAlertRules(new List<string>());
    }

    /// <summary>
    /// Returns two new real-time alert rules, both disabled but with SendAlerts on. Each holds one
    /// enabled including filter that sets the event-type and level bits, with EventType as the
    /// error type and FullEventType as Critical combined with Error. The rules differ in the log
    /// their filter uses (the third and the first DefaultLogNames arguments). Each rule's name
    /// argument is reused as its filter's name.
    /// </summary>
    public static List<ELMLib.Rule> GetDefaultAlertRules(List<string> mailRecipients)
    {
      List<ELMLib.Rule> list = new List<ELMLib.Rule>();
      // AdminEmails stores the caller's list itself, not a copy, and rule2 gets the same
      // reference. Adding an address through either rule therefore changes the other rule and the
      // caller's list too. The IncludingFilters = { ... } form calls Add on the list the field
      // initializer already created; it does not assign a new list.
      ELMLib.Rule item = new ELMLib.Rule
      {
        Type = RuleType.RealTimeAlerts,
        Name = ac.iz(1664224542),
        SendAlerts = true,
        Enabled = false,
        Description = ac.iz(1664224554),
        AdminEmails = mailRecipients,
        IncludingFilters = { 
                new Filter
                {
                    EventLog = ac.iz(1664231812), 
                    Name = ac.iz(1664224542), 
                    Description = ac.iz(1664224604), 
                    EventType = ELMLib.EventType.EVENTLOG_ERROR_TYPE, 
                    Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_TYPE | ELMLib.FilterFlags.FILTER_USE_LEVEL,
                    Level = ac.iz(1664226801), 
                    FullEventType = NewEventLogRecord.EventTypeList.Critical | NewEventLogRecord.EventTypeList.Error, 
                    Enabled=true
                }
            }
      };
      list.Add(item);
      // Same shape as the first rule, but with its own log, name and texts. It receives the very
      // same mailRecipients reference.
      ELMLib.Rule rule2 = new ELMLib.Rule
      {
        Type = RuleType.RealTimeAlerts,
        Name = ac.iz(1664224655),
        SendAlerts = true,
        Enabled = false,
        Description = ac.iz(1664224678),
        AdminEmails = mailRecipients,
        IncludingFilters = {
                new Filter
                {
                    EventLog = ac.iz(1664231781), 
                    Name = ac.iz(1664224655), 
                    Description = ac.iz(1664224723), 
                    EventType = ELMLib.EventType.EVENTLOG_ERROR_TYPE, 
                    Flags = ELMLib.FilterFlags.FILTER_USE_EVENT_TYPE | ELMLib.FilterFlags.FILTER_USE_LEVEL,
                    Level = ac.iz(1664226801), 
                    FullEventType = NewEventLogRecord.EventTypeList.Critical | NewEventLogRecord.EventTypeList.Error, 
                    Enabled=true
                } 
            }
      };
      list.Add(rule2);
      return list;
    }

    /// <summary>
    /// Link to the owning collection. The setter only stores the reference and does not add the
    /// rule to, or remove it from, any collection, so the caller must keep both sides matching. It
    /// is not persisted, so after Clone or deserialization it must be set again.
    /// </summary>
    [XmlIgnore]
    public RuleCollection RuleCollection
    {
      get
      {
        return this._ruleCollection;
      }
      set
      {
        this._ruleCollection = value;
      }
    }

    /// <summary>
    /// Wraps _alertsPerMessage, default one. Zero or negative values are stored as given.
    /// </summary>
    public int AlertsPerMassage
    {
      get
      {
        return this._alertsPerMessage;
      }
      set
      {
        this._alertsPerMessage = value;
      }
    }

    /// <summary>
    /// The getter returns the live list, not a copy, so callers that add addresses change this rule
    /// directly. It may be a list shared with other rules by GetDefaultAlertRules.
    /// </summary>
    public List<string> AdminEmails
    {
      get
      {
        return this._adminEmails;
      }
      set
      {
        this._adminEmails = value;
      }
    }

    /// <summary>
    /// Each new rule starts with its own CustomAlertTemplate instance. The setter stores any
    /// reference, null included.
    /// </summary>
    public CustomAlertTemplate CustomTemplate
    {
      get
      {
        return this._customTemplate;
      }
      set
      {
        this._customTemplate = value;
      }
    }

    public string Description
    {
      get
      {
        return this._description;
      }
      set
      {
        this._description = value;
      }
    }

    /// <summary>
    /// New rules start enabled. The default alert rules are built disabled, while the archiving
    /// rule is enabled.
    /// </summary>
    public bool Enabled
    {
      get
      {
        return this._enabled;
      }
      set
      {
        this._enabled = value;
      }
    }

    /// <summary>
    /// The getter hands out the live list, and GetDefaultArchivingRule adds to it through this
    /// getter. The setter replaces the list wholesale and accepts null, after which the getter
    /// returns null.
    /// </summary>
    public List<Filter> ExcludingFilters
    {
      get
      {
        return this._excludingFilters;
      }
      set
      {
        this._excludingFilters = value;
      }
    }

    /// <summary>
    /// Same live-list behaviour as ExcludingFilters. Both factories fill this list by calling Add
    /// on the instance created by the field initializer.
    /// </summary>
    public List<Filter> IncludingFilters
    {
      get
      {
        return this._includingFilters;
      }
      set
      {
        this._includingFilters = value;
      }
    }

    /// <summary>
    /// Name is the rule's whole identity in Equals. Renaming a rule already held in a list changes
    /// which rules Contains or Remove treat as equal to it.
    /// </summary>
    public string Name
    {
      get
      {
        return this._name;
      }
      set
      {
        this._name = value;
      }
    }

    /// <summary>
    /// Defaults to false. The archiving factory leaves it off and the alert factory turns it on.
    /// </summary>
    public bool SendAlerts
    {
      get
      {
        return this._sendAlerts;
      }
      set
      {
        this._sendAlerts = value;
      }
    }

    /// <summary>
    /// Defaults to RealTimeAlerts. Only GetDefaultArchivingRule sets Archiving.
    /// </summary>
    public RuleType Type
    {
      get
      {
        return this._type;
      }
      set
      {
        this._type = value;
      }
    }

    /// <summary>
    /// Defaults to true and is left unchanged by every factory in this class.
    /// </summary>
    public bool UseDefaultAdmin
    {
      get
      {
        return this._useDefaultAdmin;
      }
      set
      {
        this._useDefaultAdmin = value;
      }
    }
  }
}
