/*
 * Keeps per-computer event counts for three outputs (database, repository, alerts) and persists
 * them to one XML file. The path constructor loads earlier totals into private dictionaries, the
 * AddInfoAbout* methods add to them, and Save rebuilds the public lists from those dictionaries
 * and writes them out. Loading and saving each take a named mutex first, so processes using the
 * same file name take turns.
 */
using PrivaLio;
using System;
using System.Collections.Generic;
using System.Threading;

using System.IO;
using System.Xml.Serialization;
using ELMLib.Helpers;
namespace ELMLib
{
    [Serializable]
    public class EventsStatistic
    {
        /// <summary>
        /// Named after the file name only, via Path.GetFileName, so two paths ending in the same
        /// file name share one mutex; Save replaces this reference with a new mutex on each call.
        /// </summary>
        private Mutex Sync;
        /// <summary>
        /// These public lists are the serialized form: the constructor reads them back from the XML
        /// and Save rebuilds them from the dictionaries just before writing, so between those
        /// points they can be stale.
        /// </summary>
        public List<CompAndEvents> EventsStoredToDatabase = new List<CompAndEvents>();
        public List<CompAndEvents> EventsStoredToRepository = new List<CompAndEvents>();
        public List<CompAndEvents> SentAlerts = new List<CompAndEvents>();

        #region private vars

        /// <summary>
        /// Cumulative totals per computer name, including counts loaded from the file; the
        /// Get*Count methods sum these.
        /// </summary>
        private Dictionary<string, int> eventsStoredToDatabase = new Dictionary<string, int>();
        private Dictionary<string, int> eventsStoredToRepository = new Dictionary<string, int>();
        private Dictionary<string, int> sentAlerts = new Dictionary<string, int>();
        #endregion
        #region local vars

