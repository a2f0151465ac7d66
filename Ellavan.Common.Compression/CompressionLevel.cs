namespace Ellavan.Common.Compression
{
	/// <summary>
	/// How hard a GZipStream compresses what it writes.
	/// </summary>
	public enum CompressionLevel
	{
		/// <summary>The deflater's default level.</summary>
		Default
	}
}
