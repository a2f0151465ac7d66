/*
 * Translates SharePoint enumeration values into the audit service's own enums. Zone, object
 * status, anonymous policy and solution deployment state go through ConvertType extension methods
 * that look the value up in static maps built by EnumExtensions.GetMappedValues, handing
 * Utils.GetKeyValue an error message for invalid values. Permission masks are converted bit by bit
 * instead of by lookup. List templates use a hand-written map whose unknown values become
 * UnsupportedList rather than an error.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit
{
  internal static class SharePointTypesConverter
  {
    public static UrlZone ConvertType(this SPUrlZone urlZone)
    {
      return Utils.GetKeyValue(urlZoneMap, urlZone, "Invalid url zone value.");
    }

    public static ObjectStatus ConvertType(this SPObjectStatus status)
    {
      return Utils.GetKeyValue(objectTypeMap, status, "Invalid object status value.");
    }

    public static AnonymousPolicy ConvertType(this SPAnonymousPolicy policy)
    {
      return Utils.GetKeyValue(policiesMap, policy, "Invalid policy value.");
    }

    public static SolutionDeploymentState ConvertType(
      this SPSolutionDeploymentState deploymentState)
    {
      return Utils.GetKeyValue(deploymentStatesMap, deploymentState, "Invalid deployment state.");
    }

    public static RolePermissions ConvertType(
      this Microsoft.SharePoint.SPBasePermissions source,
      bool ignoreFullMask = false)
    {
      // unchecked makes the casts between the enum types, ulong and long reinterpret the bits
      // instead of throwing on out-of-range values in a checked build.
      unchecked
      {
        ulong num = (ulong) source;
        // Starts empty; for a source of 0 only members whose own value is 0 pass the test below,
        // and ORing those leaves the result at 0.
        RolePermissions rolePermissions = 0;
        foreach (RolePermissions allRole in EnumExtensions.GetValues<RolePermissions>())
        {
          // A member is added only when every one of its bits is set in the source, so composite
          // members need all their bits: with source 0x5, members 0x1, 0x4 and 0x5 are added but
          // 0x2 and 0x3 are not. With ignoreFullMask, the member equal to long.MaxValue, which is
          // the value of SPBasePermissions.FullMask, is skipped even when the source holds all
          // those bits.
          if ((!ignoreFullMask || (long) allRole != long.MaxValue) && ((ulong) allRole & num) == (ulong) allRole)
            rolePermissions |= allRole;
        }
        // Source bits not covered by some fully matched member are dropped, so the result can hold
        // fewer bits than the input.
        return rolePermissions;
      }
    }

    public static ListTemplateType GetListTemplateType(
      Microsoft.SharePoint.SPListTemplateType templateType)
    {
      ListTemplateType listTemplateType;
      // Unlike ConvertType, this is not an extension method. Values absent from the map fall
      // through to UnsupportedList instead of failing, so a template type needs its own line in
      // GetListTemplateMap to be reported by name.
      if (listTemplateMap.TryGetValue(templateType, out listTemplateType))
        return listTemplateType;
      
      return ListTemplateType.UnsupportedList;
    }

    private static IDictionary<Microsoft.SharePoint.SPListTemplateType, ListTemplateType> GetListTemplateMap()
    {
      // Filled through the indexer, so a repeated key would replace the earlier mapping instead of
      // throwing as Add would.
      var dictionary = new Dictionary<Microsoft.SharePoint.SPListTemplateType, ListTemplateType>();
      dictionary[Microsoft.SharePoint.SPListTemplateType.AdminTasks] = ListTemplateType.AdminTasks;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Agenda] = ListTemplateType.Agenda;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Announcements] = ListTemplateType.Announcements;
      dictionary[Microsoft.SharePoint.SPListTemplateType.CallTrack] = ListTemplateType.CallTrack;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Categories] = ListTemplateType.Categories;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Circulation] = ListTemplateType.Circulation;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Comments] = ListTemplateType.Comments;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Contacts] = ListTemplateType.Contacts;
      dictionary[Microsoft.SharePoint.SPListTemplateType.CustomGrid] = ListTemplateType.CustomGrid;
      dictionary[Microsoft.SharePoint.SPListTemplateType.DataConnectionLibrary] = ListTemplateType.DataConnectionLibrary;
      dictionary[Microsoft.SharePoint.SPListTemplateType.DataSources] = ListTemplateType.DataSources;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Decision] = ListTemplateType.Decision;
      dictionary[Microsoft.SharePoint.SPListTemplateType.DiscussionBoard] = ListTemplateType.DiscussionBoard;
      dictionary[Microsoft.SharePoint.SPListTemplateType.DocumentLibrary] = ListTemplateType.DocumentLibrary;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Events] = ListTemplateType.Events;
      dictionary[Microsoft.SharePoint.SPListTemplateType.ExternalList] = ListTemplateType.ExternalList;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Facility] = ListTemplateType.Facility;
      dictionary[Microsoft.SharePoint.SPListTemplateType.GanttTasks] = ListTemplateType.GanttTasks;
      dictionary[Microsoft.SharePoint.SPListTemplateType.GenericList] = ListTemplateType.GenericList;
      dictionary[Microsoft.SharePoint.SPListTemplateType.HealthReports] = ListTemplateType.HealthReports;
      dictionary[Microsoft.SharePoint.SPListTemplateType.HealthRules] = ListTemplateType.HealthRules;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Holidays] = ListTemplateType.Holidays;
      dictionary[Microsoft.SharePoint.SPListTemplateType.HomePageLibrary] = ListTemplateType.HomePageLibrary;
      dictionary[Microsoft.SharePoint.SPListTemplateType.IMEDic] = ListTemplateType.IMEDic;
      // InvalidType maps explicitly to UnsupportedList, the same result GetListTemplateType gives
      // for any unmapped value.
      dictionary[Microsoft.SharePoint.SPListTemplateType.InvalidType] = ListTemplateType.UnsupportedList;
      dictionary[Microsoft.SharePoint.SPListTemplateType.IssueTracking] = ListTemplateType.IssueTracking;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Links] = ListTemplateType.Links;
      dictionary[Microsoft.SharePoint.SPListTemplateType.ListTemplateCatalog] = ListTemplateType.ListTemplateCatalog;
      dictionary[Microsoft.SharePoint.SPListTemplateType.MasterPageCatalog] = ListTemplateType.MasterPageCatalog;
      dictionary[Microsoft.SharePoint.SPListTemplateType.MeetingObjective] = ListTemplateType.MeetingObjective;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Meetings] = ListTemplateType.Meetings;
      dictionary[Microsoft.SharePoint.SPListTemplateType.MeetingUser] = ListTemplateType.MeetingUser;
      dictionary[Microsoft.SharePoint.SPListTemplateType.NoCodePublic] = ListTemplateType.NoCodePublic;
      dictionary[Microsoft.SharePoint.SPListTemplateType.NoCodeWorkflows] = ListTemplateType.NoCodeWorkflows;
      dictionary[Microsoft.SharePoint.SPListTemplateType.NoListTemplate] = ListTemplateType.NoListTemplate;
      dictionary[Microsoft.SharePoint.SPListTemplateType.PictureLibrary] = ListTemplateType.PictureLibrary;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Posts] = ListTemplateType.Posts;
      dictionary[Microsoft.SharePoint.SPListTemplateType.SolutionCatalog] = ListTemplateType.SolutionCatalog;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Survey] = ListTemplateType.Survey;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Tasks] = ListTemplateType.Tasks;
      dictionary[Microsoft.SharePoint.SPListTemplateType.TextBox] = ListTemplateType.TextBox;
      dictionary[Microsoft.SharePoint.SPListTemplateType.ThemeCatalog] = ListTemplateType.ThemeCatalog;
      dictionary[Microsoft.SharePoint.SPListTemplateType.ThingsToBring] = ListTemplateType.ThingsToBring;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Timecard] = ListTemplateType.Timecard;
      dictionary[Microsoft.SharePoint.SPListTemplateType.UserInformation] = ListTemplateType.UserInformation;
      dictionary[Microsoft.SharePoint.SPListTemplateType.WebPageLibrary] = ListTemplateType.WebPageLibrary;
      dictionary[Microsoft.SharePoint.SPListTemplateType.WebPartCatalog] = ListTemplateType.WebPartCatalog;
      dictionary[Microsoft.SharePoint.SPListTemplateType.WebTemplateCatalog] = ListTemplateType.WebTemplateCatalog;
      dictionary[Microsoft.SharePoint.SPListTemplateType.Whereabouts] = ListTemplateType.Whereabouts;
      dictionary[Microsoft.SharePoint.SPListTemplateType.WorkflowHistory] = ListTemplateType.WorkflowHistory;
      dictionary[Microsoft.SharePoint.SPListTemplateType.WorkflowProcess] = ListTemplateType.WorkflowProcess;
      dictionary[Microsoft.SharePoint.SPListTemplateType.XMLForm] = ListTemplateType.XMLForm;
      return dictionary;
    }

    /// <summary>
    /// Static readonly maps are filled during type initialization, before the first ConvertType
    /// call reads them, and are only read after that.
    /// </summary>
    private static readonly IDictionary<SPUrlZone, UrlZone> urlZoneMap = EnumExtensions.GetMappedValues<SPUrlZone, UrlZone>();

    private static readonly IDictionary<SPObjectStatus, ObjectStatus> objectTypeMap = EnumExtensions.GetMappedValues<SPObjectStatus, ObjectStatus>();

    private static readonly IDictionary<SPAnonymousPolicy, AnonymousPolicy> policiesMap = EnumExtensions.GetMappedValues<SPAnonymousPolicy, AnonymousPolicy>();

    private static readonly IDictionary<SPSolutionDeploymentState, SolutionDeploymentState> deploymentStatesMap = EnumExtensions.GetMappedValues<SPSolutionDeploymentState, SolutionDeploymentState>();

    /// <summary>
    /// GetListTemplateMap uses only its local dictionary, so this field's place among the static
    /// initializers does not matter.
    /// </summary>
    private static readonly IDictionary<Microsoft.SharePoint.SPListTemplateType, ListTemplateType> listTemplateMap = GetListTemplateMap();
  }
}
