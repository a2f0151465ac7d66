// Stands in for the SharePoint web application (IIS) that hosts the agent's services from its .svc
// files: reads the farm file into the SharePoint stand-in, then opens each service through the host
// factory its .svc file names, at <base address>/Spa/<contract>, the address the Spa core gives its
// clients (CentralAdministrationUrl). Serves until Enter (or end of input).
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Microsoft.SharePoint.Administration;

namespace SharePointHost
{
    public static class Program
    {
        private const string Assembly = ", Ellavan.SharePoint.Audit";

        /// <summary>Service, its host factory and the contract its address names, as the .svc files give them.</summary>
        public static readonly string[][] Services =
        {
            new[] { "Ellavan.SharePoint.Audit.Services.ManagementService", "Ellavan.SharePoint.Audit.CustomWcfServiceHostFactory", "Ellavan.SharePoint.Audit.Services.Interfaces.ISharePointDataService" },
            new[] { "Ellavan.SharePoint.Audit.Services.ConfigurationService", "Ellavan.SharePoint.Audit.CustomWcfServiceHostFactory", "Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService" },
            new[] { "Ellavan.SharePoint.Audit.Services.StateInTimeService", "Ellavan.SharePoint.Audit.CustomWcfServiceHostFactory", "Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.IStateInTimeService" },
            new[] { "Ellavan.SharePoint.Audit.Services.GroupMembersPagedAsyncLookupService", "Ellavan.SharePoint.Audit.HttpStatefulWithReliableMessagesWcfServiceHostFactory", "Ellavan.SharePoint.Audit.Services.Interfaces.IGroupMembersPagedAsyncLookupService" },
        };

        /// <summary>Opens the services at the base address; a service its binding can't serve here is reported and left out.</summary>
        public static List<ServiceHostBase> Open(string farmFile, Uri baseAddress, Action<string> report)
        {
            SPFarm.Open(farmFile);
            // The services are the Central Administration web application's: it answers at the base address.
            SPAdministrationWebApplication.Local.AlternateUrls.Add(new SPAlternateUrl(baseAddress, SPUrlZone.Default));
            var hosts = new List<ServiceHostBase>();
            foreach (var service in Services)
            {
                var address = new Uri(baseAddress, "Spa/" + service[2]);
                try
                {
                    var factory = (ServiceHostFactoryBase)Activator.CreateInstance(Type.GetType(service[1] + Assembly, true), true);
                    var host = factory.CreateServiceHost(service[0] + Assembly, new[] { address });
                    host.Open();
                    hosts.Add(host);
                    report(address.AbsoluteUri);
                }
                catch (Exception ex)
                {
                    report(address.AbsoluteUri + " not served: " + ex.Message);
                }
            }
            return hosts;
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: SharePointHost.exe <farm file> http://127.0.0.1:<port>/");
                return 1;
            }
            var hosts = Open(args[0], new Uri(args[1]), Console.WriteLine);
            Console.ReadLine();
            foreach (var host in hosts)
            {
                host.Close();
            }
            return 0;
        }
    }
}
