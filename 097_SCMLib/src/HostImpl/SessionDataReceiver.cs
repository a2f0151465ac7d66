/*
 * Receives a zipped data stream in chunks into a file in a fresh random temp folder. Submit then
 * unpacks it and moves the top-level files into the result directory. Write and Flush are valid
 * only before Submit, and Dispose removes the temp folder.
 */
using System;
using System.IO;
using SCMLib.Streams.Util;

namespace SCMLib.HostImpl
{
    public class SessionDataReceiver : IOutputConveyer<byte[]>, IDisposable
    {
        private TempPathCleaner tempCleaner;
        private FileStream dataStream;
        private string resultDirectory;
        private bool disposed;

        public SessionDataReceiver(string resultDir, string tempPath)
        {
            resultDirectory = resultDir;
            // A random subfolder name keeps concurrent receivers apart, and CreateNew throws if
            // fullData.zip already exists.
            tempCleaner = new TempPathCleaner(Funcs.Combine(tempPath, Path.GetRandomFileName()));
            Directory.CreateDirectory(tempCleaner.TempDirectoryPath);
            dataStream = new FileStream(Funcs.Combine(tempCleaner.TempDirectoryPath, "fullData.zip"), FileMode.CreateNew);
        }

        /// <summary>
        /// Throws InvalidOperationException once Submit has closed the stream.
        /// </summary>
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
        /// Closes the zip before unpacking so that all bytes are on disk. Unpacking uses
        /// SitDataReceiver.UnpackFiles, which rejects entries that resolve outside the Data folder.
        /// File.Move throws if a file with that name already exists in the result directory.
        /// </summary>
        public void Submit()
        {
            dataStream.Dispose();
            var name = dataStream.Name;
            dataStream = null;
            var path = Funcs.Combine(tempCleaner.TempDirectoryPath, "Data");
            SitDataReceiver.UnpackFiles(name, path);
            var files = Directory.GetFiles(path);
            foreach (var text in files)
            {
                File.Move(text, Funcs.Combine(resultDirectory, Path.GetFileName(text)));
            }
        }

        /// <summary>
        /// Safe to call more than once. The temp cleaner is disposed even on the finalizer path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing && dataStream != null)
            {
                dataStream.Dispose();
            }

            if (tempCleaner != null)
            {
                tempCleaner.Dispose();
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
