/*
 * Keeps one state object of type T and moves it to and from an XML file with XmlSerializer.
 * ReadState loads a file or reader, replaces state with the result and returns it. Save writes
 * state to a path, creating the directory if needed and overwriting any old file. fsState is set
 * only while Save writes, and later Save calls on the same instance wait on it as a busy flag.
 * Failures are logged through Trace and returned as default(T) or false, except the argument
 * checks in Save, which throw.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;

namespace PrivaLio.AgentState
{
    public class StateManager<T>
    {
        /// <summary>
        /// Public so callers can change it between ReadState and Save.
        /// </summary>
        public T state;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FileStream fsState;

        public StateManager(T SerializableObject)
        {
            this.state = SerializableObject;
        }

        /// <summary>
        /// Get and convert to class
        /// </summary>
        /// <param name="pathState">Where to search state</param>
        public T ReadState(string pathState)
        {
            // An empty path or a missing file returns default(T) and leaves state unchanged.
            if (string.IsNullOrEmpty(pathState))
                return default(T);
            if (!File.Exists(pathState))
                return default(T);
            FileStream fs = null;
            StreamReader sr = null;
            T retobj = default(T);
            try
            {
                fs = new FileStream(pathState, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                sr = new StreamReader(fs);
                // The reader overload already sets state. On a parse error it returns default(T),
                // which is then stored here as well, so a bad file clears state.
                retobj = this.ReadState(sr);
                this.state = retobj;
                sr.Close();
                fs.Close();
                return this.state;
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(ex.ToString());
                if (sr != null)
                    sr.Close();
                if (fs != null)
                    fs.Close();
                // An error while opening the file returns default(T) without touching state.
                return default(T);
            }
        }

        /// <summary>
        /// Get and convert to class
        /// </summary>
        /// <param name="sr">Text - xml</param>
        public T ReadState(StreamReader sr)
        {
            if (sr == null)
                return default(T);
            try
            {
                // A new serializer is built on every call.
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                T retobj = (T)serializer.Deserialize((TextReader)sr);
                this.state = retobj;
                return this.state;
            }
            catch (Exception ex)
            {
                string info = ex.ToString();
                Trace.TraceInformation(info);
                return default(T);
            }
        }

        /// <summary>
        /// Serialize our class in xml file
        /// </summary>
        public bool Save(string destPathState)
        {
            // These two checks throw to the caller; all later failures return false instead.
            if (string.IsNullOrEmpty(destPathState))
                throw new ArgumentNullException("destPathState");
            if ((object)this.state == null)
                throw new NullReferenceException("Nothing for serializing");
            bool ended = false;
            try
            {
                string directoryName = Path.GetDirectoryName(destPathState);
                if (!Directory.Exists(directoryName))
                {
                    try
                    {
                        // If creation fails, it waits 500 ms and tries once more; an error on the
                        // retry is caught below, and Save returns false.
                        Directory.CreateDirectory(directoryName);
                    }
                    catch (Exception ex)
                    {
                        string LogRecord = "UsbBlocker.Save Debug info excpetion " + ex.ToString();
                        Trace.TraceError(LogRecord);
                        Thread.Sleep(500);
                        if (!Directory.Exists(directoryName))
                            Directory.CreateDirectory(directoryName);
                    }
                }
                int tryWriteCount = 0;
                bool handled = false;
                // Waits up to 150 × 100 ms = 15 s for fsState to become null, then gives up and
                // returns false.
                while (tryWriteCount <150)
                {
                    if (this.fsState == null)
                    {
                        handled = true;
                        break;
                    }
                    Thread.Sleep(100);
                    ++tryWriteCount;
                }
                if (!handled)
                {
                    Trace.TraceWarning("State Save Can't write our state to file " + destPathState);
                    return false;
                }
                // FileMode.Create truncates an existing file, so a failure partway through can
                // leave it partly written.
                this.fsState = new FileStream(destPathState, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                xmlSerializer.Serialize((Stream)this.fsState, (object)this.state);
                this.fsState.Close();
                this.fsState = null;
                ended = true;
            }
            catch (Exception ex)
            {
                ended = false;
                // Clearing fsState on failure keeps the next Save from waiting the full 15 s.
                if (this.fsState != null)
                {
                    this.fsState.Close();
                    this.fsState = null;
                }
                Trace.TraceInformation("UsbBlocker.Save fail save our state for local client to file "
                                       + destPathState+Environment.NewLine + ex.Message + ex.StackTrace);
            }
            return ended;
        }
    }
}
