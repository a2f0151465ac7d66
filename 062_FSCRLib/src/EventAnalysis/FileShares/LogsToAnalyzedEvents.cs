/*
 * Turns the audit logs of every node in the log provider into one stream of analyzed file-share
 * change events, ordered by event time. On the first CreateInput call it builds one
 * SecurityEventAnalyzer per node, each reading that node's log through a FileShareModifyFilter
 * bound to the current server item, and merges them with a ConveyerMerger using
 * EventByTimeComparer. Every CreateInput call then wraps a new input from that merged provider in
 * an AnalyzedEventReader. The reader turns each FileShareModifyEvent into an AnalyzedEvent using
 * the shared identity translator and its own SddlParser.
 */
using System.Collections.Generic;
using FSCRLib.EventCollectStatus;
using FSCRLib.TaskInfo.Version2;
using EllaVan.Parsers;
using FSCRLib.ServerAnalysis;
using FSCRLib.Streams.Util;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Omits;
using FSCRLib.Streams.Util.Readers;
using FSCRLib.EventAnalysis.Filters;

namespace FSCRLib.EventAnalysis.FileShares
{
	internal class LogsToAnalyzedEvents : IInputProvider<AnalyzedEvent>
	{
		#region Constructors

		public LogsToAnalyzedEvents(ILogProvider log, IIdentityTranslator identityTranslator, NameResolver nameResolver, BaseNode currentServerItem)
		{
			this.log = log;
			this.identityTranslator = identityTranslator;
			this.nameResolver = nameResolver;
			this.currentServerItem = currentServerItem;
		}

		#endregion

		private ILogProvider log;
		private IIdentityTranslator identityTranslator;
		private NameResolver nameResolver;
		private BaseNode currentServerItem;
		/// <summary>
		/// Built once by CreateInputProvider on first use and reused by every later CreateInput
		/// call, so log.Nodes is enumerated only that first time.
		/// </summary>
		private IInputProvider<FileShareModifyEvent> modifyEventInputProvider;

		#region IInputProvider<AnalyzedEvent> Members

		public IDisposableInputConveyer<AnalyzedEvent> CreateInput()
		{
			if (this.modifyEventInputProvider == null)
			{
				this.CreateInputProvider();
			}
            // Each call takes its own conveyer from the merged provider, and the caller owns the
            // returned reader; disposing it disposes that conveyer.
            return new AnalyzedEventReader(this.modifyEventInputProvider.CreateInput(), this.identityTranslator, this.nameResolver);
		}

		#endregion

		private void CreateInputProvider()
		{
			BaseNode server = null;

			List<IInputProvider<FileShareModifyEvent>> providerList = new List<IInputProvider<FileShareModifyEvent>>();
			foreach (BaseNode item in log.Nodes)
			{
				server = item;
				log.GetLogType(server);
				// Each node gets its own analyzer: the node is passed as the analyzer's server,
				// while the filter is always bound to currentServerItem.
				SecurityEventAnalyzer fileStreamProvider = new SecurityEventAnalyzer(log.GetInput(server), new FileShareModifyFilter(currentServerItem), server);
				providerList.Add(fileStreamProvider);
			}
			// The per-node streams are interleaved by event time rather than read one node after
			// another.
			modifyEventInputProvider = new ConveyerMerger<FileShareModifyEvent>(providerList, new EventByTimeComparer<FileShareModifyEvent>());
		}

        /// <summary>
        /// Adapts the merged FileShareModifyEvent stream into AnalyzedEvent objects, one output per
        /// input event.
        /// </summary>
        private class AnalyzedEventReader : DisposableInputConveyer<AnalyzedEvent>
        {
            private IDisposableInputConveyer<FileShareModifyEvent> input;
            private IIdentityTranslator identityTranslator;
            private SddlParser sddlParser;

            public AnalyzedEventReader(IDisposableInputConveyer<FileShareModifyEvent> input, IIdentityTranslator identityTranslator, NameResolver nameResolver)
            {
                this.input = input;
                this.identityTranslator = identityTranslator;
                // Each reader gets its own parser, built on the shared name resolver.
                this.sddlParser = new SddlParser(nameResolver);
            }

            public override AnalyzedEvent Read()
            {
                while (true)
                {
                    IEvent item = input.Read();
                    if (item == null)
                    {
                        // A null from the input ends the stream and is passed on unchanged.
                        return null;
                    }
                    FileShareModifyEvent    ev = item as FileShareModifyEvent;

                    if (ev != null)
                    {
                        return new AnalyzedEvent(ev, identityTranslator, sddlParser);
                    }
                }
            }

            /// <summary>
            /// Only the wrapped input is released; the identity translator and name resolver come
            /// from outside and are left alone.
            /// </summary>
            protected override void Dispose(bool managed)
            {
                if (managed)
                {
                    if (input != null)
                    {
                        input.Dispose();
                    }
                }
            }
        }
    }
}
