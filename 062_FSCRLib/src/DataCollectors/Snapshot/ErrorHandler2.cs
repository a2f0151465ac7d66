/*
 * Collects snapshot errors for one node and passes them to an IErrorListener, capping how many of
 * each kind are reported per root. Incorrect audits, unnecessary audits and access errors each
 * have their own counter: while a counter is below its limit every error is reported, and once it
 * is filled a single "too much" record is emitted for the current root and later errors are only
 * traced at Level50. OnRootChange sets the root and rebuilds all counters, so it has to be called
 * before each root is processed; until then the root is null and overflow emits no record. When
 * buffering is enabled, audit records are held in a list until Flush merges and delivers them.
 */
namespace FSCRLib.DataCollectors.Snapshot
{
    using System;
    using System.Collections.Generic;
    using FSCRLib.DataCollectors.Snapshot.Security;
    using FSCRLib.ServerSessions;
    using FSCRLib.Streams.Util;
    using FSCRLib.UFunctions;

    /// <summary>
    /// Error Handler.
    /// </summary>
    /// <remarks>
    /// This class is not thread-safe.
    /// </remarks>
    class ErrorHandler2 : ErrorHandler1
    {
        /// <summary>
        /// Audit records held back while buffering is enabled; only Flush drains and clears them.
        /// </summary>
        private readonly List<Error> errors = new List<Error>();

        /// <summary>
        /// Roots that already got a TooMuchAuditError. OrdinalIgnoreCase makes "C:\Data" and
        /// "c:\data" one root, and OnRootChange does not clear this set, so a root gets at most one
        /// such record for the life of the handler, even if it is visited again.
        /// </summary>
        private readonly HashSet20<string> incorrectRoots =
            new HashSet20<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Same role as incorrectRoots, for TooMuchUnnecessaryAuditError records.
        /// </summary>
        private readonly HashSet20<string> unnecessaryRoots =
            new HashSet20<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Same role again, for the access-error overflow message.
        /// </summary>
        private readonly HashSet20<string> accessErrorRoots =
            new HashSet20<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// These counters are replaced, not reset, on every OnRootChange, so their limits apply per
        /// root.
        /// </summary>
        private ExceptionCounter<UnnecessaryAuditException> unnecessaryAuditCounter;
        private ExceptionCounter<IncorrectAuditException> incorrectAuditCounter;
        private ExceptionCounter<SnapshotException> accessErrorCounter;
        /// <summary>
        /// Root whose errors are being handled. It is null until OnRootChange gets a value, and a
        /// null root suppresses every "too much" record.
        /// </summary>
        private string curentRoot;

        private readonly bool bufferAuditErrors;
        private readonly SecurityInterceptor.TuneMode tuneMode;
        private readonly Options options;

        public ErrorHandler2(
            string nodeName,
            IErrorListener iel,
            Options o)
            : base(nodeName, iel)
        {
            this.options = o;
            this.bufferAuditErrors = o.EnableAuditErrorBuffering;
            this.tuneMode = o.SecurityAccessMode;
            // Called here so the counters exist before any ProceedError. The null root means that
            // overflow before the first real root is only traced.
            OnRootChange(null);
        }

        /// <summary>
        /// True once the current root's incorrect-audit counter is filled. OnRootChange replaces
        /// that counter, so the value goes back to false for each new root.
        /// </summary>
        public bool IncorrectAuditErrorMaxReached
        {
            get { return this.incorrectAuditCounter.IsFilled; }
        }

        /// <summary>
        /// Each public audit overload hands its own per-root counter to the matching private
        /// handler below.
        /// </summary>
        public void ProceedError(UnnecessaryAuditException ex)
        {
            this.ProceedError(ex, this.unnecessaryAuditCounter);
        }

        public void ProceedError(IncorrectAuditException ex)
        {
            this.ProceedError(ex, this.incorrectAuditCounter);
        }

        /// <summary>
        /// Output write failures are neither counted nor buffered: each one is traced and reported
        /// at once as an Error.
        /// </summary>
        public void ProceedError(SnapshotOutputWriteException ex)
        {
            Tracer.TraceInfo(ex);

            this.iel.Add(new Error(SeverityLevel.Error, this.serverName, ex.Message));
        }

