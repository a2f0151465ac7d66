/*
 * Gives callers a readable stream over a file that may be gzip-compressed. OpenDecompressed checks
 * the gzip header; for compressed input it copies the decompressed bytes into a randomly named
 * temporary file, and otherwise it opens the file directly. The resulting stream is kept in
 * m_sourceStream, so Close2 has to be called to release it and remove any temporary copy.
 */
using System.IO;

internal sealed class GzipFileReader
{
	private readonly string m_path;
	private readonly string m_tempPath;
	private Stream m_sourceStream;

	public GzipFileReader( string strPath, string tempPath )
	{
		m_path = strPath;
		m_tempPath = tempPath;
	}

	public Stream OpenDecompressed()
	{
		if ( IsGzipFile( m_path ) )
		{
			string tempFileName = Path.Combine( m_tempPath, Path.GetRandomFileName() );
			if ( File.Exists( tempFileName ) )
			{
				File.Delete( tempFileName );
			}

			using ( var decompressedStream = new Ellavan.Common.Compression.GZipStream( m_path,
				Ellavan.Common.Compression.CompressionMode.Decompress,
				Ellavan.Common.Compression.CompressionLevel.Default ) )
			{
				Directory.CreateDirectory( m_tempPath );
				// DeleteOnClose ties the temporary copy's lifetime to this stream, so closing it
				// in Close2 also removes the file.
				m_sourceStream = File.Create( tempFileName, 4096, FileOptions.DeleteOnClose );
				using ( var stream = new BinaryReader( decompressedStream ) )
				{
					var buffer = new byte[4096];
					int count;
					while ( ( count = stream.Read( buffer, 0, buffer.Length ) ) != 0 )
					{
						m_sourceStream.Write( buffer, 0, count );
					}
				}
			}
		}
		else
		{
			m_sourceStream = File.OpenRead( m_path );
		}

		// The copy loop leaves the position at the end, so the stream is rewound here and callers
		// read from the first byte.
		m_sourceStream.Seek( 0, SeekOrigin.Begin );
		return m_sourceStream;
	}

	public void Close2()
	{
		m_sourceStream?.Close();
		m_sourceStream = null;
	}

	public static bool IsGzipFile( string path )
	{
		// These are the two gzip magic bytes. If the file is shorter than two bytes, ReadByte
		// returns -1 and the check fails, so an empty file is treated as not gzip.
		int[] signature = { 31, 139 };
		bool result = true;
		using ( FileStream stream = File.Open( path, FileMode.Open, FileAccess.Read ) )
		{
			foreach ( int value in signature )
			{
				if ( value != stream.ReadByte() )
				{
					result = false;
					break;
				}
			}
		}
		return result;
	}
}
