/*
 * Template kinds for lists, carried in data contracts. DataContractSerializer writes each value by
 * member name, so renaming a member changes what goes over the wire, while the numbers matter
 * wherever values are cast to or from integers. Negative values mark templates that can't be used:
 * InvalidType is -1 and UnsupportedList, though declared last, is -2. Zero is NoListTemplate, so
 * an unset field reads as no template rather than as a generic list.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// Enumeration of list template types.
    /// </summary>
    [DataContract]
    public enum ListTemplateType
    {
        // none
        [EnumMember]
        InvalidType = -1,
        [EnumMember]
        NoListTemplate = 0,

        // Most used
        [EnumMember]
        GenericList = 100,      // custom list
        [EnumMember]
        DocumentLibrary = 101,
        [EnumMember]
        Survey = 102,
        [EnumMember]
        Links = 103,
        [EnumMember]
        Announcements = 104,
        [EnumMember]
        Contacts = 105,
        [EnumMember]
        Events = 106,
        [EnumMember]
        Tasks = 107,
        [EnumMember]
        DiscussionBoard = 108,
        [EnumMember]
        PictureLibrary = 109,

        // Administrative
        [EnumMember]
        DataSources = 110,
        [EnumMember]
        WebTemplateCatalog = 111,
        [EnumMember]
        UserInformation = 112,
        [EnumMember]
        WebPartCatalog = 113,
        [EnumMember]
        ListTemplateCatalog = 114,
        [EnumMember]
        XMLForm = 115,
        [EnumMember]
        MasterPageCatalog = 116,
        [EnumMember]
        NoCodeWorkflows = 117,
        [EnumMember]
        WorkflowProcess = 118,
        [EnumMember]
        WebPageLibrary = 119,
        [EnumMember]
        CustomGrid = 120,
        [EnumMember]
        SolutionCatalog = 121,
        [EnumMember]
        NoCodePublic = 122,
        [EnumMember]
        ThemeCatalog = 123,
        /// <summary>
        /// DataConnectionLibrary jumps from ThemeCatalog's 123 to 130, and the values in between
        /// name no member.
        /// </summary>
        [EnumMember]
        DataConnectionLibrary = 130,
        [EnumMember]
        WorkflowHistory = 140,
        [EnumMember]
        GanttTasks = 150,
        [EnumMember]
        Meetings = 200,
        [EnumMember]
        Agenda = 201,
        [EnumMember]
        MeetingUser = 202,
        [EnumMember]
        Decision = 204,
        [EnumMember]
        MeetingObjective = 207,
        [EnumMember]
        TextBox = 210,
        [EnumMember]
        ThingsToBring = 211,
        [EnumMember]
        HomePageLibrary = 212,
        [EnumMember]
        Posts = 301,
        [EnumMember]
        Comments = 302,
        [EnumMember]
        Categories = 303,

        /// <summary>
        /// The numbers run in sparse groups with gaps, for example from Categories at 303 to
        /// Facility at 402, so an integer inside a gap casts to a value that names no member.
        /// </summary>
        [EnumMember]
        Facility = 402,
        [EnumMember]
        Whereabouts = 403,
        [EnumMember]
        CallTrack = 404,
        [EnumMember]
        Circulation = 405,
        [EnumMember]
        Timecard = 420,
        [EnumMember]
        Holidays = 421,
        [EnumMember]
        IMEDic = 499,

        [EnumMember]
        ExternalList = 600,

        // Used by Issue Tracking.
        [EnumMember]
        IssueTracking = 1100,

        /// <summary>
        /// AdminTasks and the two health entries sit at 1200, 1220 and 1221, the largest values in
        /// the type.
        /// </summary>
        [EnumMember]
        AdminTasks = 1200,
        [EnumMember]
        HealthRules = 1220,
        [EnumMember]
        HealthReports = 1221,
        /// <summary>
        /// A template the agent does not map (InvalidType or one it doesn't know).
        /// </summary>
        [EnumMember]
        UnsupportedList = -2
    }
}
