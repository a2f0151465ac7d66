/*
 * Reads syslog text files, plain or gzip-compressed, as a sequence of lines, and locates positions
 * in them by record number and by the timestamp parsed from each line. CreateInput opens the file
 * and wraps the stream in the nested EnumerableReader, which returns one line per Read. ReadEvents
 * enumerates that input through ConveyerToReader, and each position helper walks that enumeration
 * from the first line on every call. SyslogZipReader reuses the stream-based reader for entries
 * inside zip archives, and SyslogZipWriter writes lines into a single zip entry named after the
 * output file.
 */
#region references
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using FSCRLib.EventLogManagement;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;
#endregion

namespace FSCRLib.Isilon
{
	#region class SyslogReader
	internal class SyslogReader : IInputProvider<string>
	{
		#region constructor
		public SyslogReader( string fileName, bool compressed )
		{
			_fileName = fileName;
			_isCompressed = compressed;
		}
		#endregion

		#region IInputProvider<string> methods
		public IEnumerable<string> ReadEvents()
		{
			return new ConveyerToReader<string>( this );
		}


        /// <summary>
        /// Lets callers that already hold an open stream, such as the zip reader below, read lines
        /// without a file name; disposing the result disposes the StreamReader built over the
        /// stream once a line has been read.
        /// </summary>
        internal static IDisposableInputConveyer<string> ReadEvents(Stream sr)
        {
            return new EnumerableReader(sr);
            
        }

        public IDisposableInputConveyer<string> CreateInput()
		{
			// An uncompressed file is opened with FileShare.Read so others can keep reading it; if
			// building the reader fails, the stream is disposed here before rethrowing, since the
			// caller never gets a handle to close it.
			if( !_isCompressed)
			{
				FileStream sr = null;
				try
				{
					sr =  new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
					return new EnumerableReader(sr);
				}
				catch
				{
					if (sr != null)
						sr.Dispose();
					throw;
				}
			}
			// Compressed files are read through a GZip decompression stream opened on the file
			// name.
			return new EnumerableReader(new Ellavan.Common.Compression.GZipStream(_fileName, Ellavan.Common.Compression.CompressionMode.Decompress, Ellavan.Common.Compression.CompressionLevel.DefaultCompression));
		}

		public IEnumerable<string> ReadEvents( EventLogPosition startPosition )
		{
			// While onStartPosition is true, lines are skipped; an Initial position means every
			// line is yielded from the first one.
			bool onStartPosition = (startPosition != EventLogPosition.Initial);
			ulong recordNumber = 0;
			foreach (var logRecord in ReadEvents())
			{
				++recordNumber;

				if (onStartPosition)
				{
					DateTime timeWritten;
					if (!IsilonSyslogEvent.TryGetEventTw(logRecord, CssParseConfig.TimeStampOffset, CssParseConfig.TimeStampFormat, out timeWritten) ||
                        timeWritten < startPosition.TimeWritten || recordNumber <= startPosition.RecordNumber
						)
						continue;

					onStartPosition = false;
				}
				

				yield return logRecord;
			}
			yield break;
		}
		#endregion

		#region GetFirstRecord + GetFirstRecordPosition
		internal static string GetFirstRecord(string fileName, bool compressed, bool notEmpty)
		{
			var fsCollectionSession = (new SyslogReader(fileName, compressed));

			foreach (var record in fsCollectionSession.ReadEvents())
			{
				// Without notEmpty the very first line is returned, whatever it holds; with it,
				// lines whose timestamp fails to parse are passed over. Null means no qualifying
				// line was found.
				if (!notEmpty) return record;

				DateTime dateTime;
				if (!IsilonSyslogEvent.TryGetEventTw(record, fsCollectionSession.CssParseConfig.TimeStampOffset, fsCollectionSession.CssParseConfig.TimeStampFormat, out dateTime))
					continue;

				{ return record; }
			}
			return null;
		}

		internal static EventLogPosition GetFirstRecordPosition(string fileName, bool compressed, bool notEmpty)
		{
			var fsCollectionSession = (new SyslogReader(fileName, compressed));
			ulong recordNumber = 1;
			foreach (string XmlRecord in fsCollectionSession.ReadEvents())
			{
				// A null line gives Initial, the same result as a file with no line carrying a
				// parsable timestamp.
				if (XmlRecord == null)
					return EventLogPosition.Initial;

				++recordNumber;
				DateTime dateTime;
				if (IsilonSyslogEvent.TryGetEventTw(XmlRecord, fsCollectionSession.CssParseConfig.TimeStampOffset, fsCollectionSession.CssParseConfig.TimeStampFormat, out dateTime))
				{
					return new EventLogPosition(recordNumber, dateTime);
				}
			}
			return EventLogPosition.Initial;
		}
		#endregion


