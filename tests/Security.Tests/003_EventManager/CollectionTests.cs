extern alias EventManagerExe;

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using ELMLib;
using ELMLib.Configuration;
using ELMLib.Impersonation;
using sessioninterfaces.ComputerCollectionTypes;
using Xunit;

namespace Security.Tests.EventManager
{
    [Collection("AuditCore store")]
    public class CollectionTests : EventManagerRun
    {
        // Behind the licence check: the run of a stored task, as the scheduled run starts it.
        [Fact]
        public void TheRunOfAStoredTaskReachesTheCollectEngine()
        {
            StoreManagedObjectsRoot();
            var common = new ConfigServerCommonConfiguration();
            TaskInfo task = TaskInfo.Default(common);
            task.Profile = Guid.NewGuid().ToString();
            task.SharedObjectList.Add(DiscoverySharedObject.CreateDiscoverySharedObject(PlatformCollection.DefaulCollection[4], new ComputerNameSource("srv1")));
            Rule rule = Rule.GetDefaultArchivingRule();
            rule.Enabled = true;
            rule.IncludingFilters.Add(new Filter { Enabled = true, EventLog = "System", Name = "System events" });
            task.RuleCollection.Add(rule);
            Type collectorType = typeof(EventManagerExe::EventManager.UI.SingeUI).Assembly.GetType("ServerReportCollector");
            object collector = Activator.CreateInstance(collectorType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { task, common, new TestHealthDataProvider(), false }, null);
            IImpersonationToken token = new NetworkTokenProvider(string.Empty, string.Empty).CreateToken();

            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            Exception end = null;
            // RunReport caps the process's thread pool; the other tests share it.
            ThreadPool.GetMaxThreads(out int workers, out int ports);
            ThreadPool.GetMinThreads(out int minWorkers, out int minPorts);
            try
            {
                collectorType.GetMethod("RunReport").Invoke(collector, new object[] { token, token, Path.Combine(Dir, "ShortTerm") });
            }
            catch (TargetInvocationException ex)
            {
                end = ex.InnerException;
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                ThreadPool.SetMaxThreads(workers, ports);
                ThreadPool.SetMinThreads(minWorkers, minPorts);
            }
            // Listing the server's logs creates the engine's COM object, which Mono refuses (no ole32).
            Assert.Contains("srv1-1020375194ole32.dll", writer.ToString());
            // After it the run ends where the alert keeper's named mutex gets its access rules, which Mono refuses.
            Assert.IsType<PlatformNotSupportedException>(end);
        }
    }
}
