/*
 * Checks or applies audit policy settings on a server while impersonating a user, and returns the
 * problems it found as an array of Error. AuditSettings is a long operation whose parameters come
 * from AuditSettingsTask, and GetImpl hands it an AuditSettingsThread that does the work in
 * ThreadRun. ThreadRun builds an impersonation token and enables two privileges. It then either
 * runs the checkers for audit policies and event log settings, or runs the auto-configurator. Most
 * failures are caught and stored as Error entries, so the operation reports Failure only when an
 * exception escapes all inner handlers.
 */
using FSCRLib.Properties;
using FSCRLib.UFunctions;
using LocalPolicyEditor;
using System;
using System.Collections.Generic;
using FSCRLib.AuditConfigurator.Windows;
using FSCRLib.ServerAnalysis;
using FSCRLib.StaticReports.DataBase;
using System.Net;
using FSCRLib.ServerSessions;

namespace FSCRLib.Agent.Operations
{
    /// <summary>
    /// Make audit policies settings
    /// </summary>
    internal class AuditSettings : SimpleLongOperation<AuditSettingsTask, Error[]>
    {
        /// <summary>
        /// Declared XmlSerializable to match the Error[] value that ThreadRun stores in
        /// ReturnedValueInternal.
        /// </summary>
        public override ReturnedValueType ReturnedValueType
        {
            get { return ReturnedValueType.XmlSerializable; }
        }

        /// <summary>
        /// Each call creates a new thread object bound to this operation, and that thread reads its
        /// inputs through operation.param.
        /// </summary>
        protected override OperationThreadBase<Error[]> GetImpl()
        {
            return new AuditSettingsThread(this);
        }

        private sealed class AuditSettingsThread : OperationThread<AuditSettings>
        {
            public AuditSettingsThread(AuditSettings owner)
                : base(owner)
            {
            }

