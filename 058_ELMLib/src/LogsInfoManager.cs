/*
 * Keeps, for each computer, a table that maps a short hex key made from an event log name to that
 * log's name and display name. The table is stored as logsinfo.xml in profilePath\computerName.
 * LogsInfoManager caches one LogsInfo per computer, creates and loads it on the first Load or
 * GetInfo call, and writes it back through Save or SaveAll. LogsInfo holds a named mutex made from
 * the file path while it reads or writes its XML file, so processes that use the same path take
 * turns. GetOldFileName uses the table to turn a file name that starts with such a key into a path
 * of computer, log name and the rest of the file name.
 */
using PrivaLio;
using PrivaLio.Collection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using ELMLib.Helpers;
using Ellavan.UAVR.Common.EventLog;

namespace ELMLib
{
    public class LogsInfoManager
    {
        [Serializable]
        public class LogsInfo
        {
            /// <summary>
            /// This field is not public, so XmlSerializer leaves it out. An instance built by the
            /// parameterless constructor, as deserialization does, has an empty path. Only an
            /// instance built with a directory name knows where its file lives.
            /// </summary>
            readonly string path = string.Empty;
            /// <summary>
            /// Keyed by the hex string from GetHashCode(string). A Load replaces the whole
            /// dictionary rather than merging into it.
            /// </summary>
            public SerializableDictionary<string, Pair> Logs = new SerializableDictionary<string, Pair>();

            /// <summary>
            /// XmlSerializer needs this parameterless constructor to create instances when it
            /// deserializes.
            /// </summary>
            public LogsInfo()
            {
            }

            public LogsInfo(string name)
            {
                this.path = System.IO.Path.Combine(name, "logsinfo.xml");
            }

            public void Save()
            {
                LogsInfo info = this;
                bool createdNew = false;
                // The mutex name is the file path with backslashes turned into forward slashes,
                // because Windows reserves backslash in kernel object names for prefixes such as
                // Global\. The code treats a newly created mutex as already held and only waits
                // when another holder created it first.
                var mutex = RegistryHelper.CreateMutex(true, info.path.Replace('\\', '/'), out createdNew);
                try
                {
                    if (!createdNew)
                        mutex.WaitOne();
                    XmlSerializer serializer = new XmlSerializer(typeof(LogsInfo));
                    string directoryName = System.IO.Path.GetDirectoryName(info.path);
                    if (!string.IsNullOrEmpty(directoryName))
                    {
                        // Creates the computer's folder on the first save. File.Create then
                        // overwrites any existing file.
                        Directory.CreateDirectory(directoryName);
                    }

                    using (FileStream stream = System.IO.File.Create(info.path))
                    {
                        serializer.Serialize(stream, info);
                    }
                }
                finally
                {
                    // Runs even when serialization throws, so the lock is not left held; the
                    // exception still reaches the caller.
                    mutex.ReleaseMutex();
                }
            }

            public void AddLog(string name, string displayName)
            {
                // A name seen before maps to the same key, so a second AddLog for that name keeps
                // the first display name.
                string hashCode = GetHashCode(name);
                if (!Logs.ContainsKey(hashCode))
                    Logs.Add(hashCode, new Pair(name, displayName));
            }

            public List<string> GetDisplayNames()
            {
                List<string> result = new List<string>();
                foreach (KeyValuePair<string, Pair> log in Logs)
                    result.Add(log.Value.LogDisplayName);
                return result;
            }
            public List<string> GetNames()
            {
                List<string> result = new List<string>();
                foreach (KeyValuePair<string, Pair> log in Logs)
                    result.Add(log.Value.LogName);
                return result;
            }

            /// <summary>
            /// An unknown hash is not caught here, unlike in GetName, so the indexer's exception
            /// reaches the caller without any tracing.
            /// </summary>
            public string GetDisplayName(string hash)
            {
                return this.Logs[hash].LogDisplayName;
            }

            public string GetName(string hash)
            {
                string logName;
                try
                {
                    logName = this.Logs[hash].LogName;
                }
                catch
                {
                    Tracer.TraceError(1, "Cannot find log name by hash " + hash + ". It doesn't exist in file " + this.path + ".");

                    // On a miss, every known key and its entry are written to the trace, so a key
                    // taken from a file name can be compared with the table; then the original
                    // exception is rethrown.
                    Tracer.TraceError(15, "We have the following hashes:");
                    foreach (string hashLog in Logs.Keys)
                    {
                        Tracer.TraceError(15, "hash:" + hashLog + " === log:" + Logs[hashLog] + ".");
                    }

                    throw;
                }
                return logName;
            }

            /// <summary>
            /// Returns the string's hash code as lowercase hex with no leading zeros. For example,
            /// a hash of 255 gives "ff", and a hash of -1 gives "ffffffff" because negative values
            /// are shown in two's complement.
            /// </summary>
            public static string GetHashCode(string name)
            {
                return name.GetHashCode().ToString("x");
            }

