/*
 * Checks whether a filer described by a NetAppFileServerSource can be reached and audited,
 * collecting each finding as a NetAppReportItem rather than throwing for most failures.
 * VerifyNetApp picks or detects the transport, reads the system version and flags clustered
 * systems below the configurator's minimal version. It then checks the share log path while
 * impersonating the data processing account, and finally runs the CIFS configuration check for the
 * clustered or NaVerificator7Mode variant. DetectTransportType tries HTTPS before HTTP and turns
 * connection failures into NaException messages. Both paths rest on the single version request
 * made by GetSystemVersion.
 */
using System;
using System.Net;
using System.Globalization;
using sessioninterfaces;

using FSCRLib.NetAppFunctions.Helper.NonSdk;
using FSCRLib.NetAppFunctions.CMode;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Common;
using FSCRLib.NetAppFunctions.SevenMode;
using sessioninterfaces.DiscoveryControls;
using System.Windows.Forms;
using FSCRLib.AuditConfigurator.NetApp.CMode;
using FSCRLib.StaticReports.DataBase;

namespace FSCRLib.NetAppFunctions.Common
{
    public static class NaVerificator
    {
        /// <summary>
        /// Asks a new NaSystem built from the parameters for the version; every call repeats that
        /// request.
        /// </summary>
        internal static NaVersion GetSystemVersion(NaConnectionParameters naConnectionParameters)
        {
            return new NaSystem(naConnectionParameters).GetVersion();
        }

        /// <summary>
        /// Serves as a connectivity probe: it returns normally when the version can be read, and
        /// passes on any exception from GetSystemVersion or from reading Version.
        /// </summary>
        internal static void VerifyApiConnection(NaConnectionParameters naConnectionParameters)
        {
            string bindingAuthority = GetSystemVersion(naConnectionParameters).Version.ToString();
        }

        /// <summary>
        /// Returns the first transport that answers a version request, trying HTTPS before HTTP.
        /// Example: HTTPS fails with no HTTP response and HTTP succeeds, so Http is returned. If
        /// HTTPS answers 401 instead, HTTP is never tried and an authorization NaException is
        /// thrown.
        /// </summary>
        public static NaTransportType DetectTransportType(string serverName, NetworkCredential credentials)
        {
            WebException httpsWebException = null;

            NaConnectionParameters naConnectionParameters = new NaConnectionParameters {
                Server = serverName,
                Credentials = credentials, 
                Transport = NaTransportType.Https
            };
            // The outer handlers see either the rethrown HTTPS WebException or whatever the HTTP
            // retry throws, and wrap each in an NaException with the original as inner exception.
            try
            {
                try
                {
                    VerifyApiConnection(naConnectionParameters);
                }
                catch (Exception httpsEx)
                {
                    httpsWebException = httpsEx as WebException;
                    // A WebException carrying a Response means the server did answer over HTTPS,
                    // so the failure is not a transport problem and is rethrown instead of falling
                    // back to HTTP.
                    if (httpsWebException != null && httpsWebException.Response != null)
                        throw;

                    // Reached for non-web exceptions and for WebExceptions without a response. The
                    // parameters object is switched to Http in place, and that is the value
                    // returned if this retry succeeds.
                    naConnectionParameters.Transport = NaTransportType.Http;
                    VerifyApiConnection(naConnectionParameters);
                }
            }
            catch (WebException ex)
            {
                // Server replies are split by status: 401 gets the authorization message and any
                // other HTTP status gets the generic credentials message.
                if (ex.Response is HttpWebResponse)
                {
                    if (((HttpWebResponse) ex.Response).StatusCode == HttpStatusCode.Unauthorized)
			            throw new NaException(Funcs.CultureFormatter(CultureInfo.CurrentCulture, Properties.Resources.AuthorizationAtFailedCheckSpecifiedCredentials, serverName), ex);

                    throw new NaException(Funcs.CultureFormatter(CultureInfo.CurrentCulture, Properties.Resources.ConnectionToFailedCheckSpecifiedCredentials, serverName), ex);
                }
                // A WebException whose Response is not an HttpWebResponse gets the UNC path
                // message.
                throw new NaException(Funcs.CultureFormatter(CultureInfo.CurrentCulture, Properties.Resources.ConnectionToFailedCheckSpecifiedUNCPath, serverName), ex);
            }
            catch (Exception ex)
            {
                // Any non-web failure from the HTTP retry is reported with the same UNC path
                // message.
                throw new NaException(Funcs.CurrentCultureFormatter(Properties.Resources.ConnectionToFailedCheckSpecifiedUNCPath, serverName), ex);
            }
            // Only reached when one of the two attempts succeeded.
            return naConnectionParameters.Transport;
        }

