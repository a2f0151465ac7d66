/*
 * Answers a tree walker's callbacks: whether a path is still in bounds and whether a branch or
 * object is omitted. It also captures each object's security descriptor and routes errors to
 * ErrorHandler2. Omission is tested against the paths produced by TreePathConverter rather than
 * the raw walk path. Errors are likewise reported under the first converted path.
 */
using FSCRLib.DataCollectors.Snapshot;
using FSCRLib.DataCollectors.Snapshot.Security;
using FSCRLib.Omits;
using FSCRLib.ShareAnalysis;
using System;
using System.Collections.Generic;

namespace FSCRLib
{
    internal class TreeTraversal1 : ITreeTraverseListener
    {
        #region types

        /// <summary>
        /// Carries the SACL inheritance distance across traversal steps.
        /// </summary>
        public class SaclTraverseState : ITreeTraverseState
        {
            public uint SaclInheritanceDistance
            {
                get { return saclInheritanceDistance; }
                set { saclInheritanceDistance = value; }
            }
            private uint saclInheritanceDistance;
        }
        #endregion

        #region fields
        private OmitCollectList omits;
        private ErrorHandler2 errorHandler;
        private SecurityInterceptor securityInterceptor;
        /// <summary> Used to correctly work with snapshot output </summary>
        private string fscrPath;
        private TreePathConverter converter;
        private ICollection<string> basePaths;
        #endregion

        /// <summary> Constructor. </summary>
        public TreeTraversal1(string fscrPath, ICollection<string> basePaths, OmitCollectList omits, TreePathConverter convert, ErrorHandler2 errorHandler, SecurityInterceptor securityInterceptor)
            : base()
        {
            this.fscrPath = fscrPath;
            this.omits = omits;
            converter = convert;
            this.errorHandler = errorHandler;
            this.securityInterceptor = securityInterceptor;
            this.basePaths = basePaths;
        }

        #region ITreeTraverseListener Members

        public bool CheckBounds(string path)
        {
            // Returns false as soon as ShareHelper.CheckDereferencedPathNesting reports true for
            // any base path. Otherwise it returns true, including when basePaths is empty.
            foreach (string basePath in basePaths)
            {
                if(ShareHelper.CheckDereferencedPathNesting(basePath, path, false))
                {
                    return false;
                }
            }
            return true;
        }

        public bool OmitBranch(string path)
        {
            // Branches are tested with a fresh, empty reserved dictionary.
            return OmitObject(path, new Dictionary<string, string>());
        }

        public bool OmitObject(string path, IDictionary<string, string> reserved)
        {
            // A path is omitted only if every converted path matches the omit list, and one
            // non-match keeps it. With no converted paths, the loop never runs and the object
            // counts as omitted.
            foreach (string newPath in converter.Convert(path))
            {
                if(!omits.IsMatch(fscrPath, newPath, reserved))
                {
                    return false;
                }
            }
            return true;
        }

        public void InterceptSecurity(ITreeTraverseState state, Details details, out Filtering auditInfo)
        {
            auditInfo = Filtering.None;
            uint inheritLevel = state.SaclInheritanceDistance;
            try
            {
                Details subject = details;

                // The inheritance distance taken from the state is passed by reference for the
                // interceptor to read and adjust.
                byte[] descriptor = securityInterceptor.ProcessSecurity(details, ref inheritLevel, out auditInfo);
                subject.fileSd = descriptor;
            }
            catch (Exception ex)
            {
                // On failure, both the DACL and SACL filtered flags are added to whatever the
                // interceptor had already set. The error is then reported and not rethrown.
                auditInfo = auditInfo | (Filtering.DaclFiltered | Filtering.SaclFiltered);
                OnError(details.FullPath, ex);
            }
        }

        public void OnError(string path, Exception e)
        {
            // The error is reported under the first converted path, or the raw path when no
            // conversion exists.
            errorHandler.ProceedError(e, converter.ConvertToFirstPath(path));
        }

        public void OnOutputError(Exception e)
        {
            // Output failures carry fscrPath, not an object path.
            errorHandler.ProceedError(new SnapshotOutputWriteException(fscrPath, e));
        }

        #endregion
    }
}
