/*
 * Turns an optional reporting period into Date_From and Date_To report parameters, appends them to
 * the caller's list, and traces what was added or skipped. The four-argument public overload
 * delegates to the internal one, and both are virtual so a subclass can change how the parameters
 * are built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    public class ReportProcessor
    {
        public const string ParameterDateFrom = "Date_From";
        public const string ParameterDateTo = "Date_To";

        internal virtual void ProcessReportParameters(DateTime from, DateTime to, List<ReportParameter> rptParameters)
        {
            // DateTime.MinValue and MaxValue mean the bound is open. No parameter is added in that
            // case, and the report covers the full period on that side.
            if (from != DateTime.MinValue && from != DateTime.MaxValue)
            {
                var reportParameter = new ReportParameter
                    {
                        Name = ParameterDateFrom,
                        DataType = ParameterDataType.DateTime
                    };
                // The date is stored as text in the current culture's format, so the resulting
                // string depends on the culture settings of the running thread.
                reportParameter.Values.Add(from.ToString(CultureInfo.CurrentCulture));
                rptParameters.Add(reportParameter);

                WriteTrace(reportParameter);
            }
            else
            {
                Trace.TraceInformation("{0} parameter is not defined. Build the full period report", ParameterDateFrom);
            }

            if (to != DateTime.MinValue && to != DateTime.MaxValue)
            {
                var reportParameter = new ReportParameter
                    {
                        Name = ParameterDateTo,
                        DataType = ParameterDataType.DateTime
                    };
                reportParameter.Values.Add(to.ToString(CultureInfo.CurrentCulture));
                rptParameters.Add(reportParameter);

                WriteTrace(reportParameter);
            }
            else
            {
                Trace.TraceInformation("{0} parameter is not defined. Build the full period report", ParameterDateTo);
            }
        }

        private static void WriteTrace(ReportParameter reportParameter)
        {
            // Only the first value is logged; each parameter built above holds exactly one value.
            Trace.TraceInformation(
                "Execute report with {0} parameter; DataType - {1}",
                reportParameter.Name,
                reportParameter.Values[0] ?? "null");
        }

        /// <summary>
        /// This is the public entry point. It adds to reportParameters in place rather than
        /// returning a new list.
        /// </summary>
        public virtual void ProcessReportParameters(DateTime from, DateTime to, string productName, List<ReportParameter> reportParameters)
        {
            ProcessReportParameters(from, to, reportParameters);
        }
    }
}