        /// <summary>
        /// The tune mode picks the wrapper exception and the overflow message. All three branches
        /// share accessErrorCounter, so one limit covers access errors in any mode. A mode that
        /// matches no branch leaves the error neither reported nor traced.
        /// </summary>
        public override void ProceedError(Exception ex, string templateId)
        {
            if (this.tuneMode == SecurityInterceptor.TuneMode.NoTune)
            {
                this.ProceedError(
                    new SnapshotException(templateId, ex),
                    this.accessErrorCounter,
                    Properties.Resources.ErrTooMuchSnapshotErrors2);

                return;
            }

            if (this.tuneMode == SecurityInterceptor.TuneMode.Check)
            {
                this.ProceedError(
                    new AuditAclCheckException(templateId, ex),
                    this.accessErrorCounter,
                    Properties.Resources.ErrTooMuchAclCheckErrors);

                return;
            }

            if (this.tuneMode == SecurityInterceptor.TuneMode.Append
                || this.tuneMode == SecurityInterceptor.TuneMode.Overwrite)
            {
                this.ProceedError(
                    new AuditAclConfigureException(templateId, ex),
                    this.accessErrorCounter,
                    Properties.Resources.ErrTooMuchAclConfigureErrors);
            }
        }

        /// <summary>
        /// Sends the buffered audit records through MergeAuditErrors, so problems of one kind are
        /// combined and repeated overflow roots collapse into one message. With buffering off the
        /// list is empty and nothing is sent.
        /// </summary>
        public void Flush()
        {
            foreach (Error item in MergeAuditErrors(this.serverName, this.errors))
            {
                this.iel.Add(item);
            }

            // Cleared after delivery so that a later Flush does not send the same records twice.
            this.errors.Clear();
        }

        /// <summary>
        /// Must be called whenever work moves to another root. Later "too much" records name this
        /// root, and fresh counters built from the configured limits start from zero.
        /// </summary>
        public void OnRootChange(string newRoot)
        {
            this.curentRoot = newRoot;

            // The other-error limit is set to 3 here, not taken from Options, and tooMuchErrors is
            // cleared along with it.
            this.otherErrorCounter = new ExceptionCounter<Exception>(3u);
            this.tooMuchErrors = false;

            this.incorrectAuditCounter = new ExceptionCounter<IncorrectAuditException>(
                (uint)this.options.IncorrectAuditErrorLimit);

            this.unnecessaryAuditCounter = new ExceptionCounter<UnnecessaryAuditException>(
                (uint)this.options.UnnecessaryAuditErrorLimit);

            this.accessErrorCounter = new ExceptionCounter<SnapshotException>(
                (uint)this.options.AccessErrorLimit);
        }

        /// <summary>
        /// Settings read once by the constructor (buffering and tune mode) and again by every
        /// OnRootChange (the three limits).
        /// </summary>
        internal class Options
        {
            private bool enableAuditErrorBuffering;

            private SecurityInterceptor.TuneMode securityTuneMode;

            private int incorrectAuditErrorLimit;

            private int unnecessaryAuditErrorLimit;

            private int accessErrorLimit;

            public bool EnableAuditErrorBuffering
            {
                get
                {
                    return this.enableAuditErrorBuffering;
                }

                set
                {
                    this.enableAuditErrorBuffering = value;
                }
            }

            public SecurityInterceptor.TuneMode SecurityAccessMode
            {
                get
                {
                    return this.securityTuneMode;
                }

                set
                {
                    this.securityTuneMode = value;
                }
            }

            public int IncorrectAuditErrorLimit
            {
                get
                {
                    return this.incorrectAuditErrorLimit;
                }

                set
                {
                    this.incorrectAuditErrorLimit = value;
                }
            }

            public int UnnecessaryAuditErrorLimit
            {
                get
                {
                    return this.unnecessaryAuditErrorLimit;
                }

                set
                {
                    this.unnecessaryAuditErrorLimit = value;
                }
            }

            public int AccessErrorLimit
            {
                get
                {
                    return this.accessErrorLimit;
                }

                set
                {
                    this.accessErrorLimit = value;
                }
            }
        }