        /// <summary>
        /// Builds a report whose items follow check order: connection, a low-version error if any,
        /// log path, then CIFS configuration. Only a failed connection stage returns early. Log
        /// path failures add an Error item and the checks continue.
        /// </summary>
        public static NetAppReport VerifyNetApp(
            sessioninterfaces.ComputerCollectionTypes.NetAppFileServerSource src, NetAppDataProcessingAccount dpa)
        {
            string message;
            MessageBoxIcon icon;
            string systemVersion;

            if (src == null)
                throw new ArgumentNullException(Properties.Resources.NetAppFileServerSources_IsNull);

            NetAppReport report = new NetAppReport();
            NaConnectionParameters param = new NaConnectionParameters();
            param.Credentials = new NetworkCredential(src.Login, src.Password);
            // Filer credentials come from the source's own login, separate from the data
            // processing account used for impersonation later.
            param.Server = NaConnectionParameters.GetServerName(src);
            try
            {
                // A ConType matching none of the three cases leaves Transport at its default
                // value.
                if (src.ConType == sessioninterfaces.ComputerCollectionTypes.NetAppFileServerSource.ConnectionType.HTTP)
                {
                    param.Transport = NaTransportType.Http;
                }
                else if (src.ConType == sessioninterfaces.ComputerCollectionTypes.NetAppFileServerSource.ConnectionType.HTTPS)
                {
                    param.Transport = NaTransportType.Https;
                }
                else if (src.ConType == sessioninterfaces.ComputerCollectionTypes.NetAppFileServerSource.ConnectionType.Automatic)
                {
                    param.Transport = NaVerificator.DetectTransportType(param.Server, param.Credentials);
                }

                // Failures here or in transport detection go to the catch below, which ends
                // verification early.
                systemVersion = NaVerificator.GetSystemVersion(param).Version;

                message = null;
                icon = MessageBoxIcon.Information;

                // HTTP success is reported as a Warning and HTTPS as Information. If Transport is
                // neither, message stays null and the item is added with that null message.
                if (param.Transport == NaTransportType.Http)
                {
                    message = Funcs.CultureFormatter(CultureInfo.CurrentCulture, Properties.Resources.NetAppFilerWasFoundAtHTTP, param.Server, systemVersion);
                    icon = MessageBoxIcon.Warning;
                }
                else
                {
                    if (param.Transport == NaTransportType.Https)
                    {
                        message = Funcs.CultureFormatter(CultureInfo.CurrentCulture, Properties.Resources.NetAppFilerWasFoundAtHTTPS, param.Server, systemVersion);
                        icon = MessageBoxIcon.Information;
                    }
                }

                Tracer.TraceFormatInfo(message);
                report.AddItem(new NetAppReportItem(message, icon));
            }

            catch (Exception ex)
            {
                // The message names what failed: HTTP or HTTPS for a fixed ConType, and both in
                // every other case, such as Automatic detection.
                string proto = Properties.Resources.HTTPAndHTTPSNotFound;

                if (src.ConType == sessioninterfaces.ComputerCollectionTypes.NetAppFileServerSource.ConnectionType.HTTP)
                {
                    proto = Properties.Resources.HTTPNotFound;
                }

                else
                {
                    if (src.ConType == sessioninterfaces.ComputerCollectionTypes.NetAppFileServerSource.ConnectionType.HTTPS)
                    {
                        proto = Properties.Resources.HTTPsNotFound;
                    }
                }

                NetAppReportItem item = new NetAppReportItem(
                           Funcs.CurrentCultureFormatter(FSCRLib.Properties.Resources.ConnectionToNetApp0FailedHTTPerror, proto, ex.Message),
                           MessageBoxIcon.Error);
                report.AddItem(item);

                Tracer.TraceFormatInfo("[VerifyNetApp for '{0}' => '{1}']Verification failed because the {2}", ((sessioninterfaces.ComputerCollectionTypes.WindowsFileServerSource) src).ServerName, param.Server, ex);
                // Returning here skips the version, log path and CIFS checks, since all of them
                // need a working connection.
                return report;
            }

            // The version is requested a second time here, outside any try, so a failure at this
            // point propagates to the caller instead of becoming a report item.
            FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Common.NaVersion naVersion = GetSystemVersion(param);
            Tracer.TraceFormatInfo("[VerifyNetApp for '{0}' => '{1}']Recieved response from the server, version: {2}",
                                ((sessioninterfaces.ComputerCollectionTypes.WindowsFileServerSource)src).ServerName, param.Server, naVersion.Version);

            // A null IsClustered counts as non-clustered, which sends the filer down the
            // NaVerificator7Mode branches below.
            bool isCDot = naVersion.IsClustered.HasValue && naVersion.IsClustered.Value;
            if (isCDot)
            {
                // A missing VersionDigit counts as too low. The item is an Error entry, but
                // verification still goes on to the log path and CIFS checks.
                if (naVersion.VersionDigit == null || naVersion.VersionDigit < NetAppSettingsCModeConfigurator.MinimalSupportedVersion)
                {
                    Tracer.TraceFormatInfo("[VerifyNetApp] Detected cDOT system having too low version: {0}, For auditing need version greater than {1}",
                        naVersion.Version, NetAppSettingsCModeConfigurator.MinimalSupportedVersion);
                    NetAppReportItem item =
                        new NetAppReportItem(
                            Funcs.CurrentCultureFormatter(FSCRLib.Properties.Resources.CDotVersionTooLow, naVersion.Version,
                                                          NetAppSettingsCModeConfigurator.MinimalSupportedVersion),
                            MessageBoxIcon.Error);
                    report.AddItem(item);
                }
            }

            // Declared outside the try so the finally block can dispose it whichever step fails.
            ImpersonationToken impersonationToken = null;

            try
            {
                // The account name is split into user and domain before the token is created. Any
                // failure here is caught below and reported as a log path error.
                NetworkCredential creds = TokenProvider.SplitDomain(dpa.UserName, dpa.Password);
                impersonationToken = ImpersonateHelper.CreateImpersonationToken(creds.UserName, creds.Domain, creds.Password, 9);

                // The lambda runs the log path check under the impersonation token, choosing the
                // clustered or NaVerificator7Mode verifier by isCDot. It adds a success item only
                // if VerifyLogPaths returns without throwing.
                HangingMethodWrapper waitingWrapper =
                    new HangingMethodWrapper(new Executable(() =>
                    {
                        string returnStr;
                        // The impersonation context covers only the VerifyLogPaths call; tracing
                        // and the report update run after it is disposed.
                        using (ImpersonationContext context = new ImpersonationContext(impersonationToken))
                        {
                            if (isCDot)
                            {
                                returnStr = NaVerificatorCMode.VerifyLogPaths(param,
                                                                  ((sessioninterfaces.ComputerCollectionTypes.WindowsFileServerSource)src).ServerName,
                                                                  src.ShareLogPath);
                            }
                            else
                            {
                                returnStr = NaVerificator7Mode.VerifyLogPaths(param,
                                                                  ((sessioninterfaces.ComputerCollectionTypes.WindowsFileServerSource)src).ServerName,
                                                                  src.ShareLogPath);
                            }
                        }

                        Tracer.TraceFormatInfo("[VerifyNetApp for '{0}' => '{1}'] log path converted from 'sharelogpath' to {2}",
                                            ((sessioninterfaces.ComputerCollectionTypes.WindowsFileServerSource)src).ServerName, param.Server, returnStr);
                        NetAppReportItem item = new NetAppReportItem(
                            Funcs.CurrentCultureFormatter(
                            FSCRLib.Properties.Resources.ValidNetAppLogPathSpecified, returnStr), MessageBoxIcon.Information);
                        report.AddItem(item);
                    }), 30u);
                // Exceptions surfacing from Execute are handled by the catch below, together with
                // token creation failures.
                waitingWrapper.Execute();
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("[VerifyNetApp for '{0}' => '{1}'] Impersonation failed because the {2}",
                                    ((sessioninterfaces.ComputerCollectionTypes.WindowsFileServerSource)src).ServerName, param.Server, ex);
                NetAppReportItem item =
                    new NetAppReportItem(
                        Funcs.CurrentCultureFormatter(FSCRLib.Properties.Resources.NetAppLogPathError, ex.Message),
                        MessageBoxIcon.Error);
                report.AddItem(item);
            }

            finally
            {
                // The token is disposed only after Execute has returned, since the lambda uses it.
                if (impersonationToken != null)
                {
                    impersonationToken.Dispose();
                }
            }

            // The CIFS check runs whatever the log path outcome was, and adds its findings to the
            // same report.
            if (isCDot)
            {
                NaVerificatorCMode.VerifyCifsConfig(param, report);
            }
            else
            {
                NaVerificator7Mode.VerifyCifsConfig(param, report);
            }
            return report;
        }
    } // class NaVerificator
} // namespace FSCRLib.NetAppFunctions.Common
