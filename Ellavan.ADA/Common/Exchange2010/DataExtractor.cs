using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ellavan.ADA.Common.Exchange2010
{
    /// <summary>
    /// Reads an admin-audit-log entry as Exchange hands it over: text blocks, each starting with its key
    /// line and ending at an empty line, holding "Name: Value" lines.
    /// </summary>
    public static class DataExtractor
    {
        /// <summary>The "Name: Value" lines of the block that starts with <paramref name="key"/>; none when it is absent.</summary>
        public static List<KeyValuePair<string, string>> ExtractData(string key, byte[] data)
        {
            var result = new List<KeyValuePair<string, string>>();
            string[] lines = Encoding.UTF8.GetString(data).Replace("\r\n", "\n").Split('\n');
            int start = Array.FindIndex(lines, line => line.Trim() == key);
            if (start < 0)
            {
                return result;
            }

            for (int i = start + 1; i < lines.Length && lines[i].Trim().Length > 0; i++)
            {
                int separator = lines[i].IndexOf(':');
                if (separator > 0)
                {
                    result.Add(new KeyValuePair<string, string>(lines[i].Substring(0, separator).Trim(), lines[i].Substring(separator + 1).Trim()));
                }
            }
            return result;
        }

        /// <summary>The values an entry has before its blocks are read: the object it came with as the object modified.</summary>
        public static void FillDefaultValue(object source, AALResult._Event eventEntry)
        {
            eventEntry.Caller = string.Empty;
            eventEntry.Cmdlet = string.Empty;
            eventEntry.ObjectModified = Convert.ToString(source);
            eventEntry.RunDate = string.Empty;
            eventEntry.Succeeded = bool.TrueString;
            eventEntry.Error = string.Empty;
            eventEntry.OriginatingServer = string.Empty;
            eventEntry.CmdletParameters = new AALResult._Parameter[0];
        }

        /// <summary>The event block's values go to the entry's fields of the same names, the entry block's lines become its cmdlet parameters.</summary>
        public static void UpdateEvent(AALResult._Event eventEntry, List<KeyValuePair<string, string>> eventData, List<KeyValuePair<string, string>> entryData)
        {
            foreach (var item in eventData)
            {
                switch (item.Key)
                {
                    case "Caller": eventEntry.Caller = item.Value; break;
                    case "Cmdlet": eventEntry.Cmdlet = item.Value; break;
                    case "ObjectModified": eventEntry.ObjectModified = item.Value; break;
                    case "RunDate": eventEntry.RunDate = item.Value; break;
                    case "Succeeded": eventEntry.Succeeded = item.Value; break;
                    case "Error": eventEntry.Error = item.Value; break;
                    case "OriginatingServer": eventEntry.OriginatingServer = item.Value; break;
                }
            }

            if (entryData.Count > 0)
            {
                eventEntry.CmdletParameters = entryData.Select(item => new AALResult._Parameter { Name = item.Key, Value = item.Value }).ToArray();
            }
        }
    }
}