        /// <summary>
        /// Sorts records into five buckets, merges like audit problems, and turns the "too much"
        /// records into one summary per kind. The output holds unrelated errors first, in input
        /// order, then merged audit errors, merged unnecessary-audit errors, one Error listing
        /// audit-overflow roots, and one Warning listing unnecessary-audit-overflow roots. Empty
        /// input gives an empty list.
        /// </summary>
        internal static ICollection<Error> MergeAuditErrors(string nodeName, ICollection<Error> errors)
        {
            List<AuditError> auditErrors = new List<AuditError>();
            List<UnnecessaryAuditError> unnecessaryAuditErrors = new List<UnnecessaryAuditError>();
            List<TooMuchAuditError> tooMuchAuditErrors = new List<TooMuchAuditError>();
            List<TooMuchUnnecessaryAuditError> tooMuchUnnecessaryAuditErrors = new List<TooMuchUnnecessaryAuditError>();
            List<Error> newErrors = new List<Error>();

            // The first type test that matches decides the bucket, so an item matching more than
            // one test goes to the earlier one.
            foreach (Error item in errors)
            {
                if (item is UnnecessaryAuditError)
                {
                    unnecessaryAuditErrors.Add(item as UnnecessaryAuditError);
                }
                else if (item is AuditError)
                {
                    auditErrors.Add(item as AuditError);
                }
                else if (item is TooMuchUnnecessaryAuditError)
                {
                    tooMuchUnnecessaryAuditErrors.Add(item as TooMuchUnnecessaryAuditError);
                }
                else if (item is TooMuchAuditError)
                {
                    tooMuchAuditErrors.Add(item as TooMuchAuditError);
                }
                else
                {
                    newErrors.Add(item);
                }
            }

            // AuditError.MergeAuditErrors is called only for a non-empty bucket, so an empty kind
            // adds nothing.
            if (auditErrors.Count > 0)
            {
                ICollection<Error> merged = AuditError.MergeAuditErrors(nodeName, auditErrors);
                newErrors.AddRange(merged);
            }

            if (unnecessaryAuditErrors.Count > 0)
            {
                ICollection<Error> merged = AuditError.MergeAuditErrors(nodeName, unnecessaryAuditErrors);
                newErrors.AddRange(merged);
            }

            if (tooMuchAuditErrors.Count > 0)
            {
                // FSObjectPathEqualityComparer de-duplicates the roots, so a root reported twice
                // appears once in the message.
                HashSet20<string> roots =
                    new HashSet20<string>(new FSObjectPathEqualityComparer());

                roots.Put(tooMuchAuditErrors.ConvertAll(delegate(TooMuchAuditError error)
                {
                    return error.Root;
                }));

                // Roots are joined by the resource separator plus a newline: roots A and B give A,
                // separator, newline, B inside the ErrTooMuchAuditErrors text.
                string rootIds =
                    string.Join(
                        Properties.Resources.SnapshotErrorSeparator + Environment.NewLine,
                         new List<string>(roots.Keys).ToArray());

                string msg =
                    Funcs.CurrentCultureFormatter(
                        Properties.Resources.ErrTooMuchAuditErrors,
                        rootIds);

                newErrors.Add(new Error(SeverityLevel.Error, nodeName, msg));
            }

            // Built the same way as the audit summary above, but reported with Warning severity
            // instead of Error.
            if (tooMuchUnnecessaryAuditErrors.Count > 0)
            {
                HashSet20<string> roots =
                    new HashSet20<string>(new FSObjectPathEqualityComparer());

                roots.Put(tooMuchUnnecessaryAuditErrors.ConvertAll(error => error.Root));

                string rootIds =
                    string.Join(
                        Properties.Resources.SnapshotErrorSeparator + Environment.NewLine,
                         new List<string>(roots.Keys).ToArray());

                string msg =
                    Funcs.CurrentCultureFormatter(
                        Properties.Resources.ErrTooMuchUnnecessaryAuditErrors,
                        rootIds);

                newErrors.Add(new Error(SeverityLevel.Warning, nodeName, msg));
            }

            return newErrors;
        }

