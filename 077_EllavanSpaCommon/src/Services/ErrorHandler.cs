using System;
using System.Globalization;
using System.ServiceModel.Channels;

using Common.Logging;

namespace Ellavan.Spa.Common.Services
{
    /// <summary>
    /// Error Handler for Common.Logging usage scenarios.
    /// Errors will be logged and added to fault message instead of real exception info.
    /// </summary>
    public class ErrorHandler<TLogManager> : ICustomErrorHandler 
        where TLogManager : ILoggerFactory, new()
    {
        /// <summary>
        /// One factory instance is created per handler and reused for every fault this handler
        /// logs.
        /// </summary>
        private readonly ILoggerFactory logManager = new TLogManager();

        #region ICustomErrorHandler interface implementation

        /// <summary>
        /// Returning false leaves WCF's default handling of the session and instance context in
        /// place after an error.
        /// </summary>
        public bool HandleError(Exception exception)
        {
            return false;
        }

        /// <summary>
        /// Logging an exception and replaces fault exception if it needed
        /// For more information see: ErrorHandlerHelper
        /// </summary>
        public void ProvideFault(
            Type serviceType, 
            Type defaultExceptionType, 
            Exception exception, 
            MessageVersion version, 
            ref Message fault)
        {
            // The exception is logged before promotion so it is recorded even when promotion
            // fails.
            var log = this.logManager.GetLogger(serviceType);
            if (log != null)
            {
                log.Error(exception);
            }

            // A promotion failure is logged and swallowed so ProvideFault never throws; the fault
            // keeps whatever value it had when promotion stopped.
            try
            {
                ErrorHandlerHelper.PromoteException(
                    serviceType, 
                    defaultExceptionType, 
                    exception, 
                    version, 
                    ref fault);
            }
            catch (Exception ex)
            {
                // Log the error
                if (log != null)
                {
                    log.ErrorFormat(
                        CultureInfo.InvariantCulture, 
                        "Cannot promote exception, return original exception. Error: {0}", 
                        ex.ToString());
                }
            }
        }

        #endregion
    }
}
