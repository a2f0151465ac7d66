/*
 * Base for HTML reports built from per-server ReportData: a subclass counts each item's FsEvent
 * changes into a Summary and renders the total. BuildSummary adds the per-item summaries with
 * Summary's + operator and then calls GenerateSummary once. Static helpers escape text for HTML,
 * turn line breaks into <br/> tags, and merge the errors of all items into one sorted HTML table.
 * XmlSerializableEnumerable writes a sequence as repeated named elements, each holding the
 * serialized content of one item; reading is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Properties;
using FSCRLib.ServerSessions;
using FSCRLib.Tools;
using sessioninterfaces.ErrorProcessing;

namespace FSCRLib.Reporting
{
    /// <summary>
    /// Subclasses supply only the counting and the rendering; BuildSummary fixes the order in which
    /// the two are called.
    /// </summary>
    internal abstract class Report2
    {
        #region Abstract

        /// <summary>
        /// Called once per ReportData by BuildSummary, and the results are summed, so it should
        /// count only the changes it is given.
        /// </summary>
        protected abstract Summary CalculateChanges(IEnumerable<FsEvent> changes);

        /// <summary>
        /// Receives the combined Summary of all items and is called exactly once per BuildSummary
        /// call.
        /// </summary>
        protected abstract string GenerateSummary(Summary summary, TaskInfo.ReportOptions options);

        #endregion
        #region Statics

        /// <summary>
        /// Every item's Errors must be non-null, because List.AddRange throws on a null collection.
        /// The merged errors are sorted with ErrorComparer before they are rendered.
        /// </summary>
        protected static string GenerateErrorTable(IEnumerable<ReportData> data)
        {
            StringBuilder sb = new StringBuilder();

            List<Error> errs = new List<Error>();
            foreach (ReportData item in data)
            {
                errs.AddRange(item.Errors);
            }

            // When no item has errors, the result is an empty string rather than an empty table.
            if (errs.Count == 0)
            {
                return string.Empty;
            }

            errs.Sort(new ErrorComparer());

            ErrorsMngr em = new ErrorsMngr(new ErrorParser());
            List<EllaVanError> nwErrs = new List<EllaVanError>();
            
            foreach (Error err in errs)
            {
                ErrorTypes type;
                // Only SeverityLevel.Error maps to ErrorTypes.Error; every other severity is shown
                // as a warning.
                if (err.Severity == SeverityLevel.Error)
                {
                    type = ErrorTypes.Error;                    
                }
                else
                {
                    type = ErrorTypes.Warning;
                }

                // The text is escaped before line breaks are converted, so the inserted <br/> tags
                // survive. For example, "a<b" + NewLine + "c" becomes "a&lt;b<br/>c"; in the
                // reverse order the tag would be encoded as well.
                nwErrs.Add(new EllaVanError(type, LineBreaksToBr(HtmlEscape(err.Text)), err.ServerName));
            }
            // The table opening and the resource header come first, followed by the HTML that
            // ErrorsMngr renders from the converted list.
            sb.Append(@"<table width=""100%"" cellpadding=""5"" cellspacing=""0"">");
            sb.Append(TechnicalResources.STR_HTML_TABLE_ERRORS);
            sb.Append(@"<tr/>");
            sb.Append(@"<br/>");
            sb.Append(@"<br/>");
            sb.Append(em.ErrorsToHtml(nwErrs));
            return sb.ToString();
        }

        protected internal static string GenerateEvalHeaderMessage()
        {
            // Check and show number of days remained

            string mess = Resources36.ThisIsAnEval;

            int numberOfDaysLeft = 0;

            // With no license helper there is no day count, so no header message is produced.
            if (Globals.LicenseHelper(false) == null)
            {
                return string.Empty;
            }
            numberOfDaysLeft = Globals.LicenseHelper(false).GetDaysLeft();

            // The evaluation text from Resources36 is formatted with the number of days left
            // returned by the license helper.
            return Funcs.Formatter(mess, numberOfDaysLeft);
        }

        /// <summary>
        /// Only the first character changes, using the current culture's casing rules. Null and
        /// empty input both give an empty string, not null.
        /// </summary>
        protected static string UppercaseFirstLetter(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // Convert the string to a character array because
            // strings are immutable
            char[] arr = s.ToCharArray();
            // do the conversion
            arr[0] = char.ToUpper(s[0], CultureInfo.CurrentCulture);
            return new string(arr);
        }

        /// <summary>
        /// Joins the error texts, each with its first letter uppercased and followed by
        /// &lt;br/&gt;. The texts are not HTML-escaped here. A null or empty collection gives an
        /// empty string.
        /// </summary>
        protected static string FormatCommonErrors(ICollection<Error> coll)
        {
            Error err = default(Error);
            StringBuilder sb = new StringBuilder();
            if (coll == null || coll.Count == 0)
            {
                return string.Empty;
            }
            foreach (Error error in coll)
            {
                err = error;
                // Entries whose text is empty after TrimEmptyChars are skipped, so they add no
                // blank line.
                if (string.IsNullOrEmpty(Funcs.TrimEmptyChars(err.Text)))
                {
                    continue;
                }
                sb.Append(UppercaseFirstLetter(err.Text));
                sb.Append(@"<br/>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Starts from an all-zero Summary and adds each item's counts; for example, items with
        /// added 2 and added 3 give added 5.
        /// </summary>
        protected string BuildSummary(IEnumerable<ReportData> data, TaskInfo.ReportOptions options)
        {
            Summary summary = new Summary();
            foreach (ReportData item in data)
            {
                summary += CalculateChanges(item.Changes);
            }
            return GenerateSummary(summary, options);
        }

        #region Helpers

        /// <summary>
        /// Null or empty input is returned as is. Otherwise the first loop runs while the string
        /// starts with &lt;br/&gt; and the second while it ends with it, both compared ignoring
        /// case.
        /// </summary>
        protected static string Unbr(string str)
        {
            string ret = str;
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            while (true)
            {
                if (ret.StartsWith(@"<br/>", StringComparison.OrdinalIgnoreCase))
                {
                    ret = ret.Remove(0, 4);
                    continue;
                }
                break;
            }
            while (true)
            {
                if (ret.EndsWith(@"<br/>", StringComparison.OrdinalIgnoreCase))
                {
                    ret = ret.Remove(ret.Length - 4);
                    continue;
                }
                break;
            }
            return ret;
        }

        /// <summary>
        /// The text is escaped before spaces are replaced; in the other order the ampersand in
        /// &amp;nbsp; would be encoded to &amp;amp;nbsp;.
        /// </summary>
        protected static string CleanString(string str)
        {
            string ret = str;
            return WhiteSpaceToNbsp(HtmlEscape(ret));
        }

        /// <summary>
        /// Only the ordinary space character is replaced; tabs and other whitespace stay unchanged.
        /// </summary>
        protected static string WhiteSpaceToNbsp(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            return str.Replace(" ", "&nbsp;");
        }

        protected static string HtmlEscape(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            return System.Web.HttpUtility.HtmlEncode(str);
        }

        /// <summary>
        /// Only the exact Environment.NewLine sequence is replaced; on a system where that is
        /// "\r\n", a lone "\n" stays unchanged.
        /// </summary>
        protected static string LineBreaksToBr(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            return str.Replace(Environment.NewLine, @"<br/>");
        }

        #endregion Helpers

        #endregion Statics

        #region Subclasses

        /// <summary>
        /// Input for one server: Errors feeds GenerateErrorTable and Changes feeds
        /// CalculateChanges.
        /// </summary>
        protected internal class ReportData
        {
            private ICollection<Error> _errors;
            public ICollection<Error> Errors
            {
                get
                {
                    return _errors;
                }
                set
                {
                    _errors = value;
                }
            }

            private IEnumerable<FsEvent> _changes;
            public IEnumerable<FsEvent> Changes
            {
                get
                {
                    return _changes;
                }
                set
                {
                    _changes = value;
                }
            }

            private string _serverName;
            public string ServerName
            {
                get
                {
                    return _serverName;
                }
                set
                {
                    _serverName = value;
                }
            }            

            private bool _firstReport;
            public bool FirstReport
            {
                get
                {
                    return _firstReport;
                }
                set
                {
                    _firstReport = value;
                }
            }
        }

        #endregion

    }

    #region Summary

    /// <summary>
    /// A value type holding twelve counters; its default is all zeros, which is the starting point
    /// BuildSummary relies on.
    /// </summary>
    internal struct Summary
    {
        public int added;
        public int removed;
        public int modified;
        public int failedAdd;
        public int failedRemove;
        public int failedModify;
        public int access;
        public int failedAccess;
        public int moved;
        public int failedMove;
        public int renamed;
        public int failedRename;

        #region Operators

        /// <summary>
        /// Each counter is added field by field, so sums of per-item summaries give report-wide
        /// totals.
        /// </summary>
        public static Summary operator +(Summary x, Summary y)
        {
            return new Summary
            {
                added = x.added + y.added,
                removed = x.removed + y.removed,
                modified = x.modified + y.modified,
                failedAdd = x.failedAdd + y.failedAdd,
                failedRemove = x.failedRemove + y.failedRemove,
                failedModify = x.failedModify + y.failedModify,
                access = x.access + y.access,
                failedAccess = x.failedAccess + y.failedAccess,
                moved = x.moved + y.moved,
                failedMove = x.failedMove + y.failedMove,
                renamed = x.renamed + y.renamed,
                failedRename = x.failedRename + y.failedRename
            };
        }

        /// <summary>
        /// Two summaries are equal only when all twelve counters match.
        /// </summary>
        public static bool operator ==(Summary x, Summary y)
        {
            return x.access == y.access
                && x.added == y.added
                && x.failedAccess == y.failedAccess
                && x.failedAdd == y.failedAdd
                && x.failedModify == y.failedModify
                && x.failedMove == y.failedMove
                && x.failedRemove == y.failedRemove
                && x.failedRename == y.failedRename
                && x.modified == y.modified
                && x.moved == y.moved
                && x.removed == y.removed
                && x.renamed == y.renamed;
        }

        public static bool operator !=(Summary x, Summary y)
        {
            return !(x == y);
        }

        /// <summary>
        /// An obj that is not a Summary, including null, makes the cast throw; the catch turns that
        /// into false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                return this == (Summary)obj;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Equal summaries always get equal hashes, but different ones can collide; for example,
        /// added=1 and removed=1 both hash to 1.
        /// </summary>
        public override int GetHashCode()
        {
            return 
                added
                ^ removed
                ^ modified
                ^ failedAdd
                ^ failedRemove
                ^ failedModify
                ^ access
                ^ failedAccess
                ^ moved
                ^ failedMove
                ^ renamed
                ^ failedRename;
        }
        #endregion
    }

    #endregion

    public class XmlSerializableEnumerable<T> : IXmlSerializable
    {
        private string _itemsName;
        private IEnumerable<T> _data;

        private XmlSerializableEnumerable()
        {
        }


        public XmlSerializableEnumerable(IEnumerable<T> data, string itemElementName)
        {
            _data = data;
            _itemsName = itemElementName;
        }
        
        /// <summary>
        /// One serializer for T per instance, reused for every item WriteXml writes.
        /// </summary>
        private XmlSerializer _itemSerializer = new XmlSerializer(typeof(T));

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each item is serialized to a complete XML string and parsed again. Only the inner XML of
        /// its root is copied into an element named by the constructor argument. The root's own
        /// name and attributes are dropped, so &lt;Foo a="x"&gt;&lt;A&gt;1&lt;/A&gt;&lt;/Foo&gt;
        /// with the name "Item" becomes &lt;Item&gt;&lt;A&gt;1&lt;/A&gt;&lt;/Item&gt;.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (T item in _data)
            {
                StringBuilder sb = new StringBuilder();
                using (StringWriter sw = new StringWriter(sb))
                {
                    _itemSerializer.Serialize(sw, item);
                }
                XmlDocument itemdoc = new XmlDocument();
                itemdoc.LoadXml(sb.ToString());

                writer.WriteStartElement(_itemsName);
                writer.WriteRaw(itemdoc.DocumentElement.InnerXml);
                writer.WriteEndElement();
            }
        }
    }
}
