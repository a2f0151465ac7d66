// The client proxy that wsdl.exe writes for the "ReportingService" web reference, from an SSRS 2005
// report server's ReportExecution2005.asmx: the operations the renderers call (LoadReport with its
// async form, SetExecutionParameters, Render with its async form, ResetExecution, ListRenderingExtensions)
// and the types they carry. The execution is kept across calls by the ExecutionHeader SOAP header.
namespace EllaVan.SQLReportViewer.ReportingService
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    public delegate void LoadReportCompletedEventHandler(object sender, LoadReportCompletedEventArgs e);

    public delegate void RenderCompletedEventHandler(object sender, RenderCompletedEventArgs e);

    public delegate void ResetExecution2CompletedEventHandler(object sender, ResetExecution2CompletedEventArgs e);

    [WebServiceBinding(Name = "ReportExecutionServiceSoap", Namespace = ReportExecutionService.Ns)]
    public partial class ReportExecutionService : SoapHttpClientProtocol
    {
        internal const string Ns = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";

        private SendOrPostCallback LoadReportOperationCompleted;
        private SendOrPostCallback RenderOperationCompleted;
        private SendOrPostCallback ResetExecution2OperationCompleted;

        public ExecutionHeader ExecutionHeaderValue;

        public ReportExecutionService()
        {
            this.Url = "http://localhost/ReportServer/ReportExecution2005.asmx";
        }

        public event LoadReportCompletedEventHandler LoadReportCompleted;

        public event RenderCompletedEventHandler RenderCompleted;

        public event ResetExecution2CompletedEventHandler ResetExecution2Completed;

        [SoapHeader("ExecutionHeaderValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod(Ns + "/LoadReport", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("executionInfo")]
        public ExecutionInfo LoadReport(string Report, string HistoryID)
        {
            object[] results = this.Invoke("LoadReport", new object[] { Report, HistoryID });
            return (ExecutionInfo)results[0];
        }

        public void LoadReportAsync(string Report, string HistoryID)
        {
            this.LoadReportAsync(Report, HistoryID, null);
        }

        public void LoadReportAsync(string Report, string HistoryID, object userState)
        {
            if (this.LoadReportOperationCompleted == null)
            {
                this.LoadReportOperationCompleted = new SendOrPostCallback(this.OnLoadReportOperationCompleted);
            }
            this.InvokeAsync("LoadReport", new object[] { Report, HistoryID }, this.LoadReportOperationCompleted, userState);
        }

        private void OnLoadReportOperationCompleted(object arg)
        {
            if (this.LoadReportCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.LoadReportCompleted(this, new LoadReportCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [SoapHeader("ExecutionHeaderValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod(Ns + "/SetExecutionParameters", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("executionInfo")]
        public ExecutionInfo SetExecutionParameters(ParameterValue[] Parameters, string ParameterLanguage)
        {
            object[] results = this.Invoke("SetExecutionParameters", new object[] { Parameters, ParameterLanguage });
            return (ExecutionInfo)results[0];
        }

        [SoapHeader("ExecutionHeaderValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod(Ns + "/Render", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("Result", DataType = "base64Binary")]
        public byte[] Render(string Format, string DeviceInfo, out string Extension, out string MimeType, out string Encoding, out Warning[] Warnings, out string[] StreamIds)
        {
            object[] results = this.Invoke("Render", new object[] { Format, DeviceInfo });
            Extension = (string)results[1];
            MimeType = (string)results[2];
            Encoding = (string)results[3];
            Warnings = (Warning[])results[4];
            StreamIds = (string[])results[5];
            return (byte[])results[0];
        }

        public void RenderAsync(string Format, string DeviceInfo)
        {
            this.RenderAsync(Format, DeviceInfo, null);
        }

        public void RenderAsync(string Format, string DeviceInfo, object userState)
        {
            if (this.RenderOperationCompleted == null)
            {
                this.RenderOperationCompleted = new SendOrPostCallback(this.OnRenderOperationCompleted);
            }
            this.InvokeAsync("Render", new object[] { Format, DeviceInfo }, this.RenderOperationCompleted, userState);
        }

        private void OnRenderOperationCompleted(object arg)
        {
            if (this.RenderCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.RenderCompleted(this, new RenderCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [SoapHeader("ExecutionHeaderValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod(Ns + "/ResetExecution2", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("executionInfo")]
        public ExecutionInfo ResetExecution2()
        {
            object[] results = this.Invoke("ResetExecution2", new object[0]);
            return (ExecutionInfo)results[0];
        }

        public void ResetExecution2Async()
        {
            this.ResetExecution2Async(null);
        }

        public void ResetExecution2Async(object userState)
        {
            if (this.ResetExecution2OperationCompleted == null)
            {
                this.ResetExecution2OperationCompleted = new SendOrPostCallback(this.OnResetExecution2OperationCompleted);
            }
            this.InvokeAsync("ResetExecution2", new object[0], this.ResetExecution2OperationCompleted, userState);
        }

        private void OnResetExecution2OperationCompleted(object arg)
        {
            if (this.ResetExecution2Completed != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.ResetExecution2Completed(this, new ResetExecution2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [SoapDocumentMethod(Ns + "/ListRenderingExtensions", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Extensions")]
        public Extension[] ListRenderingExtensions()
        {
            object[] results = this.Invoke("ListRenderingExtensions", new object[0]);
            return (Extension[])results[0];
        }

        public new void CancelAsync(object userState)
        {
            base.CancelAsync(userState);
        }
    }

    [XmlType(Namespace = ReportExecutionService.Ns)]
    [XmlRoot(Namespace = ReportExecutionService.Ns, IsNullable = false)]
    public partial class ExecutionHeader : SoapHeader
    {
        public string ExecutionID;
    }

    [XmlType(Namespace = ReportExecutionService.Ns)]
    public partial class ExecutionInfo
    {
        public bool HasSnapshot;
        public bool NeedsProcessing;
        public bool AllowQueryExecution;
        public bool CredentialsRequired;
        public bool ParametersRequired;
        public DateTime ExpirationDateTime;
        public DateTime ExecutionDateTime;
        public int NumPages;
        public ReportParameter[] Parameters;
        public DataSourcePrompt[] DataSourcePrompts;
        public bool HasDocumentMap;
        public string ExecutionID;
        public string ReportPath;
        public string HistoryID;
        public int AutoRefreshInterval;
    }

    [XmlType(Namespace = ReportExecutionService.Ns)]
    public partial class ReportParameter
    {
        public string Name;
        public bool Nullable;
        public bool AllowBlank;
        public bool MultiValue;
        public string Prompt;
        public bool PromptUser;
        [XmlArrayItem("Value")]
        public string[] DefaultValues;
    }

    [XmlType(Namespace = ReportExecutionService.Ns)]
    public partial class DataSourcePrompt
    {
        public string Name;
        public string DataSourceID;
        public string Prompt;
    }

    [XmlType(Namespace = ReportExecutionService.Ns)]
    public partial class ParameterValue
    {
        public string Name;
        public string Value;
        public string Label;
    }

    [XmlType(Namespace = ReportExecutionService.Ns)]
    public partial class Warning
    {
        public string Code;
        public string Severity;
        public string ObjectName;
        public string ObjectType;
        public string Message;
    }

    [XmlType(Namespace = ReportExecutionService.Ns)]
    public partial class Extension
    {
        public ExtensionTypeEnum ExtensionType;
        public string Name;
        public string LocalizedName;
        public bool Visible;
    }

    [XmlType(Namespace = ReportExecutionService.Ns)]
    public enum ExtensionTypeEnum
    {
        Delivery,
        Render,
        Data,
        All,
    }

    public partial class LoadReportCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal LoadReportCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public ExecutionInfo Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (ExecutionInfo)this.results[0];
            }
        }
    }

    public partial class RenderCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal RenderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public byte[] Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (byte[])this.results[0];
            }
        }

        public string Extension
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[1];
            }
        }

        public string MimeType
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[2];
            }
        }

        public string Encoding
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[3];
            }
        }

        public Warning[] Warnings
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (Warning[])this.results[4];
            }
        }

        public string[] StreamIds
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string[])this.results[5];
            }
        }
    }

    public partial class ResetExecution2CompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal ResetExecution2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public ExecutionInfo Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (ExecutionInfo)this.results[0];
            }
        }
    }
}
