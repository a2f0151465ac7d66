using System;
using System.Collections.Generic;
using System.IO;

namespace Ellavan.Common.Compression
{
	/// <summary>
	/// A zip archive on a file, read or written as one stream of entries: PutNextEntry starts an
	/// entry and what is written goes into it; GetNextEntry moves to the next entry and what is
	/// read comes from it. Dispose finishes the archive and closes the file.
	/// </summary>
	public class ZipArchiveStream : Stream
	{
		private readonly CompressionMode _mode;
		private FileStream _file;
		private System.IO.Compression.ZipArchive _archive;
		private IEnumerator<System.IO.Compression.ZipArchiveEntry> _entries;
		private Stream _current;

		public ZipArchiveStream(string fileName, CompressionMode mode)
			: this(fileName, mode, false)
		{
		}

		/// <summary>
		/// The stream owns the archive file and closes it on Dispose; leaveOpen does not change that.
		/// </summary>
		public ZipArchiveStream(string fileName, CompressionMode mode, bool leaveOpen)
		{
			_mode = mode;
			System.IO.Compression.ZipArchiveMode archiveMode;
			switch (mode)
			{
				case CompressionMode.Decompress:
					_file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
					archiveMode = System.IO.Compression.ZipArchiveMode.Read;
					break;
				case CompressionMode.Update:
					_file = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
					archiveMode = _file.Length == 0
						? System.IO.Compression.ZipArchiveMode.Create
						: System.IO.Compression.ZipArchiveMode.Update;
					break;
				default:
					_file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
					archiveMode = System.IO.Compression.ZipArchiveMode.Create;
					break;
			}
			try
			{
				_archive = new System.IO.Compression.ZipArchive(_file, archiveMode, true);
			}
			catch
			{
				_file.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Starts a new entry; an entry of the same name already in an updated archive is replaced.
		/// </summary>
		public void PutNextEntry(ZipArchiveEntry entry)
		{
			if (entry == null) throw new ArgumentNullException("entry");
			if (_mode == CompressionMode.Decompress) throw new NotSupportedException();
			CloseCurrentEntry();
			if (_archive.Mode == System.IO.Compression.ZipArchiveMode.Update)
			{
				System.IO.Compression.ZipArchiveEntry existing;
				while ((existing = _archive.GetEntry(entry.Name)) != null)
					existing.Delete();
			}
			var archiveEntry = _archive.CreateEntry(entry.Name);
			archiveEntry.LastWriteTime = entry.ModifiedTime;
			_current = archiveEntry.Open();
		}

		/// <summary>
		/// Moves to the next entry and returns it, or null after the last one.
		/// </summary>
		public ZipArchiveEntry GetNextEntry()
		{
			if (_mode != CompressionMode.Decompress) throw new NotSupportedException();
			CloseCurrentEntry();
			if (_entries == null) _entries = _archive.Entries.GetEnumerator();
			if (!_entries.MoveNext()) return null;
			_current = _entries.Current.Open();
			return new ZipArchiveEntry(_entries.Current);
		}

		public override bool CanRead
		{
			get { return _archive != null && _mode == CompressionMode.Decompress; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return _archive != null && _mode != CompressionMode.Decompress; }
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Reads from the current entry; before the first GetNextEntry there is nothing to read.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (!CanRead) throw new NotSupportedException();
			return _current == null ? 0 : _current.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (!CanWrite) throw new NotSupportedException();
			if (_current == null) throw new InvalidOperationException("PutNextEntry must be called before writing.");
			_current.Write(buffer, offset, count);
		}

		public override void Flush()
		{
			if (_current != null) _current.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && _archive != null)
				{
					try
					{
						CloseCurrentEntry();
						_archive.Dispose();
					}
					finally
					{
						_archive = null;
						_file.Dispose();
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private void CloseCurrentEntry()
		{
			if (_current == null) return;
			_current.Dispose();
			_current = null;
		}
	}
}
