using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using Ellavan.ADA.AuditDataModel;
using PrivaLio.DataBase;
using PrivaLio.DataBase.AD;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// Builds the changes between two directory dumps of a domain. A dump (what the directory dumper
    /// writes) holds one line per attribute value: object GUID, object class, distinguished name,
    /// attribute, value, separated by tabs; a multi-valued attribute has a line per value. An object
    /// only in the new dump is added, one only in the old dump removed, one in both modified in each
    /// attribute whose values differ (a multi-valued attribute's values joined with ";").
    /// </summary>
    public class ADChangeBuilder
    {
        private const string MultiValueDelimiter = ";";
        private static readonly HashSet<string> fileTimeProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "accountExpires", "pwdLastSet", "lastLogon", "lastLogonTimestamp", "badPasswordTime", "lockoutTime"
        };

        private readonly string domainName;

        public ADChangeBuilder(string domainName)
        {
            this.domainName = domainName;
        }

        /// <summary>Set for the restore wizard's comparisons.</summary>
        public bool isRestoreWizard;

        /// <summary>Properties left out of the comparison (none when not set).</summary>
        public IPropertiesFilter PropertiesFilter { get; set; }

        public ADChanges Compare2(string oldDumpFile, string newDumpFile)
        {
            Dictionary<string, DumpObject> before = ReadDump(oldDumpFile);
            Dictionary<string, DumpObject> after = ReadDump(newDumpFile);
            var changes = new ADChanges();

            foreach (DumpObject now in after.Values)
            {
                DumpObject then;
                ADChangeElem element = before.TryGetValue(now.Guid, out then)
                    ? Modified(then, now)
                    : Whole(now, ChangeType.ctAdd);
                if (element != null)
                {
                    changes.changes.Add(element);
                }
            }
            foreach (DumpObject then in before.Values.Where(o => !after.ContainsKey(o.Guid)))
            {
                changes.changes.Add(Whole(then, ChangeType.ctRemove));
            }

            Trace.TraceInformation("{0} changed objects of [{1}] between [{2}] and [{3}]", changes.changes.Count, domainName, oldDumpFile, newDumpFile);
            return changes;
        }

        /// <summary>Gives each detail its display name; the second flag HTML-encodes the values.</summary>
        public void ProcessPropNames(ADChanges changes, bool useFullNames, bool htmlEncode)
        {
            foreach (ADChangeElem element in changes.changes)
            {
                foreach (ADChangeDetails details in element.arrDetails)
                {
                    if (useFullNames || string.IsNullOrEmpty(details.strPropName))
                    {
                        details.strPropName = details.strPropName_Full;
                    }
                    if (htmlEncode)
                    {
                        details.strOldVal = HttpUtility.HtmlEncode(details.strOldVal);
                        details.strNewVal = HttpUtility.HtmlEncode(details.strNewVal);
                    }
                }
            }
        }

        /// <summary>Time values kept as file times are shown as (UTC) dates.</summary>
        public void MapPropertyValuesForRestoreWizard(ADChangeDetails details)
        {
            if (fileTimeProperties.Contains(details.strPropName_Full))
            {
                details.strOldVal = FileTimeText(details.strOldVal);
                details.strNewVal = FileTimeText(details.strNewVal);
            }
        }

        private static string FileTimeText(string value)
        {
            long fileTime;
            if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out fileTime) || fileTime <= 0 || fileTime == long.MaxValue)
            {
                return value;
            }
            return DateTime.FromFileTimeUtc(fileTime).ToString("u", CultureInfo.InvariantCulture);
        }

        private bool IsFiltered(DumpObject obj, string property)
        {
            return PropertiesFilter != null && PropertiesFilter.IsFiltered(obj.ObjectClass, property);
        }

        private ADChangeElem Whole(DumpObject obj, ChangeType changeType)
        {
            ADChangeElem element = Element(obj, changeType);
            foreach (KeyValuePair<string, List<string>> property in obj.Properties.Where(p => !IsFiltered(obj, p.Key)))
            {
                string value = string.Join(MultiValueDelimiter, property.Value);
                element.arrDetails.Add(Details(property.Key, changeType == ChangeType.ctAdd ? string.Empty : value, changeType == ChangeType.ctAdd ? value : string.Empty, property.Value.Count > 1));
            }
            return element;
        }

        private ADChangeElem Modified(DumpObject then, DumpObject now)
        {
            ADChangeElem element = Element(now, ChangeType.ctModify);
            foreach (string property in then.Properties.Keys.Union(now.Properties.Keys, StringComparer.OrdinalIgnoreCase).Where(p => !IsFiltered(now, p)))
            {
                List<string> oldValues, newValues;
                then.Properties.TryGetValue(property, out oldValues);
                now.Properties.TryGetValue(property, out newValues);
                oldValues = oldValues ?? new List<string>();
                newValues = newValues ?? new List<string>();
                if (!new HashSet<string>(oldValues).SetEquals(newValues))
                {
                    element.arrDetails.Add(Details(property, string.Join(MultiValueDelimiter, oldValues), string.Join(MultiValueDelimiter, newValues), oldValues.Count > 1 || newValues.Count > 1));
                }
            }
            if (!string.Equals(then.Path, now.Path, StringComparison.OrdinalIgnoreCase))
            {
                element.strObjectPath_New = now.Path;
                element.strObjectPath = then.Path;
            }
            return element.arrDetails.Count > 0 || element.strObjectPath_New.Length > 0 ? element : null;
        }

        private static ADChangeElem Element(DumpObject obj, ChangeType changeType)
        {
            return new ADChangeElem
            {
                ctChangeType = changeType,
                strObjectType = obj.ObjectClass,
                strObjectTypeInSchema = obj.ObjectClass,
                strObjectPath = obj.Path,
                strObjectGuid = obj.Guid
            };
        }

        private static ADChangeDetails Details(string property, string oldValue, string newValue, bool multi)
        {
            return new ADChangeDetails
            {
                strPropName = property,
                strPropName_Full = property,
                strOldVal = oldValue,
                strOldVal_Full = oldValue,
                strOldValOrigin = oldValue,
                bOldEmpty = oldValue.Length == 0,
                strNewVal = newValue,
                strNewValOrigin = newValue,
                bNewEmpty = newValue.Length == 0,
                bMulti = multi
            };
        }

        private static Dictionary<string, DumpObject> ReadDump(string file)
        {
            var objects = new Dictionary<string, DumpObject>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadLines(file))
            {
                string[] fields = line.Split('\t');
                if (fields.Length < 5)
                {
                    continue;
                }

                DumpObject obj;
                if (!objects.TryGetValue(fields[0], out obj))
                {
                    obj = new DumpObject { Guid = fields[0], ObjectClass = fields[1], Path = fields[2] };
                    objects.Add(fields[0], obj);
                }
                List<string> values;
                if (!obj.Properties.TryGetValue(fields[3], out values))
                {
                    obj.Properties.Add(fields[3], values = new List<string>());
                }
                values.Add(fields[4]);
            }
            return objects;
        }

        private sealed class DumpObject
        {
            public string Guid;
            public string ObjectClass;
            public string Path;
            public readonly Dictionary<string, List<string>> Properties = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
