/*
 * Tracks a typed collection of sessions and mirrors it to a folder of per-session files. A shadow
 * dictionary records each session that has been added to or removed from the collection. The
 * public mutators and the collection's add and remove event handlers both keep that dictionary
 * current. Save then replays the recorded states against disk, and Load rebuilds the collection
 * from the folder.
 */
using System;
using System.Collections.Generic;
using sessioninterfaces.Session;
using sessioninterfaces.Collection;
using PrivaLio;
using System.IO;
using sessioninterfaces;


namespace sessioninterfaces.Sessions
{
    public class SessionManager<TClass> : SessionManagerBase<TClass, SessionCollection<TClass>> where TClass: ISession
    {
        private string localPath;
        /// <summary>
        /// Maps each touched session to its latest pending state. It is never emptied by Save, so
        /// every later Save re-applies all entries again.
        /// </summary>
        protected Dictionary<TClass, SessionState> shadow = new Dictionary<TClass, SessionState>();
        protected const string SESSION_EXTENSION = ".xml";

        public SessionManager(string path)
        {
            localPath = path;
            // These handlers keep the shadow current even when sessions are added or removed
            // through the Collection directly, bypassing this class's methods.
            Collection.AddEvent += new EventHandler<CollectionChangedEventArgs<TClass>>(ListItemAdded);
            Collection.RemoveEvent += new EventHandler<CollectionChangedEventArgs<TClass>>(ListItemRemoved);
        }

        public SessionCollection<TClass> Filter(SessionFilter<TClass> filter)
        {
            return filter.Filter(Collection);
        }

        public void Add(TClass session)
        {
            shadow[session] = SessionState.Added;
            Collection.Add(session);
        }

        public bool Contains(TClass session)
        {
            return Collection.Contains(session);            
        }        

        public void Remove(TClass session)
        {
            // A session that is not in the collection is not marked, so removing an unknown
            // session schedules no file deletion.
            if (Collection.Contains(session))
            {
                shadow[session] = SessionState.Removed;
            }
            Collection.Remove(session);
        }

        public void RemoveAt(int index)
        {
            // The element is read before RemoveAt, because the index no longer points to it
            // afterwards.
            shadow[Collection[index]] = SessionState.Removed;
            Collection.RemoveAt(index);
        }

        public void Clear()
        {
            foreach (TClass elem in Collection)
            {
                shadow[elem] = SessionState.Removed;
            }

            Collection.Clear();
        }        
        
        public SessionCollection<TClass> SessionCollection
        {
            get
            {
                return Collection;
            }
        }

        public override void Save()
        {
            foreach(KeyValuePair<TClass, SessionState> pair in shadow)
            {
                string path = System.IO.Path.Combine(localPath, GetFileName(pair.Key));
                // Removed entries are deleted only if their file exists, so a session that was
                // never saved is skipped. States other than Added and Removed cause no disk
                // change.
                if(pair.Value == SessionState.Removed)
                {
                    if(System.IO.File.Exists(path))
                        System.IO.File.Delete(path);
                    continue;
                }                
                if (pair.Value == SessionState.Added)
                {
                    string file = PrivaLio.XmlUtility.Obj2XmlStr(pair.Key);
                    // WriteAllText overwrites any existing file with the same computed name.
                    File.WriteAllText(path, file);
                }
            }                    
        }
        private string GetFileName(TClass storable)
        {
            // The file name is built from the session's generation time and provider, so two
            // sessions sharing both map to the same file.
            string template = ResourceLoader.ResolveString(520463725);            
            string fileName = AD_Utils.ConstructFileName(storable.DateTimeGenerated);
            return string.Format(template, fileName, storable.Provider.ToString(), ResourceLoader.ResolveString(520463740));
        }

        public override void Load()
        {
            this.Collection.Clear();

            // The shadow is emptied after the collection, so no pending state from before the
            // reload survives to the next Save.
            shadow.Clear();

            foreach (string file in System.IO.Directory.GetFiles(localPath, ResourceLoader.ResolveString(520463681)))
            {
                try
                {
                    string filedata = System.IO.File.ReadAllText(file);
                    TClass session = PrivaLio.XmlUtility.XmlStr2Obj<TClass>(filedata);
                    this.Collection.Add(session);
                }
                catch
                {
                    // A file that cannot be read or deserialized is silently skipped, and the load
                    // continues with the rest.
                    continue;
                }
            }
        }

        private void ListItemAdded(object sender, CollectionChangedEventArgs<TClass> e)
        {
            if (!this.shadow.ContainsKey(e.Element))
            {
                this.shadow.Add(e.Element, SessionState.Added);
                return;
            }
            shadow[e.Element] = SessionState.Added;
        }

        private void ListItemRemoved(object sender, CollectionChangedEventArgs<TClass> e)
        {
            if (!this.shadow.ContainsKey(e.Element))
            {
                this.shadow.Add(e.Element, SessionState.Removed);
                return;
            }
            shadow[e.Element] = SessionState.Removed;
        }
    }  
}
