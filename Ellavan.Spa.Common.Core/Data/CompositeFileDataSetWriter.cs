using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// Writes each record to its primary file writer and to every writer added after it (005's
    /// temporary and archive event files). The file name, position and close are the primary's.
    /// </summary>
    public class CompositeFileDataSetWriter<T> : IFileDataSetWriter<T>
    {
        private readonly IFileDataSetWriter<T> primary;
        private readonly List<IFileDataSetWriter<T>> others = new List<IFileDataSetWriter<T>>();
        private readonly ILockPolicy lockPolicy;

        public CompositeFileDataSetWriter(IFileDataSetWriter<T> primary, ILockPolicy lockPolicy)
        {
            if (primary == null) throw new ArgumentNullException("primary");
            this.primary = primary;
            this.lockPolicy = lockPolicy ?? new NoLockPolicy();
        }

        public void Add(IFileDataSetWriter<T> writer)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            lockPolicy.ExecuteWithLock(() => others.Add(writer));
        }

        public bool AutoFlush
        {
            get { return primary.AutoFlush; }
            set { lockPolicy.ExecuteWithLock(() => { primary.AutoFlush = value; others.ForEach(w => w.AutoFlush = value); }); }
        }

        public void AppendRecord(T record)
        {
            lockPolicy.ExecuteWithLock(() =>
            {
                primary.AppendRecord(record);
                others.ForEach(w => w.AppendRecord(record));
            });
        }

        public void Flush()
        {
            lockPolicy.ExecuteWithLock(() =>
            {
                primary.Flush();
                others.ForEach(w => w.Flush());
            });
        }

        public long GetPosition()
        {
            return primary.GetPosition();
        }

        public void SetPosition(long position)
        {
            primary.SetPosition(position);
        }

        public void MoveToBegin()
        {
            primary.MoveToBegin();
        }

        public void MoveToEnd()
        {
            primary.MoveToEnd();
        }

        public string GetFileName()
        {
            return primary.GetFileName();
        }

        public string Close()
        {
            return lockPolicy.ExecuteWithLock(() =>
            {
                others.ForEach(w => w.Close());
                return primary.Close();
            });
        }

        public void Dispose()
        {
            lockPolicy.ExecuteWithLock(() =>
            {
                others.ForEach(w => w.Dispose());
                primary.Dispose();
            });
        }
    }
}
