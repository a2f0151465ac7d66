/*
 * Reports snapshot errors for a node up to a limit given at construction, then sends one summary
 * that lists every root and only traces the rest. The tooMuchErrors flag is never cleared in this
 * class, so the summary appears at most once per handler.
 */
namespace FSCRLib.DataCollectors.Snapshot
{
    using System;
    using System.Collections.Generic;
    using FSCRLib.ServerSessions;

    /// <summary>
    /// Error Handler.
    /// </summary>
    /// <remarks>
    /// This class is not thread-safe.
    /// </remarks>
    class ErrorHandler3 : ErrorHandler1
    {
        protected ICollection<string> roots;

        public ErrorHandler3(string nodeName, ICollection<string> roots, IErrorListener iel, int otherErrorLimit)
            : base(nodeName, iel)
        {
            this.roots = roots;
            this.otherErrorCounter = new ExceptionCounter<Exception>((uint)otherErrorLimit);
        }

        /// <summary>
        /// Below the limit each exception is traced and reported as an Error. The first overflow
        /// joins all roots with the separator and a newline into ErrTooMuchSnapshotErrors2; later
        /// ones reach only the Level50 trace.
        /// </summary>
        protected override void ProceedError<T>(T ex, ExceptionCounter<T> counter)
        {
            if (!counter.IsFilled)
            {
                Tracer.TraceInfo(ex);
                this.iel.Add(new Error(SeverityLevel.Error, this.serverName, ex.Message));

                ++counter;

                return;
            }

            if (!this.tooMuchErrors)
            {
                this.tooMuchErrors = true;

                string rootIds =
                    string.Join(
                        Properties.Resources.SnapshotErrorSeparator + Environment.NewLine,
                         new List<string>(roots).ToArray());

                this.iel.Add(new Error(
                    SeverityLevel.Error,
                    this.serverName,
                    Funcs.CurrentCultureFormatter(Properties.Resources.ErrTooMuchSnapshotErrors2, rootIds)));
            }

            Tracer.TraceInfo(TraceLevel.Level50, ex);
        }
    }
}
