/*
 * Collects text lines in a chain of temporary files and later writes them into one gzip-compressed
 * result file in reverse order, last line first. WriteLine appends to the current temporary file
 * and opens a new one once the size limit is reached. CreateResult reverses the file list and the
 * lines of each file, and it must follow the last WriteLine. Dispose closes the open stream and
 * removes the temporary files, or the whole folder when this object created it and the result lies
 * outside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SCMLib.Impl.NewEventLogCollector
{
    public class ReversedGZipFileWriter : IDisposable
    {
        private static readonly Encoding encoding = Encoding.UTF8;

        public static Encoding CurrentEncoding
        {
            get
            {
                return encoding;
            }
        }

        public string CurrentTempFileFullPath { get { return tempFiles[currentIndex]; } }

        /// <summary>
        /// maxTempFileSizeKB is in kilobytes; the default 30 * 1024 gives 31457280 bytes per
        /// temporary file. A folder that does not exist yet is created and remembered, so Dispose
        /// can remove it.
        /// </summary>
        public ReversedGZipFileWriter(
            string tempFolderFullPath, long maxTempFileSizeKB = 30 * 1024)
        {
            if (String.IsNullOrEmpty(tempFolderFullPath))
            {
                throw new ArgumentNullException("Temporary folder path is null");
            }

            tempFolder = tempFolderFullPath;
            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
                folderCreated = true;
            }

            maxTempFileSize = maxTempFileSizeKB * 1024;

            OpenNextTempFile();
        }

        public void WriteLine(string line)
        {
            currentWriter.WriteLine(line);
            // AutoFlush pushes each line to the stream at once, so Length is the current file
            // size. The line that crosses the limit stays in this file and the next line goes to a
            // new one.
            if (currentStream.Length >= maxTempFileSize)
                OpenNextTempFile();
        }

        public void Dispose()
        {
            currentWriter.Dispose();
            currentStream.Dispose();

            // An empty resultFilePath, left when CreateResult was never called, does not start
            // with the folder path, so a folder created here is then deleted with all its
            // contents.
            if (resultFilePath.StartsWith(tempFolder) || !folderCreated)
            {
                //clear temporary files
                foreach (var e in tempFiles)
                {
                    var s = e;
                    if (File.Exists(s))
                        File.Delete(s);
                }
            }
            else if (Directory.Exists(tempFolder))
                Directory.Delete(tempFolder, true);
        }

        /// <summary>
        /// Each temporary file is read whole into memory, reversed, written out and deleted before
        /// the next one, so only one file's lines are held at a time.
        /// </summary>
        public void CreateResult(string resultFileFullPath)
        {
            if (File.Exists(resultFileFullPath))
                throw new ArgumentException(
                    "Can not create result file. File " + resultFileFullPath + " already exists",
                    "resultFileFullPath");

            resultFilePath = resultFileFullPath;
            currentWriter?.Close();
            currentStream?.Close();

            using (var outFile = new FileStream(resultFileFullPath, FileMode.Create))
            using (var compressionStream = new GZipStream(outFile, CompressionMode.Compress))
            using (var outWriter = new StreamWriter(compressionStream, CurrentEncoding))
            {
                // Reversing both the file order and the lines of each file reverses the whole
                // sequence, e.g. lines A and B in file 0 and C in file 1 come out as C, B, A.
                tempFiles.Reverse();
                foreach (var inputFilePath in tempFiles)
                {
                    List<string> lines = new List<string>();
                    using (var inFile = new FileStream(inputFilePath, FileMode.Open))
                    using (var gzipStream = new StreamReader(inFile, CurrentEncoding))
                    {
                        string curString = string.Empty;
                        while ((curString = gzipStream.ReadLine()) != null)
                        {
                            lines.Add(curString);
                        }
                    }
                    File.Delete(inputFilePath);

                    lines.Reverse();

                    foreach (var line in lines)
                        outWriter.WriteLine(line);

                    outWriter.Flush();
                }
                // Emptied so that Dispose finds no temporary files left to delete.
                tempFiles.Clear();
	        }
        }

        /// <summary>
        /// currentIndex starts at -1, so the first file gets index 0 and each index matches the
        /// file's place in tempFiles. Each name is a new GUID plus that index.
        /// </summary>
        private void OpenNextTempFile()
        {
            currentWriter?.Close();
            currentStream?.Close();

            currentIndex++;
            tempFiles.Add(Path.Combine(tempFolder, String.Format("{0}.{1}", Guid.NewGuid(), currentIndex)));

            currentStream = new FileStream(CurrentTempFileFullPath, FileMode.Create);
            currentWriter = new StreamWriter(currentStream, CurrentEncoding);
            currentWriter.AutoFlush = true;
        }

        private readonly string tempFolder=string.Empty;
        private readonly bool folderCreated;
        private readonly List<string> tempFiles=new List<string>();
        private int currentIndex=-1;
        private readonly long maxTempFileSize;
        private string resultFilePath=string.Empty;
        private FileStream currentStream;
        private StreamWriter currentWriter;
    }
}
