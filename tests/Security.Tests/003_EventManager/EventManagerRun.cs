extern alias EventManagerExe;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Security.Tests.PEA;

namespace Security.Tests.EventManager
{
    /// <summary>
    /// The event log manager's folders: the product's data folder, the scheduler stand-in, the
    /// configuration store and the health event log in files; Main runs in this process.
    /// </summary>
    public abstract class EventManagerRun : ProductFoldersTest
    {
        protected const string SingleTaskSwitch = "-1020364840"; // the hidden marker's id
        protected string EventLogDir => Path.Combine(Dir, "eventlog");

        protected EventManagerRun()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogDir);
        }

        public new void Dispose()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            base.Dispose();
        }

        /// <summary>
        /// The store's managed-objects root and the archive settings the configuration reads.
        /// </summary>
        protected void StoreManagedObjectsRoot()
        {
            using (IACNode system = ACNodeFactory.CreateNode("System"))
            {
                system.AddChild("LongTermStorage").AddChild("ActiveStorage").SetAttribute("Username", "CORP\\archiver");
                IACNode auditor = system.AddChild("Ellavan_Auditor");
                auditor.AddChild("ManagedObjects");
                IACNode archive = auditor.AddChild("Common Settings").AddChild("AuditArchive");
                archive.SetAttribute("Path", System.IO.Path.Combine(Dir, "LongTerm"));
                archive.SetAttribute("RetentionPeriodForAuditedData", 120);
                Server.Store(system, EnumStoreMode.esmUpdate);
            }
        }

        /// <summary>
        /// Runs Main and gives back what it traced.
        /// </summary>
        protected static string RunMain(params string[] args)
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            // Main caps the process's thread pool; the other tests share it.
            ThreadPool.GetMaxThreads(out int workers, out int ports);
            ThreadPool.GetMinThreads(out int minWorkers, out int minPorts);
            try
            {
                typeof(EventManagerExe::EventManager.UI.SingeUI).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                ThreadPool.SetMaxThreads(workers, ports);
                ThreadPool.SetMinThreads(minWorkers, minPorts);
            }
            return writer.ToString();
        }

        /// <summary>
        /// The ids of the health events written, in order.
        /// </summary>
        protected List<long> HealthEvents()
        {
            string log = Path.Combine(EventLogDir, "EllaVan IAC Management Native");
            if (!Directory.Exists(log))
                return new List<long>();
            return Directory.GetFiles(log, "*.log")
                .OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f)))
                .Select(f => long.Parse(File.ReadAllLines(f).First(l => l.StartsWith("InstanceID: ")).Substring(12)))
                .ToList();
        }
    }
}
