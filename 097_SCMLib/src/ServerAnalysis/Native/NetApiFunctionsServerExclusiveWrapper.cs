/*
 * Wraps another INetApiFunctions so that each server-directed call runs inside a context lock
 * keyed by the lowercased target server name, or by the local machine name when no server is
 * given. Every locked method follows one pattern: copy the ref inputs into locals, run the wrapped
 * call through DoLocked in a lambda that writes only to those locals, then copy the locals back to
 * the caller's out and ref parameters. DoLocked builds the key, holds the AutoContextLock for the
 * wrapped call, and returns its result. NetApiBufferFree is passed straight through without the
 * lock.
 */
using System;
using System.Security.Principal;
using SCMLib.StateInTime.Library.Common.ContextLock;

namespace SCMLib.ServerAnalysis.Native
{
    public class NetApiFunctionsServerExclusiveWrapper : INetApiFunctions
    {
        readonly INetApiFunctions m_wrapped;
        readonly IContextLock<string> m_lock;

        /// <summary>
        /// Internal, so instances are created inside this assembly. Both arguments are required,
        /// and a null for either throws ArgumentNullException.
        /// </summary>
        internal NetApiFunctionsServerExclusiveWrapper(INetApiFunctions wrapped, IContextLock<string> contextLock)
        {
            m_wrapped = wrapped ?? throw new ArgumentNullException(nameof(wrapped));
            m_lock = contextLock ?? throw new ArgumentNullException(nameof(contextLock));
        }

        /// <summary>
        /// Frees a buffer returned by an earlier call. It takes no server name, so there is no key
        /// to lock on and it is forwarded directly.
        /// </summary>
        public int NetApiBufferFree(IntPtr bufptr)
        {
            return m_wrapped.NetApiBufferFree(bufptr);
        }

        public int NetShareEnum(
            string servername,
            int level,
            out IntPtr bufptr,
            uint prefmaxlen,
            out int entriesread,
            out int totalentries,
            ref int resume_handle)
        {
            // A C# lambda cannot capture out or ref parameters, so the wrapped call writes into
            // these locals instead. The zero defaults satisfy definite assignment before the
            // lambda runs.
            IntPtr localBufptr = IntPtr.Zero;
            int localEntriesRead = 0;
            int localTotalEntries = 0;
            // The caller's resume handle is passed in so that a paged enumeration continues from
            // where the previous call stopped.
            int localResumeHandle = resume_handle;

            // The name is lowercased here and again inside DoLocked. A null name stays null here
            // and DoLocked replaces it with the machine name.
            int result = DoLocked(
                () => m_wrapped.NetShareEnum(
                    servername,
                    level,
                    out localBufptr,
                    prefmaxlen,
                    out localEntriesRead,
                    out localTotalEntries,
                    ref localResumeHandle),
                servername?.ToLower()
            );

            // These copies run after the using block in DoLocked has ended. If the wrapped call
            // throws, the exception propagates and none of these assignments happen.
            bufptr = localBufptr;
            entriesread = localEntriesRead;
            totalentries = localTotalEntries;
            resume_handle = localResumeHandle;
            return result;
        }

        public int NetUserEnum(
            string servername,
            int level,
            int filter,
            out IntPtr bufptr,
            int prefmaxlen,
            out int entriesread,
            out int totalentries,
            ref int resume_handle)
        {
            IntPtr localBufptr = IntPtr.Zero;
            int localEntriesRead = 0;
            int localTotalEntries = 0;
            int localResumeHandle = resume_handle;

            int result = DoLocked(
                () => m_wrapped.NetUserEnum(
                    servername,
                    level,
                    filter,
                    out localBufptr,
                    prefmaxlen,
                    out localEntriesRead,
                    out localTotalEntries,
                    ref localResumeHandle),
                servername?.ToLower()
            );

            bufptr = localBufptr;
            entriesread = localEntriesRead;
            totalentries = localTotalEntries;
            resume_handle = localResumeHandle;
            return result;
        }

        public int NetUserGetInfo(
            string servername,
            string username,
            int level,
            out IntPtr bufptr)
        {
            IntPtr localBufptr = IntPtr.Zero;

            int result = DoLocked(
                () => m_wrapped.NetUserGetInfo(
                    servername,
                    username,
                    level,
                    out localBufptr),
                servername?.ToLower()
            );

            bufptr = localBufptr;
            return result;
        }

