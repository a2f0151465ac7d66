/*
 * Writes one information trace describing the machine, user, OS, runtime, time zone offset, DST
 * flag, the given assembly's file version and the process id. It then writes a second trace
 * listing the installed .NET Framework versions if any were found. Any exception is logged as an
 * error instead of propagating.
 */
using System;
using System.Reflection;
using Microsoft.Win32;
using System.Diagnostics;

namespace EllaVan.CommonHelper.Tracing
{
    public class EnvironmentTraceHelper
    {
        public static void TraceEnvironmentInformation(Assembly assemb)
        {
            try
            {
                string osVersion = EnvironmentHelper.GetOsVersion();
                DateTime utcNow = DateTime.Now;
                // The bias is local time of day minus UTC time of day, in whole hours: at 14:00
                // local and 12:00 UTC it is 2.
                TimeSpan timeSpan1 = utcNow.TimeOfDay;
                utcNow = DateTime.UtcNow;
                TimeSpan timeSpan2 = timeSpan1 - utcNow.TimeOfDay;

                // If the assembly lacks AssemblyFileVersionAttribute, the lookup returns null, the
                // dereference throws, and the catch below logs an error in place of both traces.
                string str = ((AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(assemb, typeof(AssemblyFileVersionAttribute))).Version;
                Trace.TraceInformation("Environment Information: OSVersion[" + osVersion + "] Machine[" +
                                       Environment.MachineName + "] User Domain[" + Environment.UserDomainName +
                                       "\\" + Environment.UserName + "] Interactive[" +
                                       Environment.UserInteractive.ToString() + "] Processors[" +
                                       Environment.ProcessorCount.ToString() + "] .Net Version[" +
                                       (Environment.Version?.ToString()) +
                                       "] Time Zone Bias(negative for time East of GMT, positive for time West of GMT)["+ timeSpan2.Hours.ToString() + "] DST[" + DateTime.UtcNow.IsDaylightSavingTime().ToString() + "] Assembly Version["+ str + "] ProcessID[" + Process.GetCurrentProcess().Id.ToString());
                string dotNetVersion = EnvironmentHelper.GetDotNetVersion();
                if (!string.IsNullOrEmpty(dotNetVersion))
                    Trace.TraceInformation("Platform(Framework) Version: " + dotNetVersion);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Trace Environment information error: " + ex.ToString());
            }
        }
    }
}
