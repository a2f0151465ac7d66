using System;
using System.IO;

namespace Ellavan.Spa.Common.Data
{
	/// <summary>
	/// Owns a stream that may not seek (an archive entry) and reports its Position without
	/// throwing: for such a stream it is the count of bytes read so far.
	/// </summary>
	internal sealed class StreamNoThrowWrapper : Stream
	{
		private readonly Stream _target;
		private long _position;

		public StreamNoThrowWrapper(Stream target)
		{
			_target = Throw.IfNullElseReturn(target, "target");
		}

		public override bool CanRead
		{
			get { return _target.CanRead; }
		}

		public override bool CanSeek
		{
			get { return _target.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return _target.CanWrite; }
		}

		public override long Length
		{
			get { return _target.Length; }
		}

		public override long Position
		{
			get { return _target.CanSeek ? _target.Position : _position; }
			set { _target.Position = value; }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = _target.Read(buffer, offset, count);
			_position += read;
			return read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			_target.Write(buffer, offset, count);
			_position += count;
		}

		public override void Flush()
		{
			_target.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return _target.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			_target.SetLength(value);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_target.Dispose();
			base.Dispose(disposing);
		}
	}
}
