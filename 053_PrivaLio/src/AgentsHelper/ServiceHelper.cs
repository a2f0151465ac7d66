using System;
using System.Linq;

using System.ServiceProcess;
using System.Management;
using System.Threading;


namespace PrivaLio.AgentsHelper 
{
    /// <summary>
    /// Provides helper methods to work with any service
    /// </summary>
    public class ServiceHelper
    {
        private readonly String serverName;
        private readonly String serviceName;

        /// <summary>
        /// Bound to one service on one computer for the life of this instance; Uninstall closes it,
        /// so the instance cannot be reused after that.
        /// </summary>
        private readonly ServiceController svcController = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrivaLio.AgentsHelper.ServiceHelper"/> class
        /// </summary>
        /// <param name="serverName">Computer name</param>
        /// <param name="serviceName">Service name</param>
        public ServiceHelper(String serverName, String serviceName)
        {
            this.serverName = serverName;
            this.serviceName = serviceName;
            this.svcController = new ServiceController(this.serviceName, this.serverName);
        }

        /// <summary>
        /// Stops service if it is running
        /// </summary>
        public void StopService()
        {
            // ServiceController caches Status, so it is refreshed before the pending check reads
            // it.
            svcController.Refresh();
            // Waits up to five minutes for any pending transition to finish before deciding
            // whether a stop is needed.
            WaitForPendingStatus(new TimeSpan(0, 5, 0));
            if (svcController.Status != ServiceControllerStatus.Stopped)
            {
                svcController.Stop();
                // Waits up to three minutes; WaitForStatus throws a
                // System.ServiceProcess.TimeoutException if the service has not stopped by then.
                svcController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 3, 0));
            }
        }

        /// <summary>
        /// Uninstall service from remote computer
        /// </summary>
        public void Uninstall()
        {
            this.StopService();

            // Releases this instance's handle to the service before removal; the controller cannot
            // be used afterwards.
            svcController.Close();

            ServiceInstallation.UninstallService(this.serverName, this.serviceName);
        }

        /// <summary>
        /// Checks if Service Installed or Not
        /// </summary>
        /// <returns><b>true</b> if service is installed and <b>false</b> otherwise</returns>
        public bool IsServiceInstalled()
        {
            return ServiceInstallation.ServiceIsRegistered(this.serverName, this.serviceName);
        }

        private void WaitForPendingStatus(TimeSpan specifiedTimeout)
        {
            int sleepTime = 5;
            TimeSpan waitTimespan = new TimeSpan(0, 0, sleepTime);
            // Number of five-second polls allowed, using integer division: a five-minute timeout
            // gives 300 / 5 = 60 polls.
            int maximumWaitCount = (int)specifiedTimeout.TotalSeconds / sleepTime;
            int waitCount = 0;
            // Only these three pending states are waited on; StartPending and the steady states
            // end the loop at once.
            while (svcController.Status == ServiceControllerStatus.ContinuePending
                || svcController.Status == ServiceControllerStatus.PausePending
                || svcController.Status == ServiceControllerStatus.StopPending)
            {
                if (waitCount < maximumWaitCount)
                {
                    waitCount++;
                    Thread.Sleep(waitTimespan);
                    svcController.Refresh();
                }
                else
                {
                    // Reached after maximumWaitCount sleeps with the service still pending.
                    throw new System.TimeoutException("Wait for service status has been timed out");
                }
            }
        }

        /// <summary>
        /// Starts the service
        /// </summary>
        /// <param name="waitForStatus">Indicates whether to wait while service get to Running status</param>
        public void RunService(bool waitForStatus)
        {
            // create the dummy service arguments
            this.RunService(new String[0], waitForStatus);
        }

        /// <summary>
        /// Starts the service
        /// </summary>
        /// <param name="args">Arguments that should be passed to a service</param>
        /// <param name="waitForStatus">Indicates whether to wait while service get to Running status</param>
        public void RunService(String[] args, bool waitForStatus)
        {
            svcController.Refresh();
            WaitForPendingStatus(new TimeSpan(0, 5, 0));
            // Start throws InvalidOperationException if the service is already running or cannot
            // be started.
            svcController.Start(args);
            // wait for the service to start
            if (waitForStatus)
            {
                svcController.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 3, 0));
            }
        }

        /// <summary>
        /// Gets status for the service
        /// </summary>
        public ServiceControllerStatus ServiceStatus
        {
            get
            {
                // Refreshed on every read, so each access queries the computer again.
                this.svcController.Refresh();
                return svcController.Status;
            }
        }
    }
}
