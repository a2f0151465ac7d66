/*
 * Runs code with SharePoint's elevated privileges while HttpContext.Current is null, restoring the
 * context afterwards. Failures are logged when a logger is given and then rethrown. A generic form
 * returns a value, and the ISecurityHelper members forward to the static methods.
 */
using System;

using Microsoft.SharePoint;

using ILog = Common.Logging.ILog;

namespace Ellavan.SharePoint.Audit
{
    internal class SecurityUtils : ISecurityHelper
    {
        public static void RunWithElevatedPrivileges(SPSecurity.CodeToRunElevated secureCode, ILog logger)
        {
            if (logger != null)
            {
                logger.Trace("Execute code with elevated privileges");
            }
            var currentContext = System.Web.HttpContext.Current;
            try
            {
                // The saved context is restored in finally, so the caller's HttpContext comes back
                // even when the elevated code throws.
                System.Web.HttpContext.Current = null;
                SPSecurity.RunWithElevatedPrivileges(secureCode);
            }
            catch (Exception err)
            {
                if (logger != null)
                {
                    logger.Error("Execute code with elevated privileges failed.", err);
                }
                throw;
            }
            finally
            {
                System.Web.HttpContext.Current = currentContext;
            }
        }

        public static TResult RunWithElevatedPrivileges<TResult>(Func<TResult> secureCode, ILog logger)
        {
            TResult result = default(TResult);
            // The closure captures the result; if secureCode throws, the exception propagates and
            // the default value is never returned.
            RunWithElevatedPrivileges(() => { result = secureCode(); }, logger);
            return result;
        }

        TResult ISecurityHelper.RunWithElevatedPrivileges<TResult>(Func<TResult> secureCode, ILog logger)
        {
            return RunWithElevatedPrivileges(secureCode, logger);
        }

        void ISecurityHelper.RunWithElevatedPrivileges(SPSecurity.CodeToRunElevated secureCode, ILog logger)
        {
            RunWithElevatedPrivileges(secureCode, logger);
        }
    }
}
