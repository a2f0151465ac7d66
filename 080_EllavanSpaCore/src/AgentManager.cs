/*
 * Decides whether the SharePoint agent must be installed or upgraded, and runs the remote install
 * when it must. DeployAgentIfNeeded and IsAgentDeploying hold the lock policy for their whole run.
 * Both read the deploy settings from the managed-object configuration under its own lock and first
 * deal with any install recorded in LastDeployInfo. The agent's version comes from a SharePoint
 * data service and is compared with the product version and the configured supported ranges; the
 * result is to do nothing, install through the IRemExec, or throw. Exit codes from the install are
 * written back as the stored deployment state, last deploy time and last error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.ServiceModel;
using System.Text;
using Ellavan.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Properties;
using Ellavan.Spa.Services.Interfaces;
using Common.Logging;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Core
{
    /// <summary>
    /// The AgentManager implementation.
    /// </summary>
    public class AgentManager : IAgentManager
    {
        #region Private members

        /// <summary>
        /// Shared logger for every instance of this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the common and deploy configuration and the deploy account; every read and write
        /// here goes through its ExecuteWithLock.
        /// </summary>
        private readonly IManagedObjectConfiguration _configuration;
        private readonly IConsoleConfiguration _consoleConfiguration;
        private readonly IRemExec _remExec;
        /// <summary>
        /// Creates a disposable wrapper around the SharePoint data service for each version query.
        /// </summary>
        private readonly ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> _serviceProvider;
        /// <summary>
        /// Product version used both for comparisons with the agent and for naming the agent
        /// package folder.
        /// </summary>
        private readonly Version _currentProductVersion;
        private readonly string _productInstallPath;
        /// <summary>
        /// Held through AutoLock for the whole of DeployAgentIfNeeded and IsAgentDeploying, so
        /// those two calls never overlap within one policy.
        /// </summary>
        private readonly ILockPolicy _lockPolicy;
        /// <summary>
        /// Optional event sink; it is null-checked before use.
        /// </summary>
        private readonly IDataSetWriter<LogEventInfo> _logWriter;

        #endregion


        #region Constructor

        /// <summary>
        /// Deploys through RemExec from the installation's DeploymentFiles folder (005's tasks).
        /// </summary>
        public AgentManager(IManagedObjectConfiguration configuration,
            IConsoleConfiguration consoleConfiguration,
            Version currentProductVersion,
            string productInstallPath,
            ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceProvider,
            ILockPolicy lockPolicy,
            IDataSetWriter<LogEventInfo> logWriter)
            : this(configuration, consoleConfiguration, currentProductVersion, productInstallPath,
                GetRemExec(productInstallPath), serviceProvider, lockPolicy, logWriter)
        {
        }

        /// <summary>
        /// Same as the other constructor, but takes an IRemExec from the caller instead of building
        /// one rooted at the install's DeploymentFiles folder.
        /// </summary>
        public AgentManager(IManagedObjectConfiguration configuration,
            IConsoleConfiguration consoleConfiguration,
            Version currentProductVersion,
            string productInstallPath,
            IRemExec remExec,
            ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceProvider,
            ILockPolicy lockPolicy,
            IDataSetWriter<LogEventInfo> logWriter)
        {
            _configuration = configuration;
            _consoleConfiguration = consoleConfiguration;
            _currentProductVersion = currentProductVersion;
            _remExec = remExec;
            _serviceProvider = serviceProvider;
            _productInstallPath = productInstallPath;
            _lockPolicy = lockPolicy;
            _logWriter = logWriter;
        }

        #endregion


        #region IAgentManager implementation

        /// <summary>
        /// Deploys agent if needed and not deployed yet
        /// </summary>
        /// <exception cref="AgentNotFoundException">Throws if agent was not found and the agent deploy method is manual</exception>
        public void DeployAgentIfNeeded(CancellationToken cancellationToken)
        {
            // The lock covers the wait on an earlier install as well as any new install, so a
            // second caller blocks until this one finishes.
            using (AutoLock al = new AutoLock(_lockPolicy))
            {
                Log.Debug("Getting deploy agent configuration.");
                // Works on a copy of the deploy settings taken under the configuration lock.
                DeployConfiguration deployConfiguration = _configuration.ExecuteWithLock<DeployConfiguration>(GetDeployConfiguration);

                // A recorded LastDeployInfo means an install may still be running; its exit code
                // is collected first so that the state read next reflects it.
                if (deployConfiguration.DeploymentMethod == DeploymentMethod.Automatic
                    && deployConfiguration.LastDeployInfo != null)
                {
                    Log.Debug("Waiting for finishing last deployment process.");
                    // Passes the recorded deployment time so the parameter file name matches the
                    // one given when that install started.
                    RemExecInstallOptions remExecOptions = CreateRemExecInstallOptions(_productInstallPath,
                        deployConfiguration.TargetComputer,
                        deployConfiguration.DeployTimeout,
                        deployConfiguration.LastDeployInfo.DeploymentTime,
                        cancellationToken);
                    // Waits with the largest timeout; when an exit code comes back, it is
                    // processed exactly like a fresh install result and can throw.
                    WaitForRemExecProcessExit(remExecOptions, uint.MaxValue);
                }

                var wasAgentDeployed = _configuration.ExecuteWithLock<DeploymentState>(GetDeploymentState);
                var version = GetCurrentProductVersion();
                Version agentVersion = null;
                try
                {
                    // Returns null when the service answers 404, meaning no agent is present.
                    agentVersion = GetSharePointPackageVersionFromSharePoint();
                }
                catch (CommunicationException ex)
                {
                    Log.Error("Getting version of SharePoint agent was failed.");
                    // Throws for the NotDeployed and Deployed states; for any other state it
                    // returns, agentVersion stays null and the install path below is taken.
                    HandleCommunicationException(ex, wasAgentDeployed, deployConfiguration.DeploymentMethod);
                }

                bool needToUpdateAgent = false;
                bool agentUpToDate = false;
                if (agentVersion != null)
                {
                    Log.Info($"Current SharePoint agent version is {agentVersion.ToString()}");
                    // Example: with a configured range 5.0 to 5.2, an agent at 5.1 is supported,
                    // and then no update is considered at all.
                    agentUpToDate = IsAgentSupported(agentVersion);
                    if (agentUpToDate)
                        Log.Debug("Is agent supported - True");
                    needToUpdateAgent = IsAgentUpdateNeeded(agentVersion, version, agentUpToDate);
                }

                // Reached when no agent answered or an unsupported agent is older than the
                // product.
                if (agentVersion == null || needToUpdateAgent)
                {
                    if (wasAgentDeployed == DeploymentState.Deployed)
                    {
                        // Clears the Deployed flag before reinstalling; passing needToUpdateAgent
                        // keeps an upgrade from raising the agent-not-deployed event.
                        SetAgentDeploymentState(DeploymentState.NotDeployed, needToUpdateAgent);
                    }

                    switch (deployConfiguration.DeploymentMethod)
                    {
                        case DeploymentMethod.Automatic:
                            if (needToUpdateAgent)
                            {
                                Log.InfoFormat(CultureInfo.InvariantCulture,
                                    Resources.DeployingSharePointAgentMessage,
                                    agentVersion.ToString(),
                                    version.ToString());
                            }

                            // One UTC timestamp serves both as the stored LastDeployInfo time and
                            // in the parameter file name, so later calls can rebuild that name.
                            DateTime deploymentTime = DateTime.UtcNow;
                            RemExecInstallOptions remExecOptions = CreateRemExecInstallOptions(_productInstallPath,
                                deployConfiguration.TargetComputer,
                                deployConfiguration.DeployTimeout,
                                deploymentTime,
                                cancellationToken);
                            WaitForRemExecProcessInstall(remExecOptions, deploymentTime, uint.MaxValue);
                            break;
                        // Manual deployment never installs: an outdated agent gives a version
                        // mismatch and a missing one gives AgentNotFoundException.
                        case DeploymentMethod.Manual:
                            if (needToUpdateAgent)
                            {
                                String versionMismatchMessage = Resources.AgentVersionMismatchMessage + agentVersion.ToString() + ". " + " Current product version: " + version.ToString();
                                Log.Warn(versionMismatchMessage);
                                throw new VersionMismatchException(version, agentVersion, versionMismatchMessage);
                            }
                            else
                                throw new AgentNotFoundException();
                    }
                }
                else
                {
                    // An unsupported agent that is not older than the product is accepted only
                    // when its version equals the product version exactly; otherwise
                    // VersionMismatchException is thrown.
                    if (!agentUpToDate) // Version is good, but "Is agent supported" - false
                        CheckAgentVersionForMismatch(version, agentVersion);
                    // Only a NotDeployed state is switched; any other stored state is left as it
                    // is.
                    if (wasAgentDeployed == DeploymentState.NotDeployed)
                    {
                        Log.Debug("Setting the deployment state to Deployed");
                        SetAgentDeploymentState(DeploymentState.Deployed);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for an unsupported agent that is strictly older; an unsupported agent
        /// that is newer or equal returns false and is checked for mismatch by the caller.
        /// </summary>
        private static bool IsAgentUpdateNeeded(Version agentVersion, Version currentVersion, bool agentSupported)
        {
            if (agentSupported)
                return false;
            return agentVersion.CompareTo(currentVersion) < 0;
        }

        private bool IsAgentSupported(Version agentVersion)
        {
            // Copies the ranges under the console configuration lock before testing them.
            List<Range<Version>> supportedAgents = _consoleConfiguration.ExecuteWithLock<List<Range<Version>>>(() => _consoleConfiguration.SupportedAgents.ToList());
            // Both bounds are inclusive, and one matching range is enough; an empty list means no
            // version is supported.
            return supportedAgents.Any(range => agentVersion.CompareTo(range.Min) >= 0 && agentVersion.CompareTo(range.Max) <= 0);
        }

        /// <summary>
        /// Checks if agent installation in progress
        /// </summary>
        /// <returns>True if agent installation in progress; otherwise false</returns>
        public bool IsAgentDeploying(CancellationToken cancellationToken)
        {
            // Because the same lock policy is held, this call waits while DeployAgentIfNeeded is
            // running.
            using (AutoLock al = new AutoLock(_lockPolicy))
            {
                Log.Debug("Getting deploy agent configuration.");
                var isAgentDeploying = false;
                DeployConfiguration deployConfiguration = _configuration.ExecuteWithLock<DeployConfiguration>(
                    () => new DeployConfiguration(_configuration.CommonConfiguration.DeployConfiguration));

                if (deployConfiguration.DeploymentMethod == DeploymentMethod.Automatic
                    && deployConfiguration.LastDeployInfo != null)
                {
                    Log.Debug("Waiting for finishing agent deployment process.");
                    RemExecInstallOptions remExecOptions = CreateRemExecInstallOptions(_productInstallPath,
                        deployConfiguration.TargetComputer,
                        deployConfiguration.DeployTimeout,
                        deployConfiguration.LastDeployInfo.DeploymentTime,
                        cancellationToken);
                    // Polls with a zero timeout and does not process the exit code, so it reports
                    // status without changing the stored state.
                    isAgentDeploying = WaitForRemExecProcessExit(remExecOptions);
                }

                return isAgentDeploying;
            }
        }

        private void WaitForRemExecProcessExit(RemExecInstallOptions remExecOptions, uint timeout)
        {
            // A null code leaves the state untouched; a value goes through
            // ProcessDeploymentResult, which may throw.
            int? code = _remExec.WaitForExit(remExecOptions, timeout);
            if (code.HasValue)
                ProcessDeploymentResult(code.Value);
        }

        private bool WaitForRemExecProcessExit(RemExecInstallOptions remExecOptions)
        {
            try
            {
                // Any return, whether with a code or null, means nothing is running; only a
                // TimeoutException counts as still deploying.
                _remExec.WaitForExit(remExecOptions, 0);
                return false;
            }
            catch (TimeoutException)
            {
                return true;
            }
        }

        private RemExecInstallOptions CreateRemExecInstallOptions(string productInstallPath,
            string targetComputer,
            TimeSpan deployTimeout,
            DateTime deploymentTime,
            CancellationToken cancellationToken)
        {
            // Arguments are sent encrypted and in Base64 form.
            RemExecInstallOptions remExecOptions = new RemExecInstallOptions()
            {
                EncryptParameters = true,
                B64StringFormat = true
            };

            string agentDirectoryRelative = GetAgentDirectoryRelativePath();

            remExecOptions.TargetComputer = targetComputer;
            var deployAccount = _configuration.ExecuteWithLock<Account>(() => _configuration.Account);
            // Runs the remote side as the configured deploy account, which is used for network
            // access only.
            remExecOptions.User = new UserInfo() { User = deployAccount.UserName, Password = deployAccount.Password };
            remExecOptions.Impersonate = true;
            remExecOptions.ImpersonateNetOnly = true;
            remExecOptions.Arguments.Add("-DeploySharePointAgentWait");

            var rcaUrl = new SoapHexBinary(Encoding.UTF8.GetBytes(_configuration.CommonConfiguration.CentralAdministrationUrl)).ToString();
            _configuration.ExecuteWithLock(
                () => { remExecOptions.Arguments.Add(string.Format(CultureInfo.InvariantCulture, "-rca \"{0}\"", rcaUrl)); });

            // The timeout is sent in seconds; for example, five minutes gives -DeployTimeout
            // "300".
            remExecOptions.Arguments.Add(string.Format(CultureInfo.InvariantCulture,
                "-DeployTimeout \"{0}\"",
                deployTimeout.TotalSeconds));

            // Names the parameter file after the agent folder and the deployment time down to
            // milliseconds, so each install attempt gets its own name.
            remExecOptions.Arguments.Add("-ParamFile \"" + GetDeploymentParamFileName(agentDirectoryRelative, deploymentTime));

            // The package is the versioned agent folder under the install's DeploymentFiles
            // directory, and every file in it is copied.
            remExecOptions.Package = FileUtils.PathCombine(productInstallPath, @"DeploymentFiles", agentDirectoryRelative);

            // Uses the directory of the first configured NLog file; with none configured, the
            // value is null and the fallback below applies.
            remExecOptions.LogDirectory = LogUtils.GetConfiguredNLogFileNames().Select(Path.GetDirectoryName).FirstOrDefault();
            remExecOptions.CopyFilesWildcards = @"*.*";

            if (string.IsNullOrEmpty(remExecOptions.LogDirectory))
            {
                Log.WarnFormat(CultureInfo.InvariantCulture, Resources.CantGetRemoteLogDirMessage);
                remExecOptions.LogDirectory = FileUtils.PathCombine(productInstallPath, @"DeploymentFiles", GetAgentDirectoryRelativePath());
            }
            remExecOptions.StartInProgramDir = true;

            // Allows twice the deploy timeout plus one minute; for example, 300 s gives 300000 * 2
            // + 60000 = 660000 ms.
            remExecOptions.WaitTimeout = deployTimeout.TotalMilliseconds * 2 + 60000;
            // Cancelling the token signals this handle, which the remote executor is given for
            // cancellation.
            remExecOptions.CancellationHandle = cancellationToken.WaitHandle;

            return remExecOptions;
        }

        private static void CheckAgentVersionForMismatch(Version currentVersion, Version agentVersion)
        {
            Log.Debug("Checking agent version for mismatch.");
            // Any difference fails, newer or older, including a difference in build or revision
            // only.
            if (currentVersion.CompareTo(agentVersion) != 0)
                throw new VersionMismatchException(currentVersion, agentVersion, GetVersionMismatchErrorMessage(currentVersion, agentVersion));

            Log.Debug("Checking agent version passed.");
        }

        private static string GetVersionMismatchErrorMessage(Version currentVersion, Version agentVersion)
        {
            return string.Format(CultureInfo.InvariantCulture, Resources.AgentVersionMismatchMessage + "{0}. Current product version: {1}", currentVersion, agentVersion);
        }

        private static string GetDeploymentParamFileName(string agentDirectory, DateTime deploymentTime)
        {
            return string.Format(CultureInfo.InvariantCulture,
                @"{0}_{1:dd-MM-yyy_HH-mm-ss.fff}",
                Path.GetFileNameWithoutExtension(agentDirectory),
                deploymentTime.ToString(@"dd-MM-yyy_HH-mm-ss.fff", CultureInfo.InvariantCulture));
        }

        private Version GetAgentVersionFromSharePoint()
        {
            // The wrapper is disposed after each query, so each call opens its own service
            // connection.
            using (var client = _serviceProvider.Create())
            {
                Version agentVersion = client.Get().GetSharePointPackageVersion();
                return agentVersion;
            }
        }

        private Version GetSharePointPackageVersionFromSharePoint()
        {
            Version agentVersion = null;
            try
            {
                agentVersion = GetAgentVersionFromSharePoint();
            }
            catch (EndpointNotFoundException ex)
            {
                Log.Debug($"SharePoint Plugin is not deployed.", ex);
                // Only a 404 counts as no agent; other endpoint failures are rethrown, and other
                // CommunicationExceptions pass straight to the caller.
                if (IsSharePointPluginNotFound(ex))
                {
                    return null;
                }
                throw;
            }
            return agentVersion;
        }

        private static bool IsSharePointPluginNotFound(CommunicationException x)
        {
            // Returns true only for a protocol-level WebException whose HTTP response status is
            // 404; a missing inner exception or response gives false.
            WebException webException = x.InnerException as WebException;
            if (webException != null)
                if (webException.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse response = webException.Response as HttpWebResponse;
                    if (response != null)
                        return response.StatusCode == HttpStatusCode.NotFound;
                    return false;
                }
            return false;
        }

        private void SetAgentDeploymentState(DeploymentState state, bool agentOutdated)
        {
            // The old state is read before the change so that a Deployed to NotDeployed transition
            // can be detected.
            var oldState = _configuration.ExecuteWithLock<DeploymentState>(() => _configuration.CommonConfiguration.DeployConfiguration.State);

            void SetDeployConfig()
            {
                // Assigns a copy of the common configuration with the new state, instead of
                // changing the current object in place.
                CommonConfiguration cc = new CommonConfiguration(_configuration.CommonConfiguration) { DeployConfiguration = { State = state } };
                _configuration.CommonConfiguration = cc;
            }
            _configuration.ExecuteWithLock(SetDeployConfig);

            // The agent-not-deployed event is written only when a deployed agent goes missing, not
            // when it is being replaced as outdated.
            if (!agentOutdated && oldState == DeploymentState.Deployed && state == DeploymentState.NotDeployed)
            {
                _logWriter?.AppendRecord(EventsHelper.GetAgentNotDeployedAlreadyEvent());
            }
        }

        private void SetAgentDeploymentState(DeploymentState state)
        {
            void SetState()
            {
                CommonConfiguration cc = new CommonConfiguration(_configuration.CommonConfiguration) { DeployConfiguration = { State = state } };
                _configuration.CommonConfiguration = cc;
            }
            _configuration.ExecuteWithLock(SetState);
        }

        private void SetLastDeployErrorMessage(string lastError)
        {
            void SetMessage()
            {
                // Edits the current object, creating LastDeployInfo if needed, then assigns it
                // back so the setter receives the change.
                CommonConfiguration cc = _configuration.CommonConfiguration;
                if (cc.DeployConfiguration.LastDeployInfo == null)
                    cc.DeployConfiguration.LastDeployInfo = new DeployInfo();
                cc.DeployConfiguration.LastDeployInfo.Error = lastError;
                _configuration.CommonConfiguration = cc;
            }
            _configuration.ExecuteWithLock(SetMessage);
        }

        private void SetAgentLastDeployTime(DateTime time)
        {
            void UpdateTime()
            {
                CommonConfiguration cc = _configuration.CommonConfiguration;
                // Replaces LastDeployInfo entirely, which drops any error stored by an earlier
                // attempt.
                cc.DeployConfiguration.LastDeployInfo = new DeployInfo() { DeploymentTime = time, };
                _configuration.CommonConfiguration = cc;
            }
            _configuration.ExecuteWithLock(UpdateTime);
        }

        private void WaitForRemExecProcessInstall(RemExecInstallOptions remExecOptions, DateTime deploymentTime, uint timeout)
        {
            Log.Info(Resources.AgentInstallationStarted);

            // The time is stored before the install starts, so a later call can find and wait on
            // this install even if the process is interrupted.
            SetAgentLastDeployTime(deploymentTime);
            // Blocks until the remote install returns its exit code; ProcessDeploymentResult
            // throws on failure, so the success message is logged only for result 0.
            int deployAgentResult = _remExec.Install(remExecOptions, timeout);

            ProcessDeploymentResult(deployAgentResult);

            Log.Info(Resources.AgentInstallationSucceeded);
        }

        private void ProcessDeploymentResult(int result)
        {
            // A 258 code can be turned into 0 when the agent turns out to be present at the right
            // version.
            result = ProcessMSIExitCode(result);
            if (result == 0)
            {
                // Success only marks the agent Deployed; the error kept in LastDeployInfo is not
                // touched.
                SetAgentDeploymentState(DeploymentState.Deployed);
                return;
            }

            // Code 1603 gets its own resource text; every other non-zero code gets the Win32
            // message for that number.
            string errorMessage = result == 1603
                ? Resources.MSIErrorCode1603Description
                : Utils.GetWin32ErrorMessage(result);

            SetLastDeployErrorMessage(errorMessage);
            throw new DeployAgentException(result);
        }

        private int ProcessMSIExitCode(int msiExitCode)
        {
            // For 258, asks SharePoint directly: an agent at exactly the product version counts as
            // success, a different version throws a mismatch, and no agent keeps 258.
            if (msiExitCode == 258)
            {
                Version version = GetCurrentProductVersion();
                Version agentVersion = null;
                try
                {
                    agentVersion = GetSharePointPackageVersionFromSharePoint();
                }
                catch (CommunicationException ex)
                {
                    Log.Error("Getting version of SharePoint agent was failed.");
                    // With NotDeployed and Automatic this always throws DeployAgentException with
                    // code 53 and the service's message.
                    HandleCommunicationException(ex, DeploymentState.NotDeployed, DeploymentMethod.Automatic);
                }
                if (agentVersion != null)
                {
                    CheckAgentVersionForMismatch(version, agentVersion);
                    msiExitCode = 0;
                }
            }

            return msiExitCode;
        }

        private string GetAgentDirectoryRelativePath()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "{0}_{1}.{2}.{3}.{4}",
                "SharePointAgent",
                _currentProductVersion.Major,
                _currentProductVersion.Minor,
                _currentProductVersion.Build,
                _currentProductVersion.Revision);
        }

        private Version GetCurrentProductVersion()
        {
            return _currentProductVersion;
        }

        private static void HandleCommunicationException(CommunicationException ex, DeploymentState previousDeploymentState, DeploymentMethod method)
        {
            // A never-deployed agent gives a deploy error in automatic mode and
            // AgentNotFoundException otherwise.
            if (previousDeploymentState == DeploymentState.NotDeployed)
            {
                if (method == DeploymentMethod.Automatic)
                    throw new DeployAgentException(53, GetWcfMessage(ex));

                throw new AgentNotFoundException(GetWcfMessage(ex));
            }

            // For a deployed agent the original exception is thrown again; any other state returns
            // without throwing.
            if (previousDeploymentState == DeploymentState.Deployed)
                throw ex;
        }

        private static string GetWcfMessage(CommunicationException ex)
        {
            // Takes the inner WebException's message when there is one, otherwise the WCF
            // exception's own message.
            WebException wex = ex.InnerException as WebException;

            return wex == null ? ex.Message : wex.Message;
        }

        private static IRemExec GetRemExec(string productInstallPath)
        {
            // Roots the executor at the DeploymentFiles folder under the product install path.
            RemExec remExec = new RemExec(Path.Combine(productInstallPath, "DeploymentFiles"));
            return remExec;
        }

        private DeployConfiguration GetDeployConfiguration()
        {
            // Returns a new DeployConfiguration built from the stored one, so callers work on a
            // copy of the settings.
            DeployConfiguration deployConfiguration = new DeployConfiguration(_configuration.CommonConfiguration.DeployConfiguration);
            return deployConfiguration;
        }

        private DeploymentState GetDeploymentState()
        {
            // Called inside ExecuteWithLock by DeployAgentIfNeeded.
            var state = _configuration.CommonConfiguration.DeployConfiguration.State;
            return state;
        }
        #endregion
    }
}
