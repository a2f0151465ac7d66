/*
 * Merges the file-system objects written by several Output conveyers into one sorted snapshot
 * file. Every Output shares the snapshot's writer, which is opened lazily on the first write into
 * a randomly named file in the temp directory, and writes are serialized by locking the snapshot.
 * Each Output counts, per valid share root, the objects it wrote. Finish uses those counts to add
 * an empty placeholder for each root that received nothing, closes the writer, sorts the temp file
 * into the final path and deletes the temp file.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DataCollectors;
using FSCRLib.Streams.Util;
using FSCRLib.ShareAnalysis;
using System.IO;
using FSCRLib.Impl.Scanning;
using FSCRLib.ServerAnalysis;

namespace FSCRLib.Impl
{
    public class DistributedSnapshot : IDisposable
    {
        public class Output : IOutputConveyer<FSObject>
        {
            DistributedSnapshot snapshot;

            /// <summary>
            /// Keys are the UNC paths of the valid roots, taken when the Output is created, and are
            /// matched with the path comparer.
            /// </summary>
            Dictionary<string, VA> counters = new Dictionary<string, VA>(new FSObjectPathEqualityComparer());

            public Output(DistributedSnapshot snapshot)
            {
                this.snapshot = snapshot;
                
                foreach (SharePath shPath in snapshot.validPaths.Keys)
                {
                    counters[shPath.ConstructUncPath()] = new VA();
                }
            }

            public void Write(FSObject fsObject)
            {
                string root = GetClosestRoot(fsObject.ObjectPath);

                if (root != null)
                {
                    lock (snapshot)
                        snapshot.WriteSnapshot(fsObject);
                    // The count goes to the closest root only, so an object is never counted under
                    // an enclosing root as well.
                    counters[root].value++;
                }
                else
                {
                    // An object outside every valid root is rejected, with its path as the
                    // message.
                    throw new InvalidOperationException(fsObject.ObjectPath);
                }
            }

        

            public void Flush()
            {
               
            }

            /// <summary>
            /// Picks the longest nesting root, comparing lengths without trailing slashes. Example:
            /// for roots \\srv\share and \\srv\share\sub\ and the object \\srv\share\sub\a.txt,
            /// both nest, and the second wins because "\\srv\share\sub" is longer than
            /// "\\srv\share". Returns null when no root nests.
            /// </summary>
            string GetClosestRoot(string fsObjectPath)
            {
                string root = null;

                string foundRoot = null;

                foreach (string path in counters.Keys)
                {
                    if (ShareHelper.CheckDereferencedPathNesting(path, fsObjectPath, false))
                    {
                        if (foundRoot == null || 
                            Funcs.RemoveTrailingSlash(foundRoot).Length < Funcs.RemoveTrailingSlash(path).Length)
                        {
                            foundRoot = path;
                        }
                    }
                }

                root = foundRoot;

                return root;
            }


            public int GetCounter(string root)
            {
                lock (counters)
                    return counters[root].value;
            }




            class VA
            {
                internal int value;       
            }
        }

        string snapshotFilePath;
        string sortedSnapshotFilePath;
        string snapshotTempDir;
        bool disposeCompleted;
        SnapshotWriter snapshotWriter;

        bool snapshotStreamDisposed;

        /// <summary>
        /// Share roots that make up the snapshot; each Output builds its counter table from these
        /// keys.
        /// </summary>
        HashSet20<SharePath> validPaths = new HashSet20<SharePath>(new SharePathComparer2(new NodeComparer1()));
        List<Output> outputs = new List<Output>();


        public DistributedSnapshot(ICollection<SharePath> validPaths, string filePath, string tempDir)
        {
            this.validPaths.Put(validPaths);
            snapshotFilePath = filePath;
            snapshotTempDir = tempDir;
        }

        public string FilePath
        {
            get { return snapshotFilePath; }
        }

        void OpenSnapshotStream()
        {
            if (!snapshotStreamDisposed)
            {
                this.sortedSnapshotFilePath = Funcs.Combine(snapshotTempDir, Path.GetRandomFileName());
                this.snapshotWriter = new SnapshotWriter(sortedSnapshotFilePath);
                // The flag is set once the writer has been opened, so later writes reuse it
                // instead of creating another file.
                snapshotStreamDisposed = true;
            }
        }

        public Output CreateOutput()
        {
            // Locked so that concurrent callers each register their Output without losing one from
            // the list.
            lock (outputs)
            {
                Output output = new Output(this);
                outputs.Add(output);
                return output;
            }
        }

      

        void WriteSnapshot(FSObject fsObject)
        {
            OpenSnapshotStream();
            snapshotWriter.Write(fsObject);
        }

        /// <summary>
        /// Sums each root's counts across all outputs. Example: with two outputs, a root counted 3
        /// and 0 gets no placeholder, while a root counted 0 and 0 gets one empty object.
        /// </summary>
        public void FailPaths()
        {
            Dictionary<string, int> pathToCounter = new Dictionary<string, int>(new FSObjectPathEqualityComparer());

            foreach (SharePath shPath in validPaths.Keys)
            {
                string root = shPath.ConstructUncPath();
                pathToCounter[root] = 0;

                foreach (Output output in outputs)
                {
                    pathToCounter[root] += output.GetCounter(root);
                }

            }

            foreach (string path in pathToCounter.Keys)
            {
                if (pathToCounter[path] == 0)
                {
                    WriteSnapshot(EmptyFSObject(path));
                }
            }
        }

        static FSObject EmptyFSObject(string path)
        {
            // The placeholder carries only the path, with its children, base data, DACL and SACL
            // all marked as filtered.
            FSObject failedObject = new FSObject(new Details(path), Filtering.ChildrenFiltered | Filtering.BaseDataFiltered | Filtering.DaclFiltered | Filtering.SaclFiltered);
            return failedObject;
        }

        /// <summary>
        /// Order matters: placeholders must be written before Close, and the writer must be closed
        /// before the temp file is sorted and deleted. Returns whatever SortSnapshot returns.
        /// </summary>
        public int Finish()
        {
            FailPaths();
            Close();
            int challenge = SnapshotWriter.SortSnapshot(sortedSnapshotFilePath, snapshotFilePath, snapshotTempDir);
            File.Delete(sortedSnapshotFilePath);
            return challenge;
        }


        public void Close()
        {
            // Opening first ensures a writer exists even when nothing was written, so the sort has
            // a file to read; disposeCompleted makes sure the writer is closed only once.
            OpenSnapshotStream();
            if (!disposeCompleted)
            {
                snapshotWriter.Close();
                disposeCompleted = true;
            }
            snapshotStreamDisposed = false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Close();
        }
    }
}
