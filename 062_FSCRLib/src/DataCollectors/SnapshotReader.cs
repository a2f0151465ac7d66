/*
 * Reads a file-system snapshot file line by line and turns each line into an FSObject.
 * SnapshotReader only holds the directory and file description, and each CreateInput call returns
 * a new SnapshotFileInput. That input opens the file on its first Read: gzip for type 0, or the
 * first entry of a zip archive for types 1 and 2. Read returns null once the text runs out. Reset
 * and Dispose close the reader and stream and clear the init flag, so the next Read reopens the
 * file from its start.
 */
using System;
using System.IO;
using Ellavan.Common.Compression;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util;

namespace FSCRLib.DataCollectors
{
	public class SnapshotReader : IInputProvider<FSObject>
	{
		public SnapshotReader(string snapshotDir, FileSystemSnapshotFile fssf)
		{
			this._snapshotDir = snapshotDir;
			this._fssf = fssf;
		}

		public IDisposableInputConveyer<FSObject> CreateInput()
		{
			// Each call returns an independent input; no file is opened until that input's first
			// Read.
			return new SnapshotReader.SnapshotFileInput(this._snapshotDir, this._fssf);
		}

		private readonly FileSystemSnapshotFile _fssf;

		private readonly string _snapshotDir;

		private sealed class SnapshotFileInput : DisposableInputConveyer<FSObject>
		{
			public SnapshotFileInput(string snapshotDir, FileSystemSnapshotFile fssf)
			{
				this._snapshotDir = snapshotDir;
				this._fssf = fssf;
			}

			private void _PrepareInput()
			{
				// The streams stay open across calls until Reset or Dispose clears this flag.
				if (this._init)
				{
					return;
				}
				string fileName = Funcs.Combine(this._snapshotDir, new string[]
				{
					this._fssf.FileName
				});
				switch (this._fssf.FileType)
				{
				case 0:
					this._stream = new GZipStream(fileName, CompressionMode.Decompress, CompressionLevel.Default);
					break;
				case 1:
				case 2:
				{
					this._stream = new ZipArchiveStream(fileName, CompressionMode.Decompress, true);
					ZipArchiveEntry nextEntry = ((ZipArchiveStream)this._stream).GetNextEntry();
					// An archive with no first entry, or whose first entry is a directory, has no
					// snapshot text to read.
					if (nextEntry == null || nextEntry.IsDirectory)
					{
						throw new ArgumentException();
					}
					break;
				}
				default:
					throw new ArgumentException(Funcs.Formatter("Wrong file type {0}", new object[]
					{
						this._fssf.FileType
					}));
				}
				// Passing true lets the reader detect the text encoding from a byte-order mark.
				this._streamReader = new StreamReader(this._stream, true);
				this._init = true;
			}

			private FSObject ReadFSObject(int fileType)
			{
				FSObject result = null;
				string text = this._streamReader.ReadLine();
				// ReadLine returns null at end of stream, so Read returns null to mark the end of
				// input.
				if (text != null)
				{
					result = new FSObject(text, fileType);
				}
				return result;
			}

			public override FSObject Read()
			{
				this._PrepareInput();
				return this.ReadFSObject(this._fssf.FileType);
			}

			public void Reset()
			{
				this._FreeAll();
			}

			/// <summary>
			/// The fields still point at the closed objects, but with the flag cleared the next
			/// Read replaces them.
			/// </summary>
			public void _FreeAll()
			{
				if (this._streamReader != null)
				{
					this._streamReader.Close();
				}
				if (this._stream != null)
				{
					this._stream.Close();
				}
				this._init = false;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					this._FreeAll();
				}
			}

			private readonly FileSystemSnapshotFile _fssf;

			private StreamReader _streamReader;

			private Stream _stream;

			private readonly string _snapshotDir;

			private bool _init;
		}
	}
}
