/*
 * Compares two file system snapshots together with events read from node logs and feeds the
 * resulting FsEvents into one output through an access filter chain and a change filter chain.
 * PerformAnalysis sorts the analyzed log events by path on disk and lets StreamedAnalyzer combine
 * them with the snapshot comparison. It then sorts that result with the injected comparer and
 * writes each event to both producers. The producers are created once, on the first
 * PerformAnalysis or Flush, and are kept across calls, so events from several calls pass through
 * the same chains.
 */
using System;
using System.Collections.Generic;


using EllaVan.IO;

using FSCRLib.DatabaseManagement.NG;

using FSCRLib.EventAnalysis.IComparerImplementation;
using FSCRLib.EventAnalysis.Paths;

using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.Streams.Util.Readers;

using FSCRLib.ServerSessions;

namespace FSCRLib.EventAnalysis.Snapshots
{
    /// <summary>
    /// Allows to compare 2 snapshots, read permission events from logs and output built ACL
    /// </summary>
    internal class SnapshotAnalysis3
    {

        FilterProvider2 filterProvider;

        /// <summary>
        /// Both producers write into this one connector, so the target set through Output receives
        /// the results of both chains.
        /// </summary>
        OutputConnector<FsEvent> connector = new OutputConnector<FsEvent>();

        /// <summary>
        /// Set once both producers exist, and nothing resets it.
        /// </summary>
        bool producersCreated;
        IOutputConveyer<FsEvent> changesProducer = null;
        IOutputConveyer<FsEvent> accessProducer = null;

        string tempExtractionSpace;
        string systemTempSpace;

        PathHelper pathHelper;

        IErrorListener messageListener;

        /// <summary>
        /// Compares FsEvents by time and FsObjectId
        /// </summary>
       IComparer<FsEvent> innerComparer;


        public SnapshotAnalysis3(string tempExtractionSpace, FilterProvider2 filterProvider, IErrorListener messageListener, IComparer<FsEvent> innerComparer, string systemTempSpace)
        {
            this.tempExtractionSpace = tempExtractionSpace;
            this.filterProvider = filterProvider;
            this.messageListener = messageListener;
            this.innerComparer = innerComparer;
            this.systemTempSpace = systemTempSpace;
        }




        /// <summary>
        /// Sets or returns path helper used for snapshot creation
        /// </summary>
        internal PathHelper PathHelper
        {
            get { return pathHelper; }
            set { pathHelper = value; }
        }

        public IOutputConveyer<FsEvent> Output
        {
            set
            {
                this.connector.NextOutput = value;
            }
        }


        /// <summary>
        /// Creates the filter providers
        /// </summary>
        private void CheckSettings()
        {
            // The properties read here rebuild their filter lists on every get, so this guard
            // makes sure each chain is built only once per instance.
            if (!this.producersCreated)
            {
                FilterChain<FsEvent> chFilters = this.filterProvider.ChangesFilters;

                changesProducer = chFilters.CreateOutputConveyer(this.connector);

                FilterChain<FsEvent> acFilters = this.filterProvider.AccessesFilters;

                accessProducer = acFilters.CreateOutputConveyer(this.connector);

                producersCreated = true;
            }
        }


        /// <summary>
        /// Owns the temporary directory and both external sorts for one analysis run, and disposing
        /// it releases all of them.
        /// </summary>
        private class ResultIterator : IInputProvider<FsEvent>, IDisposable
        {
            ExternalSorter<AnalyzedEvent>.ISortedInput analyzedEvents = null;
            ExternalSorter<FsEvent>.ISortedInput resultInput = null;
            TempPathCleaner tempPathCleaner = null;

            public ResultIterator(
                string tempExtractionSpace,
                SnapshotComparer comparer,
                 IInputProvider<AnalyzedEvent> input,
                 IComparer<FsEvent> innerComparer,
                 bool initializationFinished)
            {
                // A random subdirectory under the given path holds the sorters' files and is
                // handed to the TempPathCleaner.
                this.tempPathCleaner = new TempPathCleaner(Funcs.Combine(tempExtractionSpace, System.IO.Path.GetRandomFileName()));
                Funcs.CreateDirectory(tempPathCleaner.TempDir);
                // Analyzed events are sorted with AEPathComparer before StreamedAnalyzer reads
                // them together with the snapshot comparer.
                var aeSorter = new ExternalSorter<AnalyzedEvent>(3000, new AEPathComparer());


                this.analyzedEvents = aeSorter.GetSortedInput(tempPathCleaner.TempDir, input);

                var analyzer = new StreamedAnalyzer(analyzedEvents, comparer, initializationFinished);

                // The analyzer's output is sorted again with the comparer given to
                // SnapshotAnalysis3.
                var resultSorter = new ExternalSorter<FsEvent>(3000, innerComparer);

                this.resultInput = resultSorter.GetSortedInput(
                       tempPathCleaner.TempDir, analyzer);

            }

