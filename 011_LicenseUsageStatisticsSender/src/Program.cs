/*
 * Entry point of the statistics sender. It calls the security-protocol helper and starts tracing.
 * Then, under an inter-process watchdog, it may sleep for a random delay and runs the license
 * usage reporter once.
 */
using System;
using System.Security;
using System.Diagnostics;

using EllaVan.CommonHelper;
using EllaVan.CommonHelper.Tracing;
using EllaVan.ChangeReporterConfigurator;

using Ellavan.AuditCore;

using EllaVan.CommonHelper.ServicePointManager;

using Ellavan.PELVEVO.MSPHelper;
using MSPHelper = Ellavan.PELVEVO.MSPHelper;

internal sealed class Program
{
    private static void Main(string[] args)
    {
        ServicePointManagerHelper.SetSecurityProtocolTls12();

        PELVEVOTraceHelper.InitTracing(null);

        try
        {
            Trace.TraceInformation(TraceMessage.WatchdogManagerThreadStarted.EventDescriptionMessage);

            // The watchdog is disposed when the delay and the report finish or throw, so it covers
            // the whole run.
            using (InterProcessWatchdog watchWatch = new InterProcessWatchdog(new WatchdogSignal(Ellavan.AuditCore.ConfigServerFactory.GetInstance())))
            {
                if (SettingsFlagReader.ReadFlag())
                {
                    RandomDelayer randomDelayer = new RandomDelayer();
                    randomDelayer.WaitRandomDelay();
                }

                LicenseUsageReporter licenseUsageReporter = new LicenseUsageReporter();
                licenseUsageReporter.Run();
            }
        }
        catch (Exception e)
        {
            Trace.TraceError(e.ToString());
            // A failure is only traced and Main returns without rethrowing; the finally block
            // still logs the stop message.
            return;
        }
        finally
        {
            Trace.TraceInformation(TraceMessage.WatchdogManagerThreadStoped.EventDescriptionMessage);
        }
    }
}
