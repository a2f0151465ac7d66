/*
 * Supplies the objects of one file system snapshot file as an input stream, set up lazily on the
 * first CreateInput. Setup creates a randomly named working directory under the given temp path,
 * owned by a TempPathCleaner. It then builds a SnapshotReader over the file, and files with
 * FileType below 2 also pass through an external sort by FSObjectComparer that uses that
 * directory. Later calls reuse the same provider, and Dispose releases the provider and then the
 * cleaner.
 */
using System.IO;
using FSCRLib.DataCollectors;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util;

namespace FSCRLib
{
    public class SnapshotObjectProvider2 : IInputProvider<FSObject>, System.IDisposable
    {
        public SnapshotObjectProvider2(string tempPath, FileSystemSnapshotFile fssf, string fileDir)
        {
            _fsDir = fileDir;
            _fssf = fssf;
            _tempPath = tempPath;
        }

        public IDisposableInputConveyer<FSObject> CreateInput()
        {
            InitialExecute();
            return _conveyer.CreateInput();
        }

        /// <summary>
        /// The flag makes setup run once per instance, so every input created shares one working
        /// directory and one underlying provider.
        /// </summary>
        private void InitialExecute()
        {
            if (_bInited)
            {
                return;
            }

            _cleaner = new TempPathCleaner(Funcs.Combine(_tempPath, Path.GetRandomFileName()));
            Directory.CreateDirectory(_cleaner.TempDir);

            _conveyer = CreateSortedObjectSnapshotConveyer(_fssf, _cleaner.TempDir);
            _bInited = true;
        }

        private IInputProvider<FSObject> CreateSortedObjectSnapshotConveyer(FileSystemSnapshotFile fssf, string tempPath)
        {
            if (fssf == null)
            {
                return null;
            }

            IInputProvider<FSObject> retval = new SnapshotReader(_fsDir, fssf);

            // Only FileType values below 2 are sorted, so their objects come out in
            // FSObjectComparer order; other types are streamed straight from the reader.
            if (fssf.FileType < 2)
            {
                retval = ApplyV2Sort(retval, tempPath);
            }

            return retval;
        }

        internal static ExternalSorter<FSObject>.ISortedInput ApplyV2Sort(IInputProvider<FSObject> inputProvider, string tempPath)
        {
            // The comparer is the same type SnapshotComparer merges with, so the sorted output
            // matches the order the merge expects.
            ExternalSorter<FSObject> sorter = new ExternalSorter<FSObject>(3000, new FSObjectComparer());
            return sorter.GetSortedInput(tempPath, inputProvider);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The provider is disposed only if it implements IDisposable, and before the
                // cleaner that owns the working directory.
                System.IDisposable disposableConveyer = _conveyer as System.IDisposable;
                if (disposableConveyer != null)
                {
                    disposableConveyer.Dispose();
                }

                if (_cleaner != null)
                {
                    _cleaner.Dispose();
                }
            }
        }

        private string _tempPath;

        private TempPathCleaner _cleaner;

        private IInputProvider<FSObject> _conveyer;

        private bool _bInited = false;

        private string _fsDir;

        private FileSystemSnapshotFile _fssf;

        private object _lock = new object();
    }
}