        /// <summary>
        /// Counts added through this instance only; they are neither loaded from the file nor
        /// written by Save.
        /// </summary>
        private Dictionary<string, int> eventsStoredToDatabaseThisRun = new Dictionary<string, int>();
        private Dictionary<string, int> eventsStoredToRepositoryThisRun = new Dictionary<string, int>();
        private Dictionary<string, int> sentAlertsThisRun = new Dictionary<string, int>();
        #endregion
        private string path = string.Empty;
        /// <summary>
        /// Touches neither the file nor the mutex; Sync stays null and path stays empty.
        /// </summary>
        public EventsStatistic() { }
        public EventsStatistic(string path)
        {
            bool isNew;
            Sync = RegistryHelper.CreateMutex(true, Path.GetFileName(path), out isNew);
            try
            {
                // When the mutex already existed, block until its current holder releases it
                // before reading the file.
                if (!isNew)
                {
                    Sync.WaitOne();
                }
                this.path = path;
                if (File.Exists(path))
                {
                    try
                    {
                        // Any read or parse failure is caught below and leaves all counts empty,
                        // the same as a missing file.
                        EventsStatistic es = XmlUtility.XmlStr2Obj<EventsStatistic>(File.ReadAllText(path));
                        EventsStoredToDatabase = es.EventsStoredToDatabase;
                        EventsStoredToRepository = es.EventsStoredToRepository;
                        SentAlerts = es.SentAlerts;
                        // If a computer name appears twice in a list, only its first entry is
                        // kept.
                        foreach (var item in EventsStoredToDatabase)
                            if (!eventsStoredToDatabase.ContainsKey(item.CompName))
                                eventsStoredToDatabase.Add(item.CompName, item.EventsCount);
                        foreach (var item in EventsStoredToRepository)
                            if (!eventsStoredToRepository.ContainsKey(item.CompName))
                                eventsStoredToRepository.Add(item.CompName, item.EventsCount);
                        foreach (var item in SentAlerts)
                            if (!sentAlerts.ContainsKey(item.CompName))
                                sentAlerts.Add(item.CompName, item.EventsCount);
                    }
                    catch { }
                }
            }
            finally
            {
                Sync.ReleaseMutex();
            }
        }
        /// <summary>
        /// Adds to both the per-run and the cumulative count, creating either at zero. Example:
        /// with 5 loaded for PC1, adding 3 gives 3 this run and 8 in total; a negative count lowers
        /// both.
        /// </summary>
        public void AddInfoAboutDatabase(string computerName, int eventsCount)
        {
            if (!eventsStoredToDatabaseThisRun.ContainsKey(computerName))
                eventsStoredToDatabaseThisRun.Add(computerName, 0);
            eventsStoredToDatabaseThisRun[computerName] += eventsCount;
            if (!eventsStoredToDatabase.ContainsKey(computerName))
                eventsStoredToDatabase.Add(computerName, 0);
            eventsStoredToDatabase[computerName] += eventsCount;
        }
        public void AddInfoAboutRepository(string computerName, int eventsCount)
        {
            if (!eventsStoredToRepositoryThisRun.ContainsKey(computerName))
                eventsStoredToRepositoryThisRun.Add(computerName, 0);
            eventsStoredToRepositoryThisRun[computerName] += eventsCount;
            if (!eventsStoredToRepository.ContainsKey(computerName))
                eventsStoredToRepository.Add(computerName, 0);
            eventsStoredToRepository[computerName] += eventsCount;
        }
        public void AddInfoAboutAlerts(string computerName, int eventsCount)
        {
            if (!sentAlertsThisRun.ContainsKey(computerName))
                sentAlertsThisRun.Add(computerName, 0);
            sentAlertsThisRun[computerName] += eventsCount;
            if (!sentAlerts.ContainsKey(computerName))
                sentAlerts.Add(computerName, 0);
            sentAlerts[computerName] += eventsCount;
        }
        /// <summary>
        /// Sums all values; an empty dictionary gives 0.
        /// </summary>
        private int GetFullCount(Dictionary<string, int> dictionary)
        {
            int ret = 0;
            foreach (var item in dictionary)
            {
                ret += item.Value;
            }
            return ret;
        }
        public int GetTotalAlertsCount()
        {
            return GetFullCount(sentAlerts);
        }
        public int GetTotalDBEventsCount()
        {
            return GetFullCount(eventsStoredToDatabase);
        }
        public int GetTotalRepositoryEventsCount()
        {
            return GetFullCount(eventsStoredToRepository);
        }
        /// <summary>
        /// Writes to the path given to the constructor.
        /// </summary>
        public void Save()
        {
            Save(path);
        }
        private void Save(string path)
        {
            bool isNew;
            Sync = RegistryHelper.CreateMutex(true, Path.GetFileName(path), out isNew);
            try
            {
                if (!isNew)
                {
                    Sync.WaitOne();
                }
                // The old file is removed before the new XML exists, so an exception in the steps
                // below leaves no file, and the empty catch hides it.
                if (File.Exists(path))
                    File.Delete(path);

                // The lists are rebuilt from the cumulative dictionaries so the serializer writes
                // current totals.
                EventsStoredToDatabase.Clear();
                foreach (var item in eventsStoredToDatabase)
                    EventsStoredToDatabase.Add(new CompAndEvents(item.Key, item.Value));

                EventsStoredToRepository.Clear();
                foreach (var item in eventsStoredToRepository)
                    EventsStoredToRepository.Add(new CompAndEvents(item.Key, item.Value));

                SentAlerts.Clear();
                foreach (var item in sentAlerts)
                    SentAlerts.Add(new CompAndEvents(item.Key, item.Value));
                string xmlString = XmlUtility.Obj2XmlStr<EventsStatistic>(this);
                File.WriteAllText(path, xmlString);
            }
            catch { }
            finally
            {
                Sync.ReleaseMutex();
            }
        }
        /// <summary>
        /// Empties the lists and cumulative totals in memory only; the file changes on the next
        /// Save.
        /// </summary>
        public void Clear()
        {
            this.EventsStoredToRepository.Clear();
            this.EventsStoredToDatabase.Clear();
            this.SentAlerts.Clear();


            eventsStoredToRepository.Clear();
            eventsStoredToDatabase.Clear();
            sentAlerts.Clear();
        }
    }
}
