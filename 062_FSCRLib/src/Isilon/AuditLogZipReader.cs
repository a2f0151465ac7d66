/*
 * Reads and writes compressed audit logs whose content is a series of top-level <Data> XML
 * elements, each handled as one raw string. On the reading side, the serializer provider gives
 * ZipReader2 a conveyer that pulls one whole <Data> element per Read. Its ToByteArray is not
 * supported. On the writing side, AuditLogZipWriter passes strings to a ZipWriter, which opens its
 * single entry on the first Write.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;
using FSCRLib.Streams.Util.Writers;
using Ellavan.Common;
using Ellavan.Common.Compression;

namespace FSCRLib.Isilon
{
    class AuditLogZipReader : ZipReader2<string>
    {
        private sealed class SerializerProvider : IBinarySerializer2<string>
        {
            public IDisposableInputConveyer<string> GetInputConveyer(Stream input)
            {
                return new ReaderInputConveyer(input);
            }

            public byte[] ToByteArray(string value)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns each &lt;Data&gt; element's full markup as a string, and null when the next
        /// content is anything else or the XML is broken.
        /// </summary>
        private sealed class ReaderInputConveyer : DisposableInputConveyer<string>
        {
            private readonly Stream _inputStream;
            private StreamReader _textReader;
            private XmlReader _reader;
            private bool _initialized = false;

            public ReaderInputConveyer(Stream inputStream)
            {
                _inputStream = inputStream;
            }

            /// <summary>
            /// Fragment conformance allows many top-level elements in one stream, a null resolver
            /// stops external resources from being fetched, and CheckCharacters false lets
            /// characters that XML forbids pass through.
            /// </summary>
            private void InitStream()
            {
                if (_initialized)
                    return;

                _textReader = new StreamReader(_inputStream, Encoding.UTF8);
                var settings = new XmlReaderSettings();
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                settings.XmlResolver = null;
                settings.CheckCharacters = false;
                _reader = XmlReader.Create(_textReader, settings);

                _initialized = true;
            }

            public override string Read()
            {
                InitStream();

                string r = null;
                // IsStartElement skips whitespace to the next content node, and ReadOuterXml then
                // moves past the element, so each call starts at the following one.
                if (_reader.IsStartElement("Data"))
                {
                    try
                    {
                        r = _reader.ReadOuterXml();
                    }
                    catch (XmlException e)
                    {
                        var fileStream = _textReader.BaseStream as FileStream;
                        // Logs the file name, or the stream's type text when the base stream is
                        // not a file, together with both end-of-data flags.
                        Tracer.TraceFormatInfo("{0}|{1}|{2}|{3}", fileStream?.Name ?? _textReader.BaseStream.ToString(), e, _reader.EOF, _textReader.EndOfStream);
                        return null;
                    }
                }
                return r;
            }

            protected override void Dispose(bool disposing)
            {
                // Disposing the StreamReader also disposes the stream it wraps.
                if (_textReader != null)
                {
                    _textReader.Dispose();
                }
            }
        }
    }



    /// <summary>
    /// Strings go through StringToBinary into a zip at compression level 1.
    /// </summary>
    class AuditLogZipWriter : IOutputConveyer<string>, IDisposable
    {
        private ZipWriter<string> _writer;
        private bool _initialized = false;

        public AuditLogZipWriter(string fileName)
        {
            _writer = new ZipWriter<string>(fileName, new StringToBinary());
            _writer.CompressionLevel = 1;
        }

        public string FullFileName { get => _writer.FullFileName; }

        /// <summary>
        /// Creates the entry lazily, so a writer that never gets a Write adds no entry. The entry
        /// takes the archive's own name without its directory, so "C:\logs\a.zip" gets the entry
        /// "a.zip".
        /// </summary>
        private void Init()
        {
            if (_initialized)
                return;

            string shortFn = Path.GetFileName(_writer.FullFileName);
            _writer.PutEntry(shortFn);
            _initialized = true;
        }

        public void Write(string value)
        {
            Init();

            _writer.Write(value);
        }

        public void Flush()
        {
            _writer.Flush();
        }

        public void Close()
        {
            _writer.Close();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed writer is released, and only when called from Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_writer != null)
                {
                    _writer.Dispose();
                }
            }
        }
    }
}
