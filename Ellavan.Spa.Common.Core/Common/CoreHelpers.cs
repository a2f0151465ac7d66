using System;
using System.Linq;
using System.Runtime.InteropServices;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// Runs an action and reports its failure to a handler instead of throwing; exceptions of the
    /// listed types still propagate.
    /// </summary>
    public static class ActionHelper
    {
        public static bool ExecuteNoThrowAction(Action action, Action<Exception> onError, params Type[] rethrownTypes)
        {
            if (action == null) throw new ArgumentNullException("action");
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                if (rethrownTypes != null && rethrownTypes.Any(x => x != null && x.IsInstanceOfType(ex)))
                {
                    throw;
                }
                if (onError != null)
                {
                    onError(ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Runs the action; an exception it throws is logged with the message.
        /// </summary>
        public static bool ExecuteNoThrowAction(Action action, string errorMessage, global::Common.Logging.ILog log)
        {
            return ExecuteNoThrowAction(action, ex => log.Error(errorMessage, ex));
        }

        /// <summary>
        /// The function's value, or the fallback where it fails.
        /// </summary>
        public static T ExecuteNoThrowFunction<T>(Func<T> function, Action<Exception> onError, T fallback, params Type[] rethrownTypes)
        {
            T result = fallback;
            if (!ExecuteNoThrowAction(() => result = function(), onError, rethrownTypes))
            {
                result = fallback;
            }
            return result;
        }
    }

    /// <summary>
    /// Tells the AuditCore services' failures apart.
    /// </summary>
    public static class CoreUtils
    {
        private const int RpcServerUnavailable = unchecked((int)0x800706BA);
        private const int RpcCallFailed = unchecked((int)0x800706BE);
        private const int ServerExecFailure = unchecked((int)0x80080005);
        private const int ClassNotRegistered = unchecked((int)0x80040154);

        /// <summary>
        /// The configuration service cannot be reached (RPC server unavailable, call failed, server
        /// not started or not registered), here or in an inner exception.
        /// </summary>
        public static bool IsCoreServiceUnavailableError(Exception ex)
        {
            return HasCode(ex, RpcServerUnavailable, RpcCallFailed, ServerExecFailure, ClassNotRegistered);
        }

        /// <summary>
        /// The audit archive writer was busy (the writer reports it as E_NOTIMPL).
        /// </summary>
        public static bool IsCoreServiceBusyError(Exception ex)
        {
            return HasCode(ex, Hrx.E_NOTIMPL, AuditArchiveHrCodes.EC_AUDITARCHIVE_BUSY);
        }

        private static bool HasCode(Exception ex, params int[] codes)
        {
            for (var x = ex; x != null; x = x.InnerException)
            {
                if ((x is Hrx || x is COMException || x is ExternalException) && codes.Contains(x.HResult))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The product's own configuration files beside its managed objects' configurations.
    /// </summary>
    public static class ProductConstants
    {
        public const string LoggingConfigurationFileName = "NLog.config";
        public const string ServicePortConfigurationFileName = "ServicePort.config";
    }
}
