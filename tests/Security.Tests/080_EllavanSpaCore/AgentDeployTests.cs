using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Vma.Common.Configurations.Host;
using Security.Tests.SpaCoreCommonConfigurations;
using Xunit;
using Item = Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item;

namespace Security.Tests.SpaCore
{
    [Collection("AuditCore store")]
    public class AgentDeployTests : SpaStore
    {
        /// <summary>
        /// The agent's data service as the deployment asks it: only its package version.
        /// </summary>
        private sealed class AgentVersion : RealProxy
        {
            private readonly Version version;

            public AgentVersion(Version version) : base(typeof(ISharePointDataService))
            {
                this.version = version;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName != "GetSharePointPackageVersion")
                    throw new NotSupportedException(call.MethodName);
                return new ReturnMessage(version, null, 0, call.LogicalCallContext, call);
            }
        }

        private AgentManager Manager(Version agent)
        {
            ScopeItem.GetChildByName(Item.Deploy.Name).SetAttribute(Item.Deploy.Method, "RdpSession");
            Store();
            var item = new SpaServiceConfiguration(new HostItemKey { ContainerId = "farm1", ItemId = "item1", ItemValue = Url }) { FolderName = "item1" };
            IManagedObjectConfiguration configuration;
            using (var farm = Farm())
                configuration = new ConfigurationManager(Path.Combine(Dir, "config")).CreateItemConfiguration(farm, item, new NoLockPolicy());
            var console = new ProxyConsoleConfigurationProvider(new RootNode(Server), item, Dir, new NoLockPolicy())
            {
                SupportedAgents = new[] { new Range<Version> { Min = new Version(2, 0), Max = new Version(2, 9) } }
            };
            var service = (ISharePointDataService)new AgentVersion(agent).GetTransparentProxy();
            return new AgentManager(configuration, console, new Version(3, 0), Dir, new RemExec(Dir),
                CreationPolicyFactory.Create(() => new CustomResourceWrapper<ISharePointDataService>(service, Utils.NoDisposeStrategy)),
                new NoLockPolicy(), new LogEventsCollection());
        }

        [Fact]
        public void ManualDeploymentAcceptsASupportedAgentAndRefusesAnOutdatedOrMissingOne()
        {
            Manager(new Version(2, 5)).DeployAgentIfNeeded(CancellationToken.None);

            var outdated = Assert.Throws<VersionMismatchException>(() => Manager(new Version(1, 0)).DeployAgentIfNeeded(CancellationToken.None));
            Assert.Contains("1.0", outdated.Message);
            Assert.Throws<AgentNotFoundException>(() => Manager(null).DeployAgentIfNeeded(CancellationToken.None));
        }
    }
}
