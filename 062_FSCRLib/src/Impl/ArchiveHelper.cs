using System;
using System.Collections.Generic;
using FSCRLib.ServerSessions.Version2;
using System.IO;
using Lib;
using System.Collections;
using FSCRLib.ServerSessions;
using FSCRLib.ServerSessions.Version1;

namespace FSCRLib.Impl
{
    /// <summary>
    /// This class provides advanced copy functionality.
    /// </summary>
    /// <remarks>
    /// The specific feature of the copying routines
    /// this class operates is that the copy process
    /// ignores Exceptions while copying. Neverthetless
    /// Exceptions are eventually traced.
    /// </remarks>
    static internal class ArchiveHelper
    {
        internal delegate string GetName<T>(T obj);
        internal delegate void CopyFile(string sourceFileName, string targetFileName, bool overwrite);

        /// <summary>
        /// This routine copies files using Simple strategy (while 
        /// ignoring all Exceptions)
        /// </summary>
        /// <typeparam name="T">Shows the type of metadata whose name can
        /// be extracted</typeparam>
        /// <param name="source">Source Directory</param>
        /// <param name="target">Target Directory</param>
        /// <param name="arr">Array of metadata that specifies files to be copied</param>
        /// <param name="gn">Delegate to extract the file name from the element of the arrau</param>
        static internal void CopyHelper<T>(
            String source,
            String target,
            IEnumerable<T> arr,
            GetName<T> gn
            )
        {
            // This uses the default strategy: the target folders are created and each failure is
            // traced and skipped, so a single missing file does not stop the remaining copies.
            CopyHelper<T>(source, target, arr, gn, ArchiveHelper.CopyFileHelperGuaranteedNoExceptions, false);
        }

        /// <summary>
        /// Auxiluary helper that simple copies file guaranteed without any exceptions
        /// </summary>
        /// <param name="sourceFileName">Source File Name</param>
        /// <param name="targetFileName">Target File Name</param>
        /// <param name="overwrite">flag if overwriting is required. \
        /// If overwriting flag is false and file exist exception will be thrown</param>
        static private void CopyFileHelperGuaranteedNoExceptions(
            String sourceFileName,
            String targetFileName,
            bool overwrite)
        {
            // The parent folder of the target is created first, so that nested relative names copy
            // into matching subfolders.
            Funcs.CreateDirectory(Directory.GetParent(targetFileName).FullName);
            File.Copy(sourceFileName, targetFileName, overwrite);
        }

        /// <summary>
        /// This routine copies files (while depending on <paramref name="bThrowException"/>.
        /// The specific feature of the copying routines this class
        /// operates is that the copy process ignores Exceptions while
        /// copying. Neverthetless Exceptions are eventually traced.
        /// </summary>
        /// <typeparam name="T">Shows the type of metadata whose name can be 
        /// extracted</typeparam>
        /// <param name="source">Source Directory</param>
        /// <param name="target">Target Directory</param>
        /// <param name="arr">Array of metadata that specifies files to be copied</param>
        /// <param name="gn">Delegate to extract the file name from the element of the arrau</param>
        /// <param name="cf">CopyFile routine that can be used to selects
        /// the copying strategy</param>
        /// <param name="bThrowException">Flag that determines if Exception should be
        /// thrown rather then ignored</param>
        static internal void CopyHelper<T>(
            String source,
            String target,
            IEnumerable<T> arr,
            GetName<T> gn,
            CopyFile cf,
            bool bThrowException
            )
        {
            foreach (T obj in arr)
            {
                String src = null;
                String tag = null;
                try
                {
                    // The same relative name is combined with both roots, so the archive keeps the
                    // source layout. For example, "a\b.xml" is copied from source\a\b.xml to
                    // target\a\b.xml.
                    src = Funcs.Combine(source, gn(obj));
                    tag = Funcs.Combine(target, gn(obj));
                    // Overwrite is always true, so copying the same session again replaces the
                    // files already in the archive.
                    cf(src, tag, true);
                }
                catch (Exception ex)
                {
                    // In throw mode the first failure stops the loop, and the files copied before
                    // it stay in place.
                    if (bThrowException)
                    {
                        throw;
                    }
                    Tracer.TraceFormatInfo(
                        "CopyHelper has been failed. Copy from {0} to {1} is not performed. Error is {2}",
                        src, tag, ex);
                }
            }
        }

        /// <summary>
        /// This method copies data from srv. sessiono to archive.
        /// </summary>
        /// <param name="srvSession">Server Session(in Internal Format)</param>
        /// <param name="source">Source Directory</param>
        /// <param name="target">Target Directory</param>
        static internal void CopyServerSessionData(
            FSCRLib.ServerSessions.Version2.ServerSession srvSession,
            String source,
            String target
            )
        {
            CopyServerSessionData2(srvSession, source, target);
            // Event logs are copied after the snapshot and error files. They are the only
            // difference from CopyServerSessionData2.
            CopyHelper<EventLogFile>(source, target,
                srvSession.EventLogs, delegate(EventLogFile file) { return file.FileName; });
        }

        /// <summary>
        /// This method copies data from srv. sessiono to archive.
        /// </summary>
        /// <param name="srvSession">Server Session(in Internal Format)</param>
        /// <param name="source">Source Directory</param>
        /// <param name="target">Target Directory</param>
        static internal void CopyServerSessionData2(
            FSCRLib.ServerSessions.Version2.ServerSession srvSession,
            String source,
            String target)
        {
            CopyHelper<FileSystemSnapshotFile>(source, target,
                srvSession.FileSystemSnapshots, delegate(FileSystemSnapshotFile file) { return file.FileName; });

            CopyHelper<String>(source, target,
                srvSession.AdUsersSnapshots, delegate(String file) { return file; });

            CopyHelper<String>(source, target,
                srvSession.ErrorFiles, delegate(String file) { return file; });
        }

        static internal void CopyServerSessionData3(
            FSCRLib.ServerSessions.Version2.ServerSession srvSession,
            String source,
            String target,
            CopyFile cf)
        {
            // This variant throws on the first failure and uses the copier the caller supplies.
            // Event logs are not copied here.
            CopyHelper<FileSystemSnapshotFile>(source, target,
                srvSession.FileSystemSnapshots, delegate(FileSystemSnapshotFile file) { return file.FileName; }, cf, true);

            CopyHelper<String>(source, target,
                srvSession.AdUsersSnapshots, delegate(String file) { return file; }, cf, true);

            CopyHelper<String>(source, target,
                srvSession.ErrorFiles, delegate(String file) { return file; }, cf, true);
        }
    }
}
