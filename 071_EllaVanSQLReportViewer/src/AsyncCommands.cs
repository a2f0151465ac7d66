/*
 * Runs Reporting Services load and render calls through their event-based async methods while
 * blocking the caller until they finish, then returns their results or throws. The base command's
 * Start calls a subclass's OnBegin, which subscribes a completion handler and starts the async
 * call, then polls once per second until that handler calls OnCompleted, which stores the event
 * args and sets the completion flag. A cancelled token instead resets the execution and stops
 * waiting. OnEnd then unsubscribes, and any stored fault becomes an exception. Also holds a
 * comparable description of a report extension and a helper that formats exception text.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.IO;
using System.Diagnostics;
using EllaVan.CommonHelper;

namespace EllaVan.SQLReportViewer
{
    //Base class
    abstract class AsyncReportExecutionCommand
    {
        /// <summary>
        /// Shared with subclasses, which subscribe to its completed events and start the async
        /// calls on it.
        /// </summary>
        private readonly ReportingService.ReportExecutionService reportExecutionService;
        private readonly CancellationToken token;
        /// <summary>
        /// Set only by OnCompleted from a completion handler; the polling loop in Start ends once
        /// it turns true.
        /// </summary>
        private bool operationCompleted;
        /// <summary>
        /// Null until a completion arrives, so a wait cancelled before any completion leaves
        /// ThrowOnError with nothing to throw.
        /// </summary>
        private AsyncCompletedEventArgs eventArgs;

        protected ReportingService.ReportExecutionService ReportExecutionService { get { return reportExecutionService; } }
        private CancellationToken Token { get { return token; } }
        private bool OperationCompleted { get { return operationCompleted; } set { operationCompleted = value; } }
        protected AsyncCompletedEventArgs EventArgs { get { return eventArgs; } set { eventArgs = value; } }

        protected AsyncReportExecutionCommand(ReportingService.ReportExecutionService reportExecutionService, CancellationToken token)
        {
            this.reportExecutionService = reportExecutionService;
            this.token = token;
        }
        /// <summary>
        /// Blocks until the async call completes or the token is cancelled; a subclass must store
        /// the inputs its OnBegin needs before calling this.
        /// </summary>
        protected void Start()
        {
            var token = Token;
            // A token already cancelled throws at once, before any handler is attached or any call
            // is sent.
            token.ThrowIfCancellationRequested();

            try
            {
                OnBegin();
                while (!OperationCompleted)
                {
                    var t = Token;
                    if (t.IsCancellationRequested)
                    {
                        Trace.TraceInformation("Operation cancelled");
                        // Asks the service to reset the execution and returns without an
                        // exception, so the caller's results stay null if no completion arrived.
                        ResetExecution();
                        return;
                    }

                    token = t;
                    // Waiting in one-second steps means a cancel or completion is noticed up to a
                    // second late.
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }
            finally
            {
                // Runs on every exit path, including cancellation and exceptions from OnBegin, so
                // the handler is detached before any error is raised.
                OnEnd();
                ThrowOnError();
            }
        }



        private void ResetExecution()
        {
            ReportExecutionService.ResetExecution2Async();
        }

        /// <summary>
        /// A successful completion returns silently. Cancelled with no error becomes
        /// OperationCanceledException; any error, even with the cancel flag also set, becomes
        /// ReportRenderException wrapping it.
        /// </summary>
        private void ThrowOnError()
        {
            if (EventArgs == null || !IsFaultedOrCancelled(EventArgs)) return;
            ThrowOperationCanceledIfCancelled();

            ThrowReportRenderException();
        }


        private void ThrowOperationCanceledIfCancelled()
        {
            if (EventArgs.Cancelled && EventArgs.Error == null)
                throw new OperationCanceledException();
        }

        private void ThrowReportRenderException()
        {
            var errorMessage = EventArgs.Error.Message;
            throw new ReportRenderException(errorMessage, EventArgs.Error);
        }

        private bool IsFaultedOrCancelled(AsyncCompletedEventArgs asyncCompletedEventArgs)
        {
            return asyncCompletedEventArgs.Cancelled || asyncCompletedEventArgs.Error != null;
        }

        /// <summary>
        /// Called from the subclasses' completion handlers; cancelled is true on fault or cancel,
        /// telling them to skip storing results.
        /// </summary>
        protected void OnCompleted(AsyncCompletedEventArgs asyncCompletedEventArgs, out bool cancelled)
        {
            OperationCompleted = true;
            EventArgs = asyncCompletedEventArgs;
            cancelled = IsFaultedOrCancelled(asyncCompletedEventArgs);
        }


        protected abstract void OnBegin();
        protected abstract void OnEnd();


    }

    //Render command... need for generate report 
    class AsyncRenderReportCommand : AsyncReportExecutionCommand
    {
        private string reportPath;

        private string deviceInfo;

        private byte[] renderResult;
        private string renderedPdfFileName;
        private ReportingService.Warning[] renderWarnings;

        public AsyncRenderReportCommand(ReportingService.ReportExecutionService reportExecutionService, CancellationToken token)
            : base(reportExecutionService, token)
        {
        }

        /// <summary>
        /// Stores the inputs for OnBegin, then blocks in Start; after a cancelled wait the outputs
        /// are null, and a faulted call throws before any are assigned.
        /// </summary>
        public byte[] Render(string reportPath, string deviceInfo, out string extension, out ReportingService.Warning[] warnings)
        {
            this.reportPath = reportPath;
            this.deviceInfo = deviceInfo;

            EllaVan.CommonHelper.TimeDiagnostic diag = new EllaVan.CommonHelper.TimeDiagnostic("Rendering report...");
            try
            {
                Start();
            }
            finally
            {
                // Disposed in finally so the diagnostic object is released even when Start throws.
                diag.Dispose();
            }

            // The extension out parameter receives the extension reported by the service, kept in
            // the field named renderedPdfFileName.
            extension = renderedPdfFileName;
            warnings = renderWarnings;
            return renderResult;
        }

        protected override void OnBegin()
        {
            // Subscribing before the call starts means the completion cannot be raised before the
            // handler is attached.
            ReportExecutionService.RenderCompleted += ReportExecutionRenderCompleted;
            ReportExecutionService.RenderAsync(reportPath, deviceInfo);
        }


        protected override void OnEnd()
        {
            ReportExecutionService.RenderCompleted -= ReportExecutionRenderCompleted;
        }

        void ReportExecutionRenderCompleted(object sender, ReportingService.RenderCompletedEventArgs e)
        {
            bool cancelled;
            OnCompleted(e, out cancelled);
            if (cancelled) return;
            renderResult = e.Result;
            renderedPdfFileName = e.Extension;
            renderWarnings = e.Warnings;
        }

    }
    //Load report command
    class AsyncLoadReportCommand : AsyncReportExecutionCommand
    {
        private string reportPath;

        private string ReportPath { get { return reportPath; } set { reportPath = value; } }

        private ReportingService.ExecutionInfo execInfo;

        public AsyncLoadReportCommand(ReportingService.ReportExecutionService reportExecutionService, CancellationToken token)
            : base(reportExecutionService, token)
        {
        }

        /// <summary>
        /// Same blocking pattern as Render: returns the execution info from the completed call, or
        /// null after a cancelled wait.
        /// </summary>
        public ReportingService.ExecutionInfo LoadReport(string reportPath)
        {
            ReportPath = reportPath;

            EllaVan.CommonHelper.TimeDiagnostic diag = new EllaVan.CommonHelper.TimeDiagnostic("Loading Report " + reportPath + " - combining Rendered Report.pdf to single .pdf File");
            try
            {
                Start();
            }
            finally
            {
                diag.Dispose();
            }

            return execInfo;
        }

        protected override void OnBegin()
        {
            ReportExecutionService.LoadReportCompleted += ReportExecutionLoadReportCompleted;

            ReportExecutionService.LoadReportAsync(ReportPath, null);
        }

        protected override void OnEnd()
        {
            ReportExecutionService.LoadReportCompleted -= ReportExecutionLoadReportCompleted;
        }

        void ReportExecutionLoadReportCompleted(object sender, ReportingService.LoadReportCompletedEventArgs e)
        {
            bool cancelled;
            OnCompleted(e, out cancelled);
            if (cancelled) return;
            execInfo = e.Result;
        }
    }

    //Available report extensions
    public class AvailableReportExtension : IComparable
    {
        private string extension;
        private string name;
        /// <summary>
        /// Starts as an empty string, while Name and Extension start null.
        /// </summary>
        private string renderingeExtFormat = string.Empty;
        public AvailableReportExtension()
        {

        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string Extension
        {
            get { return extension; }
            set { extension = value; }
        }

        public string RenderingExtensionFormat
        {
            get { return renderingeExtFormat; }
            set { renderingeExtFormat = value; }
        }

        #region System.Object overrides

        public override String ToString()
        {
            return name;
        }

        /// <summary>
        /// True only when Name, Extension and RenderingExtensionFormat all match exactly; null or
        /// another type gives false.
        /// </summary>
        public override Boolean Equals(object obj)
        {
            if (obj is AvailableReportExtension)
            {
                AvailableReportExtension other = (AvailableReportExtension)obj;
                return Name == other.Name && Extension == other.Extension && RenderingExtensionFormat == other.RenderingExtensionFormat;
            }
            return false;
        }

        public override Int32 GetHashCode()
        {
            // Uses only Name and Extension, so objects that are Equal share a hash; either being
            // null throws NullReferenceException.
            var hash = Name.GetHashCode() ^ Extension.GetHashCode();

            return hash;
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders by Name alone, so items with the same Name but different Extension compare as 0
        /// while not Equal; Name must be non-null, and any other argument type throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is AvailableReportExtension)
            {
                AvailableReportExtension other = (AvailableReportExtension)obj;
               return Name.CompareTo(other.Name);
            }
            throw new ArgumentException("Exception");
        }

        #endregion


    }
}

namespace EllaVan.SQLReportViewer.Common
{
    public static class SRSErrorsHandler
    {

        /// <summary>
        /// For a SOAP fault, returns the errorcode element's text from its detail, or the message
        /// if that is missing; otherwise joins the messages of the exception and each inner
        /// exception with newlines, each ending in a dot. Example: outer "Load failed" with inner
        /// "Timeout." gives "Load failed." then "Timeout." on the next line.
        /// </summary>
        public static string CreateErrorDetails(Exception ex)
        {
            string details = string.Empty;

            if (ex is System.Web.Services.Protocols.SoapException)
            {
                System.Web.Services.Protocols.SoapException soapEx = ex as System.Web.Services.Protocols.SoapException;

                if (soapEx.Detail != null && soapEx.Detail["errorcode"] != null)
                {
                    details = soapEx.Detail["errorcode"].InnerText;
                }
                else
                {
                    details = soapEx.Message;
                }
            }
            else
            {
                Exception _ex = ex;
                details = AddDot(ex.Message);
                while (_ex.InnerException != null)
                {
                    _ex = _ex.InnerException;
                    details += System.Environment.NewLine + AddDot(_ex.Message);
                }
            }
            return details;
        }

        private static string AddDot(string inp)
        {
            // A message already ending in a dot is kept unchanged, so no double dot appears.
            if (inp.EndsWith("."))
                return inp;
            return inp + ".";
        }
    }
}