		#region Support
		/// <summary>
		/// Checks that the line at position.RecordNumber, counting from 1, carries a timestamp
		/// within one second of position.TimeWritten in either direction, since Duration drops the
		/// sign; false if the file is shorter or that line doesn't match.
		/// </summary>
		internal bool FindPosition(EventLogPosition position)
		{
			ulong recordNumber = 1;
			foreach (var line in this.ReadEvents())
			{
				if (position.RecordNumber == recordNumber)
				{
					DateTime dt;
					if (IsilonSyslogEvent.TryGetEventTw(line, CssParseConfig.TimeStampOffset, CssParseConfig.TimeStampFormat, out dt))
					{
						if ((position.TimeWritten - dt).Duration() < TimeSpan.FromSeconds(1))
						{
							return true;
						}
					}
				}
				++recordNumber;
			}

			return false;
		}
		#endregion

		#region class EnumerableReader
		class EnumerableReader : DisposableInputConveyer<string>
		{
			public EnumerableReader(Stream sr)
			{
                _stream = sr;
			}

            private Stream _stream;
            private StreamReader reader;

            private bool initialized;
            /// <summary>
            /// The StreamReader is created on the first Read rather than in the constructor, so
            /// Dispose only has a reader to close once reading has started.
            /// </summary>
            private void Initialize()
            {
                if (initialized)
                    return;
                this.reader = new StreamReader(_stream, Encoding.UTF8);
                initialized = true;

            }

            public override string Read()
			{
                Initialize();
				// ReadLine returns null at the end of the stream, which marks the end of input.
				return reader.ReadLine();
			}

			protected override void Dispose(bool disposing)
			{
				if (reader != null)
					reader.Dispose();
			}
		}

		#endregion


		#region fields
		/// <summary>
		/// Timestamp offset and format settings, shared by every timestamp check in this reader.
		/// </summary>
		private EventParseConfig CssParseConfig = new EventParseConfig();
		private string _fileName;
		private bool _isCompressed;
		#endregion
	}
	#endregion

	#region class SyslogZipReader
	class SyslogZipReader : ZipReader2<string>
	{
		/// <summary>
		/// Supplies line readers for zip entry streams; it only reads, so ToByteArray throws
		/// NotSupportedException.
		/// </summary>
		sealed class Converter2 : IBinarySerializer2<string>
		{
			public IDisposableInputConveyer<string> GetInputConveyer(Stream stream) { return SyslogReader.ReadEvents(stream); }
			public byte[] ToByteArray(string value) { throw new NotSupportedException(); }
		}
	}
	#endregion

	#region class SyslogZipWriter
	class SyslogZipWriter : IOutputConveyer<string>, IDisposable
	{
		#region fields
		private FSCRLib.Streams.Util.Writers.ZipWriter<string> _writer;
		private bool _initialized;
		#endregion


		#region constructor
		public SyslogZipWriter(string fileName)
		{
			_writer = new FSCRLib.Streams.Util.Writers.ZipWriter<string>(fileName, new DataCollectors.StringToBinary());
		}
		#endregion


		#region properties
		public string FullFileName { get { return _writer.FullFileName; } }
		#endregion

		#region HandleInitialized
		/// <summary>
		/// On the first Write, one zip entry is opened, named after the archive's own file name; no
		/// entry is opened if nothing is ever written.
		/// </summary>
		void HandleInitialized()
		{
			if (_initialized)
				return;
			_writer.PutEntry(Path.GetFileName(_writer.FullFileName));
			_initialized = true;
		}
		#endregion

		#region IOutputConveyer<string> Members
		public void Write(string value)
		{
			HandleInitialized();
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
		#endregion


		#region IDisposable Members
		public void Dispose()
		{
			Dispose( true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the wrapped writer is released, and only on an explicit Dispose; the finalizer path
		/// does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
				return;

			if (_writer != null)
				_writer.Dispose();
		}
		#endregion


	}
	#endregion
}
