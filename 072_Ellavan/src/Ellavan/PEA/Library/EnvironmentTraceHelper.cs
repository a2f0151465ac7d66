/*
 * Logs one informational trace line with the operating system, machine, domain, user, processor
 * count, runtime version, hour offset from UTC, daylight-saving state, the assembly's file version
 * and the process id. It then logs the installed .NET version on a second line when one is
 * reported. Any exception is traced as an error and not rethrown.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Ellavan.PEA.Library
{
    public class EnvironmentTraceHelper
    {
        public static void TraceEnvironmentInformation(Assembly assemb)
        {
           try
            {
                string verOs = EnvironmentHelper.GetOsVersion();
                DateTime date = DateTime.Now;
                // Hour offset from UTC, e.g. local 14:30 and UTC 12:30 give 2.
                TimeSpan difference = date.TimeOfDay - DateTime.UtcNow.TimeOfDay;
                // If the assembly has no file version attribute, the cast yields null, reading
                // Version throws, and the catch below traces it.
                string appVersion = ((AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(assemb, typeof(AssemblyFileVersionAttribute))).Version;

                Trace.TraceInformation("OSVersion: " + verOs + ". Computer: " + Environment.MachineName + ". Domain: " + Environment.UserDomainName + ". User:" + Environment.UserName + ". Interactive:" + Environment.UserInteractive.ToString() + ". Processors:" + Environment.ProcessorCount.ToString() + ". CLRVersion:" + 
                    Environment.Version + ". UtcVersion:" + difference.Hours + ". IsDst: " + DateTime.UtcNow.IsDaylightSavingTime() + ". Version: " + appVersion + ". ProcId:" + Process.GetCurrentProcess().Id );
                var dotVer = EnvironmentHelper.GetDotNetVersion();
                if(!string.IsNullOrEmpty(dotVer))
                    Trace.TraceInformation("Installed .Net: " + dotVer);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception, when trying to access env info:" + ex.ToString());
            }
        }
    }
}
