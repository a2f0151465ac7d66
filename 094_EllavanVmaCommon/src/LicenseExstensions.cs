/*
 * Extension that reports whether the license returned by an ILicenseManager is usable.
 */
using System;
using System.Diagnostics;

namespace Ellavan.Vma.Common
{
    public static class LicenseExstensions
    {
        #region Public Methods 

        /// <summary>
        /// Returns false with a trace warning when the license is expired or unavailable, and true
        /// otherwise, so evaluation, freeware and out-of-compliance licenses pass. A null manager
        /// throws ArgumentNullException and a null license throws NullReferenceException.
        /// </summary>
        public static bool CheckLicense(this ILicenseManager manager)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            var l = manager.GetLicense();

            if (l == null)
            {
                throw new NullReferenceException("Unable to get license");
            }

            if (l.IsExpired)
            {
                Trace.TraceWarning("License Expired");
                return false;
            }

            if (l.IsUnavailable)
            {
                Trace.TraceWarning("License Unavaliable");
                return false;
            }

            return true;
        } 

        #endregion Public Methods 
    }
}
