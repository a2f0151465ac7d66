/*
 * Decorates an IFileStorage so each call runs inside an impersonation context taken from
 * IImpersonationContextProvider, disposed by the using block as soon as the forwarded call
 * returns. Every member follows the same pattern: obtain the context, call the target, dispose.
 * Only the call itself is covered; anything the caller does with a returned object happens after
 * the context is gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SCMLib.Impersonation;

namespace SCMLib.StateInTime.Library.Common.FileStorage
{
    internal class FileStorageImpersonatingWrapper : IFileStorage
    {
        private readonly IFileStorage target;
        private readonly IImpersonationContextProvider impersonationContextProvider;

        public FileStorageImpersonatingWrapper(IFileStorage target, IImpersonationContextProvider impersonationContextProvider)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            if (impersonationContextProvider == null)
                throw new ArgumentNullException(nameof(impersonationContextProvider));
            this.target = target;
            this.impersonationContextProvider = impersonationContextProvider;
        }

        public bool IsFileExists(string filename)
        {
            using (impersonationContextProvider.GetImpersonationContext()) return target.IsFileExists(filename);
        }

        public IEnumerable<string> GetExistingFiles()
        {
            // Any work the target's sequence defers until enumeration runs after the context has
            // been disposed, since the caller enumerates after this method returns.
            using (impersonationContextProvider.GetImpersonationContext()) return target.GetExistingFiles();
        }

        public FileStream OpenRead(string filename)
        {
            // The file is opened while impersonating, but the caller reads from the returned
            // stream after the context is disposed.
            using (impersonationContextProvider.GetImpersonationContext()) return target.OpenRead(filename);
        }

        public FileStream OpenWrite(string filename)
        {
            // As with OpenRead, only opening the file happens under impersonation; writes through
            // the stream come afterwards.
            using (impersonationContextProvider.GetImpersonationContext()) return target.OpenWrite(filename);
        }

        public void DeleteFile(string filename)
        {
            using (impersonationContextProvider.GetImpersonationContext()) target.DeleteFile(filename);
        }

        public void DeleteAllFiles()
        {
            // The whole bulk delete, including the target's listing and each per-file delete, runs
            // inside this single context.
            using (impersonationContextProvider.GetImpersonationContext()) target.DeleteAllFiles();
        }

        public void RenameFile(string oldFilename, string newFilename)
        {
            using (impersonationContextProvider.GetImpersonationContext()) target.RenameFile(oldFilename,newFilename);
        }
    }
}
