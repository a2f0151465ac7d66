/*
 * Entry point that either runs the host as a Windows service or, in console mode, opens a
 * ServiceHostProxy directly and keeps it open until a key is pressed. Both modes share one
 * cancellation source and one mutex lock policy, and both are disposed when Main ends.
 */
using System;
using System.ServiceProcess;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Services.Wrappers;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.SpaServiceHost.HostManagement;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                StartupOptions startupOptions = StartupOptions.Parse(args);

                using (CancellationTokenSource cts = new CancellationTokenSource())
                using (MutexLockPolicy lockPolicy = HostConfigurationManagerFactory.GetDefaultLockPolicy())
                {
                    // IsConsole comes from the parsed arguments. Without it, control passes to the
                    // service control manager, and AutoLog set to false keeps ServiceBase from
                    // writing its own start and stop entries to the event log.
                    if (!startupOptions.IsConsole)
                    {
                        HostManagementCommandProvider commandProvider = new HostManagementCommandProvider();
                        ServiceBase.Run(new HostWindowsService(commandProvider, lockPolicy, cts) { AutoLog = false });
                    }
                    else
                    {
                        using (var window = new ConsoleWindow())
                        {
                            // Console mode repeats the service's start steps and the proxy
                            // construction in CreateServiceHost. It opens no management service
                            // and gives the proxy a null command provider.
                            StartUtils.Init();

                            window.Open();

                            var configurationManager = StartUtils.GetHostConfigurationManager(lockPolicy);
                            var throtlingInterval = StartUtils.GetErrorsThrotlingInterval();
                            var eventLogFactory = StartUtils.GetEventLogFactory(throtlingInterval);
                            var sitEventLogFactory = StartUtils.GetSitEventLogFactory();
                            var servicePingConfiguration = StartUtils.GetTaskServicePingConfiguration();

                            using (var host = new ServiceHostProxy(configurationManager, eventLogFactory, sitEventLogFactory, servicePingConfiguration, (IHostManagementCommandProvider)null, throtlingInterval, cts.Token))
                            {
                                try
                                {
                                    host.Open();

                                    Console.WriteLine(Ellavan.Spa.Common.Core.Properties.Resources.PressAnyKeyMessage);
                                    Console.ReadKey();

                                    // The token is cancelled before Close so work that watches it
                                    // can stop within the 30-second close timeout.
                                    cts.Cancel();
                                    host.Close(new TimeSpan(0, 0, 30));
                                }
                                catch (System.TimeoutException exception)
                                {
                                    // A timeout from opening or closing the host is printed, and
                                    // the window waits for a key so the message can be read.
                                    Console.WriteLine(exception.Message);
                                    Console.ReadKey();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
