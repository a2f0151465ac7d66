/*
 * Turns one node's event input into a filtered stream of file events that is built only when first
 * read. The constructor stores a factory that wraps the input in a FileEventProducer for the node
 * and, when a filter is given, passes it through that filter. Each CreateInput returns a new
 * AnalyzeInput that runs the factory on its first Read, so every input gets its own pipeline.
 */
using System;

using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.EventAnalysis
{
    class SecurityEventAnalyzer: IInputProvider<FileEvent>
    {
        private readonly Func<IDisposableInputConveyer<FileEvent>> create;

        private class AnalyzeInput: DisposableInputConveyer<FileEvent>
        {
            private bool isCreated;
            private readonly SecurityEventAnalyzer analyzer;
            private IDisposableInputConveyer<FileEvent> fileEvents = null;

            public AnalyzeInput(SecurityEventAnalyzer analyzer)
            {
                this.analyzer = analyzer;
            }

            /// <summary>
            /// Runs the factory at most once per instance, and later reads reuse the same conveyer.
            /// </summary>
            private void Create()
            {
                if (isCreated)
                    return;


                fileEvents = analyzer.create();

                isCreated = true;
            }
            public override FileEvent Read()
            {
                this.Create();
                return fileEvents.Read();
            }

            #region IDisposable Members

            /// <summary>
            /// fileEvents stays null until the first Read, so an input disposed before being read
            /// has nothing to release.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (fileEvents != null)
                    {
                        fileEvents.Dispose();
                    }
                }
            }

            #endregion

        }
        public SecurityEventAnalyzer(
            IInputProvider<IEvent> inputConveyer, 
            IFilter<FileEvent> filter, 
            ServerAnalysis.BaseNode node)
        {
            this.create = delegate() {
                FileEventProducer convert = new FileEventProducer(inputConveyer, node);
                IInputProvider<FileEvent> end;

                if(filter != null)
                {
                    end = filter.CreateInputProvider(convert);                    
                }
                else
                    end = convert;

                return end.CreateInput();
            };
        }
        #region IInputProvider Members

        public IDisposableInputConveyer<FileEvent> CreateInput() 
        {
            return new AnalyzeInput(this);
        }

        #endregion
    }
}
