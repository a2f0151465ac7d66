using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.ServiceModel;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces.HostManagement;
using Xunit;
using SharePoint = Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Security.Tests.SpaServicesInterfaces
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class HostService : IPingService, IHostManagement
    {
        public bool Stopping;
        public int Pings;
        public string Collected;

        public void Ping()
        {
            if (Stopping)
            {
                throw new InvalidOperationException("host is stopping");
            }
            Pings++;
        }

        public void ForceCollectSit(string containerId, string item) => Collected = containerId + "/" + item;
    }

    public class ServiceHostingTests
    {
        private static EndpointAddress At(ServiceHost host, Type contract) => host.Description.Endpoints.Single(e => e.Contract.ContractType == contract).Address;

        private static string Address(string name)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "net.tcp://127.0.0.1:" + port + "/" + name;
        }

        // As the SPA host serves its contracts: the service's errors leave as the default fault.
        // Mono 6.8 does not take the behavior from a service class attribute, so it is added here.
        // Mono's net.tcp listener takes a port for one endpoint, so each contract gets its own.
        private static ServiceHost Host(object singleton, Type serviceType, Type defaultFault, params Type[] contracts)
        {
            var host = singleton != null ? new ServiceHost(singleton) : new ServiceHost(serviceType);
            foreach (var contract in contracts)
            {
                host.AddServiceEndpoint(contract, new NetTcpBinding(), Address(contract.Name));
            }
            host.Description.Behaviors.Add(new ErrorHandlerBehaviorAttribute(typeof(ErrorHandler<DefaultLogManager>)) { DefaultExceptionType = defaultFault });
            host.Open();
            return host;
        }

        [Fact]
        public void PingAndHostManagementAreCalledThroughChannelFactories()
        {
            var service = new HostService();
            var host = Host(service, null, typeof(ServerRuntimeException), typeof(IPingService), typeof(IHostManagement));
            try
            {
                var ping = new ChannelFactory<IPingService>(new NetTcpBinding(), At(host, typeof(IPingService)));
                var management = new ChannelFactory<IHostManagement>(new NetTcpBinding(), At(host, typeof(IHostManagement)));

                ping.CreateChannel().Ping();
                management.CreateChannel().ForceCollectSit("container-1", "farm");
                Assert.Equal(1, service.Pings);
                Assert.Equal("container-1/farm", service.Collected);

                service.Stopping = true;
                var fault = Assert.Throws<FaultException<ServerRuntimeException>>(() => ping.CreateChannel().Ping());
                Assert.Equal("host is stopping", fault.Detail.Message);

                ping.Abort();
                management.Abort();
            }
            finally
            {
                host.Abort();
            }
        }

        // A service whose every operation throws, for hosting a contract without writing it out.
        private static Type FailingService(Type contract)
        {
            var module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Failing" + contract.Name), AssemblyBuilderAccess.Run)
                .DefineDynamicModule("Failing" + contract.Name);
            var type = module.DefineType("Failing" + contract.Name, TypeAttributes.Public | TypeAttributes.Class);
            type.AddInterfaceImplementation(contract);
            foreach (var method in new[] { contract }.Concat(contract.GetInterfaces()).SelectMany(i => i.GetMethods()))
            {
                var body = type.DefineMethod(method.DeclaringType.Name + "." + method.Name,
                    MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    method.ReturnType, method.GetParameters().Select(p => p.ParameterType).ToArray());
                var il = body.GetILGenerator();
                il.Emit(OpCodes.Ldstr, method.Name + " failed");
                il.Emit(OpCodes.Newobj, typeof(InvalidOperationException).GetConstructor(new[] { typeof(string) }));
                il.Emit(OpCodes.Throw);
                type.DefineMethodOverride(body, method);
            }
            return type.CreateType();
        }

        [Theory]
        [InlineData(typeof(IConfigurationService), typeof(ServerRuntimeException))]
        [InlineData(typeof(ITaskService), typeof(ServerRuntimeException))]
        [InlineData(typeof(IHealthService), typeof(ServerRuntimeException))]
        [InlineData(typeof(IStateInTimeService), typeof(ServerRuntimeException))]
        [InlineData(typeof(IStatisticsCollectorService), typeof(ServerRuntimeException))]
        [InlineData(typeof(IEventService), typeof(ServerRuntimeException))]
        [InlineData(typeof(SharePoint.ISharePointDataService), typeof(EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException))]
        [InlineData(typeof(SharePoint.IConfigurationService), typeof(EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException))]
        [InlineData(typeof(SharePoint.StateInTime.IStateInTimeService), typeof(EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException))]
        [InlineData(typeof(SharePoint.IGroupMembersPagedAsyncLookupService), typeof(EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException))]
        public void EachContractIsHostedAndItsFaultCrossesTyped(Type contract, Type defaultFault)
        {
            var host = Host(null, FailingService(contract), defaultFault, contract);
            var factory = (ChannelFactory)Activator.CreateInstance(typeof(ChannelFactory<>).MakeGenericType(contract), new NetTcpBinding(), At(host, contract));
            try
            {
                object channel = factory.GetType().GetMethod("CreateChannel", Type.EmptyTypes).Invoke(factory, null);
                var operation = contract.GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>() != null);
                var arguments = operation.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();

                var error = Assert.Throws<TargetInvocationException>(() =>
                {
                    object result = operation.Invoke(channel, arguments);
                    if (operation.GetCustomAttribute<OperationContractAttribute>().AsyncPattern)
                    {
                        contract.GetMethod("End" + operation.Name.Substring(5)).Invoke(channel, new[] { result });
                    }
                }).InnerException;

                Assert.IsType(typeof(FaultException<>).MakeGenericType(defaultFault), error);
                Assert.Equal(operation.Name + " failed", ((FaultException)error).Reason.ToString());
            }
            finally
            {
                factory.Abort();
                host.Abort();
            }
        }
    }
}
