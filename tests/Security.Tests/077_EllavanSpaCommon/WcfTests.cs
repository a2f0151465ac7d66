using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Services;
using Xunit;

namespace Security.Tests.SpaCommon
{
    [Serializable]
    public class TestRuntimeException : SystemException
    {
        public TestRuntimeException(string message) : base(message) { }

        protected TestRuntimeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [ServiceContract]
    public interface IEchoService
    {
        [OperationContract]
        string Echo(string text);

        [OperationContract]
        [FaultContract(typeof(TestRuntimeException))]
        void Fail(string text);
    }

    [ErrorHandlerBehavior(typeof(ErrorHandler<DefaultLogManager>), DefaultExceptionType = typeof(TestRuntimeException))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class EchoService : IEchoService
    {
        public string Echo(string text) => "echo: " + text;

        public void Fail(string text) => throw new InvalidOperationException(text);
    }

    public class EchoClient : ClientBaseEx<IEchoService>, IEchoService
    {
        public EchoClient(System.Configuration.Configuration configuration) : base(configuration) { }

        public string Echo(string text) => Channel.Echo(text);

        public void Fail(string text) => Channel.Fail(text);
    }

    public class WcfTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "spa-wcf-" + Guid.NewGuid().ToString("N"));
        private readonly ServiceHost host;
        private readonly string address;

        public WcfTests()
        {
            Directory.CreateDirectory(dir);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            address = "http://127.0.0.1:" + port + "/echo";
            host = new ServiceHost(new EchoService());
            host.AddServiceEndpoint(typeof(IEchoService), new BasicHttpBinding(), address);
            // .NET takes the service class's IServiceBehavior attributes into its description;
            // Mono 6.8 takes only [ServiceBehavior], so the attribute is added as .NET would.
            host.Description.Behaviors.Add((ErrorHandlerBehaviorAttribute)Attribute.GetCustomAttribute(
                typeof(EchoService), typeof(ErrorHandlerBehaviorAttribute)));
            host.Open();
        }

        public void Dispose()
        {
            host.Abort();
            Directory.Delete(dir, true);
        }

        // The client's settings come from a configuration file of its own, as the agents keep
        // them, not from the test runner's configuration.
        private System.Configuration.Configuration ClientConfiguration()
        {
            string file = Path.Combine(dir, "client.config");
            File.WriteAllText(file,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <system.serviceModel>\n" +
                "    <bindings><basicHttpBinding><binding name=\"small\" maxReceivedMessageSize=\"65536\" /></basicHttpBinding></bindings>\n" +
                "    <behaviors><endpointBehaviors><behavior name=\"debug\" /></endpointBehaviors></behaviors>\n" +
                "    <client>\n" +
                "      <endpoint name=\"echo\" address=\"" + address + "\" binding=\"basicHttpBinding\" bindingConfiguration=\"small\" behaviorConfiguration=\"debug\"" +
                " contract=\"" + typeof(IEchoService).FullName + "\" />\n" +
                "    </client>\n  </system.serviceModel>\n</configuration>\n");
            return ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
        }

        [Fact]
        public void ClientBaseExCallsTheServiceItsConfigurationNames()
        {
            using (IDisposable client = new EchoClient(ClientConfiguration()))
            {
                var echo = (EchoClient)client;
                Assert.Equal("echo: hello", echo.Echo("hello"));
                Assert.Equal(65536, ((BasicHttpBinding)echo.Endpoint.Binding).MaxReceivedMessageSize);
            }
        }

        [Fact]
        public void ErrorHandlerTurnsAThrownExceptionIntoTheDefaultFault()
        {
            using (IDisposable client = new EchoClient(ClientConfiguration()))
            {
                var fault = Assert.Throws<FaultException<TestRuntimeException>>(() => ((EchoClient)client).Fail("disk full"));
                Assert.Equal("disk full", fault.Detail.Message);
            }
        }

        [Fact]
        public void ClientBaseExRefusesAConfigurationWithoutAnEndpointForItsContract()
        {
            string file = Path.Combine(dir, "empty.config");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration />\n");
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);

            Assert.Throws<ConfigurationErrorsException>(() => new EchoClient(configuration));
        }
    }
}
