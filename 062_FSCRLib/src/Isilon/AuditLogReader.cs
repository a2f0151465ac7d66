/*
 * Reads Isilon audit log files, either plain or gzip-compressed, as a sequence of framed binary
 * records and turns each JSON payload into an XmlDocument. CreateInput opens the file and hands
 * the stream to a private conveyer. On each Read the conveyer scans for a marker, reads a
 * big-endian length, the payload and a CRC, and converts only payloads whose CRC matches.
 * ReadEvents(position), FindPosition and GetFirstRecordPosition each reread the file from its
 * start. They count records from 1 and compare event times, to resume after a saved position or to
 * check one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using FSCRLib.DataCollectors;
using FSCRLib.EventAnalysis.Filters;
using FSCRLib.EventLogManagement;
using FSCRLib.Isilon.PlatformApi;
using FSCRLib.Streams;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;
using Ellavan.Common;
using Ellavan.Common.Compression;
using Ellavan.Common.Compression.Zlib;
using Ellavan.Common.Compression.Zlib.Checksum;

namespace FSCRLib.Isilon
{
    /// <summary>
    /// Provides the input for ReadEvents; every public read starts a fresh pass over the file named
    /// in the constructor.
    /// </summary>
    class AuditLogReader : IInputProvider<XmlDocument>
    {
        private string _name;
        private bool _useGZipStream;
        private EventParseConfig _parseConfig = new EventParseConfig();

        public AuditLogReader(string name, bool useGZipStream)
        {
            _name = name;
            _useGZipStream = useGZipStream;
        }

        public IEnumerable<XmlDocument> ReadEvents()
        {
            return new ConveyerToReader<XmlDocument>(this);
        }

        /// <summary>
        /// Parses the record layout: a three-byte marker, one further byte, a two-byte big-endian
        /// length, that many payload bytes, then a four-byte big-endian CRC of the payload.
        /// </summary>
        private class ReaderInputConveyer : DisposableInputConveyer<XmlDocument>
        {
            private Stream _inputStream;
            private BinaryReader _reader;
            private bool _initialized = false;
            /// <summary>
            /// Rolling window of the last four bytes read; it is a field, so its contents carry
            /// over from one Read call to the next.
            /// </summary>
            private uint _readInt = 0;
            private JSonHelper _jsonHelper = new JSonHelper();
            private Crc32 _crc = new Crc32();

            public ReaderInputConveyer(Stream inputStream)
            {
                _inputStream = inputStream;
            }

            /// <summary>
            /// Builds the BinaryReader on the first Read rather than in the constructor.
            /// </summary>
            private void InitStream()
            {
                if (_initialized)
                    return;

                _reader = new BinaryReader(_inputStream);
                _initialized = true;
            }

            public override XmlDocument Read()
            {
                InitStream();
                while (true)
                {
                    byte[] bytes = null;
                    try
                    {
                        // Each byte is shifted in and the top byte falls out of the uint, so the
                        // shifted-down value holds the three bytes before the newest one; the loop
                        // stops once they equal the marker, consuming that extra byte as well.
                        while (((_readInt = (_readInt << 8) + _reader.ReadByte()) >> 8) != 0x00BEEFFA)
                        {
                        }

                        // BinaryReader reads little-endian, and HostToNetworkOrder swaps bytes on
                        // such hosts, so bytes 0x01 0x02 give 0x0201 and then 258; the ushort cast
                        // keeps lengths above 32767 positive.
                        var dataSize = (ushort)IPAddress.HostToNetworkOrder(_reader.ReadInt16());
                        bytes = _reader.ReadBytes(dataSize);

                        // Read in the same big-endian way as the length, then compared with a
                        // CRC-32 recomputed over exactly the payload bytes.
                        var crc = (uint)IPAddress.HostToNetworkOrder(_reader.ReadInt32());

                        _crc.Reset();
                        _crc.Update(bytes);

                        if (crc != _crc.Value)
                        {
                            Tracer.TraceFormatInfo("Ошибка разбора события {0}:{1}", Encoding.UTF8.GetString(bytes), "crc - неверен");
                            // A bad record is logged and skipped, and scanning resumes for the
                            // next marker.
                            continue;
                        }
                    }
                    catch (EndOfStreamException)
                    {
                        // Running out of bytes anywhere inside a record ends the sequence with
                        // null, so a truncated final record is dropped silently.
                        return null;
                    }

                    try
                    {
                        // The stream overload is tried first; only an XmlException falls back to
                        // the byte-array overload.
                        try
                        {
                            using (MemoryStream stream = new MemoryStream(bytes))
                            {
                                return _jsonHelper.ConvertJsonToXml(stream, Encoding.UTF8);
                            }
                        }
                        catch (XmlException)
                        {
                            return _jsonHelper.ConvertJsonToXml(bytes, Encoding.UTF8);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any other parse failure is logged with the payload text, and the loop
                        // moves on to the next record instead of stopping.
                        Tracer.TraceFormatInfo("Ошибка разбора события {0}:{1}", Encoding.UTF8.GetString(bytes), e);
                    }
                }
            }


            /// <summary>
            /// Closing the BinaryReader also closes the stream it was given.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if(_reader != null)
                {
                    _reader.Close();
                }
            }
        }
        
        /// <summary>
        /// Wraps a stream the caller supplies; disposing the conveyer after a Read closes that
        /// stream.
        /// </summary>
        internal static IDisposableInputConveyer<XmlDocument> ReadEvents(Stream input)
        {
            return new ReaderInputConveyer(input);
        }

        public IDisposableInputConveyer<XmlDocument> CreateInput()
        {
            if (!_useGZipStream)
            {
                FileStream inputStream = null;
                try
                {
                    // FileShare.Read lets other processes keep reading the log while it is open
                    // here.
                    inputStream = new FileStream(_name, FileMode.Open, FileAccess.Read, FileShare.Read);
                    return new ReaderInputConveyer(inputStream);
                }
                catch (Exception)
                {
                    // If the conveyer cannot be built, the just-opened file is released before
                    // rethrowing.
                    inputStream?.Dispose();
                    throw;
                }
            }
            else
            {
                return new ReaderInputConveyer( new GZipStream(_name, CompressionMode.Decompress, CompressionLevel.Default) );
            }
        }

        /// <summary>
        /// Yields only the records that come after the saved position. Records are counted from 1,
        /// and while checkDateTime is set each record is skipped. The flag clears at the first
        /// record whose time is at least TimeWritten and whose count is at least RecordNumber; that
        /// record is skipped too. For example, with RecordNumber 3 and all times late enough,
        /// records 1 to 3 are skipped and 4 onward are yielded.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public IEnumerable<XmlDocument> ReadEvents(EventLogPosition position)
        {
            ulong postion = 0;
            using (IEnumerator<XmlDocument> iter = ReadEvents().GetEnumerator())
            {
                XmlDocument e = null;
                // The Initial position skips nothing and yields every record.
                bool checkDateTime = position != EventLogPosition.Initial;
                while (iter.MoveNext())
                {
                    e = iter.Current;
                    postion++;

                    if (checkDateTime)
                    {
                        if(IsilonEvent.GetEventTw(e) >= position.TimeWritten)
                        {
                            if (postion >= position.RecordNumber)
                            {
                                checkDateTime = false;
                            }
                        }
                        continue;
                    }

                    yield return e;
                }
            }
        }

        /// <summary>
        /// Returns the first parsed record, or null when the file has none.
        /// </summary>
        internal static XmlDocument GetFirstRecord(string name, bool useGZipStream)
        {
            AuditLogReader reader = new AuditLogReader(name, useGZipStream);
            foreach (XmlDocument doc in reader.ReadEvents())
            {
                return doc;
            }
            return null;
        }

        /// <summary>
        /// Returns Initial for an empty file or a null first item.
        /// </summary>
        internal static EventLogPosition GetFirstRecordPosition(string name, bool useGZipStream)
        {
            ulong numberOfRecords = 1;
            XmlDocument lastRec = null;

            AuditLogReader reader = new AuditLogReader(name, useGZipStream);
            using (IEnumerator<XmlDocument> iter = reader.ReadEvents().GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    lastRec = iter.Current;
                    if (lastRec != null)
                    {
                        // Otherwise the count starts at 1 and is incremented once, so the result
                        // always has RecordNumber 2 and the first record's time.
                        numberOfRecords++;
                        DateTime eventTime = IsilonEvent.GetEventTw(lastRec);
                        return new EventLogPosition(numberOfRecords, eventTime);
                    }
                    return EventLogPosition.Initial;
                }
            }
            
            return EventLogPosition.Initial;
        }

        /// <summary>
        /// Walks records from the start with 1-based numbering. It returns true only if the record
        /// at RecordNumber has a time that ChangeTimeComparer.SameSecond matches with TimeWritten,
        /// and false if the file holds fewer records.
        /// </summary>
        internal bool FindPosition(EventLogPosition position)
        {
            ulong recPos = 1;
            XmlDocument lastRec = null;
            foreach (XmlDocument rec in ReadEvents())
            {
                lastRec = rec;

                if (position.RecordNumber == recPos)
                {
                    DateTime dt = IsilonEvent.GetEventTw(lastRec);

                    return ChangeTimeComparer.SameSecond(position.TimeWritten, dt);
                }

                recPos++;
            }
            return false;
        }

    }
}
