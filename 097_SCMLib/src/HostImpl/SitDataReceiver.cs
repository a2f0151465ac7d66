/*
 * Receives a zipped server session in chunks into a temp file, then unpacks it on Submit and
 * passes the one session it holds to the session consumer under the monitoring plan id.
 * UnpackFiles is shared with SessionDataReceiver and only writes files whose resolved path stays
 * inside the target folder. The temp folder, including the unpacked data, is released through the
 * cleaner on Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Ellavan.Common.Compression;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version4;
using SCMLib.Streams.Util;

namespace SCMLib.HostImpl
{
    public class SitDataReceiver : IOutputConveyer<byte[]>, IDisposable
    {
        private TempPathCleaner tempCleaner;
        private FileStream dataStream;
        private IServerSessionConsumer sessionConsumer;
        private string monitoringPlanId;
        private bool disposed;

        public SitDataReceiver(IServerSessionConsumer issc, string mpId, string tempPath)
        {
            // A fresh random subfolder per receiver, and CreateNew fails if fullData.zip already
            // exists there.
            tempCleaner = new TempPathCleaner(Funcs.Combine(tempPath, Path.GetRandomFileName()));
            Directory.CreateDirectory(tempCleaner.TempDirectoryPath);
            dataStream = new FileStream(Funcs.Combine(tempCleaner.TempDirectoryPath, "fullData.zip"), FileMode.CreateNew);
            sessionConsumer = issc;
            monitoringPlanId = mpId;
        }

        public void Write(byte[] t)
        {
            if (dataStream == null)
            {
                throw new InvalidOperationException();
            }

            dataStream.Write(t, 0, t.Length);
        }

        public void Flush()
        {
            if (dataStream == null)
            {
                throw new InvalidOperationException();
            }

            dataStream.Flush();
        }

        /// <summary>
        /// Any failure, such as a directory entry, an entry escaping the folder, or a duplicate
        /// name hitting CreateNew, deletes unpackedDir recursively and rethrows. A partial unpack
        /// is therefore never left behind, but the folder goes even if it existed before the call.
        /// </summary>
        public static void UnpackFiles(string fullFileName, string unpackedDir)
        {
            Directory.CreateDirectory(unpackedDir);
            try
            {
                using (var zipArchiveStream = new ZipArchiveStream(fullFileName, CompressionMode.Decompress, true))
                {
                    while (zipArchiveStream.GetNextEntry() is ZipArchiveEntry zipArchiveEntry)
                    {
                        if (zipArchiveEntry.IsDirectory)
                        {
                            throw new ArgumentException("Directory entry is not expected");
                        }

                        // For example, an entry named ..\x.txt resolves to a path outside
                        // unpackedDir, fails the check, and aborts the unpack.
                        if (!CheckTargetFileIsInsideSourceDirectory(unpackedDir, zipArchiveEntry.Name,
                                out var text))
                        {
                            throw new ArgumentException("Error unpacking file: third-party archive tries to write " +
                                                        unpackedDir + " when unpacking " + zipArchiveEntry.Name +
                                                        " (it should write inside the directory)");
                        }

                        using (var fileStream = new FileStream(text, FileMode.CreateNew))
                        {
                            // Copies the current entry's data with a 65535-byte buffer.
                            ZipStreamUtils.Copy(zipArchiveStream, fileStream, new byte[65535]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceInfo("error unpacking file: " + ex.Message);
                Directory.Delete(unpackedDir, true);
                throw;
            }
        }

        /// <summary>
        /// Must be called once, after the last Write. The archive must hold exactly one server
        /// session, or ArgumentException is thrown.
        /// </summary>
        public void Submit()
        {
            dataStream.Dispose();
            var name = dataStream.Name;
            dataStream = null;
            var path = Funcs.Combine(tempCleaner.TempDirectoryPath, "Data");
            UnpackFiles(name, path);
            var serverSessions = ServerSessionHelper.GetServerSessions(path);
            if (serverSessions.Count != 1)
            {
                throw new ArgumentException();
            }

            // The path handed over lies inside the temp folder whose cleaner is disposed in
            // Dispose.
            sessionConsumer.AddServerSnapshot(serverSessions.First(), path, monitoringPlanId);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                dataStream?.Dispose();
            }

            // Runs on both the disposing and the finalizer path.
            tempCleaner?.Dispose();

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Resolves both paths fully and requires the target to start with the source folder plus a
        /// trailing separator, ignoring case. The separator stops a sibling like C:\t\Data2\f from
        /// matching C:\t\Data, and the file path is returned only on success.
        /// </summary>
        internal static bool CheckTargetFileIsInsideSourceDirectory(string sourceDir, string targetFile,
            out string targetFileFullPath)
        {
            sourceDir = Path.GetFullPath(sourceDir);
            var fullPath = Path.GetFullPath(Funcs.Combine(sourceDir, targetFile));
            var sourcePrefix = sourceDir.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? sourceDir
                : sourceDir + Path.DirectorySeparatorChar;
            if (fullPath.StartsWith(sourcePrefix, StringComparison.OrdinalIgnoreCase))
            {
                targetFileFullPath = fullPath;
                return true;
            }

            targetFileFullPath = null;
            return false;
        }
    }
}
