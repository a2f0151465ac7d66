/*
 * Reads the security logs of every node as one time-ordered stream and expands each file event
 * into the analyzed events for its paths. On the first CreateInput it builds one
 * SecurityEventAnalyzer per node from the log provider, with that node's filter, and merges them
 * with a time comparer. Later calls reuse the merged provider. ReaderWrapper pulls file events one
 * at a time and hands out the converted results one by one.
 */
using System;

using System.Collections.Generic;

using FSCRLib.EventAnalysis.Paths;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;

namespace FSCRLib.EventAnalysis.Snapshots
{
    internal class LogsToAnalyzedEvents: IInputProvider<AnalyzedEvent>
    {
        private ILogProvider logProvider;
        private PathHelper pathHelper;
        private FilterProviderBase filterProvider;

        private IInputProvider<FileEvent> fileEvents = null;

        public LogsToAnalyzedEvents(ILogProvider logProvider, PathHelper pathHelper, FilterProviderBase filterProvider)
        {
            this.logProvider = logProvider;
            this.pathHelper = pathHelper;
            this.filterProvider = filterProvider;
        }


        #region IInputProvider Members

        public IDisposableInputConveyer<AnalyzedEvent> CreateInput()
        {
            // The merged provider is built once, so Nodes is read only on this first call.
            if (fileEvents == null)
                CreateLogReaders();

            return new ReaderWrapper(fileEvents.CreateInput(), pathHelper);
        }

        #endregion

        private void CreateLogReaders()
        {
            List<IInputProvider<FileEvent>> analyzedLogs = new List<IInputProvider<FileEvent>>();

            foreach (var node in logProvider.Nodes)
            {
                WinLog logType = logProvider.GetLogType(node);
                // The filter is looked up for each node together with that node's log type.
                var log = new SecurityEventAnalyzer(logProvider.GetInput(node), filterProvider.GetFileEventFilter(node, logType), node);
                analyzedLogs.Add(log);
            }
            this.fileEvents = new ConveyerMerger<FileEvent>(analyzedLogs, new EventByTimeComparer<FileEvent>());
        }

        class ReaderWrapper : DisposableInputConveyer<AnalyzedEvent>
        {
            IDisposableInputConveyer<FileEvent> input;
            List<AnalyzedEvent> responses = new List<AnalyzedEvent>();// list of the responses for the current AE - should be cleaned every time new AE is read
            /// <summary>
            /// Index of the next buffered response to return, reset to zero for each new file
            /// event.
            /// </summary>
            int position;

            PathHelper pathHelper;

            public ReaderWrapper( IDisposableInputConveyer<FileEvent> input, PathHelper pathHelper)
            {
                this.input = input;
                this.pathHelper = pathHelper;

            }

            /// <summary>
            /// Reads the next event and prepares its responses
            /// </summary>
            /// <returns>false - no rows</returns>
            private bool ProcessEvent()
            {

                FileEvent currentEvent = input.Read();
                
                if (currentEvent == null)
                    return false;

                AnalyzedEvent enriched = new AnalyzedEvent(currentEvent);

                responses.Clear();
                // ConvertLocalPaths may return any number of results for one event, including
                // none.
                responses.AddRange(pathHelper.ConvertLocalPaths(enriched, enriched.ExtEvent.Node));
                position = 0;//set on start
                return true;

            }


            
            /// <summary>
            /// Returns buffered results before reading more, and the loop skips events that convert
            /// to no results. Example: if events A, B and C give two, zero and one results, reads
            /// return A1, A2 and C1, then null once the input is exhausted.
            /// </summary>
            public override AnalyzedEvent Read()
            {
                if (position < responses.Count)
                    return responses[position++];
                while(ProcessEvent())
                {
                    if (position < responses.Count)
                        return responses[position++];
                }
                return null;
            }


            #region IDisposable Members

            protected override void Dispose(bool disposing)
            {
                if(disposing)
                {
                    if(input != null)
                    {
                        input.Dispose();
                        
                    }
                }
            }

            #endregion
        }


    }
}
