/*
 * Wraps a System.Diagnostics.Process behind IProcess and turns its failures into ServiceException,
 * naming the process by its executable name in messages. Start and WaitForExit throw on failure,
 * while Kill only logs a Win32Exception. Dispose releases the process once.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Infrastructure.API.Services;

namespace Ellavan.ALE.Services.Remoting
{
    internal sealed class ProcessWrapper : IProcess, IDisposable
    {
        private readonly Process _process;
        private bool _disposed;

        public ProcessWrapper(Process process)
        {
            _process = process;
        }
        
        public bool HasExited
        {
            get
            {
                return _process.HasExited;
            }
        }

        /// <summary>
        /// Only Win32Exception is caught and written to the debug log; other exceptions from
        /// Process.Kill reach the caller.
        /// </summary>
        public void Kill()
        {
            try
            {
                _process.Kill();
            }
            catch (Win32Exception ex)
            {
                Logger.Debug(
                    new ServiceException("Could not kill the process \"" + GetProcessName() + "\".", ex).ToString());
            }
        }

        public void Start()
        {
            try
            {
                _process.Start();
            }
            catch (Win32Exception ex)
            {
                throw new ServiceException(ErrorMessages.GetResourceString36().AsFormat(GetProcessName()), ex);
            }
        }

        /// <summary>
        /// Converts seconds to milliseconds, so 30 gives a 30000 ms wait. A wait that ends before
        /// the process exits raises resource string 51 instead of returning an exit code.
        /// </summary>
        public int WaitForExit(int timeoutInSeconds)
        {
            try
            {
                if (!_process.WaitForExit(timeoutInSeconds*1000))
                {
                    throw new ServiceException(ErrorMessages.GetResourceString51().AsFormat(GetProcessName()));
                }

                return _process.ExitCode;
            }
            catch (InvalidOperationException)
            {
                throw new ServiceException(ErrorMessages.GetResourceString51().AsFormat(GetProcessName()));
            }
            catch (SystemException ex)
            {
                throw new ServiceException(ErrorMessages.GetResourceString51().AsFormat(GetProcessName()), ex);
            }
        }

        public void Dispose()
        {
            // The flag makes every call after the first do nothing.
            if (!_disposed)
            {
                _disposed = true;
                _process.Dispose();
            }
        }

        /// <summary>
        /// Takes the file name from StartInfo without folder and extension, so a FileName of
        /// tools\runner.exe gives runner.
        /// </summary>
        private string GetProcessName()
        {
            return Path.GetFileNameWithoutExtension(_process.StartInfo.FileName);
        }
    }
}
