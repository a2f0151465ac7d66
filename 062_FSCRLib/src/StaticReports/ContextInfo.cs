/*
 * Two holders pair an Authz client context with a principal-self SID pointer for IContextInfo
 * consumers, and release both on Dispose. ContextInfo owns an HGlobal SID block and the context,
 * and reports 256 bytes (32 Int64 values) of memory pressure while alive. ContextInfo2 instead
 * pins the SID of an AccountData through a GCHandle. In both, Dispose is idempotent through
 * m_Disposed, and the pointers stay usable only until it runs.
 */
using System;

using System.Runtime.InteropServices;

namespace FSCRLib.StaticReports
{
    class ContextInfo : IContextInfo, IDisposable
    {
        /// <summary>
        /// The SID pointer must come from Marshal.AllocHGlobal, since Dispose frees it with
        /// FreeHGlobal; the context must be one that AuthzFreeContext accepts.
        /// </summary>
        internal ContextInfo(IntPtr principalSelfSid, IntPtr contextWithGroups)
        {
            m_principalSelfSid = principalSelfSid;
            m_contextWithGroups = contextWithGroups;
            GC.AddMemoryPressure(sizeof(Int64) * 32);                
        }

        private bool m_Disposed = false;
        private IntPtr m_principalSelfSid = IntPtr.Zero;
        private IntPtr m_contextWithGroups = IntPtr.Zero;

        #region IContextInfo
        public IntPtr PrincipalSelfSid
        {
            get { return this.m_principalSelfSid; }
        }

        public IntPtr ContextWithGroups
        {
            get { return this.m_contextWithGroups; }
        }
        #endregion
        #region ' Implementation of IDisposable '
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if( !this.m_Disposed ) 
            {
                if (m_contextWithGroups != IntPtr.Zero)
                {
                    AuthzWrapper.NativeMethods.AuthzFreeContext(m_contextWithGroups);
                }
                if (m_principalSelfSid != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(m_principalSelfSid);
                }

                // Removes exactly the amount added in the constructor, so the pressure stays
                // balanced; the m_Disposed check keeps a second Dispose from removing it twice.
                GC.RemoveMemoryPressure(sizeof(Int64) * 32);                
                this.m_Disposed = true;
            }
        }
        #endregion
    }

    class ContextInfo2 : IContextInfo, IDisposable
    {
        internal ContextInfo2(AccountData sidToBind, IntPtr contextWithGroups)
        {
            // The pinned handle keeps the SID bytes at a fixed address for native callers until
            // Dispose frees it.
            m_pinnedPrincipalSelfSid = sidToBind.PinBinarySid();
            m_contextWithGroups = contextWithGroups;
        }

        private GCHandle m_pinnedPrincipalSelfSid;
        private bool m_Disposed = false;
        private IntPtr m_contextWithGroups = IntPtr.Zero;

        #region IContextInfo
        public IntPtr PrincipalSelfSid
        {
            get 
            {
                // After Dispose frees the handle, AddrOfPinnedObject throws, so this getter is
                // only usable while the object is alive.
                return m_pinnedPrincipalSelfSid.AddrOfPinnedObject(); 
            }
        }

        public IntPtr ContextWithGroups
        {
            get { return this.m_contextWithGroups; }
        }
        #endregion
        #region ' Implementation of IDisposable '
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!this.m_Disposed)
            {
                if (m_contextWithGroups != IntPtr.Zero)
                {
                    AuthzWrapper.NativeMethods.AuthzFreeContext(m_contextWithGroups);
                }
                // Freeing the handle unpins the SID so the garbage collector can move or collect
                // it again.
                if (m_pinnedPrincipalSelfSid.IsAllocated)
                {
                    m_pinnedPrincipalSelfSid.Free();
                }
                
                this.m_Disposed = true;
            }
        }
        #endregion
    }

}
