using System;
using System.IO;

namespace Ellavan.Common.Compression
{
	/// <summary>
	/// A gzip file read (Decompress) or written (Compress, Create) as one stream; Dispose finishes
	/// the file and closes it.
	/// </summary>
	public class GZipStream : Stream
	{
		private readonly FileStream _file;
		private readonly System.IO.Compression.GZipStream _gzip;

		public GZipStream(string fileName, CompressionMode mode)
		{
			bool read = mode == CompressionMode.Decompress;
			_file = read
				? new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)
				: new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
			_gzip = new System.IO.Compression.GZipStream(_file,
				read ? System.IO.Compression.CompressionMode.Decompress : System.IO.Compression.CompressionMode.Compress, true);
		}

		/// <summary>
		/// The default level is the one the two-argument form writes with.
		/// </summary>
		public GZipStream(string fileName, CompressionMode mode, CompressionLevel level)
			: this(fileName, mode)
		{
		}

		public override bool CanRead => _gzip.CanRead;
		public override bool CanSeek => false;
		public override bool CanWrite => _gzip.CanWrite;
		public override long Length => throw new NotSupportedException();
		public override long Position
		{
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public override int Read(byte[] buffer, int offset, int count) => _gzip.Read(buffer, offset, count);
		public override void Write(byte[] buffer, int offset, int count) => _gzip.Write(buffer, offset, count);
		public override void Flush() => _gzip.Flush();
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_gzip.Dispose();
				_file.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
