using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Common.Sit.Tracer;
using Ellavan.SQLA.Common.Helpers;

namespace Ellavan.SQLA.Sit.Manager
{
    /// <summary>
    /// Forced state-in-time operations: a container's statuses are calculated and reported at once,
    /// without waiting out the delay. A request is a file named by the container's id in the
    /// "SitForce" folder of the ShortTerm data folder; the running service takes the requests.
    /// </summary>
    public static class Forcer
    {
        /// <summary>
        /// The service's command line with this argument forces the containers whose ids follow it.
        /// </summary>
        public const string CommandLineMark = "-forcesit";

        public static string RequestsFolder => Path.Combine(ConfigurationHelper.GetShortTermPath(), "SitForce");

        public static void ForceContainerOperationsOnForceCollect(Guid containerId)
        {
            Directory.CreateDirectory(RequestsFolder);
            File.WriteAllText(Path.Combine(RequestsFolder, containerId.ToString("D")), DateTime.UtcNow.ToString("u"));
        }

        /// <summary>
        /// Each argument after the mark is a container id to force; others are reported and skipped.
        /// </summary>
        public static void ForceOperationsCommandLine(string[] args, ITracer tracer)
        {
            var ids = args.SkipWhile(arg => arg != CommandLineMark).Skip(1).ToList();
            if (ids.Count == 0)
            {
                tracer.Error("Usage: " + CommandLineMark + " <containerId>...");
                return;
            }
            foreach (var arg in ids)
            {
                if (Guid.TryParse(arg, out var containerId))
                {
                    ForceContainerOperationsOnForceCollect(containerId);
                    tracer.Info("Forced container " + containerId);
                }
                else
                {
                    tracer.Error("Not a container id: " + arg);
                }
            }
        }

        /// <summary>
        /// Takes (and removes) the pending requests.
        /// </summary>
        public static ICollection<Guid> TakeRequests()
        {
            var result = new HashSet<Guid>();
            if (!Directory.Exists(RequestsFolder))
                return result;
            foreach (var file in Directory.GetFiles(RequestsFolder))
            {
                if (Guid.TryParse(Path.GetFileName(file), out var containerId))
                    result.Add(containerId);
                File.Delete(file);
            }
            return result;
        }
    }
}
