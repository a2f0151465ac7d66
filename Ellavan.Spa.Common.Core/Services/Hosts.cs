using System;
using System.Globalization;
using Common.Logging;

// The hosting side of the SPA services (001): a host opened at start and closed at stop, the proxy
// that makes it and handles its errors, the console window of the console mode. Written from
// their callers.

namespace Ellavan.Spa.Common.Core.Services
{
    public abstract class Host : IServiceHost
    {
        public void Open()
        {
            OpenCore();
        }

        public void Close(TimeSpan timeout)
        {
            CloseCore(timeout);
        }

        protected virtual void OpenCore()
        {
        }

        protected virtual void CloseCore(TimeSpan timeout)
        {
        }
    }

    /// <summary>
    /// Makes the host on Open and closes it on Close; an error the Handle methods do not handle
    /// (they return false) is thrown on.
    /// </summary>
    public abstract class HostProxy : IServiceHost, IDisposable
    {
        private IServiceHost host;

        public void Open()
        {
            try
            {
                host = GetHostCore();
                host.Open();
            }
            catch (Exception ex)
            {
                if (!HandleOpenError(ex))
                    throw;
            }
        }

        public void Close(TimeSpan timeout)
        {
            IServiceHost current = host;
            host = null;
            if (current == null)
                return;
            try
            {
                current.Close(timeout);
            }
            catch (TimeoutException ex)
            {
                if (!HandleTimeoutReachedCloseError(timeout, ex))
                    throw;
            }
            catch (Exception ex)
            {
                if (!HandleCloseError(ex))
                    throw;
            }
        }

        protected abstract IServiceHost GetHostCore();

        protected virtual bool HandleOpenError(Exception exception)
        {
            return false;
        }

        protected virtual bool HandleCloseError(Exception exception)
        {
            return false;
        }

        protected virtual bool HandleTimeoutReachedCloseError(TimeSpan timeout, Exception exception)
        {
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

}

namespace Ellavan.Spa.Common.Core.Services.Wrappers
{
    /// <summary>
    /// The console mode's window: the program's title and its start and stop lines on the console.
    /// </summary>
    public sealed class ConsoleWindow : IDisposable
    {
        public void Open()
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} started in console mode", AppDomain.CurrentDomain.FriendlyName));
        }

        public void Dispose()
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} stopped", AppDomain.CurrentDomain.FriendlyName));
        }
    }
}

namespace Ellavan.Spa.Common.Core.Logging
{
    public static class SystemInfoLogger
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SystemInfoLogger));

        public static void LogCommonInfo(IProductInfo productInfo)
        {
            Log.InfoFormat(CultureInfo.InvariantCulture, "{0} {1} ({2}), OS {3}, CLR {4}, {5}-bit",
                productInfo.ProductName, productInfo.Version, productInfo.SubProductName, Environment.OSVersion, Environment.Version,
                Environment.Is64BitProcess ? 64 : 32);
        }
    }
}

namespace Ellavan.Spa.Common.Core.Properties
{
    public static class Resources
    {
        public static string PressAnyKeyMessage
        {
            get { return "Press any key to stop..."; }
        }

        public static string InvalidStartupParameters
        {
            get { return "Invalid startup parameters."; }
        }
    }
}
