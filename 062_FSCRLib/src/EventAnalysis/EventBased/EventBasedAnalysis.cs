/*
 * Reads audit logs from several nodes, merges their file events into one time-ordered stream, and
 * wraps each event as an AnalyzedEvent whose local paths are converted. Each event then passes an
 * AE filter chain and a splitter. The splitter routes reads to an access chain and changes to a
 * change chain, and both chains end at one shared output connector. FilterProvider builds the
 * three filter lists, and SecurityLogAnalysis2 wires the chains once and runs the analysis on one
 * thread or on several. In the multithreaded run, MtAnalysis threads pull from a locked input and
 * push through path conversion and the AE filters into a locked splitter. PathHelper must be set
 * before either run, or path conversion fails with a null reference.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using FSCRLib.DataCollectors;
using FSCRLib.DataCollectors.Snapshot;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Impl;
using FSCRLib.Omits;
using FSCRLib.Omits.FileShareOmits;
using FSCRLib.ServerAnalysis;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.Streams.Util.Readers;
using FSCRLib.UFunctions;
using FSCRLib.EventAnalysis.Paths;
using FSCRLib.Isilon;
using FSCRLib.TaskInfo.Version2;
using FSCRLib.EventAnalysis.Filters;
using EllaVan.Parsers;

namespace FSCRLib.EventAnalysis.EventBased
{
    /// <summary>
    /// Supplies the file event filters from its base class plus three filter chains built here: one
    /// for accesses, one for changes and one for analyzed events. Each chain getter calls
    /// CreateFilters, which clears and refills all three lists.
    /// </summary>
    class FilterProvider : FilterProviderBase
    {
        public FilterProvider(CTaskInfo ti, IOmitListProvider omolp, IIdentityTranslator iit, NameResolver nr, ErrorHandler1 eh)
            : base(ti, omolp, iit, nr)
        {
            // Kept only to hand to the file-share filter built in CreateFilters.
            this.m_eh = eh;
        }

        public bool UseFileShareBasedFiltering
        {
            get { return this.m_useFileShareBasedFiltering; }
            set { this.m_useFileShareBasedFiltering = value; }
        }

        public AccessControlSections FilteredAcSections
        {
            get { return this.m_AcSections; }
            set { this.m_AcSections = value; }
        }

        /// <summary>
        /// Empties all three lists and repopulates them with new filter instances.
        /// </summary>
        void CreateFilters()
        {
            Exception exc = null;

            this.m_AccessesFilters.Clear();
            this.m_ChangesFilters.Clear();
            this.m_AeFilters.Clear();

            // Delegation privilege is attempted only when file-share filtering and log enrichment
            // are both on. A failure is traced and swallowed, and the filters below are still
            // built.
            if (this.m_useFileShareBasedFiltering && this.taskInfo.EnrichAuditLogsWithFileSystemData)
            {
                try
                {
                    PrivilegeCounter.GetInstance().SetPrivileges(NativeMethods.SE_ENABLE_DELEGATION_NAME, true);
                }
                catch (Exception ex)
                {
                    exc = ex;

                    Tracer.TraceFormatInfo("Failed to enable privilege for impersonation. {0}", exc);
                }
            }

            // Access chain: a change filter built with the read change types, followed by an
            // access events filter.
            this.m_AccessesFilters.Add(new ChangeFilter(ChangeFilter.ReadTypes));
            this.m_AccessesFilters.Add(new AccessEventsFilter(50));
            
            // Combining
            this.m_ChangesFilters.Add(new SplittedChangeCombiner(1000));
            this.m_ChangesFilters.Add(new ModifyCombiner3(1000));

            // reportAuditAceChanges is not declared in this class.
            this.m_ChangesFilters.Add(new PropertyProcessor(this.iit, new EventBasedPropertyInfo(), false, false, false, reportAuditAceChanges));

            this.m_ChangesFilters.Add(new AddOrRemoveCombiner2(1000));

            this.m_AeFilters.Add(new PreFilterForAE());
            // The omit store list is requested twice, once for its name and once for its entries.
            this.m_AeFilters.Add(new OmitStoreFilterForAE(this.iolp.GetOmitStoreList().MoName, this.iolp.GetOmitStoreList().EntryList));
            
            // Because the field starts as true, the file-share filter is added unless a caller
            // turns it off.
            if (this.m_useFileShareBasedFiltering)
            {
                FileShareBasedFilterForAE fsf =
                    new FileShareBasedFilterForAE(50, this.iolp.GetOmitCollectList(), this.m_eh, this.m_AcSections, false,
                                                  this.taskInfo.EnrichAuditLogsWithFileSystemData);

                this.m_AeFilters.Add(fsf);
            }
        }

        public FilterChain<AnalyzedEvent> AeFilters
        {
            get
            {
                this.CreateFilters();

                return new FilterChain<AnalyzedEvent>(this.m_AeFilters);
            }
        }

        public FilterChain<FsEvent> AccessesFilters
        {
            get
            {
                CreateFilters();
                return new FilterChain<FsEvent>(this.m_AccessesFilters);

            }
        }

        public FilterChain<FsEvent> ChangesFilters
        {
            get
            {
                CreateFilters();
                return new FilterChain<FsEvent>(this.m_ChangesFilters);
            }
        }

        private ErrorHandler1 m_eh;
        /// <summary>
        /// Stays AccessControlSections.None until the property is set, and is passed unchanged to
        /// the file-share filter.
        /// </summary>
        private AccessControlSections m_AcSections;

        private bool m_useFileShareBasedFiltering = true;
        
        private List<IFilter<AnalyzedEvent>> m_AeFilters = new List<IFilter<AnalyzedEvent>>();
        private List<IFilter<FsEvent>> m_AccessesFilters = new List<IFilter<FsEvent>>();
        private List<IFilter<FsEvent>> m_ChangesFilters = new List<IFilter<FsEvent>>();
    }

    /// <summary>
    /// Adapts a provider of T1 items into a provider of T2 by running the delegate on each item as
    /// it is read.
    /// </summary>
    class InputConverter<T1, T2> : IInputProvider<T2>
    {
        public InputConverter(IInputProvider<T1> inProvider, ConvertTo converter)
        {
            this.m_inProvider = inProvider;
            this.m_converter = converter;
        }

        internal delegate T2 ConvertTo(T1 eventObj);

        private class InputConv : DisposableInputConveyer<T2>
        {
            public InputConv(IInputConveyer<T1> input,  ConvertTo converter)
            {
                this.m_input = input;
                this.m_converter = converter;
            }

            public override T2 Read()
            {
                T1 eventObj = this.m_input.Read();

                // A null T1 ends the input and is passed on as default(T2), so the reader
                // downstream also sees the end. The delegate is never called for that null.
                return (eventObj == null) ? default(T2) : this.m_converter(eventObj);
            }

            /// <summary>
            /// The wrapped input is disposed only when it implements IDisposable; the isDisposing
            /// flag is not consulted.
            /// </summary>
            protected override void Dispose(bool isDisposing)
            {
                IDisposable disposable = this.m_input as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            private IInputConveyer<T1> m_input;
            private ConvertTo m_converter;
        }

        /// <summary>
        /// Each call opens a new input on the wrapped provider.
        /// </summary>
        public IDisposableInputConveyer<T2> CreateInput()
        {
            return new InputConv(this.m_inProvider.CreateInput(), this.m_converter);
        }

        private IInputProvider<T1> m_inProvider;
        private ConvertTo m_converter;
    }

    /// <summary>
    /// Multithread analysis for given IInputConveyer
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class MtAnalysis<T>
    {
        public MtAnalysis()
        {
            
        }

        /// <summary>
        /// Sets thread count for future analysis
        /// </summary>
        public uint ThreadCount
        {
            get { return this.m_ThreadCount; }
            set { this.m_ThreadCount = value; }
        }

        /// <summary>
        /// Starts all threads for analysis
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        public void Start(IInputConveyer<T> input, IOutputConveyer<T> output)
        {
            // Every thread gets the same input and output objects, so the items are shared out
            // among threads by whichever thread reads first.
            this.m_threads = new AnalysisThread[this.m_ThreadCount];
            // A ThreadCount of 0 starts no threads, and WaitForEnd then returns at once.
            for (int i = 0; i < this.m_ThreadCount; ++i)
            {
                this.m_threads[i] = new AnalysisThread(input, output);
                this.m_threads[i].Start();
            }
        }

        /// <summary>
        /// Waits for analysis end
        /// </summary>
        public void WaitForEnd()
        {
            // Iterates by the current ThreadCount, so ThreadCount must not change between Start
            // and WaitForEnd, and Start must have been called first.
            for (int i = 0; i < this.m_ThreadCount; ++i)
            {
                this.m_threads[i].Join();
            }
        }

        /// <summary>
        /// internal classu for processing work in specified thread
        /// </summary>
        private class AnalysisThread : ThreadWrapper
        {
            public AnalysisThread(IInputConveyer<T> input, IOutputConveyer<T> output)
            {
                this.m_input = input;
                this.m_output = output;
            }

            protected override void ThreadRun()
            {
                T eventObj = default(T);
                try
                {
                    // A null read ends this thread. An exception is traced and also ends only this
                    // thread, while the other threads keep reading.
                    while ((eventObj = this.m_input.Read()) != null)
                    {
                        this.m_output.Write(eventObj);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.TraceInfo(ex);
                }
            }

            private IInputConveyer<T> m_input;
            private IOutputConveyer<T> m_output;
        }

        /// <summary>
        /// One thread unless the caller sets ThreadCount.
        /// </summary>
        private uint m_ThreadCount = 1;
        private AnalysisThread[] m_threads;
    }

    /// <summary>
    /// Lets a producer of T2 write into an output that expects T1, converting each item on Write;
    /// Flush is passed straight through.
    /// </summary>
    class OutputConverter<T1, T2> : IOutputConveyer<T2>
    {
        public OutputConverter(IOutputConveyer<T1> output, ConvertTo converter)
        {
            this.m_output = output;
            this.m_converter = converter;
        }

        internal delegate T1 ConvertTo(T2 outputEvent);
        
        public void Write(T2 obj)
        {
            this.m_output.Write(this.m_converter(obj));
        }

        public void Flush()
        {
            this.m_output.Flush();
        }

        private IOutputConveyer<T1> m_output;
        private ConvertTo m_converter;
    }

    /// <summary>
    /// Replaces each analyzed event with the sequence that PathHelper.ConvertLocalPaths returns for
    /// the event's node, which may hold zero, one or several events.
    /// </summary>
    class PathConverterFilter : AlteringFilter2<AnalyzedEvent>
    {
        public PathConverterFilter(PathHelper ph)
        {
            this.m_Core = new FilterC(ph);
        }

        /// <summary>
        /// Returns the one core created in the constructor, so every conveyer built from this
        /// filter shares the same PathHelper.
        /// </summary>
        protected override FilterCore CreateFilterCore()
        {
            return this.m_Core;
        }

        private class FilterC : FilterCore
        {
            public FilterC(PathHelper ph)
            {
                this.m_ph = ph;
            }

            public override IEnumerable<AnalyzedEvent> Mangle(AnalyzedEvent ev)
            {
                return this.m_ph.ConvertLocalPaths(ev, ev.ExtEvent.Node);
            }

            private PathHelper m_ph;
        }

        private FilterC m_Core;
    }

    class PreFilterForAE : AlteringFilter<AnalyzedEvent>
    {
        public PreFilterForAE()
        {
        }

        class FilterC : IFilterCore
        {
            public bool Mangle(ref AnalyzedEvent obj)
            {
                // Events that are not Isilon events are always kept, as true.
                IsilonEvent ie = obj.ExtEvent.BaseEvent as IsilonEvent;
                if (ie == null)
                {
                    return true;
                }

                // Gives false only for a Read from an Isilon event at Version82 or later. Older
                // Isilon events, and any non-read, give true.
                return ie.IsiVersion < IsilonEvent.Version82 || obj.ChangeTypeValue != ChangeType.Read;
            }
        }

        protected override IFilterCore CreateFilterCore()
        {
            return this.m_Core;
        }

        private FilterC m_Core = new FilterC();
    }

    class SecurityLogAnalysis2
    {
        public SecurityLogAnalysis2(FilterProvider filterProv)
        {
            this.m_filterprov = filterProv;
        }

        internal PathHelper PathHelper
        {
            get { return this.m_pathHelper; }
            set { this.m_pathHelper = value; }
        }
        public IOutputConveyer<FsEvent> Output
        {
            // Sets the destination that both the change chain and the access chain write to
            // through the shared connector. It has no getter.
            set { this.m_changeOutput.NextOutput = value; }
        }

        private void CreateAnalysisFilters()
        {
            // Builds both chains only once per instance. Later changes to the filter provider do
            // not affect them, but each run still asks for a fresh AE chain.
            if (!this.m_analysisFilterProcessed)
            {
                FilterChain<FsEvent> writeFilter = this.m_filterprov.ChangesFilters;
                this.m_writeObjOutput = writeFilter.CreateOutputConveyer(this.m_changeOutput);

                FilterChain<FsEvent> accessFilter = this.m_filterprov.AccessesFilters;
                this.m_accessObjOutput = accessFilter.CreateOutputConveyer(this.m_changeOutput);

                this.m_analysisFilterProcessed = true;
            }
        }

        public void PerformAnalysis(LogProvider2 logProvider, bool flushInEnd)
        {
            // creating filters if they arn't created yet
            this.CreateAnalysisFilters();

            // One SecurityEventAnalyzer per node, each with the node's own file event filter,
            // which is chosen by the node's log type.
            List<IReader<FileEvent>> evIn = new List<IReader<FileEvent>>();

            foreach (BaseNode node in logProvider.Nodes)
            {
                WinLog logType = logProvider.GetLogType(node);

                SecurityEventAnalyzer sea = new SecurityEventAnalyzer(logProvider.GetInput(node), this.m_filterprov.GetFileEventFilter(node, logType), node);
                evIn.Add(new ConveyerToReader<FileEvent>(sea));
            }

            // Merges the per-node readers so that events come out ordered by their time.
            ReaderMerger<FileEvent> merger = new ReaderMerger<FileEvent>(evIn, new EventByTimeComparer<FileEvent>());

            // The AE filters run first, and then the splitter sends each event to the change chain
            // or the access chain built in CreateAnalysisFilters.
            IOutputConveyer<AnalyzedEvent> output = this.m_filterprov.AeFilters.CreateOutputConveyer(new OutputSplitter(this.m_writeObjOutput, this.m_accessObjOutput));

            foreach (FileEvent ev in merger)
            {
                AnalyzedEvent aev = new AnalyzedEvent(ev);

                // Path conversion happens here on the reading thread and may turn one event into
                // several, or into none.
                foreach (AnalyzedEvent aev1 in this.m_pathHelper.ConvertLocalPaths(aev, aev.ExtEvent.Node))
                {
                    output.Write(aev1);
                }
            }

            // Without a flush, buffered events stay in the chains, so a caller can run several
            // analyses and call Flush once at the end.
            if (flushInEnd)
            {
                output.Flush();
            }
        }

        /// <summary>
        /// Multithreaded variant. Conversion to AnalyzedEvent happens while reading through the
        /// locked input, and path conversion runs on the worker threads as the first filter.
        /// </summary>
        public void PerformAnalysisMt(ILogProvider logProvider, uint nThreads, bool flushInEnd) 
        {
            if (nThreads == 0)
            {
                // Zero threads is rejected, because MtAnalysis would start no threads and no
                // events would be read.
                throw new ArgumentOutOfRangeException(nameof(nThreads), nThreads, string.Empty);
            }

            // creating filters if they arn't created yet
            this.CreateAnalysisFilters();

            MtAnalysis<AnalyzedEvent> analys;
            List<IReader<FileEvent>> evIn = new List<IReader<FileEvent>>();

            foreach (BaseNode node in logProvider.Nodes)
            {
                WinLog logType = logProvider.GetLogType(node);

                SecurityEventAnalyzer sea = new SecurityEventAnalyzer(logProvider.GetInput(node), this.m_filterprov.GetFileEventFilter(node, logType), node);
                evIn.Add(new ConveyerToReader<FileEvent>(sea));
            }

            ReaderMerger<FileEvent> merger = new ReaderMerger<FileEvent>(evIn, new EventByTimeComparer<FileEvent>());

            PathConverterFilter pcf = new PathConverterFilter(this.m_pathHelper);

            // The splitter is wrapped for thread-safe writes, and that wrapper is disposed only
            // after the optional flush.
            using (ThreadSafeOutput<AnalyzedEvent> tso = new ThreadSafeOutput<AnalyzedEvent>(new OutputSplitter(this.m_writeObjOutput, this.m_accessObjOutput)))
            {
                IOutputConveyer<AnalyzedEvent> output = pcf.CreateOutputConveyer(this.m_filterprov.AeFilters.CreateOutputConveyer(tso));

                analys = new MtAnalysis<AnalyzedEvent>();
                analys.ThreadCount = nThreads;
                // The lambda builds each AnalyzedEvent, so conversion happens inside the read that
                // ThreadSafeInput guards.
                IInputProvider<AnalyzedEvent> inProv = new InputConverter<FileEvent, AnalyzedEvent>(new ReaderToConveyer<FileEvent>(merger), ev => new AnalyzedEvent(ev));

                using (IDisposableInputConveyer<AnalyzedEvent> input = new ThreadSafeInput<AnalyzedEvent>(inProv.CreateInput()))
                {
                    analys.Start(input, output);

                    // Blocks until every thread has read the end of input or failed; the input is
                    // disposed only after that.
                    analys.WaitForEnd();
                }

                if (flushInEnd)
                {
                    output.Flush();
                }
            }
        }

        /// <summary>
        /// Builds the chains first, so Flush also works before any analysis has run.
        /// </summary>
        public void Flush()
        {
            this.CreateAnalysisFilters();

            this.m_writeObjOutput.Flush();
            this.m_accessObjOutput.Flush();
        }
        
        /// <summary>
        /// Routes analyzed events by change type. Reads become access events. Add, Modify, Remove
        /// and Move become changes when the event succeeded, or failed changes when it failed. Any
        /// other change type, or any other event type, is dropped.
        /// </summary>
        private class OutputSplitter : IOutputConveyer<AnalyzedEvent>
        {
            public OutputSplitter(IOutputConveyer<FsEvent> changeOut, IOutputConveyer<FsEvent> accessOut)
            {
                this.m_AccessOut = accessOut;
                this.m_ChangeOut = changeOut;
            }

            public void Write(AnalyzedEvent ev)
            {
                if (ev.ChangeTypeValue == ChangeType.Read)
                {
                    this.m_AccessOut.Write(ev.ConvertToAccess(false));
                    return;
                }

                if ((ev.ChangeTypeValue == ChangeType.Add || ev.ChangeTypeValue == ChangeType.Modify ||
                     ev.ChangeTypeValue == ChangeType.Remove || ev.ChangeTypeValue == ChangeType.Move))
                {
                    if(ev.ExtEvent.ETValue == EventType.Success)
                    {
                        this.m_ChangeOut.Write(ev.ConvertToChange(false, false));
                        return;
                    }

                    if (ev.ExtEvent.ETValue == EventType.Failure)
                    {
                        this.m_ChangeOut.Write(ev.ConvertToFailedChange(false));
                    }
                }
            }

            /// <summary>
            /// Flushes the access output first, then the change output.
            /// </summary>
            public void Flush()
            {
                this.m_AccessOut.Flush();
                this.m_ChangeOut.Flush();
            }

            private IOutputConveyer<FsEvent> m_AccessOut;
            private IOutputConveyer<FsEvent> m_ChangeOut;
        }

        private FilterProvider m_filterprov;
        private PathHelper m_pathHelper;
        
        // preparing output filters and IO interface
        OutputConnector<FsEvent> m_changeOutput = new OutputConnector<FsEvent>();
        /// <summary>
        /// Set once CreateAnalysisFilters has built the two chain outputs below.
        /// </summary>
        bool m_analysisFilterProcessed;
        private IOutputConveyer<FsEvent> m_writeObjOutput;
        private IOutputConveyer<FsEvent> m_accessObjOutput;
    }
}
