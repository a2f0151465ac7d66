/*
 * Checks a NetApp file-service audit setup through NaFileserviceAudit. VerifyLogPaths resolves the
 * UNC share that holds the audit logs, and VerifyCifsConfig records in a NetAppReport whether
 * auditing and file-operation events are enabled.
 */
using FSCRLib.NetAppFunctions.Helper.NonSdk;
using System;
using System.Windows.Forms;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode;
using sessioninterfaces.DiscoveryControls;
using FSCRLib.Properties;
using FSCRLib.ServerAnalysis;

namespace FSCRLib.NetAppFunctions.CMode
{
    public static class NaVerificatorCMode
    {
        public static string VerifyLogPaths(NaConnectionParameters nacp, string cifsServer, string customShareLogUncPath)
        {
            string auditDestination = null;
            NaFileserviceAudit naFileserviceAudit = new NaFileserviceAudit(nacp);

			// The audit destination is normalised to forward slashes before it is compared with
			// share paths.
			auditDestination = naFileserviceAudit.Config.Destination.Replace("\\", "/");

            if (!string.IsNullOrEmpty(customShareLogUncPath))
            {
                // Only the path part of a custom UNC path is checked, turned back into
                // backslashes: \\srv\share\logs gives \share\logs. The custom path is returned
                // unchanged if the check passes, otherwise NaException is thrown.
                string rootFolder = new Uri(customShareLogUncPath).PathAndQuery.Replace("/", "\\");
                string realAnalysisPath;
                if (!NetAppCModeLogGrabber.TryCheckLogSharePath(nacp, cifsServer, rootFolder, auditDestination, out realAnalysisPath))
                    throw new NaException(Resources.NetAppLogSharedPathError2.CurrentCultureFormatter(auditDestination, customShareLogUncPath));
                return customShareLogUncPath;
            }

            // Without a custom path, the share holding the audit destination is looked up on the
            // CIFS server, and the result is prefixed with two backslashes.
            return "\\\\" + cifsServer.Combine(NetAppCModeLogGrabber.FindLogSharePath(
				nacp, 
				cifsServer, 
				auditDestination));
        }

		public static bool VerifyCifsConfig(NaConnectionParameters conn, NetAppReport nar)
		{
			if (conn == null) throw new ArgumentNullException(v.mv(912350306));
			if (nar == null) throw new ArgumentNullException(v.mv(912350231));

			var naFileserviceAudit = new NaFileserviceAudit(conn);


			// Each check has its own try, so a failure reading one setting still lets the other
			// run; errors become report items rather than exceptions.
			try
			{
				var isEnabled = naFileserviceAudit.Config.IsEnabled;
				if (!isEnabled.Value)
				{
					nar.AddItem(new NetAppReportItem(FSCRLib.Properties.Resources.NetAppOptionIsNotEnabled.CurrentCultureFormatter(v.mv(912384213)), MessageBoxIcon.Error));
					Tracer.TraceFormatInfo(v.mv(912350232), conn.Server, conn.VFilerName);
				}
				else
					Tracer.TraceFormatInfo(v.mv(912350241), conn.Server, conn.VFilerName);
			}
			catch (Exception e)
			{
				nar.AddItem(new NetAppReportItem(FSCRLib.Properties.Resources.NetAppOptionValidateError.CurrentCultureFormatter(v.mv(912384213), e.Message), MessageBoxIcon.Error));
				Tracer.TraceFormatInfo(v.mv(912350415), conn.Server, conn.VFilerName, e);
			}

			try
			{
				var audit = naFileserviceAudit.Config.AuditEvents;

				// Only the FileOps bit of the audit event flags matters here; other categories are
				// ignored.
				var value = audit & FileserviceAuditConfig.EventCategory.FileOps;
				if (value == FileserviceAuditConfig.EventCategory.None)
				{
					nar.AddItem(new NetAppReportItem(
						FSCRLib.Properties.Resources.NetAppOptionIsNotEnabled.CurrentCultureFormatter(v.mv(912384192)),
						MessageBoxIcon.Error));
					Tracer.TraceFormatInfo(v.mv(912350351), conn.Server, conn.VFilerName);
				}
				else
					Tracer.TraceFormatInfo(v.mv(912343879), conn.Server, conn.VFilerName, v.mv(912384192));

			}
			catch (Exception e)
			{
				nar.AddItem(new NetAppReportItem(
					FSCRLib.Properties.Resources.NetAppOptionValidateError.CurrentCultureFormatter(v.mv(912384192), e.Message),
					MessageBoxIcon.Error));
				Tracer.TraceFormatInfo(v.mv(912343933), conn.Server, conn.VFilerName, e);
			}

			// The result is always true; problems are reported only through nar, so callers must
			// inspect the report.
			return true;
		}
	}
}
