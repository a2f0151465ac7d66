/*
 * Helpers for reading exception messages with a fallback, logging through Common.Logging, and
 * running an action while routing one exception type to a handler.
 */
using System;
using System.Globalization;
using System.ServiceModel;
using Common.Logging;

namespace Ellavan.Spa.Common
{

    public static partial class ExceptionHelper
    {
        public static string GetDetailsMessage(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            var errorMessage = GetMessage(ex);
            if (ex.InnerException != null)
            {
                // Only the direct inner exception's message is added; deeper levels of the chain
                // are left out.
                errorMessage = string.Format(CultureInfo.CurrentCulture, Properties.Resources.ExceptionMessageWithDetails, errorMessage, ex.InnerException.Message);
            }
            return errorMessage;
        }

        public static string GetMessage(this Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            string message = ex.Message;
            // A null message and an empty one both get the default message from the resources.
            if (string.IsNullOrEmpty(message))
            {
                message = Properties.Resources.DefaultErrorMessage;
            }

            return message;
        }

        public static void LogException<TException>(ILog logger, TException ex, string errorMessage)
            where TException: Exception
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            // Only the logger is validated; a null exception is passed to the logger unchecked.
            logger.Error(errorMessage, ex);
        }

        /// <summary>
        /// Runs the action; an exception of the given type goes to the handler instead of the caller.
        /// </summary>
        public static void ExecuteWithHandleException<TException>(Action action, Action<TException> handler)
            where TException : Exception
        {
            try
            {
                action();
            }
            catch (TException ex)
            {
                // Exceptions of other types, and any exception the handler itself throws, still
                // reach the caller; types derived from TException are caught too.
                handler(ex);
            }
        }

        /// <summary>
        /// Type objects for comparing with an exception's GetType, for example to tell a
        /// cancellation or a WCF communication failure from other errors.
        /// </summary>
        public static readonly Type OperationCanceledExceptionType = typeof(OperationCanceledException);
        public static readonly Type CommunicationExceptionType = typeof(CommunicationException);
    }
}
