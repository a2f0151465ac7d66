using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace Security.Tests.SharePointAudit
{
    [CollectionDefinition("SharePoint farm", DisableParallelization = true)]
    public class SharePointFarmCollection
    {
    }

    /// <summary>
    /// A farm file in a temp folder, read by SharePointHost, which opens the agent's services on loopback.
    /// </summary>
    public abstract class SharePointFarm : IDisposable
    {
        public static readonly Guid FarmId = new Guid("11111111-1111-1111-1111-111111111111");
        public static readonly Guid WebAppId = new Guid("22222222-2222-2222-2222-222222222222");
        public static readonly Guid SiteId = new Guid("33333333-3333-3333-3333-333333333333");
        public static readonly Guid RootWebId = new Guid("44444444-4444-4444-4444-444444444444");
        public static readonly Guid ListId = new Guid("55555555-5555-5555-5555-555555555555");
        public static readonly Guid SubWebId = new Guid("77777777-7777-7777-7777-777777777777");

        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "spfarm-" + Guid.NewGuid().ToString("N"));
        protected readonly Uri BaseAddress;
        private readonly List<ServiceHostBase> hosts;
        private readonly int maxWorkers, maxPorts;

        protected SharePointFarm()
        {
            // Mono's HTTP host and client run on the thread pool, which other parts' runs in this process
            // may have capped (003's collector sets ten threads); the farm's calls get room for the test.
            ThreadPool.GetMaxThreads(out maxWorkers, out maxPorts);
            ThreadPool.SetMaxThreads(Math.Max(maxWorkers, 200), Math.Max(maxPorts, 200));
            Directory.CreateDirectory(Folder);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseAddress = new Uri("http://127.0.0.1:" + port + "/");
            var farmFile = Path.Combine(Folder, "farm.xml");
            File.WriteAllText(farmFile, FarmXml.Replace("$URL", BaseAddress.AbsoluteUri.TrimEnd('/')));
            hosts = SharePointHost.Program.Open(farmFile, BaseAddress, _ => { });
        }

        protected T Client<T>(string contract)
        {
            var factory = new ChannelFactory<T>(new BasicHttpBinding { MaxReceivedMessageSize = 10485760 }, new EndpointAddress(new Uri(BaseAddress, "Spa/" + contract)));
            return factory.CreateChannel();
        }

        public void Dispose()
        {
            hosts.ForEach(h => h.Abort());
            ThreadPool.SetMaxThreads(maxWorkers, maxPorts);
            Directory.Delete(Folder, true);
        }

        private const string FarmXml = @"<farm id='11111111-1111-1111-1111-111111111111' name='Farm'>
  <feature id='003b998f-3b94-4a6e-969c-a64179cd8398' name='FarmFeature' receiver='Ellavan.SharePoint.Audit.Features.FarmFeature.FarmFeatureEventReceiver, Ellavan.SharePoint.Audit'>
    <property name='EventServiceConnectionConfiguration' value='' />
    <property name='EventReceiversConfiguration' value='' />
    <property name='SitConfiguration' value='' />
  </feature>
  <activeFeature id='003b998f-3b94-4a6e-969c-a64179cd8398' />
  <solution id='b715181d-57dd-4d9f-9969-b79612dcbd54' name='ellavan.wsp' />
  <webApplication id='22222222-2222-2222-2222-222222222222' name='Portal' url='$URL/'>
    <policy user='i:0#.w|EXAMPLE\spadmin' name='Farm admin' grant='FullMask' />
    <site id='33333333-3333-3333-3333-333333333333' url='$URL/sites/a'>
      <user id='1' login='i:0#.w|EXAMPLE\alice' name='Alice' sid='S-1-5-21-1-2-3-1001' />
      <group id='3' name='Owners'><member login='i:0#.w|EXAMPLE\alice' /></group>
      <role id='1073741829' name='Full Control' permissions='FullMask' />
      <web id='44444444-4444-4444-4444-444444444444' title='Team' url='/sites/a'>
        <assignment principal='Owners' roles='Full Control' />
        <list id='55555555-5555-5555-5555-555555555555' title='Tasks' template='Tasks'>
          <item uniqueId='66666666-6666-6666-6666-666666666666' title='First task'><assignment principal='i:0#.w|EXAMPLE\alice' roles='Full Control' /></item>
          <item uniqueId='66666666-6666-6666-6666-666666666667' title='Second task' />
        </list>
        <web id='77777777-7777-7777-7777-777777777777' title='Sub' url='/sites/a/sub' />
      </web>
    </site>
  </webApplication>
</farm>";
    }
}
