using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.PEA.Library
{
    /// <summary>
    /// Fills a report builder with a header of the template's column names and one row per user.
    /// </summary>
    public static class ReportDirector
    {
        /// <summary>
        /// columns maps each template property to its column name. The users list is sorted in
        /// place.
        /// </summary>
        public static void Construct(CTaskInfo ti, ReportBuilder builder, ArrayList users, Dictionary<string, string> columns)
        {
            users.Sort(new PenObjectComparer());
            builder.BuildHeader(columns);
            foreach (SUserInfo user in users)
            {
                builder.BuildRow(columns.Keys.Select(column => GetValue(ti, user, column)).ToList());
            }
        }

        private static string GetValue(CTaskInfo ti, SUserInfo user, string column)
        {
            if (column.Equals(Strings.PwcEmailRequest, StringComparison.OrdinalIgnoreCase))
                return string.Join(";", user.SEmail);
            if (column.Equals(Strings.PwcPasswordExp))
                return (ti.TrackExpiringUsers && user.AccountExpiresEarly) ? Strings.YOUR_ACCOUNT_WILL_EXPIRE : user.NDaysToExp.ToString();

            Dictionary<string, string> properties = user.CustomProperties;
            string name = column;
            if (column.StartsWith(Strings.PwcPrefPrefix, StringComparison.OrdinalIgnoreCase))
            {
                properties = user.CustomParentProperties;
                name = column.Substring(Strings.PwcPrefPrefix.Length);
            }
            if (properties != null)
            {
                foreach (KeyValuePair<string, string> pair in properties)
                {
                    if (pair.Key.Equals(name, StringComparison.OrdinalIgnoreCase))
                        return pair.Value;
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Orders users by days left until expiry, then by account name.
    /// </summary>
    public class PenObjectComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            SUserInfo first = (SUserInfo)x;
            SUserInfo second = (SUserInfo)y;
            int result = first.NDaysToExp.CompareTo(second.NDaysToExp);
            return result != 0 ? result : string.Compare(first.SAmAccountName, second.SAmAccountName, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Mail text without HTML: line breaks for &lt;br&gt;, tags dropped, entities decoded.
        /// </summary>
        public static string RemoveHTMLTags(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            text = System.Text.RegularExpressions.Regex.Replace(text, "<br\\s*/?>", Environment.NewLine, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", string.Empty);
            return System.Net.WebUtility.HtmlDecode(text);
        }
    }
}
