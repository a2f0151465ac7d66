/*
 * Finds a running SQL Server instance on the local machine and returns a server name to connect
 * to, or an empty string. Value names read under the SQL Server registry key are the candidate
 * instance names, and the first one that a running Windows service matches wins. The default
 * instance maps to the bare machine name; a named instance maps to the machine name, two
 * backslashes, then the instance name. Registry and lookup failures are logged through Trace and
 * become an empty result.
 */
using Microsoft.Win32;
using EllaVan.CommonHelper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace EllaVan.SQLReportViewer
{
    public class SqlInstanceDetector
    {
        /// <summary>
        /// Any exception from the detection chain is traced and swallowed, so callers only need to
        /// test for an empty string.
        /// </summary>
        public static string TryGetSqlInstance()
        {
            try
            {
                var value = GetSqlInstance();
                return value;
            }
            catch (Exception e)
            {
                Trace.TraceError("TryGetSqlInstance failed. Exception: {0}.", e);
                return string.Empty;
            }
        }

        private static IEnumerable<string> QuerySqlProductVersion()
        {
            try
            {
                using (var registryKey = new Registry64BitKeyAccessor())
                {
                    registryKey.OpenKey(@"SOFTWARE\Microsoft\Microsoft SQL Server");
                    var keyNames = registryKey.GetValueNames();
                    // Value names, not subkey names, are returned; on failure the empty array
                    // makes FirstOrDefault yield null and the final result empty.
                    return keyNames;
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                Trace.TraceError(msg);
                return new string[0];
            }
        }

        private static string GetSqlInstance()
        {
            var instance = GetSqlInstanceName(QuerySqlProductVersion());
            if (string.IsNullOrEmpty(instance))
            {
                return string.Empty;
            }

            if (IsDefaultInstance(instance))
            {
                return GetMachineName();
            }

            return GetNamedInstanceDoubleBackslashed(instance);
        }

        private static string GetSqlInstanceName(IEnumerable<string> sqlProductVersions)
        {
            Trace.TraceInformation("SqlInstanceDetector: keys: {0}.",
                string.Join(Environment.NewLine, sqlProductVersions.ToArray()));
            var services = ServiceController.GetServices();
            // When several instances are running, candidate order decides the result, since
            // FirstOrDefault keeps the earliest matching name.
            var value = sqlProductVersions.FirstOrDefault(
                instance => services.Any(
                    s => s.Status == ServiceControllerStatus.Running
                        && SqlInstanceMatchesService(s.ServiceName, instance)));
            return value;
        }

        /// <summary>
        /// Matches either the service name itself or the MSSQL$ form used for named instances. For
        /// example, SQLEXPRESS matches a service named MSSQL$SQLEXPRESS, and MSSQLSERVER matches a
        /// service of the same name; both comparisons ignore case.
        /// </summary>
        private static bool SqlInstanceMatchesService(string serviceName, string sqlInstanceName)
        {
            if (serviceName.Equals(sqlInstanceName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return serviceName.Equals(string.Format("MSSQL${0}", sqlInstanceName), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsDefaultInstance(string name)
        {
            return name.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase);
        }

        private static string GetMachineName()
        {
            return System.Environment.MachineName;
        }

        private static string GetNamedInstanceDoubleBackslashed(string name)
        {
            // The verbatim format string puts two literal backslash characters between the parts,
            // so machine HOST and instance SQLEXPRESS give HOST\\SQLEXPRESS exactly as written.
            return string.Format(@"{0}\\{1}", System.Environment.MachineName, name);
        }
    }
}
