/*
 * Sets each event's object type by looking at the file or folder at its path. Each
 * CreateFilterCore call makes a new Instance with its own case-insensitive buffer of the given
 * capacity, keyed by path without a trailing slash. Mangle collects snapshot info only for paths
 * not yet buffered. It falls back to a generic folder-or-file label when no detail is available. A
 * missing file is ignored silently, and other errors go to the error handler.
 */
using System;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.DataCollectors.Snapshot;
using FSCRLib.ShareAnalysis;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.UFunctions;

namespace FSCRLib.EventAnalysis.Filters
{
    internal class FileShareBasedFilterForAccess : AlteringFilter<FsEvent>
    {
        private int m_Capacity;
        private ErrorHandler1 m_ErrorHandler;

        public FileShareBasedFilterForAccess(int capacity, ErrorHandler1 errorHandler)
            : base()
        {
            m_Capacity = capacity;
            m_ErrorHandler = errorHandler;
        }

        protected override AlteringFilter<FsEvent>.IFilterCore CreateFilterCore()
        {
            return new Instance(m_Capacity, m_ErrorHandler);
        }

        #region Types
        private new sealed class Instance : AlteringFilter<FsEvent>.IFilterCore
        {
            public Instance(int capacity, ErrorHandler1 errorHandler)
            {
                m_Buffer = new HashedBuffer<string, Details>(capacity, StringComparer.OrdinalIgnoreCase);
                m_ErrorHandler = errorHandler;
            }
            public bool Mangle(ref FsEvent item)
            {

                if (item == null)
                    throw new ArgumentNullException("item");

                Details result = null;
                string path;

                path = Funcs.RemoveTrailingSlash(item.ObjectPath);
                // A path that reduces to null makes Mangle return false without setting the object
                // type; every other event returns true.
                if (path == null)
                    return false;

                FileInfoU u = null;
                try
                {
                    // Checking whether we need to take the snapshot or not
                    if (!m_Buffer.Contains(path))
                    {
                        u = new FileInfoU(path, true);
                        m_Buffer.Push(path, ShareContent.CollectInfo(u));
                    }
                }
                catch (System.IO.FileNotFoundException)
                {
                    // That fine, the file may have been deleted
                }
                catch (Exception e)
                {
                    m_ErrorHandler.ProceedError(e, path);
                }
                finally
                {
                    // The file handle is released whether or not collecting its info succeeded.
                    if (u != null)
                        u.Dispose();
                }

                // Checked again because the push is skipped when collection throws.
                if (m_Buffer.Contains(path))
                {
                    result = m_Buffer.Get(path);
                }

                // Result also stays null if the buffered detail itself is null.
                if (result != null)
                {
                    item.ObjectType = result.DetailsType.ToString();
                }
                else
                {
                    item.ObjectType = Properties.TechnicalResources.STR_FOLDER_OR_FILE;
                }

                return true;
            }
            private HashedBuffer<string, Details> m_Buffer;
            ErrorHandler1 m_ErrorHandler;
        }
        #endregion
    }
}