            /// <summary>
            /// The outer try turns any exception that escapes the inner handlers into a Failure
            /// result wrapped in AgentOperationException.
            /// </summary>
            protected override void ThreadRun()
            {
                try
                {
                    var errorsList = new List<Error>();
                    var server = operation.param.ServerName;
                    // Declared outside the try so that the finally block can dispose it even when
                    // token creation or impersonation throws.
                    ImpersonationToken token = null;
                    try
                    {
                        // A local run uses a token with a zero handle, and the privilege loop
                        // below treats that as the signal to use the process-wide SetPrivileges
                        // path.
                        if (operation.param.IsLocal)
                            token = new ImpersonationToken(IntPtr.Zero);
                        else
                        {
                            // The task holds the password in encrypted form, so it is decrypted
                            // here, and SplitDomain separates the domain part from UserAccount.
                            NetworkCredential credentials = TokenProvider.SplitDomain(operation.param.UserAccount,
                                                                                      sessioninterfaces.EllaVanEncription.Decrypt(operation.param.UserPassword));
                            token = ImpersonateHelper.CreateImpersonationToken(
                                credentials.UserName,
                                credentials.Domain,
                                credentials.Password,
                                TokenType.Impersonation);
                        }
                        // The impersonation scope covers privilege setup and every check or
                        // configuration call, and it ends before the token is disposed in the
                        // finally block.
                        using (new ImpersonationContext(token))
                        {
                            // Both privileges are enabled before any audit policy or event log
                            // access is attempted.
                            foreach (var privilege in new [] {PrivilegeCounter.LogSecurityNamePrivilege, PrivilegeCounter.ManageAuditingPrivilege})
                            {
                                // With a real handle the privileges are set on the impersonating
                                // thread, and a failure is only traced, so later calls may fail
                                // and land in their own catch blocks.
                                if (token.TokenHandle != IntPtr.Zero)
                                {
                                    bool ok = true;
                                    PrivilegeCounter.SetThreadPrivileges(privilege, ref ok);
                                    if (!ok)
                                        Tracer.TraceFormatInfo("Failed to grant privilege <{0}>", privilege);
                                }
                                else
                                    PrivilegeCounter.GetInstance().SetPrivileges(privilege, true);
                            }

                            // CheckOnly reads the current state without changing anything, while
                            // the else branch writes the configured settings.
                            if (operation.param.CheckOnly)
                            {
                                ICollection<Error> checkResult = new List<Error>();

                                // The two checks run in separate try blocks so that a failure in
                                // audit policy detection does not stop the event log check, and
                                // each failure becomes a Warning.
                                try
                                {
                                    checkResult = AuditSettingsChecker.CheckAuditPolicies(server, operation.param.IsLocal, operation.param.Conf.AuditSettings,
                                         operation.param.ApVersion, operation.param.UseGranularPolicies);
                                    errorsList.AddRange(checkResult);
                                }
                                catch (Exception ex)
                                {
                                    var errorMessage = Resources.AuditDetectionFailed;
                                    Tracer.TraceFormatInfo(errorMessage, server, ex);
                                    errorsList.Add(new Error(SeverityLevel.Warning, Funcs.Formatter(errorMessage, server, ex.Message)));
                                }
                                try
                                {
                                    checkResult = AuditSettingsChecker.CheckEventLogSettings(server, operation.param.IsLocal);
                                    errorsList.AddRange(checkResult);
                                }
                                catch (Exception ex)
                                {
                                    var errorMessage = Resources.EventLogSettingsDetectionFailed;
                                    Tracer.TraceFormatInfo(errorMessage, server, ex);
                                    errorsList.Add(new Error(SeverityLevel.Warning, Funcs.Formatter(errorMessage, server, ex.Message)));
                                }
                            }
                            else
                            {
                                try
                                {
                                    NetworkCredential creds = null;
                                    // Credentials are built only for remote servers, so for local
                                    // runs creds stays null.
                                    if (!operation.param.IsLocal)
                                        creds = new NetworkCredential(operation.param.UserAccount, sessioninterfaces.EllaVanEncription.Decrypt(operation.param.UserPassword));

                                    //check whether PowerShell/WMI connection will be used to configure audit policies
                                    var isWmi = (operation.param.IsLocal ? true : ServerHelper.CheckWmiLocalHost(operation.param.ServerName, creds));
                                    // When isWmi is true, which is always the case for local runs,
                                    // the configurator receives null credentials instead of creds.
                                    var autoAcfg = new AuditPolicyAutoConfigurator(server,
                                        operation.param.Conf,
                                        operation.param.ErrorOnConfig,
                                        (isWmi ? null : creds),
                                        operation.param.IsLocal);
                                    IList<Error> wrx_Errors = new List<Error>();

                                    // Granular mode passes ApVersion to the overload that takes a
                                    // version, and the other mode calls the overload without one.
                                    if (operation.param.UseGranularPolicies) {
                                        autoAcfg.DoAutoConfiguration(operation.param.DcMode, operation.param.ApVersion, wrx_Errors);
                                    } else {
                                        autoAcfg.DoAutoConfiguration(operation.param.DcMode, wrx_Errors);
                                    }

                                    // The configurator reports problems through wrx_Errors instead
                                    // of throwing, and those problems are merged into the result
                                    // here.
                                    errorsList.AddRange(wrx_Errors);
                                }
                                catch (Exception ex)
                                {
                                    Tracer.TraceFormatInfo(Resources.AuditAutoconfigFailed, server, ex);
                                    // A failed configuration is recorded with Error severity,
                                    // while a failed check in CheckOnly mode is recorded only as a
                                    // Warning.
                                    errorsList.Add(new Error(SeverityLevel.Error, server,
                                        String.Format(Resources.AuditAutoconfigFailed, server, ex.Message)));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catches failures outside the inner handlers, such as token creation
                        // failing for the given credentials, and records them with the same
                        // message as a failed auto-configuration.
                        Tracer.TraceFormatInfo(Resources.AuditAutoconfigFailed, server, ex);
                        errorsList.Add(new Error(SeverityLevel.Error, server,
                                                 String.Format(Resources.AuditAutoconfigFailed, server, ex.Message)));
                    }
                    finally
                    {
                        // The token is null when creating it threw before assignment.
                        if (token != null)
                            token.Dispose();
                    }

                    Tracer.TraceErrors(errorsList);
                    // The status is Success even when errorsList has entries, so callers must
                    // inspect the array; for example, if both checks throw, the result is Success
                    // with two Warning entries.
                    OperationResult.ResultStatus = ResultType.Success;
                    OperationResult.ReturnedValueInternal = new List<Error>(errorsList).ToArray();
                }
                catch (Exception ex)
                {
                    // Reached only when tracing or building the result throws, or when an
                    // exception escapes outside the inner try blocks.
                    OperationResult.ResultStatus = ResultType.Failure;
                    OperationResult.ResultException = new AgentOperationException(ex);
                }
            }
        }
    }


    /// <summary>
    /// Parameters for the <see cref="AuditSettings"/> operation
    /// </summary>
    [Serializable]
    public class AuditSettingsTask 
    {
        private bool dcMode;
        private string serverName;
        private bool isLocal;
        private bool useGranularPolicies;
        /// <summary>
        /// This value is used only when UseGranularPolicies is true, by both the checker and the
        /// configurator.
        /// </summary>
        private LocalPolicyEditor.AuditPolVersion apVersion;

        /// <summary>
        /// This flag selects between the check branch and the configure branch of ThreadRun.
        /// </summary>
        private bool checkOnly;
        private ConfigurationList conf;
        /// <summary>
        /// This list is passed only to AuditPolicyAutoConfigurator, so it has no effect when
        /// checkOnly is true.
        /// </summary>
        private ConfigurationList errorOnConfig;
        private string userAccount;
        /// <summary>
        /// This field holds the encrypted password, and ThreadRun decrypts it with
        /// EllaVanEncription.Decrypt before it is used.
        /// </summary>
        private string userPassword;

        public bool DcMode
        {
            get { return dcMode; }
            set { dcMode = value; }
        }

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        public bool IsLocal
        {
            get { return isLocal; }
            set { isLocal = value; }
        }

        public bool UseGranularPolicies
        {
            get { return useGranularPolicies; }
            set { useGranularPolicies = value; }
        }

        public LocalPolicyEditor.AuditPolVersion ApVersion
        {
            get { return apVersion; }
            set { apVersion = value; }
        }        

        public bool CheckOnly
        {
            get { return checkOnly; }
            set { checkOnly = value; }
        }

        /// <summary>
        /// This property is internal, so only code in this assembly can set it; its AuditSettings
        /// part goes to the checker, and the whole list goes to the configurator.
        /// </summary>
        internal ConfigurationList Conf
        {
            get { return conf; }
            set { conf = value; }
        }

        internal ConfigurationList ErrorOnConfig
        {
            get { return errorOnConfig; }
            set { errorOnConfig = value; }
        }

        public string UserAccount
        {
            get { return userAccount; }
            set { userAccount = value; }
        }

        public string UserPassword
        {
            get { return userPassword; }
            set { userPassword = value; }
        }
    }
}
