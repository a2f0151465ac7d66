/*
 * Reads event XML, one event element at a time, from a file or stream holding a sequence of event
 * fragments. EtwXmlReader is the input provider: ReadEvents hands it to ConveyerToReader, and
 * CreateInput opens the file and wraps it in an EtwXmlReaderInput. That input sets itself up on
 * its first Read. It decodes UTF-8, passes the text through WellFormingTextReader when invalid
 * indexes are given, and skips the enclosing root element when wrapping is requested. The static
 * helpers build on ReadEvents to take the first record, resume after a stored position, or test
 * whether a position is present.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using FSCRLib.Streams.Util.Readers;
using FSCRLib.Streams.Util;
using FSCRLib.EventAnalysis;

namespace FSCRLib.EventLogManagement
{
    internal class EtwXmlReader: IInputProvider<string>
    {
        /// <summary>
        /// True when the events sit inside one mass-events root element that must be entered before
        /// the first event can be read.
        /// </summary>
        private bool _needWrap = false;
        private ICollection<int> _invalidIndexes;
        private string _fileName;

        public EtwXmlReader(string fileName, bool needWrap, ICollection<int> invalidIndexes)
        {
            _fileName = fileName;
            _needWrap = needWrap;
            // The List constructor copies the indexes, so later changes to the caller's collection
            // do not reach inputs created afterwards.
            _invalidIndexes = new List<int>(invalidIndexes);
        }

        public IEnumerable<string> ReadEvents()
        {
            return new ConveyerToReader<string>(this);
        }

        /// <summary>
        /// Entry point for callers that already hold an open stream, such as the zip reader;
        /// wrapping is chosen by the caller.
        /// </summary>
        internal static IDisposableInputConveyer<string> ReadEvents(Stream stream, bool needWrap, ICollection<int> invalidIndexes)
        {
            return new EtwXmlReaderInput(stream, needWrap, invalidIndexes);
        }

        public IDisposableInputConveyer<string> CreateInput()
        {
            // FileMode.Open makes a missing file throw here; the stream then belongs to the
            // conveyer and is closed with its StreamReader.
            return new EtwXmlReaderInput(new FileStream(_fileName, FileMode.Open), _needWrap, _invalidIndexes);
        }

        private sealed class EtwXmlReaderInput : DisposableInputConveyer<string>
        {
            private Stream _eventStream;
            private StreamReader _reader;
            private XmlReader _xmlReader;

            private bool _needWrap = false;
            private ICollection<int> _invalidIndexes = new List<int>();

            private bool _initialized = false;

            public EtwXmlReaderInput(Stream stream, bool needWrap, ICollection<int> invalidIndexes)
            {
                _eventStream = stream;
                _needWrap = needWrap;
                _invalidIndexes = invalidIndexes;
            }

            /// <summary>
            /// Called at the start of every Read, so setup happens lazily and only once per input.
            /// </summary>
            private void Init()
            {
                if (_initialized)
                    return;

                this._reader = new StreamReader(_eventStream, System.Text.Encoding.UTF8);
                // Fragment conformance accepts several top-level event elements with no single
                // root; a null resolver turns off external resolution; CheckCharacters false lets
                // characters outside XML's allowed range through instead of throwing.
                var xmlSets = new XmlReaderSettings()
                {
                    ConformanceLevel = ConformanceLevel.Fragment,
                    XmlResolver = null,
                    CheckCharacters = false,
                };
                if (_invalidIndexes.Count > 0)
                    _xmlReader = XmlReader.Create(new WellFormingTextReader(_reader, _invalidIndexes), xmlSets);
                else
                    _xmlReader = XmlReader.Create(_reader, xmlSets);

                if (_needWrap)
                {
                    // Read moves onto the first node, then ReadStartElement checks that it is the
                    // root element and steps inside it, throwing XmlException if the name differs.
                    _xmlReader.Read();
                    _xmlReader.ReadStartElement(EventLogPatterns.MassEventsRootName);
                }

                _initialized = true;

            }
            public override string Read()
            {
                Init();

                string s = null;
                // IsStartElement skips whitespace and similar nodes before testing the name, so
                // end of input, the root's closing tag or any other element all give null, which
                // ends the sequence.
                if (_xmlReader.IsStartElement(EventLogPatterns.SingleEventRootName))
                {
                    try
                    {
                        // ReadOuterXml returns the whole event element and leaves the reader after
                        // it, ready for the next call.
                        s = _xmlReader.ReadOuterXml();
                    }
                    catch (XmlException x)
                    {
                        var stream = _reader.BaseStream as FileStream;
                        Tracer.TraceFormatInfo("[{0}] could not be read as xml event, the reason: {1}, EOF: {2}, reader eof: {3}",
                            stream != null ? stream.Name : _reader.BaseStream.ToString(), x, _xmlReader.EOF, _reader.EndOfStream);
                        // A malformed event gives null just like end of input, so reading stops at
                        // it instead of skipping to the next event.
                        return null;
                    }
                }
                return s;
            }

            protected override void Dispose(bool disposing)
            {
                if (this._reader != null)
                    this._reader.Dispose();
            }
        }

        /// <summary>
        /// Counts events from 1 and skips each one whose time written is earlier than elp's, or
        /// whose ordinal is not above elp.RecordNumber. Once one event passes both tests, every
        /// later event is yielded unchecked. For elp (5, t), at least the first five events are
        /// skipped.
        /// </summary>
        public IEnumerable<string> ReadEvents(EventLogPosition elp)
        {
            ulong num = 0;
            // == compares both fields, so Initial, which is (0, MinValue), disables skipping
            // entirely.
            bool findElp = elp != EventLogPosition.Initial;

            foreach (string s in this.ReadEvents())
            {
                num++;

                if (findElp)
                {
                    if (XmlEventBase.GetEventTw(s) < elp.TimeWritten || num <= elp.RecordNumber)
                        continue;

                    findElp = false;
                }

                yield return s;
            }
        }

        internal static string GetFirstRecord(string fileName, bool needWrap, ICollection<int> invInd)
        {
            string res = null;
            var etwreader = new EtwXmlReader(fileName, needWrap, invInd);

            foreach (string s in etwreader.ReadEvents())
            {
                res = s;
                break;
            }

            return res;
        }

        /// <summary>
        /// Gives Initial for an empty source. If the first event has no record id, 1 is used in its
        /// place.
        /// </summary>
        internal static EventLogPosition GetFirstRecordPosition(string fileName, bool needWrap, ICollection<int> invInd)
        {
            var lastXml = GetFirstRecord(fileName, needWrap, invInd);
            if (lastXml == null)
                return EventLogPosition.Initial;

            ulong id;
            if (!XmlEventBase.TryGetEventRecordId(lastXml, out id))
                id = 1;
            
            return new EventLogPosition(id, XmlEventBase.GetEventTw(lastXml));
        }

        /// <summary>
        /// Returns true on the first event whose record id equals elp's and whose time written is
        /// less than one second from elp's in either direction. The ordinal stands in for a missing
        /// id. Example: elp (7, 12:00:00.4) matches id 7 at 12:00:00. Without a match, the whole
        /// source is read.
        /// </summary>
        internal bool FindPosition(EventLogPosition elp)
        {
            string lastxml = null;
            ulong num = 1;
            foreach (var s in this.ReadEvents())
            {
                lastxml = s;

                ulong recid;
                if (!XmlEventBase.TryGetEventRecordId(lastxml, out recid))
                    recid = num;

                if (elp.RecordNumber == recid && (elp.TimeWritten - XmlEventBase.GetEventTw(lastxml)).Duration() < TimeSpan.FromSeconds(1))
                    return true;

                num++;
            }
            return false;
        }
     }
}
