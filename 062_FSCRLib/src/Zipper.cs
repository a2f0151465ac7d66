/*
 * Compresses and decompresses single files in three formats: gzip through System.IO.Compression,
 * zlib through FileCompressClass, and a one-entry ZIP through ZipArchiveStream. The gzip and zlib
 * methods delete an existing output file first, while ZipFile refuses to overwrite one. Each
 * method opens and closes its own streams and keeps no state between calls.
 */
using System;
using System.IO;
using System.IO.Compression;
using CollectEngineLib;
using Ellavan.Common.Compression;
using CompressionMode = System.IO.Compression.CompressionMode;

namespace FSCRLib
{
    public class Zipper
    {
        public static void GZCompressFile(string inPath, string outPath)
        {
            FileStream sourceFile = File.OpenRead(inPath);

            // The source is opened before the old output is deleted, so a missing input throws
            // without touching outPath.
            if (File.Exists(outPath))
            {
                File.Delete(outPath);
            }
            FileStream destinationFile = File.Create(outPath);

            GZipStream zipStream = new GZipStream(destinationFile, CompressionMode.Compress);
            int bytesRead = 0;
            // Copies in 4096-byte chunks; the final pass writes zero bytes and then ends the loop.
            do
            {
                byte[] buffer = new byte[4096];
                bytesRead = sourceFile.Read(buffer, 0, buffer.Length);
                zipStream.Write(buffer, 0, bytesRead);
            } while (bytesRead > 0);
            zipStream.Flush();
            // Closing the GZipStream writes the remaining compressed data and the gzip footer into
            // destinationFile, and also closes it since leaveOpen was not set.
            zipStream.Close();
            destinationFile.Close();
            sourceFile.Close();
        }

        public static void GzUncompressFile(string inPath, string outPath)
        {
            FileStream sourceFile = File.OpenRead(inPath);
            if (File.Exists(outPath))
            {
                File.Delete(outPath);
            }
            FileStream destinationFile = File.Create(outPath);
            // Here the GZipStream wraps the source, so decompressed bytes are read from it and
            // written unchanged to destinationFile.
            GZipStream zipStream = new GZipStream(sourceFile, CompressionMode.Decompress);
            int bytesRead = 0;
            do
            {
                byte[] buffer = new byte[4096];
                bytesRead = zipStream.Read(buffer, 0, buffer.Length);
                destinationFile.Write(buffer, 0, bytesRead);
            } while (bytesRead > 0);
            zipStream.Close();
            sourceFile.Close();
            destinationFile.Flush();
            destinationFile.Close();
        }

        public static void ZLibCompress(string inPath, string outPath)
        {
            if (File.Exists(outPath))
                File.Delete(outPath);

            // Packing is left to FileCompressClass; the only step taken here is deleting an
            // existing output.
            IFileCompress filePkgr = new FileCompressClass();
            filePkgr.PackFile(inPath, outPath);
        }

        public static void ZLibUnCompress(string inPath, string outPath)
        {
            if (File.Exists(outPath))
                File.Delete(outPath);
            IFileCompress filePkgr = new FileCompressClass();
            filePkgr.UnpackFile(inPath, outPath);            
        }

        /// <summary>
        /// Compress a file on disk into a ZIP file
        /// </summary>
        /// <param name="input">Full path of file to compress</param>
        /// <param name="output">Full path of output zip file (Directory must exist)</param>
        public static void ZipFile(string input, string output, string entryName)
        {
            if (File.Exists(output))
            {
                // An existing output is rejected with an ArgumentException naming "output" instead
                // of being overwritten.
                throw new ArgumentException(null, "output");
            }
            ZipArchiveStream zipOutput = null;
            FileStream inputStream = null;
            try
            {
                zipOutput = new ZipArchiveStream(output, Ellavan.Common.Compression.CompressionMode.Compress, false);
                ZipArchiveEntry zipEntry =
                    new ZipArchiveEntry(ZipArchiveEntry.CleanEntryName(entryName), false);
                // The entry's uncompressed size comes from the input file length and is set before
                // the entry is started.
                zipEntry.UnCompressedSize = new FileInfo(input).Length;
                zipOutput.PutNextEntry(zipEntry);
                inputStream = new FileStream(input, FileMode.Open);
                while (true)
                {
                    // Copies one byte at a time until ReadByte returns -1 at end of file.
                    int data = inputStream.ReadByte();
                    if (data == -1)
                    {
                        break;
                    }
                    zipOutput.WriteByte((byte)data);
                }
                zipOutput.Flush();
                // Disposing zipOutput finishes the archive; inputStream is closed in the finally
                // block whether or not the copy succeeded.
                zipOutput.Dispose();
            }
            finally
            {
                if (inputStream != null)
                {
                    inputStream.Close();
                }
            }
        }
    }





}
