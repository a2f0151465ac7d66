/*
 * Holds static tables that map report flags to event group names and, per event log, group names
 * to event ID lists, and builds collection filters from them. GetEventFilters walks the flags of
 * an AuditType, looks up each group name in every log's table, and merges all IDs found for one
 * log into a single EventFilter keyed by that log's name. The same group name may appear in
 * several log tables, and the same ID in several groups, so one flag can yield filters for several
 * logs, and the filter's set keeps each ID once. A group with an empty ID list still creates a
 * filter, and a filter whose set stays empty accepts every event ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using SCMLib.TaskInfo.Version3;

namespace SCMLib.Impl.NewEventLogCollector
{
    internal static class EventFilterHelper
    {
        public enum LogCollectorType
        {
            Nt = 2,
            Etw = 3
        }

        internal static readonly Dictionary<string, LogCollectorType> LogCollectorTypes = new Dictionary<string, LogCollectorType>();

        /// <summary>
        /// Each report flag lists the group names to look up in the Logs tables; GetEventFilters
        /// ignores flags without an entry here.
        /// </summary>
        internal static readonly Dictionary<ReportFlags, String[]> FlagToEventGroups = new Dictionary<ReportFlags, String[]> {
            {
                ReportFlags.DhcpServer,
                new[] {"DHCPServer" }
            }, {
                ReportFlags.DnsServer,
                new[] {"DNSServer"}
            },
            {
                ReportFlags.Security,
                new[] {"Security"}
            },
            {
                ReportFlags.Schedule,
                new[] {"TaskScheduler"}
            },
            {
                ReportFlags.Setup,
                new[] {"Setup"}
            },
            {
                ReportFlags.System,
                new[] {"System"}
            }
        };

        /// <summary>
        /// Group names to event IDs for the Security log. Groups with an empty list, and IDs
        /// repeated inside or across groups, are allowed; the HashSet in EventFilter keeps each ID
        /// once.
        /// </summary>
        internal static readonly Dictionary<string, int[]> Security = new Dictionary<string, int[]>{
            //1.Account Management
            {
              "1. Account management",  new [] {4720, 4722, 4723, 4724, 4725, 4726, 4727, 4728, 4730, 4731, 4732, 4733, 4734, 4735, 4737, 4738,
                4739, 4741, 4742, 4743, 4746, 4747,
                4748, 4749, 4750, 4751, 4752, 4753, 4754, 4755, 4756, 4757, 4758, 4764, 4780, 4781, 4782, 4793, 4798, 4799}
            },
            //2.Account Logon
            {
              "2. Account Logon",  new [] {
                4768, 4769, 4770, 4771, 4772, 4776, 5376, 5377
                } 
            },
            //3.AD Changes
            {
              "3. AD Changes",  new [] { 4741, 4742, 4743, 5136, 5137, 5138, 5139, 5141 }
            },
            //4.DHCP Changes
            {
              "4. DHCP Changes",  new int[] {  }
            },
            //5.DNS Changes
            {
              "5. DNS Changes",  new int[] {  }
            },
            //6.File Access Failures
            {
              "6. File Access Failures",  new[] { 5145, 4659}
            },
            //7.File Share Access
            {
              "7. File Share Access",  new int[] {  }
            },
            //8.Group Policy Change
            {
              "8. Group Policy Change",  new [] {5136, 5137, 5138, 5139}
            },
            //9.Group Policy Object (GPO) Access
            {
              "9. Group Policy Object (GPO) Access",  new [] {5145}
            },
            //10.Local group changes
            {
              "10. Local group changes",  new [] {4731, 4732, 4733, 4734, 4735, 4799}
            },
            //11.Logon failure
            {
              "11. Logon failure",  new [] {4625, 4771, 4776,675}
            },
            //12.Logon success
            {
              "12. Logon success",  new [] {4624}
            },
            // 13.Logons with administrative privileges
            {
              "13. Logons with administrative privileges",  new [] {4672}
            },
            // 14.Member Server Administration
            {
              "14. Member Server Administration",  new [] {4719, 4739, 4902, 4907, 4944, 4945, 4946, 4947, 4948, 4950, 4953, 4956, 4957, 4960, 4961, 4964, 5024, 5025, 5027, 5028, 5029, 5030, 5035, 5037, 5038, 5039, 5040, 5041, 5042, 5043, 5045, 5048, 5051, 5056, 5058, 5059, 5888, 5889, 5890, 8191}
            },
            //15. NLA changes
            {
              "15. NLA changes",  new int[]{}
            },
            //16. Object Access
            {
              "16. Object Access",  new []{4656, 4657, 4658,  4660, 4661, 4662, 4663, 4664, 4665, 4666, 4667, 4670, 4985, 5051}
            },
            //17. Object Access success
            {
              "17. Object Access success",  new int[]{}
            },
            //18. Object Access failures
            {
              "18. Object Access failures",  new []{4656, 4658, 4660, 4663, 4664, 4985, 5051}
            },
            //19. Others account logon
            {
              "19. Others account logon",  new []{677, 678, 679, 680, 681, 682, 683, 684, 685}
            },
            //20. Kerberos logon events
            {
              "20. Kerberos logon events",  new []{4768, 4769, 4770, 4771, 4772, 4773, 4774, 4775, 4776, 4777}
            },
            //21  Auditing enabled and disabled
            {
              "21  Auditing enabled and disabled",  new []{4715, 4907, 4906, 4719, 4817, 4817, 4902, 4908}
            },
            //22 Account
            {
              "22 Account",  new []{4902, 4717, 4718, 4719, 4706, 4716, 4713, 4712, 4706, 4705, 4739, 4864, 4865, 4866, 4867, 4704, 4705, 4700, 4701, 4702, 4906, 4715, 4817, 5063, 5064, 5065, 5066, 5067, 5068, 5069, 5070, 4826, 5056, 5061, 8191, 5888, 5889, 5890, 4621, 4704, 4705, 4670, 4670}
            }

        };

        /// <summary>
        /// Table for the System log; several of its group names also appear in the Security and
        /// Application tables, so a matching group contributes IDs to each of those logs.
        /// </summary>
        internal static readonly Dictionary<string, int[]> System = new Dictionary<string, int[]>{
            //5.DNS Changes
            {
              "5. DNS Changes",  new int[] { }
            },
            //6.File Access Failures
            {
              "6. File Access Failures",  new int[] { }
            },
            //7.File Share Access
            {
              "7. File Share Access",  new int[] { }
            },
            //12.Logon success
            {
              "12. Logon success",  new int[] { 674, 696 }
            },
            // 15.NLA changes
            {
              "15. NLA changes",  new int[] { 10000, 10001, 8000, 8001 }
            },
            // 19.Others account logon
            {
              "19. Others account logon",  new int[] { }
            },
            // 40. Disk Defragmentation  
            {
              "40. Disk Defragmentation", new [] { 257, 258 }
            },
            // 41. System and service startup/shutdown
            {
              "41. System and service startup/shutdown", new [] { 7035, 7040 }
            },
            //42 Eventlog activity
            {
              "42 Eventlog activity", new [] { 104 }
            },
        };
        /// <summary>
        /// Table for the Application log, whose groups all have empty lists: a match still yields
        /// an Application filter, and that filter accepts every event ID unless another group adds
        /// IDs to it.
        /// </summary>
        internal static readonly Dictionary<string, int[]> Application = new Dictionary<string, int[]>{
            //5.DNS Changes
            {
              "5. DNS Changes",  new int[] { }
            },
            //6.File Access Failures
            {
              "6. File Access Failures",  new int[] {  }
            },
            //7.File Share Access
            {
              "7. File Share Access",  new int[] {  }
            },
            //12.Logon success
            {
              "12. Logon success",  new int[] { }
            },
            // 15.NLA changes
            {
              "15. NLA changes",  new int[] {  }
            },
            // 19.Others account logon
            {
              "19. Others account logon",  new int[] {  }
            },
        };

        /// <summary>
        /// Table for the Microsoft-Windows-TaskScheduler/Operational log, as bound in Logs below.
        /// </summary>
        internal static readonly Dictionary<string, int[]> TaskScheduler = new Dictionary<string, int[]>{
            //28 Windows Task Schedule
            {
              "28. Windows Task Schedule",  new int[] { 322, 106, 200, 101 }
            },
            {
              "29. Group Policy Object Applied",  new int[] { 4016, 1502 }
            }
        };

        /// <summary>
        /// Table for the "Dns Server" log; its "5. DNS Changes" group shares its name with empty
        /// groups in the Security, System and Application tables.
        /// </summary>
        internal static readonly Dictionary<string, int[]> DNSServer = new Dictionary<string, int[]>()
        {
            {
              "5. DNS Changes",  new int[] {  257, 310, 311, 312, 313 }
            },
            {
              "33. DNS Events",  new int[] {  2, 3, 4, 5, 6, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 20, 21, 22, 25, 27, 28, 29, 30 }
            }
        };

        /// <summary>
        /// Table for the Microsoft-Windows-Dhcp-Server/Admin log.
        /// </summary>
        internal static readonly Dictionary<string, int[]> DHCPServer = new Dictionary<string, int[]>()
        {
            {
              "4. DHCP CHanges",  new int[] { 10, 11, 12, 13, 14, 24, 25, 50 }
            }
        };

        /// <summary>
        /// Table for the Setup log.
        /// </summary>
        internal static readonly Dictionary<string, int[]> Setup = new Dictionary<string, int[]>()
        {
            {
              "32. Windows Component installation",  new int[] { 5006 }
            }
        };

        /// <summary>
        /// Binds each event log name to its group table; these names become the filters'
        /// EventLogName and the keys in GetEventFilters. The inner tables use the default comparer,
        /// so group names must match exactly, including case.
        /// </summary>
        internal static readonly Dictionary<string, Dictionary<string, int[]>> Logs = new Dictionary<string, Dictionary<string, int[]>>() 
        {
            {
              "Security",  Security
            },
            {
              "System",  System
            },
           {
              "Application",  Application
            },
            {
              "Microsoft-Windows-TaskScheduler/Operational",  TaskScheduler
            },
            {
               "Dns Server",  DNSServer
            },
            {
               "Microsoft-Windows-Dhcp-Server/Admin",  DHCPServer
            },
           {
              "Setup",  Setup
            },
        };

        /// <summary>
        /// Возвращает события, которые нужно выбирать для сбора.
        /// </summary>
        /// <param name="auditType">Тип события для отчета.</param>
        /// <returns>События из журналов.</returns>
        public static EventFilter[] GetEventFilters(AuditType auditType)
        {
            // One filter per log name, so groups from different flags that hit the same log are
            // merged rather than duplicated.
            Dictionary<string, EventFilter> filters = new Dictionary<string, EventFilter>();

            // The Where clause skips flags without an entry in FlagToEventGroups.
            foreach (var reportType in auditType.Flags.Where(x => FlagToEventGroups.ContainsKey(x)))
            {
                foreach (var eventGroupName in FlagToEventGroups[reportType])
                {
                    foreach (KeyValuePair<string, Dictionary<string, int[]>> log in Logs)
                    {
                        int[] events;
                        // A group name missing from a log's table contributes nothing for that
                        // log.
                        if (log.Value.TryGetValue(eventGroupName, out events))
                        {
                            if (filters.ContainsKey(log.Key))
                            {
                                // Merging an empty list changes nothing, while a filter that
                                // started empty and then gains IDs stops accepting every ID.
                                filters[log.Key].Events.UnionWith(events);
                            }
                            else
                            {
                                // The log name serves as the path with PathType.LogName, and the
                                // time borders keep their defaults until EventCollect sets them.
                                // Example: a group name present in both the Security and System
                                // tables, such as "12. Logon success", yields a Security filter
                                // with {4624} and a System filter with {674, 696}.
                                filters[log.Key] = new EventFilter(log.Key, PathType.LogName, events);
                            }
                        }
                    }
                }
            }

            // The result is an empty array when no group name is found in any table.
            return filters.Values.ToArray();
        }
    }
}
