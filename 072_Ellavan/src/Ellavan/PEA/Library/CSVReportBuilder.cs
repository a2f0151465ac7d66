/*
 * Writes report output to a CsvFile: one line of column captions, then one line per row of cells.
 * GetReport closes the file, so it must come after all Build calls.
 */
using System.Collections.Generic;

namespace Ellavan.PEA.Library
{
    public sealed class CSVReportBuilder : ReportBuilder
    {
        private CsvFile report;

        public CSVReportBuilder(CsvFile file)
        {
            report = file;
        }

        public override void BuildHeader(IDictionary<string, string> columns)
        {
            foreach (var item in columns.Keys)
            {
                // The dictionary's values, not its keys, are written, in key enumeration order.
                report.AppendValue(columns[item]);
            }

            report.InsertNewLine();
        }

        public override void BuildRow(IEnumerable<string> cells)
        {
            foreach (var item in cells)
            {
                report.AppendValue(item);
            }

            report.InsertNewLine();
        }

        /// <summary>
        /// Closes the writer and returns the file name rather than the content.
        /// </summary>
        public override string GetReport()
        {
            report.CloseWriter();
            return report.FileName;
        }
    }
}
