/*
 * Runs an IServiceHost as a Windows service. The host is created lazily by the factory on first
 * use and opened on start. On stop or system shutdown the shared cancellation source is cancelled
 * before the host is closed with a timeout, by default 30 seconds for stop and 20 for shutdown.
 * Overridable hooks receive errors: a start error is rethrown unless HandleStartError returns
 * true, while by default stop and shutdown errors are swallowed. The constructor sets the shutdown
 * bit in ServiceBase's private accepted-commands field through reflection, so that OnShutdown is
 * delivered, and custom command 15 stops the service.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.ServiceProcess;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;

namespace Ellavan.Spa.Core.Services
{
    public class WindowsService : ServiceBase
    {
        #region Class Data

        private TimeSpan m_stopTimeout;

        private TimeSpan m_shutdownTimeout;

        private static readonly TimeSpan DefaultStopTimeout = new TimeSpan(0, 0, 30);

        private static readonly TimeSpan DefaultShutdownTimeout = new TimeSpan(0, 0, 20);

        /// <summary>
        /// Set on first access to Host rather than in the constructor; Dispose only disposes it if
        /// it was created.
        /// </summary>
        private IServiceHost m_host;

        private readonly ICreationPolicy<IServiceHost> m_hostFactory;

        /// <summary>
        /// Supplied by the caller; this class calls Cancel on it during stop and shutdown but does
        /// not dispose it.
        /// </summary>
        private readonly CancellationTokenSource m_cancellationSource;

        /// <summary>
        /// Static and filled lazily by Logger, so all instances share one logger.
        /// </summary>
        private static ILog m_log;

        private IContainer components;

        #endregion

        #region Constructor/Initializer

        public WindowsService(ICreationPolicy<IServiceHost> hostFactory, CancellationTokenSource cancellationSource)
        {
            // Runs first so that ServiceName and the component container exist before the rest of
            // construction.
            InitializeComponent();

            m_hostFactory = hostFactory;
            m_cancellationSource = cancellationSource;

            StopTimeout = DefaultStopTimeout;
            ShutdownTimeout = DefaultShutdownTimeout;
            // Done in the constructor so the flag is already in place when the service is started.
            InitializeShutdown();
        }

        #endregion

        #region Properties
        public TimeSpan StopTimeout
        {
            get { return m_stopTimeout; }
            set { m_stopTimeout = value; }
        }

        public TimeSpan ShutdownTimeout
        {
            get { return m_shutdownTimeout; }
            set { m_shutdownTimeout = value; }
        }
        #endregion

        #region Service Handlers

        protected override void OnStart(string[] args)
        {
            try
            {
                OnStartCore(args);
            }
            catch (Exception ex)
            {
                // A hook that returns true swallows the error and start completes; the default
                // returns false, so the exception is rethrown with its original stack.
                if (!HandleStartError(args, ex))
                    throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                OnStopCore();
            }
            catch (Exception ex)
            {
                // Stop errors never propagate from OnStop; the default hook ignores them.
                HandleStopError(ex);
            }
        }

        protected override void OnShutdown()
        {
            try
            {
                Logger.Info("OnShutdown has been called.");
                OnShutdownCore();
            }
            catch (Exception ex)
            {
                HandleShutdownError(ex);
            }
        }

        #endregion

        #region Service Handlers Implementation

        protected virtual void OnStartCore(string[] args)
        {
            // Usually the first use of Host, so this is normally where the factory creates the
            // host.
            Host.Open();
        }

        protected virtual bool HandleStartError(string[] args, Exception ex)
        {
            return false;
        }

        protected virtual void HandleStopError(Exception ex)
        {
        }

        protected virtual void OnStopCore()
        {
            CancelAndCloseHost(StopTimeout);
        }

        protected virtual void OnShutdownCore()
        {
            CancelAndCloseHost(ShutdownTimeout);
        }

        protected virtual void HandleShutdownError(Exception ex)
        {
        }

        #endregion

        #region Custom Handlers
        const int customCommandReindex = 15;

        protected override void OnCustomCommand(int command)
        {
            // Command 15 logs and calls Stop, which goes through OnStop and so cancels and closes
            // the host; any other command goes to the base handler.
            if (command == customCommandReindex)
            {
                Logger.Info("Reindex command received");
                Stop();
                return;
            }
            base.OnCustomCommand(command);
        }

        #endregion

        #region Service Methods Wrappers

        protected CancellationToken CancellationToken => m_cancellationSource.Token;

        /// <summary>
        /// Cancellation precedes the close. If Host was never used, reading it here creates a host
        /// only so that it can be closed.
        /// </summary>
        private void CancelAndCloseHost(TimeSpan cancellationTimeout)
        {
            m_cancellationSource.Cancel();
            Host.Close(cancellationTimeout);
        }

        #endregion

        #region Service State Configuration

        private void InitializeShutdown()
        {
            const string acceptedCommandsFieldName = "acceptedCommands";
            const int ShutdownCommandFlag = 256;
            // Looks up a private ServiceBase field by name, so this depends on that field existing
            // in the framework in use.
            FieldInfo acceptedCommandsField = typeof(ServiceBase).GetField(acceptedCommandsFieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            // If the field is absent, construction still succeeds with a warning, but shutdown
            // notifications are not enabled.
            if (acceptedCommandsField == null)
            {
                Logger.Warn("Access to System.ServiceProcess.ServiceBase.acceptedCommands field was lost. Windows service is unable to handle shutdown command.");
                return;
            }
            int flags = (int)acceptedCommandsField.GetValue(this);
            // ORs in 256 and keeps the accepted commands already set; for example, 5 becomes 261.
            acceptedCommandsField.SetValue(this, flags | ShutdownCommandFlag);
        }

        #endregion

        #region Host Wrappers

        private IServiceHost Host
        {
            // The null-coalescing assignment calls the factory on first access and returns the
            // same host afterwards.
            get { return m_host ?? (m_host = m_hostFactory.Create()); }
        }

        private static ILog Logger
        {
            get { return m_log ?? (m_log = LogManager.GetCurrentClassLogger()); }
        }

        #endregion

        #region Component designer support
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // Disposes the host only if it was created, and the host must implement
                // IDisposable for the cast to succeed.
                if (m_host != null)
                {
                    ((IDisposable)m_host).Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "Ellavan SharePoint Audit Service";
        }

        #endregion
    }
}
