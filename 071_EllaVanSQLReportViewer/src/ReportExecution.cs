/*
 * Wraps a report-execution web service proxy so a report can be rendered with given parameter
 * values. The constructor points the proxy at the server URL plus the ReportExecution2005.asmx
 * endpoint and sets credentials and timeout. RenderReport runs three steps in order on that one
 * proxy: load the report, send parameter values, render. The ExecutionInfo returned by the load
 * and by setting parameters is stored in _info, which GetDataSources reads. DateTime parameters
 * other than the start and end date ones are reparsed and reformatted in the current culture
 * before being sent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Services.Protocols;
using EllaVan.SQLReportViewer.ReportingService;
using EllaVan.ChangeReporterConfigurator;
using Extension = EllaVan.SQLReportViewer.ReportingService.Extension;
using ReportParameter = EllaVan.ChangeReporterConfigurator.ReportParameter;
using ParameterDataType = EllaVan.ChangeReporterConfigurator.ParameterDataType;
namespace EllaVan.SQLReportViewer
{
    internal class ReportExecution
    {
        // Fields
        private RenderingSettings _renderingSettings;

        private readonly CancellationToken _cancellationToken;

        private const string suffix = "/ReportExecution2005.asmx";

        private readonly ReportExecutionService _service;

        private ExecutionInfo _info;

        // Methods
        public ReportExecution(string serviceUrl, ICredentials credentials, RenderingSettings renderingSettings, int timeoutInMilliseconds, CancellationToken cancellationToken)
        {
            this._renderingSettings = renderingSettings;
            this._cancellationToken = cancellationToken;
            this._service = new ReportExecutionServiceAdvanced(renderingSettings.AcceptLanguage);
            // The endpoint path is appended as plain text, so serviceUrl must be the bare server
            // address without that path.
            this._service.Url = $"{serviceUrl}{suffix}";
            this._service.Credentials = credentials;
            this._service.Timeout = timeoutInMilliseconds;
        }

        private CancellationToken Cancellation => this._cancellationToken;

        public byte[] RenderReport(string reportPath, IEnumerable<ReportParameter> parameterValues, string format, out string fileNameExtension, out Warning[] warnings, string deviceInfo = null)
        {
            // Each call builds fresh load and render commands that share the proxy and the token.
            // Parameters are set between the two steps so they apply to the report just loaded.
            AsyncLoadReportCommand asyncLoadReportCommand = new AsyncLoadReportCommand(_service, Cancellation);
            this.SetLoadReportInfo(asyncLoadReportCommand.LoadReport(reportPath));
            this.SetExecutionParameters(parameterValues);
            AsyncRenderReportCommand asyncRenderReportCommand = new AsyncRenderReportCommand(_service, Cancellation);
            return asyncRenderReportCommand.Render(format, deviceInfo, out fileNameExtension, out warnings);
        }
        /// <summary>
        /// Before any report has been loaded, this returns an empty array rather than null.
        /// </summary>
        public DataSourcePrompt[] GetDataSources()
        {
            if (this.ExecutionInfo != null)
            {
                return this.ExecutionInfo.DataSourcePrompts;
            }
            return new DataSourcePrompt[0];
        }

        public Extension[] GetRenderingExtensions()
        {
            Extension[] extensionArray = this._service.ListRenderingExtensions();
            return extensionArray;
        }

        /// <summary>
        /// With no parameters the service call is skipped, and _info keeps the result of the load.
        /// </summary>
        private void SetExecutionParameters(IEnumerable<ReportParameter> expectedParameters)
        {
            if (expectedParameters.Count() == 0)
            {
                return;
            }
            // A parameter can supply several values, and all of them are flattened into one array.
            // The current culture name is sent with them as the parameter language.
            ParameterValue[] parameters = (from parameter in expectedParameters
                                           from parameterValue in this.GetParameterValues(parameter)
                                           select parameterValue).ToArray<ParameterValue>();
            string currentCulture = CultureInfo.CurrentCulture.Name;
            ExecutionInfo executionInfo = this._service.SetExecutionParameters(parameters, currentCulture);
            this.SetLoadReportInfo(executionInfo);
        }

        private ParameterValue[] GetParameterValues(ReportParameter required)
        {
            ParameterValue[] parameterValues;
            // Non-DateTime parameters, and the start and end date parameters (names compared
            // case-insensitively), pass their values through unchanged.
            if (required.DataType != ParameterDataType.DateTime ||
                (String.Equals(required.Name, ConfiguratorConstants.StartDateParameterName, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(required.Name, ConfiguratorConstants.EndDateParameterName, StringComparison.OrdinalIgnoreCase)))
            {
                parameterValues = (from paramValue in required.Values
                                   select GetParameterValue(required.Name, paramValue)).ToArray();
            }
            else
            {
                List<ParameterValue> list = new List<ParameterValue>();
                // Other DateTime values must match this format exactly. A parsed value is
                // converted with ToLocalTime and reformatted in the current culture. A value that
                // fails to parse is traced and dropped, so the parameter can end up with fewer
                // values or none.
                string[] formats = new[] { "yyyy-MM-dd" };
                foreach (string paramValue in required.Values)
                {
                    string result;
                    DateTime dateTime;
                    if (DateTime.TryParseExact(paramValue, formats, null, DateTimeStyles.None, out dateTime))
                    {
                        result = dateTime.ToLocalTime().ToString(CultureInfo.CurrentCulture);
                        System.Diagnostics.Trace.TraceError("DateTime parameter: {0} ({1}) for field {2}.", new object[]
                        {
                            paramValue,
                            result,
                            required.Name
                        });
                        list.Add(GetParameterValue(required.Name, result));
                    }
                    else
                    {
                        System.Diagnostics.Trace.TraceError("Can't parse data time parameter: {0} for field {1}.", new object[]
                        {
                            paramValue,
                            required.Name
                        });
                    }
                }
                parameterValues = list.ToArray();
            }
            return parameterValues;
        }

        private ParameterValue GetParameterValue(string name, string value)
        {
            ParameterValue parameterValue = new ParameterValue();
            parameterValue.Name = name;
            parameterValue.Value = value;
            return parameterValue;
        }

        private ExecutionInfo ExecutionInfo => this._info;

        private void SetLoadReportInfo(ExecutionInfo info)
        {
            this._info = info;
        }
    }
}