        public int NetGroupGetInfo(
            string servername,
            string groupname,
            int level,
            out IntPtr bufptr)
        {
            IntPtr localBufptr = IntPtr.Zero;

            int result = DoLocked(
                () => m_wrapped.NetGroupGetInfo(
                    servername,
                    groupname,
                    level,
                    out localBufptr),
                servername?.ToLower()
            );

            bufptr = localBufptr;
            return result;
        }

        public int NetLocalGroupEnum(
            string servername,
            int level,
            out IntPtr bufptr,
            int prefmaxlen,
            out int entriesread,
            out int totalentries,
            ref int resumeHandle)
        {
            IntPtr localBufptr = IntPtr.Zero;
            int localEntriesRead = 0;
            int localTotalEntries = 0;
            int localResumeHandle = resumeHandle;

            int result = DoLocked(
                () => m_wrapped.NetLocalGroupEnum(
                    servername,
                    level,
                    out localBufptr,
                    prefmaxlen,
                    out localEntriesRead,
                    out localTotalEntries,
                    ref localResumeHandle),
                servername?.ToLower()
            );

            bufptr = localBufptr;
            entriesread = localEntriesRead;
            totalentries = localTotalEntries;
            resumeHandle = localResumeHandle;
            return result;
        }

        public int NetWkstaGetInfo(string servername, uint level, out IntPtr bufptr)
        {
            IntPtr localBufptr = IntPtr.Zero;

            int result = DoLocked(
                () => m_wrapped.NetWkstaGetInfo(
                    servername,
                    level,
                    out localBufptr),
                servername?.ToLower()
            );

            bufptr = localBufptr;
            return result;
        }

        public int NetServerGetInfo(string servername, uint level, out IntPtr bufptr)
        {
            IntPtr localBufptr = IntPtr.Zero;

            int result = DoLocked(
                () => m_wrapped.NetServerGetInfo(
                    servername,
                    level,
                    out localBufptr),
                servername?.ToLower()
            );

            bufptr = localBufptr;
            return result;
        }

        public int NetLocalGroupGetInfo(
            string servername,
            string groupname,
            int level,
            out IntPtr bufptr)
        {
            IntPtr localBufptr = IntPtr.Zero;

            int result = DoLocked(
                () => m_wrapped.NetLocalGroupGetInfo(
                    servername,
                    groupname,
                    level,
                    out localBufptr),
                servername?.ToLower()
            );

            bufptr = localBufptr;
            return result;
        }

        public int NetShareGetInfo(
            string servername,
            string netname,
            int level,
            ref IntPtr bufptr)
        {
            // Unlike the other getters, bufptr is a ref parameter here, so the caller's incoming
            // pointer is handed to the wrapped call rather than starting from IntPtr.Zero.
            IntPtr localBufptr = bufptr;

            int result = DoLocked(
                () => m_wrapped.NetShareGetInfo(
                    servername,
                    netname,
                    level,
                    ref localBufptr),
                servername?.ToLower()
            );

            bufptr = localBufptr;
            return result;
        }

        public int NetLocalGroupGetMembers(
            string servername,
            string localgroupname,
            int level,
            out IntPtr bufptr,
            int prefMaxLen,
            out int entriesread,
            out int totalentries,
            ref int resumeHandle)
        {
            IntPtr localBufptr = IntPtr.Zero;
            int localEntriesRead = 0;
            int localTotalEntries = 0;
            int localResumeHandle = resumeHandle;

            int result = DoLocked(
                () => m_wrapped.NetLocalGroupGetMembers(
                    servername,
                    localgroupname,
                    level,
                    out localBufptr,
                    prefMaxLen,
                    out localEntriesRead,
                    out localTotalEntries,
                    ref localResumeHandle),
                servername?.ToLower()
            );

            bufptr = localBufptr;
            entriesread = localEntriesRead;
            totalentries = localTotalEntries;
            resumeHandle = localResumeHandle;
            return result;
        }

        /// <summary>
        /// Runs the action inside a using block, so the AutoContextLock is disposed when the block
        /// exits. That happens after a normal return and also when the action throws.
        /// </summary>
        T DoLocked<T>(Func<T> action, string servername)
        {
            T retval;

            // Key example: "SRV01", "srv01" and "Srv01" all become "srv01" and share one key. A
            // null name becomes the lowercased Environment.MachineName, so a local call shares a
            // key with calls that name this machine explicitly.
            using (new AutoContextLock<string>((servername ?? Environment.MachineName).ToLower(), m_lock))
            {
                retval = action();
            }

            return retval;
        }
    }
}
