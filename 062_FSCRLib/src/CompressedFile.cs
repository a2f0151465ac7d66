namespace FSCRLib
{
	using System;
	using System.IO;

	/// <summary>
	/// Represents a compressed file. 
	/// Checks that file is really compressed by examining its first few bytes.
	/// Alows to use it as a regular file, decompressing it to a temporary file as needed.
	/// </summary>
	public class CompressedFile
	{
		private string m_filename;
		private bool m_memUsed;

		public CompressedFile( string filename )
		{
			this.m_filename = filename;
			this.m_memUsed = false;
		}

		/// <summary>
		/// Returns store file name that can be used by other portions of the code
		/// <remarks>
		/// You should call <seealso cref="StopUsing"/> method after you are 
		/// completely done with the file. 
		/// </remarks>
		/// </summary>
		/// <returns>Compressed file name, transparently decompressed as needed</returns>
		public string BeginUsing()
		{
			// The file is recognised by its gzip magic bytes (0x1f 0x8b), not by its extension.
			bool isCompressed = IsCompressedFilename( this.m_filename );

			if ( isCompressed )
			{
				// The copy keeps the source file name in the temp folder, so two sources with the
				// same name share one temp path.
				string uncompressedFilename = Path.GetTempPath() + Path.GetFileName( this.m_filename );
				Zipper.ZLibUnCompress( this.m_filename, uncompressedFilename );

				this.m_filename = uncompressedFilename;
				// Marks that m_filename now points to a temp copy that StopUsing must delete.
				this.m_memUsed = isCompressed;
			}

			return this.m_filename;
		}

		/// <summary>
		/// Informs class that you are done with use of file
		/// </summary>
		public void StopUsing()
		{
			if ( this.m_memUsed )
			{
				try
				{
					string strTempFile = this.m_filename;
					// Deletion failures are ignored, so a locked temp copy stays on disk.
					File.Delete( strTempFile );
				}
				catch ( Exception )
				{
					//ignore
				}

				this.m_memUsed = false;
			}

			// After this, BeginUsing has no file name left to open, so each instance is used only
			// once.
			this.m_filename = string.Empty;
		}

		/// <summary>
		/// Checks if filename is for compessed file
		/// </summary>
		/// <param name="filename">File to check for comressed/uncompressed state</param>
		/// <returns>Result</returns>
		private static bool IsCompressedFilename( string filename )
		{
			bool isCompressed = true;

			int[] goalBytes = new int[] { 0x1f, 0x8b };

			// A file shorter than two bytes makes ReadByte return -1, which never matches, so it
			// counts as uncompressed.
			FileStream fileStream = File.Open( filename, FileMode.Open );
			foreach ( int goalByte in goalBytes )
			{
				if ( goalByte != fileStream.ReadByte() )
				{
					isCompressed = false;
					break;
				}
			}
			fileStream.Close();

			return isCompressed;
		}
	}
}
