/*
 * Describes which event details to omit after an upgrade from a given set of source versions.
 * FromVersionStrings and Entries are filled when the omit list is read from XML, and FromVersion
 * parses the strings into Version objects for matching. Each OmitEntry matches an event by object
 * type and path, then strips the property-change details whose names match its pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SCMLib.DatabaseManagement;
using System.Diagnostics;

namespace SCMLib.WMIObjects
{
    [Serializable]
    [DebuggerDisplay(@"From {FromVersionStrings.Count} versions /{FromVersionStrings[0]},.../ with {Entries.Count} entries")]
    public class UpgradeAction
    {
        readonly List<string> fromVersionStrings = new List<string>();
        private List<Version> versions;

        [System.Xml.Serialization.XmlIgnore]
        public List<Version> FromVersion
        {
            // Parsed on first access and cached, so strings added afterwards are not seen. A
            // malformed string makes the Version constructor throw.
            get { return versions ?? (versions = FromVersionStrings.Select(a => new Version(a)).ToList()); }
        }

        public List<string> FromVersionStrings
        {
            get { return fromVersionStrings; }
        }

        readonly List<OmitEntry> entries = new List<OmitEntry>();

        public List<OmitEntry> Entries
        {
            get { return entries; }
        }

        [Serializable]
        [DebuggerDisplay(@"OmitEntry: {ObjectType} {ResourcePath} {PropertyName}")]
        public class OmitEntry
        {
            private string objectType;

            public string ObjectType
            {
                get { return objectType; }
                set { objectType = value; }
            }

            private string resourcePath;

            public string ResourcePath
            {
                get { return resourcePath; }
                set { resourcePath = value; }
            }
            private string propertyName;

            public string PropertyName
            {
                get { return propertyName; }
                set { propertyName = value; }
            }

            // returns false to suppress the event
            public bool Mangle(ref ScEvent scce)
            {
                // All three fields are regular-expression patterns that match anywhere in the text
                // unless anchored. A non-matching type or path leaves the event unchanged.
                if (!Regex.IsMatch(scce.ObjectType, ObjectType, RegexOptions.IgnoreCase)) return true;
                if (!Regex.IsMatch(scce.ObjectPath, ResourcePath, RegexOptions.IgnoreCase)) return true;
                List<IScDetail> splicelist = new List<IScDetail>();
                foreach (var item in scce.Details)
                {
                    PropertyNameChange pnc = item as PropertyNameChange;
                    // Details that name no property (container details) are always kept.
                    if (pnc == null || !Regex.IsMatch(pnc.Name, PropertyName, RegexOptions.IgnoreCase))
                    {
                        splicelist.Add(item);
                    }
                }
                // An empty result drops the event, and this includes an event that had no details
                // to begin with. For example, three details that are all matching property changes
                // give false.
                if (splicelist.Count == 0) return false;
                // The list is rebuilt only when something was removed, and the surviving details
                // keep their original order. For example, three details with two matches leave
                // only the third.
                if (splicelist.Count < scce.Details.Count)
                {
                    scce.Details.Clear();
                    foreach (var item in splicelist)
                    {
                        scce.Details.Add(item);
                    }
                }
                return true;
            }
        }
    }
}
