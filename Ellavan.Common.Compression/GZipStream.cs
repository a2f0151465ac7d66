using System.IO;

namespace Ellavan.Common.Compression
{
	/// <summary>
	/// The compression level of a GZipStream.
	/// </summary>
	public enum CompressionLevel
	{
		Default
	}

	/// <summary>
	/// A gzip stream over a file: Decompress reads the file, Compress (re)writes it; closing the stream closes the file.
	/// </summary>
	public class GZipStream : System.IO.Compression.GZipStream
	{
		public GZipStream(string path, CompressionMode mode)
			: this(path, mode, CompressionLevel.Default)
		{
		}

		public GZipStream(string path, CompressionMode mode, CompressionLevel level)
			: base(mode == CompressionMode.Decompress ? (Stream)File.OpenRead(path) : File.Create(path),
				mode == CompressionMode.Decompress ? System.IO.Compression.CompressionMode.Decompress : System.IO.Compression.CompressionMode.Compress)
		{
		}
	}
}
