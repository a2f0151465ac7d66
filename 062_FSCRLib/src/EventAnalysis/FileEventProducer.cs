/*
 * Adapts a stream of parsed events into FileEvent records tied to one node. Each Read pulls events
 * from the inner conveyer until one converts, skipping events with a non-file object type, Isilon
 * events that are not file events, and event types it does not handle. NetApp C-mode id 9999 and
 * Isilon renames become MoveFileEvent records. Null from the inner conveyer ends the stream.
 */
using System.Collections.Generic;

using FSCRLib.Isilon;
using FSCRLib.ServerAnalysis;
using FSCRLib.Streams.Util;

namespace FSCRLib.EventAnalysis
{
    class FileEventProducer : IInputProvider<FileEvent>
    {
        private readonly IInputProvider<IEvent> _provider;
        private readonly BaseNode _node;

        public FileEventProducer(IInputProvider<IEvent> provider, BaseNode node)
        {
            _provider = provider;
            _node = node;
        }

        public IDisposableInputConveyer<FileEvent> CreateInput()
        {
            // Each call opens a new inner conveyer, so separate inputs read the events
            // independently.
            return new ReadHandler(_provider.CreateInput(), _node);
        }

        private class ReadHandler : DisposableInputConveyer<FileEvent>
        {
            private IDisposableInputConveyer<IEvent> _eventReader;

            private readonly List<FileEvent> _queue = new List<FileEvent>();
            private readonly BaseNode _node;     

            public ReadHandler(IDisposableInputConveyer<IEvent> provider, BaseNode node)
            {
                _eventReader = provider;
                _node = node;            
            }

            public override FileEvent Read()
            {
                System.Diagnostics.Debug.WriteLine("Read event.");

                while (true)
                {
                    IEvent readEvent = _eventReader.Read();
                    if (readEvent == null) 
                    {
                        return null;
                    }

                    OAEvent fileEvent = readEvent as OAEvent;
                    if(fileEvent != null)
                    {
                        // File-share access events are returned without the object-type check that
                        // other OAEvent sources go through.
                        W2k8FileShareAccessEvent faEvent = fileEvent as W2k8FileShareAccessEvent;
                        if (faEvent != null)
                        {
                            return new FileEvent(_node, faEvent);
                        }
                        else
                        {
                            if (!FileEvent.ValidObjectType(fileEvent.ObjectType))
                                continue;
                            return new FileEvent(_node, fileEvent);
                        }
                    }
                    if (readEvent as NetAppCModeOaEvent != null)
                    {
                        NetAppCModeOaEvent wfe = (NetAppCModeOaEvent)readEvent;
                        // Id 9999 marks a move, which is built as a MoveFileEvent instead of a
                        // plain FileEvent.
                        if(wfe.EventId == 9999)
                            return new MoveFileEvent(_node, wfe);
                        return new FileEvent(_node, wfe); 
                    }
                    if (readEvent as IsilonEvent != null)
                    {
                        IsilonEvent fe = (IsilonEvent) readEvent;
                        // Isilon events that are not about files are dropped, and the loop reads
                        // the next one.
                        if (!fe.IsFileEvent())
                            continue;

                        //Если это событие переименования, то создаем для него особую запись
                        if(fe.OpCode == IsilonEvent.Operation.Rename) 
                            return new MoveFileEvent(_node, fe);
                        return new FileEvent(_node, fe);
                    }

                }
            }

            /// <summary>
            /// The inner conveyer is disposed only on explicit disposal, not from a finalizer path.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && _eventReader != null)
                    _eventReader.Dispose();
            }
        }
    }
}
