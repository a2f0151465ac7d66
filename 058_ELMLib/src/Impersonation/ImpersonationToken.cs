/*
 * Holds a token handle given by its creator and closes it on Dispose, except for zero (the inner
 * system handle) and -1. Errors while closing are swallowed, and the field is never cleared.
 */
using System;

namespace ELMLib.Impersonation
{
    public class ImpersonationToken : IImpersonationToken
    {
        private readonly IntPtr _tokenHandle;

        public ImpersonationToken(IntPtr tokenHandle)
        {
            _tokenHandle = tokenHandle;
        }

        #region Implementation of IImpersonationToken

        public IntPtr TokenHandle
        {
            get { return _tokenHandle; }
        }
        #endregion

        #region Disposing

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_tokenHandle != IntPtr.Zero && _tokenHandle != new IntPtr(-1))
            {
                try
                {
                    UnsafeNativeMethods.CloseHandle(_tokenHandle);
                }
                catch
                {}
            }
        }
       #endregion
    }
}
