/*
 * Turns native error codes and exceptions into Debug log lines or into AccessIsDeniedException and
 * ServiceException. Log helpers add the system's text for an error to the caller's message, while
 * throw helpers wrap the native exception under that message. The GetExcpetionWithCorrectMessage
 * overloads re-wrap an existing exception with a new message. Other helpers release COM objects,
 * convert a zone-local time to UTC and unwrap Castle activation failures.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Castle.MicroKernel.ComponentActivator;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;

namespace Ellavan.ALE.Infrastructure.API.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// ThrowExceptionForHR throws only for a failure HRESULT, so success codes log nothing; the
        /// exception is caught at once just to read its message.
        /// </summary>
        public static void LogExceptionForHR(int res, string message)
        {
            try
            {
                Marshal.ThrowExceptionForHR(res);
            }
            catch (Exception exception)
            {
                Logger.Debug(message + " " + exception.Message);
            }
        }

        /// <summary>
        /// Logs nothing for zero; any other code is logged with the message Win32Exception finds
        /// for it.
        /// </summary>
        public static void LogExceptionForWin32Error(int res, string message)
        {
            if (res != 0)
                Logger.Debug(message + " " + new Win32Exception(res).Message);
        }

        /// <summary>
        /// Reads the thread's last Win32 error, so call it straight after the failing native call,
        /// before another call changes that value.
        /// </summary>
        public static void LogExceptionForLastWin32Error(bool result, string message)
        {
            if (!result)
                Logger.Debug(message + " " + new Win32Exception(Marshal.GetLastWin32Error()).Message);
        }

        /// <summary>
        /// On false, converts the last Win32 error to an HRESULT and wraps the matching exception
        /// in a ServiceException, never AccessIsDeniedException.
        /// </summary>
        public static void ThrowForHR(bool result, string exceptionMessage)
        {
            if (!result)
                throw new ServiceException(exceptionMessage, Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error()));
        }

        /// <summary>
        /// Goes through GetCorrectException, so code 5 throws AccessIsDeniedException and any other
        /// nonzero code throws ServiceException.
        /// </summary>
        public static void ThrowForWin32Error(int result, string exceptionMessage)
        {
            if (result != 0)
                throw GetCorrectException(exceptionMessage, new Win32Exception(result));
        }

        public static void ThrowForLastWin32Error(bool result, string exceptionMessage)
        {
            if (!result)
                throw GetCorrectException(exceptionMessage, new Win32Exception(Marshal.GetLastWin32Error()));
        }

        /// <summary>
        /// Throws only when the last Win32 error is nonzero, whatever the native call returned.
        /// </summary>
        public static void ThrowForLastWin32Error(string exceptionMessage)
        {
            ThrowForWin32Error(Marshal.GetLastWin32Error(), exceptionMessage);
        }

        /// <summary>
        /// Null and non-COM references are ignored, so any object can be passed here.
        /// </summary>
        public static void ReleaseComObject(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
                Marshal.ReleaseComObject(comObject);
        }

        public static DateTime ConvertTimeToUtc(DateTime localDateTime, TimeZoneInfo localTimeZone)
        {
            // Setting the kind to Unspecified makes ConvertTimeToUtc read the value as local to
            // localTimeZone, rather than throwing when a Utc or Local kind does not match that
            // zone; for example, 12:00 in a fixed UTC+2 zone gives 10:00.
            localDateTime = DateTime.SpecifyKind(localDateTime, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTimeToUtc(localDateTime, localTimeZone);
        }

        /// <summary>
        /// Castle reports constructor failures as ComponentActivatorException; if
        /// ExtractAleException finds an AleException inside, that is thrown instead, otherwise the
        /// original is rethrown with its stack intact.
        /// </summary>
        public static T CreateUsingCastleFactory<T>(Func<T> castleFactoryCall)
        {
            T instance;
            try
            {
                instance = castleFactoryCall();
            }
            catch (ComponentActivatorException ex)
            {
                var innerException = ex.ExtractAleException();
                if (innerException != null)
                    throw innerException;
                throw;
            }
            return instance;
        }

        /// <summary>
        /// Rebuilds an access or service exception with the new message; with getInnerException
        /// set, it wraps innerException.InnerException and drops one level. Any other AleException
        /// comes back unchanged, and the message is lost.
        /// </summary>
        public static AleException GetExcpetionWithCorrectMessage(string message, AleException innerException,
            bool getInnerException = false)
        {
            if (innerException is AccessIsDeniedException)
                return new AccessIsDeniedException(message, getInnerException ? innerException.InnerException : innerException);
            if (innerException is ServiceException)
                return new ServiceException(message, getInnerException ? innerException.InnerException : innerException);

            return innerException;
        }

        /// <summary>
        /// Every exception that is not an access failure becomes a ServiceException, whatever its
        /// type.
        /// </summary>
        public static Exception GetExcpetionWithCorrectMessage<TException>(string message, TException innerException)
            where TException : Exception
        {
            if ((innerException is UnauthorizedAccessException) || (innerException is System.Security.SecurityException))
                return new AccessIsDeniedException(message, innerException);
            return new ServiceException(message, innerException);
        }

        /// <summary>
        /// Only a TException is wrapped as ServiceException; any other non-access exception is
        /// returned unchanged.
        /// </summary>
        public static Exception GetExcpetionWithCorrectMessage<TException>(string message, Exception innerException)
            where TException : Exception
        {
            if ((innerException is UnauthorizedAccessException) || (innerException is System.Security.SecurityException))
                return new AccessIsDeniedException(message, innerException);
            if (innerException is TException)
                return new ServiceException(message, innerException);
            return innerException;
        }

        public static Exception GetExcpetionWithCorrectMessage<TException1, TException2>(string message, Exception innerException)
            where TException1 : Exception
            where TException2 : Exception
        {
            if ((innerException is UnauthorizedAccessException) || (innerException is System.Security.SecurityException))
                return new AccessIsDeniedException(message, innerException);
            if ((innerException is TException1) || (innerException is TException2))
                return new ServiceException(message, innerException);
            return innerException;
        }

        private static AleException GetCorrectException(string message, Win32Exception win32Exception)
        {
            return (win32Exception.NativeErrorCode == 5)
                       ? new AccessIsDeniedException(message, win32Exception)
                       : new ServiceException(message, win32Exception);
        }
    }
}
