namespace Ellavan.Common.Compression
{
	/// <summary>
	/// How a ZipArchiveStream opens its archive.
	/// </summary>
	public enum CompressionMode
	{
		/// <summary>Reads the entries of an existing archive one after another.</summary>
		Decompress,
		/// <summary>Writes a new archive, replacing any file of the same name.</summary>
		Compress,
		/// <summary>Same as Compress.</summary>
		Create,
		/// <summary>Adds entries to an archive, creating it when it is missing or empty.</summary>
		Update
	}
}
