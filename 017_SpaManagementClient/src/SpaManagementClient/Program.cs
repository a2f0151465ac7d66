/*
 * Console entry point that reads a command name from the first argument and handles only
 * ForceCollectSit: it builds a host management client from a configuration file beside the
 * executable and asks it to collect SIT files, optionally narrowed by a session id and a machine
 * name. Any other command prints an error and the usage text, and running with no arguments prints
 * only the usage. Any exception in this flow is caught and reported as its type and message.
 */
using Ellavan.Spa.Common.Services;
using System;
using System.IO;
using System.Reflection;

namespace SpaManagementClient
{
    class Program
    {
        /// <summary>
        /// The file is looked up in the directory of the executing assembly, not the working
        /// directory, so launching the tool from another folder still finds it.
        /// </summary>
        private static readonly string ConfigurationFileName = "ExampleApps.pam.management.client.exe.config";
        static void Main(string[] args)
        {
            // Both stay null unless supplied, and are passed to ForceCollectSit unchanged; the
            // usage text describes an absent session id as collecting all SIT files.
            string spaCenterMachineName = null;
            string sessionId = null;
            bool wrongArgs = false;
            try
            {
                if (args.Length > 0)
                {
                    switch (args[0])
                    {
                        case "ForceCollectSit":
                            if (args.Length == 1)
                            {
                                Console.WriteLine("Collect SIT files from all targets");
                            }
                            else if (args.Length == 2)
                            {
                                sessionId = args[1];
                                Console.WriteLine("Forcefully collect SIT files from target machines related to Session: " + sessionId);
                            }
                            else if (args.Length > 2)
                            {
                                // Arguments after the third are ignored, so "ForceCollectSit S1
                                // HOST extra" uses S1 as the session and HOST as the machine.
                                sessionId = args[1];
                                spaCenterMachineName = args[2];

                                Console.WriteLine(@"Forcefully collect SIT files from target machines related to Session: " + spaCenterMachineName + @"\" + sessionId);
                            }
                            // The using block disposes the client after the call, even if the call
                            // throws.
                            using (var managementClient = new HostManagementClient(new WcfConfigurationFactory(
                                Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                ConfigurationFileName)).Create()))
                            {
                                managementClient.ForceCollectSit(sessionId, spaCenterMachineName);
                            }
                            break;

                        default:
                            // Setting a flag defers the error message and usage output until after
                            // the switch.
                            wrongArgs = true;
                            break;
                    }

                    if (wrongArgs)
                    {
                        Console.WriteLine("Unsupported command: " + args[0]);
                        ShowUsage();
                    }
                }
                else
                {
                    ShowUsage();
                }
            }
            catch (Exception ex)
            {
                // The failure is reported only as console text.
                Console.WriteLine(string.Format("Exception occured. Type: {0}; Message: {1}", ex.GetType(), ex.Message));
            }
        }

        private static void ShowUsage()
        {
            Console.WriteLine("Proper format of command:");
            Console.WriteLine("SpaManagementClient.exe <SpaManagementCommand>");
            Console.WriteLine("Supported commands:");
            Console.WriteLine("ForceCollectSit [<SessionId> [<SpaCenterMachineName>]] - force collecting *.sit files on 'SessionId' path. If 'SessionId' parameter is not defined collect all Sit files");
        }
    }
}
