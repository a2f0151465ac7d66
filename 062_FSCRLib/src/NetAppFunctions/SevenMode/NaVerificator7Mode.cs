/*
 * Checks a 7-Mode filer before audit collection starts. It resolves the UNC path through which the
 * filer's saved audit logs can be read, confirms that the collecting account holds the needed API
 * capabilities, and reports whether CIFS auditing and file-access event logging are switched on.
 * The path work is passed to the static helpers of NetAppLogGrabber2, while the account and option
 * checks use API wrapper objects built on the same connection parameters. Path and account
 * failures throw NaException, whereas option problems are gathered as error items in the supplied
 * report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.SevenMode;
using FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers;
using sessioninterfaces.DiscoveryControls;
using System.Windows.Forms;
using FSCRLib.NetAppFunctions.Helper.NonSdk;
using FSCRLib;

namespace FSCRLib.NetAppFunctions.SevenMode
{
    /// <summary>
    /// Verifies configuration options before collecting.
    /// </summary>
    public static class NaVerificator7Mode
    {
        /// <summary>
        /// Returns the UNC path of the directory holding the saved audit log. The filer-side
        /// directory comes from the audit SaveAsFilePath, with backslashes turned into forward
        /// slashes to match the separator the share helpers compare with. A custom UNC path wins
        /// when given, but only after a share whose mount point contains that directory accepts it.
        /// Otherwise shares are searched, and NaException from FindLogSharePath propagates when
        /// none fits.
        /// </summary>
        public static string VerifyLogPaths(NaConnectionParameters nacp, string cifsServer, string customShareLogUncPath)
        {
            string localAuditDir = null;
                        
            NaCifsAudit cifs = new NaCifsAudit(nacp);
            localAuditDir = Path.GetDirectoryName(cifs.SaveAsFilePath).Replace('\\', '/');
            
            if (!String.IsNullOrEmpty(customShareLogUncPath))
            {
                // Uri drops the server part, so a custom path such as \\srv\logs\audit yields
                // /logs/audit, which is rewritten here as \logs\audit for the share comparison.
                string CustomShareLogRelativePath = new Uri(customShareLogUncPath).PathAndQuery.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);                
                string logSharePath;
                if (!NetAppLogGrabber2.TryCheckLogSharePath(nacp, cifsServer, CustomShareLogRelativePath, localAuditDir, out logSharePath))
                {
                    
                    throw new NaException(Funcs.CurrentCultureFormatter(Properties.Resources.NetAppLogSharedPathError2, localAuditDir, customShareLogUncPath));
                }
                return customShareLogUncPath;//CIFS server used in customShareLogUncPath may be different than what found in the file system.
            }
            
            string logSharePathDetected = NetAppLogGrabber2.FindLogSharePath(nacp, cifsServer, localAuditDir);
            // Prefixes the detected share-relative path with two backslashes and the CIFS server
            // name to form a full UNC path.
            string logUncPath = @"\\" + Funcs.Combine(cifsServer, logSharePathDetected);
            
            return logUncPath;
        }

        /// <summary>
        /// Checks wether a the user account has sufficient capabilities to perform collecting of the audit events.
        /// </summary>
        /// <exception cref="NaException"/>
        public static void VerifyAccountCaps(NaConnectionParameters nacp, string userName)
        {
            NaUserAdmin naUserAdmin = new NaUserAdmin(nacp);
            string[] capabilities = new string[] { Net7ModeCapabilities.API_SYSTEM_CLI, Net7ModeCapabilities.API_FILE_READ_FILE, Net7ModeCapabilities.API_CIFS_VISTA_SECURITY_GET_FILE_SACL, Net7ModeCapabilities.API_NFS_GETATTR };
            // The wrapper returns whichever of the four requested capabilities the user lacks, so
            // an empty collection means the account passes.
            ICollection<string> missedCaps = naUserAdmin.CheckUserCapabilities(userName, capabilities);
            if (missedCaps.Count > 0)
            {                
                // Missing capability names are appended after the resource text and separated by
                // commas, so two missing ones give the text followed by "a, b".
                throw new NaException(Properties.Resources.NetAppUserAccountCapsError + string.Join(", ", new List<string>(missedCaps).ToArray()));
            }
        }

        /// <summary>
        /// Verifies cifs options of filer.
        /// </summary>
        /// <exception cref="ArgumentNullException"/>
        public static bool VerifyCifsConfig(NaConnectionParameters conn, NetAppReport nar)
        {
            if (conn == null)
            {
                throw new System.ArgumentNullException("conn");
            }
            if (nar == null)
            {
                throw new ArgumentNullException("nar");
            }

            NaCifsAudit cifs = new NaCifsAudit(conn);
            NaHttpdAdmin httpdAdmin = new NaHttpdAdmin(conn);

            
            // Each option is queried in its own try block, so a failure reading one still lets the
            // other be checked, and both problems reach the report.
            try
            {                
                // A failing read of this property is recorded as a validation error item instead
                // of being thrown to the caller.
                if (!cifs.Enabled)
                {
                    nar.AddItem(new NetAppReportItem(Funcs.CurrentCultureFormatter(Properties.Resources.NetAppOptionIsNotEnabled, Net7ModeCaptions.CIFS_SERVER_SECURITY_AUDIT_ENABLE), MessageBoxIcon.Error));
                    Tracer.TraceFormatInfo("Cifs.cifsConfig.Enable = False. server={0}, vfiler={1}", conn.Server, conn.VFilerName);
                }
                else
                {
                    Tracer.TraceFormatInfo("Cifs.cifsConfig.Enable = True. server={0}, vfiler={1}", conn.Server, conn.VFilerName);
                }
            }
            catch (Exception ex)
            {
                nar.AddItem(new NetAppReportItem(Funcs.CurrentCultureFormatter(Properties.Resources.NetAppOptionValidateError, Net7ModeCaptions.CIFS_SERVER_SECURITY_AUDIT_ENABLE, ex.Message), MessageBoxIcon.Error));
                Tracer.TraceFormatInfo("Config verification error: Failed to query option. server={0}, vfiler={1} {2}",  conn.Server, conn.VFilerName, ex);
            }

            try
            {
                if (!cifs.FileAccessEvents)
                {
                    nar.AddItem(new NetAppReportItem(Funcs.CurrentCultureFormatter(Properties.Resources.NetAppOptionIsNotEnabled, Net7ModeCaptions.CIFS_SERVER_SECURITY_AUDIT_LOG_FILE_ACCESS_EVENTS), MessageBoxIcon.Error));
                    Tracer.TraceFormatInfo("Cifs.cifsConfig.FileAccessEvents = False. server={0}, vfiler={1}", conn.Server, conn.VFilerName);
                }
                else
                {
                    Tracer.TraceFormatInfo("Cifs.cifsConfig.FileAccessEvents = True. server={0}, vfiler={1}", conn.Server, conn.VFilerName,Net7ModeCaptions.CIFS_SERVER_SECURITY_AUDIT_LOG_FILE_ACCESS_EVENTS);
                }
            }
            catch (Exception ex)
            {                
                nar.AddItem(new NetAppReportItem(Funcs.CurrentCultureFormatter(Properties.Resources.NetAppOptionValidateError, Net7ModeCaptions.CIFS_SERVER_SECURITY_AUDIT_LOG_FILE_ACCESS_EVENTS, ex.Message), MessageBoxIcon.Error));
                Tracer.TraceFormatInfo("Config verification error: Failed to query option. server={0}, vfiler={1} {2}", conn.Server, conn.VFilerName, ex);
            }

            // Returns true on every path, so callers must inspect the report items to learn
            // whether the configuration passed.
            return true;
            
        }
        
    }
}
