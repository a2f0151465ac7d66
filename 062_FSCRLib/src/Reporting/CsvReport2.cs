using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

using FSCRLib.DatabaseManagement.NG;
using FSCRLib.ShareAnalysis;
using FSCRLib.Properties;

namespace FSCRLib.Reporting
{
    /// <summary>
    /// Base class to create CSV report.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal abstract class CsvReport2<T>
    {
        /// <summary>
        /// Edition type: enterprise onw or starter one.
        /// </summary>
        protected EditionType edition;

        /// <summary>
        /// Include the From column into a report, if true. Default is false. 
        /// </summary>
        protected bool includeFrom = false;

        /// <summary>
        /// If true, the From column will be included into a report.
        /// </summary>
        public bool IncludeFrom { get { return includeFrom; } set { includeFrom = value; } }

        /// <summary>
        /// List of data to create a report.
        /// </summary>
        protected ICollection<ReportData<T>> reportData = new List<ReportData<T>>();

        /// <summary>
        /// Add tha Table Header.
        /// </summary>
        /// <param name="builder"></param>
        protected abstract void AddTableHeader(CsvBuilder builder);

        /// <summary>
        /// Add a row to output string builder
        /// </summary>
        /// <param name="builder">String builder.</param>
        /// <param name="data">IEnumerator.</param>
        /// <param name="serverName">Server name of FileServer.</param>
        protected abstract void AddRow(CsvBuilder builder, T data, string serverName);

        /// <summary>
        /// Intialize the instance with a given EditionType value.
        /// </summary>
        /// <param name="edition">Edtion type: enterprise one or starter one.</param>
        protected CsvReport2(EditionType edition)
        {
            this.edition = edition;
        }

        /// <summary>
        /// Create a buld report.
        /// </summary>
        /// <param name="builder">String builder.</param>
        public void BuildReport(CsvBuilder builder)
        {
            // Every call writes a new header followed by all data added so far; nothing is cleared
            // between calls.
            BuildlReportTable(builder, reportData);
        }

        /// <summary>
        /// Build report from multiple types data.
        /// </summary>
        /// <param name="builder">String builder.</param>
        /// <param name="reportData">IEnumerable data.</param>
        protected void BuildlReportTable(CsvBuilder builder, IEnumerable<ReportData<T>> reportData)
        {
            BuildTable(builder, reportData);
        }

        /// <summary>
        /// Create a table.
        /// </summary>
        /// <param name="builder">String builder.</param>
        /// <param name="changes">IEnumerable data.</param>
        protected void BuildTable(CsvBuilder builder, IEnumerable<ReportData<T>> changes)
        {
            // The instance made here is overwritten by each server entry; with no entries only the
            // header line is written.
            ReportData<T> data = new ReportData<T>();

            // The header is written before any row, so the column order of AddTableHeader in the
            // subclass must match the values AddRow appends.
            AddTableHeader(builder);

            foreach (ReportData<T> serverData in changes)
            {
                data = serverData;
                // Changes is enumerated here, at build time, not when AddReportData was called, so
                // a lazy sequence reflects its source as it is now.
                foreach (T change in data.Changes)
                {
                    // Each row carries the server name of the entry it came from, so one report
                    // can mix several file servers.
                    AddRow(builder, change, data.ServerName);
                }
            }
        }

        /// <summary>
        /// Add data to report.
        /// </summary>
        /// <param name="fsEvents">FsEvents data.</param>
        /// <param name="serverName">Server name of FileServer.</param>
        public void AddReportData(IEnumerable<T> fsEvents, string serverName)
        {
            // The braces below are only a block; they do not form an object initializer.
            ReportData<T> newData = new ReportData<T>();
            {
                newData.Changes = fsEvents;
                newData.ServerName = serverName;
            }

            // Entries are kept in the order added, and BuildReport writes them in that order;
            // adding the same server twice gives two groups of rows.
            reportData.Add(newData);
        }

        /// <summary>
        /// Extracts Who Strings.
        /// </summary>
        /// <param name="whoData"></param>
        /// <returns></returns>
        protected static string GetWhoString(ICollection<WhoData> whoData)
        {
            WhoData who = new WhoData();
            StringBuilder whoSb = new StringBuilder();

            foreach (WhoData obj in whoData)
            {
                who = obj;
                // The delimiter goes only between entries, so one entry gives no delimiter and an
                // empty collection gives an empty string.
                if (whoSb.Length != 0)
                {
                    whoSb.Append(SettingsConstants.PLURAL_DELIMITER);
                }

                whoSb.Append(who.Who);
            }

            return whoSb.ToString();
        }

        /// <summary>
        /// Extracts When strings.
        /// </summary>
        /// <param name="whoData"></param>
        /// <returns></returns>
        protected static string GetWhenString(ICollection<WhoData> whoData)
        {
            WhoData who = new WhoData();
            StringBuilder whenSb = new StringBuilder();

            foreach (WhoData obj in whoData)
            {
                who = obj;
                if (whenSb.Length != 0)
                {
                    whenSb.Append(SettingsConstants.PLURAL_DELIMITER);
                }

                // Times are converted to local time and formatted with the current culture, so the
                // same data can render differently on another machine.
                whenSb.Append(who.When.ToLocalTime().ToString(CultureInfo.CurrentCulture));
            }

            return whenSb.ToString();
        }

        /// <summary>
        /// Extracts From strings.
        /// </summary>
        /// <param name="whoData"></param>
        /// <returns></returns>
        protected static string GetFromString(ICollection<WhoData> whoData)
        {
            WhoData who = new WhoData();
            StringBuilder fromSb = new StringBuilder();

            foreach (WhoData obj in whoData)
            {
                who = obj;
                if (fromSb.Length != 0)
                {
                    fromSb.Append(SettingsConstants.PLURAL_DELIMITER);
                }

                // Entries with no origin still add a delimiter, so the From values stay aligned
                // with the Who and When values by position.
                fromSb.Append(who.From);
            }

            return fromSb.ToString();
        }

        /// <summary>
        /// Type argument for BuildReport method.
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        protected class ReportData<T1>
        {
            /// <summary>
            /// Data.
            /// </summary>
            private IEnumerable<T1> changes;

            /// <summary>
            /// Server name.
            /// </summary>
            private string serverName;

            /// <summary>
            /// Data.
            /// </summary>
            public IEnumerable<T1> Changes { get { return changes; } set { changes = value; } }

            /// <summary>
            /// Server name.
            /// </summary>
            public string ServerName { get { return serverName; } set { serverName = value; } }
        }
    }
}
