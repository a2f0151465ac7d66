/*
 * Saves objects of any type to files with BinaryFormatter, optionally gzip-compressed, and reads
 * them back. The save and read overloads that take a dump name combine it with the directory given
 * to the constructor, while the four-argument save and two-argument read use the path exactly as
 * given. Compression runs after serialization: a temporary gzip copy is written and then renamed
 * over the original. Reading checks the file's first two bytes to detect compression, so callers
 * need not know how a file was saved. Helpers list the dates encoded in change file names and
 * filter them by range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.IO.Compression;
using PrivaLio;

namespace sessioninterfaces.ChangesManager
{
    /// <summary>
    /// Serealization-Deserealization
    /// </summary>
    public class ChangesManager
    {
        /// <summary>
        /// Path to dump
        /// </summary>
        private string pathDump = string.Empty;
        /// <summary>
        /// Product product_code
        /// </summary>
        private eSessionProvider _product_code;
        /// <summary>
        /// Extension file name of saved changes
        /// </summary>
        public const string CHANGES_EXTENSION = ".changes";

        /// <summary>
        /// Stores the dump directory and product code as given. The directory is not checked here,
        /// so a missing directory only shows up as an exception when a file is created or listed.
        /// </summary>
        public ChangesManager(string pathtodump, eSessionProvider product_code)
        {
            this.pathDump = pathtodump;
            this._product_code = product_code;
        }

        /// <summary>
        /// Compress file with GZip compress
        /// </summary>
        public static void Compess(string source, string archive)
        {
            // The old archive is deleted before the source is opened, so if the source cannot be
            // read the old archive is already gone.
            if (File.Exists(archive))
                File.Delete(archive);
            using (FileStream sourceStream = File.OpenRead(source))
            using (FileStream destinationStream = File.Create(archive))
            {
                // The GZipStream is disposed in the inner block, before the destination file, so
                // the compressed data is completed while the file is still open.
                using (GZipStream zipStream = new GZipStream(destinationStream, CompressionMode.Compress))
                {
                    // Copies in 4096-byte chunks and writes only the count actually read, since
                    // the last chunk is usually shorter.
                    byte[] buffer = new byte[4096];
                    int read;

                    while ((read = sourceStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        zipStream.Write(buffer, 0, read);
                    }
                }
            }
        }

        /// <summary>
        /// Suffix for the temporary compressed copy made beside the target while archiving. For
        /// example, data.changes is compressed to data.changesCompress, and that file is then
        /// renamed back to data.changes.
        /// </summary>
        string d_compres = "Compress";

        /// <summary>
        /// Save changes to file
        /// </summary>
        /// <typeparam name="T">Changes' type</typeparam>
        /// <param name="changes">Changes</param>
        /// <param name="dump_name">Prefix of file</param>
        /// <returns>Result filename</returns>
        public string SaveChanges<T>(T changes, string dump_name)
        {
            // Appends the .changes extension and never compresses. For example, dump name X in
            // dump directory D becomes D combined with X.changes.
            string fileName = Path.Combine(this.pathDump, dump_name + CHANGES_EXTENSION);
            return this.SaveChanges<T>(changes, fileName, string.Empty, false);
        }

        /// <summary>
        /// Save changes to file
        /// </summary>
        /// <typeparam name="T">Changes' type</typeparam>
        /// <param name="changes">Changes</param>
        /// <param name="dump_name">Prefix of file</param>
        /// <returns>Result filename</returns>
        public string SaveChanges<T>(T changes, string dump_name, bool arhive)
        {
            // Unlike the two-argument overload, no extension is appended, so the dump name must
            // already carry any extension wanted.
            string fileName = Path.Combine(this.pathDump, dump_name);
            return this.SaveChanges<T>(changes, fileName, string.Empty, arhive);
        }

        /// <summary>
        /// Save changes to file
        /// </summary>
        /// <typeparam name="T">Changes' type</typeparam>
        /// <param name="changes">Changes</param>
        /// <param name="fileName">Path to file</param>
        /// <returns>Result filename</returns>
        public string SaveChanges<T>(T changes, string fileName, string CHANGES_EXTENSION, bool archive)
        {
            // FileMode.Create overwrites an existing file, so an earlier save under the same path
            // is replaced.
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                bf.Serialize(fs, changes);
            }
            // Compression is a separate pass over the finished file: compress it to a sibling,
            // delete the plain file, then rename the sibling. The returned path therefore holds
            // gzip data under an unchanged name.
            if (archive)
            {
                Compess(fileName, fileName + d_compres);
                File.Delete(fileName);
                File.Move(fileName + d_compres, fileName);
            }
            return fileName;
        }

        /// <summary>
        /// Read changes from file
        /// </summary>
        /// <typeparam name="T">Changes' type</typeparam>
        /// <param name="dump_name">Prefix of file</param>
        /// <returns>Changes, if failed throws exception</returns>
        public T ReadChanges<T>(string dump_name)
        {
            // Mirrors the two-argument SaveChanges: the name is combined with the dump directory
            // and gets the .changes extension.
            dump_name = Path.Combine(this.pathDump, dump_name + CHANGES_EXTENSION);
            return this.ReadChanges<T>(dump_name, string.Empty);
        }

        public T ReadChanges<T>(string fileName, string CHANGES_EXTENSION)
        {
            object result = null;
            // A missing file is not an error. The result is default(T), which is null for
            // reference types, so callers must check for it.
            if (!File.Exists(fileName))
                return default(T);
            // OpenFile decides whether to decompress, so files saved with or without archiving can
            // both be read here.
            using (Stream stream = OpenFile(fileName))
            {
                BinaryFormatter bf = new BinaryFormatter();
                result = (T)bf.Deserialize(stream);
            }
            return (T)result;
        }

        private Stream OpenFile(string name)
        {
            // When the file is compressed, the returned GZipStream wraps this FileStream and
            // closes it when disposed.
            Stream result = File.OpenRead(name);
            // IsFileCompressed opens the same file a second time. Both opens are read-only, which
            // File.OpenRead allows to share.
            if (!IsFileCompressed(name))
                return result;
            return new GZipStream(result, CompressionMode.Decompress);
        }

        /// <summary>
        /// Keeps dates strictly after date1 and up to and including date2, in input order. For
        /// example, with date1 = 10:00 and date2 = 11:00, 10:00 is dropped and 11:00 is kept.
        /// </summary>
        public List<DateTime> GetfromDatetoDateChanges(List<DateTime> m_list, DateTime date1, DateTime date2)
        {
            List<DateTime> list = new List<DateTime>();

            foreach (DateTime d in m_list)
            {
                DateTime dt = d;
                try
                {
                    if (dt > date1 && dt <= date2)
                    {
                        list.Add(dt);
                    }
                }
                catch (Exception)
                {
                }
            }
            return list;
        }

        public List<DateTime> GetAvailableChanges(string pathToDump, string prod_ext)
        {
            List<DateTime> result = new List<DateTime>();
            // Matches files ending in the product extension followed by .changes, so extension db
            // matches files ending in db.changes. A file whose name fails to parse, or parses to
            // DateTime.MinValue, is skipped rather than failing the whole listing.
            string[] files = Directory.GetFiles(pathToDump, "*" + this.GetChangesFileFullExt(prod_ext));
            foreach (string s in files)
            {
                try
                {
                    DateTime datetime = AD_Utils.ParseDateTime(Path.GetFileName(s), GetChangesFileFullExt(prod_ext));
                    if (datetime != DateTime.MinValue)
                    {
                        result.Add(datetime);
                    }
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        public string GetChangesFileFullExt(string extension)
        {
            return extension + CHANGES_EXTENSION;
        }

        public string ConstructChangesFileName(DateTime dt, string extension)
        {
            // Puts .changes_ before the extension. For example, db gives the timestamp part
            // followed by .changes_db.
            return AD_Utils.ConstructFileName(dt) + ".changes_" + extension;
        }

        public static bool IsFileCompressed(string filename)
        {
            // Every gzip stream starts with the bytes 0x1f and 0x8b, and a file starting with both
            // counts as compressed. In a file shorter than two bytes, ReadByte returns -1, so such
            // a file counts as uncompressed.
            int b1 = 0x1f;
            int b2 = 0x8b;
            bool result = true;
            using (FileStream file = File.OpenRead(filename))
            {
                foreach (int bt in new int[] { b1, b2 })
                    if (bt != file.ReadByte())
                    {
                        result = false;
                        break;
                    }
            } //using end
            return result;
        }
    }
}
