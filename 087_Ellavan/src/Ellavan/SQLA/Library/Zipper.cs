/*
 * Compresses a file into a single-entry zip archive and reads text lines back from either a gzip
 * or a zip file. ReadFile checks the first two bytes to choose a reader. Both readers are lazy
 * iterators, so the file is opened only when enumeration starts and is closed when it ends or is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Diagnostics;

using Ellavan.Common.Compression;

namespace Ellavan.SQLA.Library
{
    public class Zipper
    {
        public static void CompressFile(string fileName)
		{
            // Compresses in place: the original is renamed first so the archive can be written
            // under the original path. The entry inside is then named after the temp file, e.g.
            // "log.txt" is stored as entry "log.txt.temp".
            string tempFile = fileName + ".temp";
            File.Move(fileName, tempFile);
            CompressFile(tempFile, fileName);
            File.Delete(tempFile);
		}

        public static void CompressFile(string fileName, string newFileName)
		{
			using (FileStream source = new FileStream(fileName, FileMode.Open))
			{
				using (ZipArchiveStream dest = new ZipArchiveStream(newFileName, Ellavan.Common.Compression.CompressionMode.Compress, true))
				{
				    // The archive holds exactly one entry, named after the source file without its
				    // directory.
				    dest.PutNextEntry(new ZipArchiveEntry(Path.GetFileName(fileName), false));
				    byte[] buf = new byte[4096];
				    ZipStreamUtils.Copy(source, dest, buf);
				}
			}
        }
        public static IEnumerable<string> ReadFile(string fileName)
        {
            // Defaults to UTF-8 when no encoding is given.
            return ReadFile(fileName, System.Text.Encoding.UTF8);
        }
        public static IEnumerable<string> ReadFile(string fileName, Encoding encoding)  {
            // Files starting with the gzip magic bytes 0x1F 0x8B go to the gzip reader; anything
            // else is treated as a zip archive.
            if(IsGZipHeader(fileName))  {
                return ReadGZipFile(fileName, encoding);
            }
            return ReadZipFile(fileName, encoding);
        }

        static IEnumerable<string> ReadGZipFile(string fileName, Encoding encoding )
        {
            // Because this is an iterator, the trace is written only when enumeration begins, not
            // when ReadFile is called.
            Trace.TraceInformation("Reading compressed file `{0}`", fileName);

            using ( FileStream fileStream = new FileStream( fileName, FileMode.Open, FileAccess.Read, FileShare.Read ))
            using ( System.IO.Compression.GZipStream archive = new System.IO.Compression.GZipStream(fileStream, System.IO.Compression.CompressionMode.Decompress))
            using (StreamReader sr = new StreamReader(archive, encoding))
            {
                String line = sr.ReadLine();
                // Reading stops at the first empty line as well as at end of stream, so lines
                // after a blank line are never returned.
                while(!string.IsNullOrEmpty(line)) 
                {
                    yield return line;
                    line = sr.ReadLine();
                }
            }
        }

        static IEnumerable<string> ReadZipFile(string fileName, Encoding encoding)
        {
            using (ZipArchiveStream archive = new ZipArchiveStream(fileName, Ellavan.Common.Compression.CompressionMode.Decompress, true))
            {
                // Only the first entry is read; an archive with no entries yields no lines.
                if(null==archive.GetNextEntry()) {
                    yield break ;
                }

                using (StreamReader sr = new StreamReader(archive, encoding))
                {
                    String line = sr.ReadLine();
                    while(!string.IsNullOrEmpty(line)) 
                    {
                        yield return line;
                        line = sr.ReadLine();
                    }
                } 
            }
        }

        static bool IsGZipHeader(string filepath)
        {
            int[] GZIP_HEADER = new[] { 31, 139 };
            bool isGZipHeader = true;
            using (FileStream fs = File.Open(filepath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                foreach (var header in GZIP_HEADER) {
                    // ReadByte returns -1 at end of file, so a file shorter than two bytes never
                    // matches and is treated as not gzip.
                    if (header != fs.ReadByte()) {
                        isGZipHeader = false;
                        break;
                    }
                }
            }

            return isGZipHeader;
        }
    }
}
