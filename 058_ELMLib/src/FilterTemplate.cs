/*
 * Holds a filter's matching settings plus a template name and description, built either from just
 * the template name and description or from an existing Filter.
 */
using System;
using System.Collections.Generic;

namespace ELMLib
{
    public class FilterTemplate
    {
        private string computer;
        private string description;
        private int eventCategory;
        private List<int> eventIDList;
        private string eventLog;
        private EventType eventType;
        private FilterFlags flags;
        private List<InsertionString> insersionStrings;
        private string name;
        private string source;
        private string templateDescription;
        private string templateName;
        private string timeWritten;
        private string user;

        /// <summary>
        /// Only the template name and description are set; every other field keeps its default, so
        /// EventID and InsersionStrings are null.
        /// </summary>
        public FilterTemplate(string name, string description)
        {
            templateName = name;
            templateDescription = description;
        }

        /// <summary>
        /// The template name and description stay null here. GUID, Enabled, the save flags,
        /// Keywords, Level and FullEventType are not copied. EventID gets its own list, but
        /// InsersionStrings holds the filter's own list, so edits to that list show in both
        /// objects.
        /// </summary>
        public FilterTemplate(Filter filter)
        {
            name = filter.Name;
            description = filter.Description;
            eventLog = filter.EventLog;
            timeWritten = filter.TimeWritten;
            flags = filter.Flags;
            eventIDList = new List<int>(filter.EventID);
            eventType = filter.EventType;
            eventCategory = filter.EventCategory;
            source = filter.Source;
            user = filter.User;
            computer = filter.Computer;
            insersionStrings = filter.InsertionStrings;
        }

        public string TemplateName { get => templateName; set => templateName = value; }
        public string TemplateDescription { get => templateDescription; set => templateDescription = value; }
        public string Name { get => name; set => name = value; }
        public string Description { get => description; set => description = value; }
        public string EventLog { get => eventLog; set => eventLog = value; }
        public string TimeWritten { get => timeWritten; set => timeWritten = value; }
        public FilterFlags Flags { get => flags; set => flags = value; }
        /// <summary>
        /// The setter keeps the caller's list by reference.
        /// </summary>
        public List<int> EventID { get => eventIDList; set => eventIDList = value; }
        public EventType EventType { get => eventType; set => eventType = value; }
        public int EventCategory { get => eventCategory; set => eventCategory = value; }
        public string Source { get => source; set => source = value; }
        public string User { get => user; set => user = value; }
        public string Computer { get => computer; set => computer = value; }
        public List<InsertionString> InsersionStrings { get => insersionStrings; set => insersionStrings = value; }
    }
}
