/*
 * Builds omit rules for an event type from two configuration files and, when enabled, from the
 * task's UI exclude list. LoadAllOmitFiles reads the files into a per-file cache and must run
 * first, or only UI excludes are found. Each event type maps to at most one file, whose rules are
 * filtered by the task's managed object, the server and the event name. GetOmitValuesByType
 * additionally sorts the rules into account, application and workstation lists.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.SQLA.Collector.Common;
using Ellavan.SQLA.Collector.Omits;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Common.Utils;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.EventsLibrary.Event.Processors;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Library.ServerSessions.Version2;

internal sealed class OmitResolver
{
    private readonly TaskInfo _taskInfo;
    /// <summary>
    /// Cache keyed by file name; EnsureLoadOmitsFromFile reads each file at most once.
    /// </summary>
    private readonly Dictionary<string, IEnumerable<OmitElement>> _omits = new Dictionary<string, IEnumerable<OmitElement>>();

    public OmitResolver(TaskInfo taskInfo)
    {
        _taskInfo = taskInfo;
    }
    
    public void LoadAllOmitFiles()
    {
        var strategies = new [] { CollectorSettings.CollectorSettingsFileName, ConfigurationSettings.MonUatSetupFileName };

        foreach (var info in strategies)
        {
            EnsureLoadOmitsFromFile(info);
        }
    }
    
    public Dictionary<Ellavan.SQLA.EventsLibrary.Event.Processors.OmitType, List<string>> GetOmitValuesByType(IServer server, EventType eventType)
    {
        var omitInfo = new Dictionary<Ellavan.SQLA.EventsLibrary.Event.Processors.OmitType, List<string>>
        {
            { Ellavan.SQLA.EventsLibrary.Event.Processors.OmitType.Account, new List<string>() },
            { Ellavan.SQLA.EventsLibrary.Event.Processors.OmitType.ApplicationName, new List<string>() },
            { Ellavan.SQLA.EventsLibrary.Event.Processors.OmitType.Workstation, new List<string>() }
        };

        var key = GetOmitFileKey(eventType);

        var omits = new List<OmitElement>();

        // FSRead and other types without a file key skip file rules and can only get UI excludes.
        if (key != null && _omits.ContainsKey(key))
            omits.AddRange(_omits[key].Where(x => IshOmit(x, server.Name, eventType)));
        
        // UI excludes carry no managed object, server or event, so they are added after the
        // IshOmit filter and are not subject to it.
        if(_taskInfo.UIOmit.UseExclude)
            omits.AddRange(GetExcludeValues(eventType, _taskInfo.UIOmit.ExcludeList).Select(ConvertToOmitElement).Where(element => element != null));

        // A rule lands in a list only when its other two fields equal WildCard; for example,
        // Account X with wildcard application and workstation goes to the Account list. Rules with
        // two or more specific fields are dropped. An all-wildcard rule adds the wildcard itself
        // to the Account list.
        foreach (var o in omits)
        {
            if (o.ApplicationName == ConfigurationSettings.WildCard && o.Workstation == ConfigurationSettings.WildCard)
                omitInfo[Ellavan.SQLA.EventsLibrary.Event.Processors.OmitType.Account].Add(o.Account);
            else if (o.Account == ConfigurationSettings.WildCard && o.Workstation == ConfigurationSettings.WildCard)
                omitInfo[Ellavan.SQLA.EventsLibrary.Event.Processors.OmitType.ApplicationName].Add(o.ApplicationName);
            else if (o.Account == ConfigurationSettings.WildCard && o.ApplicationName == ConfigurationSettings.WildCard)
                omitInfo[Ellavan.SQLA.EventsLibrary.Event.Processors.OmitType.Workstation].Add(o.Workstation);
        }

        return omitInfo;
    }

    /// <summary>
    /// Same selection as GetOmitValuesByType, but it returns whole rules with the server given by
    /// name, and it also treats an empty key as missing.
    /// </summary>
    public List<OmitElement> GetOmitElements(string moName, EventType eventType)
    {
        var omits = new List<OmitElement>();

        var key = GetOmitFileKey(eventType);

        if (!string.IsNullOrEmpty(key) && _omits.ContainsKey(key))
            omits.AddRange(_omits[key].Where(x => IshOmit(x, moName, eventType)));

        if (_taskInfo.UIOmit.UseExclude)
            omits.AddRange(GetExcludeValues(eventType, _taskInfo.UIOmit.ExcludeList).Select(ConvertToOmitElement).Where(element => element != null));

        return omits;
    }

    /// <summary>
    /// All AD events and file write or attribute events read the Changes list, and FSRead reads the
    /// Reads list; any other type gets a new empty list. The dictionary's own list is returned, and
    /// a missing key throws KeyNotFoundException.
    /// </summary>
    public static List<IOmitValue> GetExcludeValues(EventType eventType, Dictionary<OmitActionType, List<IOmitValue >> dict)
    {
        switch (eventType)
        {
            case EventType.ADAdd:
            case EventType.ADRemove:
            case EventType.ADModification:
            case EventType.ADOperation:
                return dict[OmitActionType.Changes];
            case EventType.FSWrite:
            case EventType.FSAttributes:
                return dict[OmitActionType.Changes];
            case EventType.FSRead:
                return dict[OmitActionType.Reads];
            default:
                return new List<IOmitValue>();
        }
    }

    private string GetOmitFileKey(EventType eventType)
    {
        switch (eventType)
        {
            case EventType.ADAdd:
            case EventType.ADRemove:
            case EventType.ADModification:
            case EventType.ADOperation:
                return CollectorSettings.CollectorSettingsFileName;
            case EventType.FSWrite:
            case EventType.FSAttributes:
                return ConfigurationSettings.MonUatSetupFileName;
            default:
                return null;
        }
    }
    private void EnsureLoadOmitsFromFile(string fileName)
    {
        if (_omits.ContainsKey(fileName))
            return;

        var omitsReader = new OmitsReader(fileName);
        
        _omits.Add(fileName, omitsReader.ReadOmits());
    }

    /// <summary>
    /// A rule applies when its MoName matches the task's managed object name, its Server matches
    /// moName and its Event matches the event type's name, each checked with
    /// AD_Utils.IsInWildcards; null rules never apply.
    /// </summary>
    private bool IshOmit(OmitElement omit, string moName, EventType eventType)
    {
        return omit != null && AD_Utils.IsInWildcards(_taskInfo.ManagmentObjectName, omit.MoName) && AD_Utils.IsInWildcards(moName, omit.Server) && AD_Utils.IsInWildcards(eventType.ToString(), omit.Event);
    }

    /// <summary>
    /// Null values yield null, which callers filter out; only application, account and workstation
    /// are copied.
    /// </summary>
    private OmitElement ConvertToOmitElement(IOmitValue ovalue)
    {

        if (ovalue == null) return null;

        var result = new OmitElement
        {
            ApplicationName = ovalue.Application,
            Account = ovalue.Who,
            Workstation = ovalue.Workstation,
        };

        return result;
    }
}