            #region IInputProvider Members

            public IDisposableInputConveyer<FsEvent> CreateInput()
            {
                return this.resultInput.CreateInput();
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                this.Dispose(true);
                System.GC.SuppressFinalize(this);
            }
            /// <summary>
            /// The cleaner is disposed last, after both sorted inputs that were given its
            /// directory.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if(disposing)
                {
                    if (this.analyzedEvents != null) this.analyzedEvents.Dispose();
                    if (resultInput != null) resultInput.Dispose();
                    if (tempPathCleaner != null) tempPathCleaner.Dispose();
                }
            }
            #endregion

        }

        /// <summary>
        /// Creates the producers if needed, compares the snapshots with the log events and writes
        /// every resulting event to both producers. The chains alone decide what each one passes
        /// on.
        /// </summary>
        public void PerformAnalysis(ILogProvider analyzedLogs, IInputProvider<FSObject> origSnapshot, IInputProvider<FSObject> diffSnapshot, IFilter<FsEvent> filter, bool initializationFinished)
        {
            this.CheckSettings();//to check if the conveyers are created

            
            
            // This directory is only the parent, because ResultIterator creates its own random
            // subdirectory inside it.
            string tempDir = Funcs.Combine(tempExtractionSpace, System.IO.Path.GetRandomFileName());
            Funcs.CreateDirectory(tempDir);

            bool comparisonFinished = false;

            // comparisonFinished is false here and is passed both to the comparer and as the
            // ResultIterator's initializationFinished argument. The method's own
            // initializationFinished only decides whether the producers are flushed at the end.
            SnapshotComparer comparer = new SnapshotComparer(origSnapshot, diffSnapshot, filter, comparisonFinished);


            using (ResultIterator result = new ResultIterator(
                tempDir,
                comparer,
                new LogsToAnalyzedEvents(analyzedLogs, this.pathHelper, this.filterProvider),
                innerComparer,
                comparisonFinished))
            {
                foreach (FsEvent elem in new ConveyerToReader<FsEvent>(result))
                {

                    // Each event goes to the access chain before the change chain.
                    this.accessProducer.Write(elem);

                    this.changesProducer.Write(elem);

                }
            }

            // When initialization is not finished, the producers are not flushed, so anything the
            // chains hold waits for a later call.
            if (initializationFinished)
                this.Flush();
        }


        /// <summary>
        /// Flushes the change and access producers
        /// </summary>
        public void Flush()
        {
            // Calling CheckSettings first lets Flush run before any analysis. The change chain is
            // flushed before the access chain.
            this.CheckSettings();
            this.changesProducer.Flush();
            this.accessProducer.Flush();
        }




        /// <summary>
        /// Runs the same sort, analyze and sort steps as ResultIterator, but with a time comparer
        /// and initializationFinished set to false. It writes to the given output and removes the
        /// sorters and temporary files in finally, even when writing fails.
        /// </summary>
        void SortEvents(SnapshotComparer comparer,  IInputProvider<AnalyzedEvent> input, IOutputConveyer<FsEvent> output)
        {

            TempPathCleaner tempPathCleaner = null;
            ExternalSorter<AnalyzedEvent>.ISortedInput analyzedEvents = null;
            ExternalSorter<FsEvent>.ISortedInput resultInput = null;
            try
            {
               tempPathCleaner = new TempPathCleaner(Funcs.Combine(tempExtractionSpace, System.IO.Path.GetRandomFileName()));
                

                Funcs.CreateDirectory(tempPathCleaner.TempDir);



                var aeSorter = new ExternalSorter<AnalyzedEvent>(3000, new AEPathComparer());

                analyzedEvents = aeSorter.GetSortedInput(tempPathCleaner.TempDir, input);

                var analyzer = new StreamedAnalyzer(analyzedEvents, comparer, false);

                var resultSorter = new ExternalSorter<FsEvent>(3000, new FsEventByTimeComparer());

                resultInput = resultSorter.GetSortedInput(
                       tempPathCleaner.TempDir, analyzer);
                
                foreach (FsEvent rec in new ConveyerToReader<FsEvent>(resultInput))
                {
                    output.Write(rec);
                }
            }
            finally
            {
                if (analyzedEvents != null) analyzedEvents.Dispose();
                if (resultInput != null) resultInput.Dispose();

                if (tempPathCleaner != null) tempPathCleaner.Dispose();
            }
        }



    }



}
