/*
 * Appends event records as text lines to a set of log files used in rotation, and gives each
 * record a number. The constructor creates each file's directory if needed, picks the most
 * recently written file as the active one, and reads the last record number back from that file.
 * For each event, SaveEvent fills in a missing source and checks the size of the active file. At
 * the size limit it moves on to the next file in the list and deletes that file. It then
 * increments rnLast, builds the record and appends it through BinarySave. _adevtPath and rnLast
 * are the state these methods share.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace PrivaLio
{
    public class AdevtManager
    {
        /// <summary>
        /// Last record number handed out; SaveEvent increments it before use, so the first event
        /// after a missing or unreadable file gets number 1.
        /// </summary>
        public int rnLast;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<string> _adevtPathes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _adevtPath = string.Empty;
        /// <summary>
        /// Non-null only while BinarySave has a stream open, and BinarySave waits on it as a busy
        /// flag.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FileStream fs_adevt;
        /// <summary>
        /// Copied into any event whose own eventSource is empty.
        /// </summary>
        public string eventSource = string.Empty;

        public AdevtManager(List<string> adevtPathes)
        {
            if (adevtPathes == null)
                throw new ArgumentNullException(nameof(adevtPathes));
            if (adevtPathes.Count == 0)
                throw new ArgumentException("Don't configure", nameof(adevtPathes));
            string adevtDir = string.Empty;
            try
            {
                foreach (string path in adevtPathes)
                {
                    string directoryName = Path.GetDirectoryName(path);
                    adevtDir = directoryName;
                    if (Directory.Exists(adevtDir))
                        continue;
                    try
                    {
                        Directory.CreateDirectory(adevtDir);

                    }
                    catch (Exception)
                    {
                        // The directory is retried once after 500 ms; if the retry also throws,
                        // the outer catch logs the error and the remaining paths are not
                        // processed.
                        Thread.Sleep(500);
                        if (!Directory.Exists(adevtDir))
                            Directory.CreateDirectory(adevtDir);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("AdevtManager, Cannot create active files directory " + adevtDir + Environment.NewLine + ex.Message + ex.StackTrace);
            }            
            try
            {
                // A failure here is only logged, so _adevtPath may be left empty and rnLast stays
                // 0, which makes numbering restart at 1.
                this._adevtPathes = adevtPathes;
                this._adevtPath = ChooseCurrentActiveFile();
                this.rnLast = GetRnLast(_adevtPath);
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("AdevtManager, Failed to save record to file "+ _adevtPath+" rnLast "+ rnLast + Environment.NewLine + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// ищет активный файл, по самой свежей дате изменения
        /// </summary>
        private string ChooseCurrentActiveFile()
        {
            // A missing file reports the earliest possible file time, so any existing file wins
            // over it. Ties keep the earlier index, and if no file exists the first path is used.
            // The method also sets _adevtPath as a side effect.
            if (this._adevtPathes.Count > 0)
            {
                this._adevtPath = this._adevtPathes[0];
                DateTime big = File.GetLastWriteTimeUtc(this._adevtPath);
                for (int i = 1; i < this._adevtPathes.Count; i++)
                {
                    DateTime temp = File.GetLastWriteTimeUtc(this._adevtPathes[i]);
                    if (big < temp)
                    {
                        big = temp;
                        this._adevtPath = this._adevtPathes[i];
                    }
                }
            }
            return this._adevtPath;
        }

        private int GetRnLast(string fileName)
        {
            int rnMax = 0;
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                // A missing file is not an error: rnMax stays 0.
                if (File.Exists(fileName))
                {
                    fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    // The whole file is read into memory to find the last record.
                    string content = sr.ReadToEnd();
                    // Takes the eight characters that start 4 past the last "Rn(=)" and parses
                    // them as hex. With no marker, "00000000" gives 0, and a failed parse also
                    // leaves 0. Too few characters left makes Substring throw, and the catch turns
                    // that into 0 as well.
                    int indexCut = content.LastIndexOf("Rn(=)");
                    string hexRn = "00000000";
                    if (indexCut > -1)
                        hexRn = content.Substring(indexCut + 4, 8);
                    int.TryParse(hexRn, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rnMax);
                    sr.Close();
                    fs.Close();
                }
                else
                    Trace.TraceInformation("AdevtManager is going to create the new file " + fileName);
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(ex.ToString());
                if (sr != null)
                    sr.Close();
                if (fs != null)
                    fs.Close();
                rnMax = 0;
            }
            return rnMax;
        }

        public bool SaveEvent(AdevtEvent adevt, int file_max_size)
        {
            // The manager's source is used only when the event has none of its own.
            if (adevt.eventSource.Length == 0 && this.eventSource.Length > 0)
                adevt.eventSource = this.eventSource;
            FileInfo fileInfo = new FileInfo(this._adevtPath);
            // The size check runs before each write, so a file can pass file_max_size by the
            // record written just before the limit was reached.
            if (fileInfo.Exists)
                this.CheckIfActiveFileBroken(fileInfo, file_max_size);
            // The number is used up even if BinarySave then fails, which leaves a gap in the
            // sequence.
            ++this.rnLast;
            adevt.RecordNumber = this.rnLast;
            string record = adevt.BuildAdevtRecord();
            return this.BinarySave(adevt, record);
        }

        private void CheckIfActiveFileBroken(FileInfo fi, int file_max_size)
        {
            if (this._adevtPathes.Count == 0)
                return;
            // Example with paths [a, b, c] and c active at or over the limit: IndexOf gives 2 and
            // (2 + 1) % 3 = 0, so a becomes active and is deleted so writing starts on an empty
            // file. A path not in the list gives -1 and therefore index 0. Record numbers are not
            // reset by rotation.
            if (fi.Length >= file_max_size)
            {
                int index = this._adevtPathes.IndexOf(this._adevtPath);
                int num = (index + 1) % this._adevtPathes.Count;
                this._adevtPath = this._adevtPathes[num];
                if (!File.Exists(this._adevtPath))
                    return;
                // Deletion is retried once after 500 ms; if both attempts fail, the old file stays
                // and new records are appended to it.
                if (DeleteFile(this._adevtPath))
                    Trace.TraceInformation("CheckIfActiveFileBroken: the file was removed, needed for active file writing " + this._adevtPath);
                else
                {
                    Thread.Sleep(500);
                    if (DeleteFile(this._adevtPath))
                        Trace.TraceInformation("CheckIfActiveFileBroken: the file was removed, needed for active file writing " + this._adevtPath);
                    else
                        Trace.TraceInformation("CheckIfActiveFileBroken: You are not lucky to remove the file :(  " + this._adevtPath);
                }
            }
        }

        /// <summary>
        /// Returns false and logs when File.Delete throws; File.Delete does not throw for a file
        /// that does not exist.
        /// </summary>
        private static bool DeleteFile(string file2Rm)
        {
            Exception ex = null;
            bool finded = true;
            try
            {
                File.Delete(file2Rm);
            }
            catch (Exception e)
            {
                ex = e;
                finded = false;
                Trace.TraceInformation("DeleteFile Can't remove file "+ file2Rm+ " when active file checked for fill ex "+ex.ToString());
            }
            return finded;
        }

        private bool BinarySave(AdevtEvent adevt, string SaveString)
        {
            bool ok = false;
            bool handled = false;
            StreamWriter sw = null;
            try
            {
                int tryWriteCount = 0;
                // Waits up to 150 × 100 ms = 15 s for fs_adevt to become null; if it is still set
                // after that, the record is dropped and false is returned.
                while (tryWriteCount < 150)
                {
                    if (this.fs_adevt == null)
                    {
                        handled = true;
                        break;
                    }
                    Thread.Sleep(100);
                    ++tryWriteCount;
                }
                if (!handled)
                {
                    Trace.TraceWarning("BinarySave Can't write message " + SaveString+ " to file "+ this._adevtPath);
                    return false;
                }
                // FileMode.Append creates the file if needed, and FileShare.ReadWrite lets other
                // readers and writers open it meanwhile. Each record becomes one line.
                this.fs_adevt = new FileStream(this._adevtPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                sw = new StreamWriter(this.fs_adevt);
                sw.WriteLine(SaveString);
                sw.Close();
                sw = null;
                this.fs_adevt.Close();
                // Setting fs_adevt back to null releases the busy flag for the next call.
                this.fs_adevt = null;
                ok = true;
            }
            catch (Exception ex)
            {
                ok = false;
                Trace.TraceInformation(ex.ToString());
                if (sw != null)
                {
                    sw.Close();
                    sw = null;
                }
                // Clearing fs_adevt on failure keeps later calls from waiting the full 15 s.
                if (this.fs_adevt != null)
                {
                    this.fs_adevt.Close();
                    this.fs_adevt = null;
                }
            }
            return ok;
        }

        public string GetAdevtRecordFromFile()
        {
            return string.Empty;
        }
    }
}