            public void Load()
            {
                Trace.TraceInformation("Load logs info from file: " + path);
                // A missing file is not an error here: the three built-in entries are used
                // instead, and nothing is written to disk until Save.
                if (System.IO.File.Exists(path))
                {
                    bool createdNew = false;
                    var mutex = RegistryHelper.CreateMutex(true, path.Replace('\\', '/'), out createdNew);
                    try
                    {
                        if (!createdNew)
                            mutex.WaitOne();
                        XmlSerializer serializer = new XmlSerializer(typeof(LogsInfo));

                        LogsInfo loaded;
                        using (FileStream stream = File.OpenRead(path))
                        {
                            // Only the Logs of the deserialized object are used; this instance
                            // keeps its own path.
                            loaded = (LogsInfo)serializer.Deserialize(stream);
                        }
                        this.Logs = (Logs != null ? loaded.Logs : GetDefaultLogInfo());
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    Trace.TraceError("File '{0}' not exists. Loaded default info", path);
                    Logs = GetDefaultLogInfo();
                }
            }
            /// <summary>
            /// Built-in entries for the Security, Application and System logs, each with the same
            /// name and display name. Their keys are fixed strings, not results of GetHashCode.
            /// </summary>
            private static SerializableDictionary<string, Pair> GetDefaultLogInfo()
            {
                Trace.TraceInformation("Loading default LogsInfo");
                SerializableDictionary<string, Pair> result = new SerializableDictionary<string, Pair>();

                result.Add("F2X83A9F7CFD8F2E57A22863567CF5367", new Pair("Security", "Security"));
                result.Add("BE227B6B6E0191361E241B2E80377324", new Pair("Application", "Application"));
                result.Add("F8B39A0BDDFD3E25BA097E6DC2F9AB6C", new Pair("System", "System"));

                return result;
            }
        }

        [Serializable]
        public class Pair
        {
            public string LogName;
            public string LogDisplayName;

            public Pair(string logName, string logDisplayName)
            {
                LogName = logName;
                LogDisplayName = logDisplayName;
            }
        }

        readonly string profilePath;
        /// <summary>
        /// Holds one LogsInfo per computer name. Entries are added once and never replaced or
        /// removed, so later changes to the files on disk are not read again.
        /// </summary>
        readonly Dictionary<string, LogsInfo> reposLogsDictionary = new Dictionary<string, LogsInfo>();
        readonly IHealthDataProvider HealthProvider;

        public LogsInfoManager(string profilePath, IHealthDataProvider healthProvider)
        {
            this.profilePath = profilePath;
            this.HealthProvider = healthProvider;
        }

        /// <summary>
        /// Loads a computer's table the first time only. On failure the error goes to the trace and
        /// to the health provider, and the LogsInfo is still cached with whatever Logs it holds, so
        /// later calls do not retry.
        /// </summary>
        public void Load(string computerName)
        {
            if (!reposLogsDictionary.ContainsKey(computerName))
            {
                LogsInfo loginfo = new LogsInfo(System.IO.Path.Combine(profilePath, computerName));
                try{
                    loginfo.Load();
                }
                catch (Exception ex)
                {
                    Tracer.TraceError(0, "There " + ex);
                    HealthProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(string.Format("Cannot save logs info: {0}", ex.Message), computerName));
                }
                reposLogsDictionary.Add(computerName, loginfo);
            }
        }

        /// <summary>
        /// Does nothing for a computer that was never loaded. Unlike SaveAll, a failing save throws
        /// to the caller.
        /// </summary>
        public void Save(string computerName)
        {
            if (reposLogsDictionary.ContainsKey(computerName))
                reposLogsDictionary[computerName].Save();
        }

        public void SaveAll()
        {
            Tracer.TraceInfo(0, "Start saving all logsInfo files");
            // Each save is caught separately, so one computer's failure is recorded and the other
            // tables are still written.
            foreach (var pair in reposLogsDictionary)
            {
                try
                {
                    pair.Value.Save();
                }
                catch (Exception ex)
                {
                    Tracer.TraceError(0, "Here " + ex);
                    HealthProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(string.Format("Cannot save logs info: {0}", ex.Message), pair.Key));
                }

            }
        }

        /// <summary>
        /// Uses the same lazy load as Load, then returns the cached instance, so all callers share
        /// one LogsInfo per computer and see each other's changes.
        /// </summary>
        public LogsInfo GetInfo(string computerName)
        {
            if (!reposLogsDictionary.ContainsKey(computerName))
            {
                LogsInfo loginfo = new LogsInfo(System.IO.Path.Combine(profilePath, computerName));
                try
                {
                    loginfo.Load();
                }
                catch (Exception ex)
                {
                    Tracer.TraceError(0, "There " + ex);
                    HealthProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(string.Format("Cannot save logs info: {0}", ex.Message), computerName));
                }

                this.reposLogsDictionary.Add(computerName, loginfo);
            }

            return reposLogsDictionary[computerName];
        }

        public string GetOldFileName(string fileName, string computerName)
        {
            string newPath = string.Empty;

            string[] logOld = SafeRepository.TryParse1(fileName);
            // When TryParse1 yields no parts, the name cannot be mapped and an empty string is
            // returned.
            if (logOld != null)
            {
                string logNameByHash = GetInfo(computerName).GetName(logOld[0]);
                // The first part must be a key in the computer's table, or GetName throws. The
                // rest of the name is taken from one character after that key. For example, with
                // the key "1a2b" (4 characters), fileName is kept from index 5, giving
                // computer\logName\remainder.
                newPath = computerName + @"\" + logNameByHash + @"\" + fileName.Substring(logOld[0].Length + 1);
            }
            else
            {
                Trace.TraceInformation("Files with 2 parts cannot be migrated");
            }

            return newPath;
        }
    }
}
