/*
 * Supplies the SQL and names that the shared loader base class needs to fetch the report names
 * tied to one monitoring plan. The constructor keeps the reporting settings, and the three
 * overrides describe the query, its parameter and the result column to read.
 */
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// Represents the actions which are used to load report items.
    /// </summary>
    internal class ReportItemsLoader : ConfigItemsLoaderBase
    {
        /// <summary>
        /// Initializes a new instance of the ReportItemsLoader.
        /// </summary>
        /// <param name="sqlSettings">The SQL connection and reporting settings</param>
        public ReportItemsLoader(SQLReportingSettings sqlSettings)
        {
            _sqlSettings = sqlSettings;
        }

        /// <summary>
        /// Must match the parameter used in QueryString exactly, including the at sign, since the
        /// query takes no other input.
        /// </summary>
        protected override string MonitoringPlanQueryParameterName
        {
            get { return "@MonitoringPlanID"; }
        }

        /// <summary>
        /// Names the column the item names are read from; it matches the alias on the outer SELECT.
        /// </summary>
        protected override string ItemNameQueryName
        {
            get { return "ReportName"; }
        }

        protected override string QueryString
        {
            // Turns the plan ID into its row GUID once, then combines report names from configured
            // reports with names from the last-events table. UNION and DISTINCT both drop
            // duplicates, so a report found in both sources appears once.
            get { return
                "DECLARE @MonitoringPlanGUID UNIQUEIDENTIFIER; " +
                "SET @MonitoringPlanGUID = dbo.UDFGetMonitoringPlanRowID(@MonitoringPlanID); " +
                "SELECT DISTINCT ReportName " +
                "FROM (" +
                "    SELECT RptReportName AS ReportName " +
                "    FROM RptConfiguredReport RCR " +
                "    INNER JOIN ReportParameterValues RPV " +
                "        ON RPV.RowId = RCR.RptRptParamValuesRef " +
                "    WHERE RPV.MonitoringPlanRef = @MonitoringPlanGUID " +
                "UNION " +
                "    SELECT ReportName " +
                "    FROM ChangeReportDB.dbo.SF_Report_LastEventsTime " +
                "    WHERE MonitoringPlanRef = @MonitoringPlanGUID" +
                ") AS ds";
            }
        }
    }
}