        /// <summary>
        /// Below the limit, each incorrect-audit exception becomes an Error-level AuditError
        /// carrying the object path and the missing audit, is buffered or sent, and counts toward
        /// the limit. With a limit of 2 the first two are reported, the third adds one
        /// TooMuchAuditError for the current root, and the fourth and later ones reach only the
        /// Level50 trace.
        /// </summary>
        private void ProceedError(IncorrectAuditException ex, ExceptionCounter<IncorrectAuditException> counter)
        {
            if (!counter.IsFilled)
            {
                Tracer.TraceFormatInfo("Exception: sdState={0}; message={1}",
                    ex.ActualSdString,
                    ex.Message);

                AuditError err = new AuditError(SeverityLevel.Error, serverName, new AuditProblem(ex.ObjectPath, ex.MissingAudit));

                if (bufferAuditErrors)
                {
                    errors.Add(err);
                }
                else
                {
                    iel.Add(err);
                }

                counter++;

                return;
            }

            // Only the first overflow in a root produces a record. The root then goes into
            // incorrectRoots, so later overflows skip this block.
            if ((curentRoot != null) && (!incorrectRoots.Contains(curentRoot)))
            {
                TooMuchAuditError err2 = new TooMuchAuditError(curentRoot);

                if (bufferAuditErrors)
                {
                    errors.Add(err2);
                }
                else
                {
                    iel.Add(err2);
                }

                incorrectRoots.Put(curentRoot);
            }

            Tracer.TraceFormatInfo(TraceLevel.Level50, "Exception: sdState={0}; message={1}",
                ex.ActualSdString,
                ex.Message);
        }

        /// <summary>
        /// Works like the incorrect-audit handler, but builds Warning-level UnnecessaryAuditError
        /// records and tracks overflow roots in unnecessaryRoots.
        /// </summary>
        private void ProceedError(UnnecessaryAuditException ex, ExceptionCounter<UnnecessaryAuditException> counter)
        {
            if (!counter.IsFilled)
            {
                Tracer.TraceFormatInfo("Exception: sdState={0}; message={1}",
                    ex.ActualSdString,
                    ex.Message);

                UnnecessaryAuditError err = new UnnecessaryAuditError(SeverityLevel.Warning, serverName, new AuditProblem(ex.ObjectPath, ex.MissingAudit));

                if (bufferAuditErrors)
                {
                    errors.Add(err);
                }
                else
                {
                    iel.Add(err);
                }

                counter++;

                return;
            }

            if ((curentRoot != null) && (!unnecessaryRoots.Contains(curentRoot)))
            {
                TooMuchUnnecessaryAuditError err2 = new TooMuchUnnecessaryAuditError(curentRoot);

                if (bufferAuditErrors)
                {
                    errors.Add(err2);
                }
                else
                {
                    iel.Add(err2);
                }

                unnecessaryRoots.Put(curentRoot);
            }

            Tracer.TraceFormatInfo(TraceLevel.Level50, "Exception: sdState={0}; message={1}",
                ex.ActualSdString,
                ex.Message);
        }

        /// <summary>
        /// Access errors bypass the buffer. Below the limit each one is reported as an Error with
        /// its message; on overflow, tooMuchMessage is formatted with the current root and sent
        /// once per root, which is tracked in accessErrorRoots.
        /// </summary>
        private void ProceedError(SnapshotException ex, ExceptionCounter<SnapshotException> counter, string tooMuchMessage)
        {
            if (!counter.IsFilled)
            {
                Tracer.TraceInfo(ex);
                this.iel.Add(new Error(SeverityLevel.Error, this.serverName, ex.Message));

                ++counter;

                return;
            }

            if (curentRoot != null && !this.accessErrorRoots.Contains(curentRoot))
            {
                this.iel.Add(new Error(
                    SeverityLevel.Error,
                    this.serverName,
                    Funcs.CurrentCultureFormatter(tooMuchMessage, curentRoot)));

                this.accessErrorRoots.Put(curentRoot);
            }

            Tracer.TraceInfo(TraceLevel.Level50, ex);
        }
    }
}
