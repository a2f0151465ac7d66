/*
 * Writes FSObjects as text lines into a zip file with one entry, and sorts snapshot lines by path.
 * The writer opens the zip on the first Write or Flush and names the entry after the file. Close
 * flushes and closes it; Dispose calls Close only the first time. SortSnapshot reads lines with
 * SnapshotLineReader2 and sorts them with ExternalSorter. The comparison uses the unescaped path
 * before each line's first '#'. It writes the sorted lines to a zip at tmpFileName and returns how
 * many it wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Compression;
using FSCRLib;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;
using FSCRLib.Streams.Util.Writers;

namespace FSCRLib.DataCollectors
{
	internal class SnapshotWriter : IOutputConveyer<FSObject>, IDisposable
	{
		public SnapshotWriter(string fileName)
		{
			this._fileName = fileName;
		}

		private void _Open()
		{
			if (this._init)
			{
				return;
			}
			this._writer = new ZipWriter<string>(this._fileName, new StringToBinary());
			// The entry name is the target file's name without its directory part.
			this._writer.PutEntry(Path.GetFileName(this._fileName));
			this._init = true;
		}

		public void Write(FSObject item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			this._Open();
			this._writer.Write(item.ToString(this._escapeHelper));
			// Each item ends with a newline, so ReadLine on the reading side yields one FSObject
			// per line.
			this._writer.Write(Environment.NewLine);
		}

		public void Flush()
		{
			this._Open();
			this._writer.Flush();
		}

		public void Close()
		{
			this.Flush();
			this._init = false;
			this._writer.Close();
		}

		public static int SortSnapshot(string inputFileName, string tmpFileName, string outputFileName)
		{
			// ValueProvider reports each line's size in UTF-8 bytes, and BinarySerializer stores
			// and reloads lines for the sorter.
			var externalSorter = new ExternalSorter<SnapshotLine>(3000000, new SnapshotLineComparer(), new ValueProvider(), new BinarySerializer());
			int num = 0;
			IInputProvider<SnapshotLine> inputProvider = new SnapshotLineReader2(inputFileName);
			using (var zipWriter = new ZipWriter<SnapshotLine>(tmpFileName, new BinarySerializer()))
			{
				zipWriter.PutEntry(Path.GetFileName(tmpFileName));
				// The sorter is given outputFileName, but the sorted lines it yields are written
				// to tmpFileName.
				using (var sortedInput = externalSorter.GetSortedInput(outputFileName, inputProvider))
				{
					foreach (var item in new ConveyerToReader<SnapshotLine>(sortedInput))
					{
						zipWriter.Write(item);
						// The count is the number of lines written, which is also the method's
						// return value.
						num++;
					}
				}
			}
			return num;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (this._disposed)
			{
				return;
			}
			if (disposing)
			{
				this.Close();
			}
			this._disposed = true;
		}

		private bool _init;

		private readonly string _fileName;

		private bool _disposed;

		private readonly IEscapeHelper _escapeHelper = new CachedEscapeHelper();

		private ZipWriter<string> _writer;

		/// <summary>
		/// Keeps a line as UTF-8 bytes plus its unescaped path, which is the only key used for
		/// sorting.
		/// </summary>
		public class SnapshotLine
		{
			public SnapshotLine(string line)
			{
				this._binaryLine = System.Text.Encoding.UTF8.GetBytes(line);
				// For "dir/file#123" the path part is "dir/file"; a line with no '#' gives -1, and
				// Substring then throws.
				int num = line.IndexOf('#');
				this._unescapedPath = Funcs.UnescapeString(line.Substring(0, num));
			}

			public string UnescapedPath
			{
				get
				{
					return this._unescapedPath;
				}
			}

			public string Line
			{
				get
				{
					// The string is decoded again from the stored bytes on every access.
					return System.Text.Encoding.UTF8.GetString(this._binaryLine);
				}
			}

			public int BinaryLength
			{
				get
				{
					return this._binaryLine.Length;
				}
			}

			public void CopyToByteArray(byte[] buffer)
			{
				// The buffer must hold at least BinaryLength bytes, and copying starts at index 0.
				Array.Copy(this._binaryLine, buffer, this._binaryLine.Length);
			}

			private readonly string _unescapedPath;

			private readonly byte[] _binaryLine;
		}

		public class SnapshotLineComparer : IComparer<SnapshotLine>
		{
			public int Compare(SnapshotLine x, SnapshotLine y)
			{
				if (x == null)
				{
					throw new ArgumentNullException("x");
				}
				if (y == null)
				{
					throw new ArgumentNullException("y");
				}
				return this._comparer.Compare(x.UnescapedPath, y.UnescapedPath);
			}

			private readonly FSObjectPathComparer _comparer = new FSObjectPathComparer();
		}

		private sealed class BinarySerializer : IBinarySerializer2<SnapshotLine>, IBinaryProvider<SnapshotLine>
		{
			public byte[] ToByteArray(SnapshotLine item)
			{
				// Two extra bytes leave room for the CR LF line end that StreamConveyer's ReadLine
				// later splits on.
				byte[] array = new byte[item.BinaryLength + 2];
				item.CopyToByteArray(array);
				array[array.Length - 2] = 13;
				array[array.Length - 1] = 10;
				return array;
			}

			public IDisposableInputConveyer<SnapshotLine> GetInputConveyer(Stream stream)
			{
				return new SnapshotWriter.BinarySerializer.StreamConveyer(stream);
			}

			internal sealed class StreamConveyer : DisposableInputConveyer<SnapshotLine>
			{
				public StreamConveyer(Stream stream)
				{
					this._stream = stream;
				}

				private void _EnsureOpen()
				{
					if (this._init)
					{
						return;
					}
					// The reader reads the stored bytes as UTF-8, the same encoding SnapshotLine
					// used to produce them.
					this._reader = new StreamReader(this._stream, System.Text.Encoding.UTF8);
					this._init = true;
				}

				public override SnapshotLine Read()
				{
					this._EnsureOpen();
					string text = this._reader.ReadLine();
					if (text == null)
					{
						return null;
					}
					return new SnapshotLine(text);
				}

				protected override void Dispose(bool disposing)
				{
					// Disposing the StreamReader also closes the stream it wraps.
					if (this._reader != null)
					{
						this._reader.Dispose();
					}
				}

				private readonly Stream _stream;

				private StreamReader _reader;

				private bool _init;
			}
		}

		private sealed class ValueProvider : ExternalSorter<SnapshotLine>.ISizeProvider
		{
			public int GetSize(SnapshotLine item)
			{
				// The size counts the line's UTF-8 bytes but not the CR LF added when it is
				// serialized.
				return item.BinaryLength;
			}
		}
	}
}
