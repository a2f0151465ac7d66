using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;
using Ellavan.SQLA.Library.SQLSnapshot.Interfaces;
using PrivaLio;

namespace Ellavan.SQLA.Library.SQLSnapshot.SQLDumper
{
    /// <summary>
    /// Writes the collected details of one server into the session's snapshot file, one line a
    /// detail in the form the snapshot comparer reads (escaped path '#' object path '#' then
    /// name~value parts, objectClass~type last), sorted by path and compressed; keeps the server's
    /// trace names and writes the collection errors into the session's error file.
    /// </summary>
    public class SqlDumper : ISnapshotDetailProcessor
    {
        private readonly DataSaver dataSaver;
        private readonly object sync = new object();
        private readonly List<string> lines = new List<string>();

        public string traceName;
        public string traceFilterName;
        public string traceFilterStmtName;
        public int traceFileCount;

        /// <summary>
        /// Collection errors and warnings; kept in memory until ErrorDump writes them.
        /// </summary>
        public StreamWriter swErr;

        public SqlDumper(DataSaver dataSaver)
        {
            this.dataSaver = dataSaver;
            swErr = new StreamWriter(new MemoryStream(), Globals.DumpErrorFileEncoding);
        }

        public void ProcessDetail(Detail detail)
        {
            string line = ToLine(detail);
            lock (sync)
            {
                lines.Add(line);
            }
        }

        /// <summary>
        /// Sorts the lines by path and writes them as the session's compressed snapshot file.
        /// </summary>
        public void SortDump()
        {
            string fileName = dataSaver.SnapshotFullName;
            lock (sync)
            {
                var sorted = lines.Select(l => new SnapshotLine(l)).ToList();
                sorted.Sort(new SnapshotLineComparer());
                File.WriteAllLines(fileName, sorted.Select(l => l.Line), Encoding.UTF8);
            }
            Zipper.CompressFile(fileName);
        }

        /// <summary>
        /// Writes the errors gathered so far into the session's error file.
        /// </summary>
        public void ErrorDump()
        {
            swErr.Flush();
            var buffer = (MemoryStream)swErr.BaseStream;
            if (buffer.Length == 0)
                return;
            using (var file = new FileStream(dataSaver.ErrorFullName, FileMode.Append, FileAccess.Write))
            {
                buffer.WriteTo(file);
            }
            buffer.SetLength(0);
        }

        public void CloseErrorDump()
        {
            ErrorDump();
            swErr.Dispose();
        }

        private static string ToLine(Detail detail)
        {
            var line = new StringBuilder();
            line.Append(AD_Utils.EscapeString(detail.path)).Append('#').Append(detail.path).Append('#');
            foreach (FieldInfo field in detail.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                         .Where(f => f.Name != "path").OrderBy(f => f.Name, StringComparer.Ordinal))
            {
                object value = field.GetValue(detail);
                string text = value is IEnumerable && !(value is string)
                    ? string.Join(";", ((IEnumerable)value).Cast<object>())
                    : Convert.ToString(value);
                line.Append(field.Name).Append('~').Append(Escape(text)).Append('#');
            }
            line.Append("objectClass~").Append(detail.detailsType);
            return line.ToString();
        }

        private static string Escape(string value)
        {
            return (value ?? string.Empty).Replace("#", "%23").Replace("~", "%7E").Replace("\r", " ").Replace("\n", " ");
        }
    }
}
