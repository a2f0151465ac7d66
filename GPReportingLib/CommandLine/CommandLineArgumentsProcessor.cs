using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GPReportingLib.CommandLine
{
    /// <summary>
    /// Reads "--name value" switches: --domain (domain or domain:role), optionally --dc (a named
    /// controller) or --dc-mode (PDC or AnyDC), one of --report or --backup (the output folder), and
    /// --policy, --include-policies or --exclude-policies for the policies. An unknown, repeated or
    /// missing switch throws.
    /// </summary>
    public static class CommandLineArgumentsProcessor
    {
        private static readonly string[] KnownSwitches =
        {
            "--domain", "--dc", "--dc-mode", "--report", "--backup", "--policy", "--include-policies", "--exclude-policies"
        };

        public static void ProcessArguments(string[] args, IGroupPolicyReportFactoryCreator factoryCreator)
        {
            Dictionary<string, string> options = ReadOptions(args);
            string domain;
            if (!options.TryGetValue("--domain", out domain))
            {
                throw new ArgumentException("Missing --domain.");
            }

            string reportDir;
            string backupDir;
            bool report = options.TryGetValue("--report", out reportDir);
            if (report == options.TryGetValue("--backup", out backupDir))
            {
                throw new ArgumentException("Give one of --report or --backup.");
            }

            if (options.ContainsKey("--dc") && options.ContainsKey("--dc-mode"))
            {
                throw new ArgumentException("Give --dc or --dc-mode, not both.");
            }

            PolicyIdCmdArgumentContainer policies = new PolicyIdArgumentParser().ParsePolicyIdArguments(options);
            IGroupPolicyReportFactory factory = CreateFactory(factoryCreator, domain, options);
            IEnumerable<GroupPolicyResult> results = report
                ? factory.GenerateHtmlReport(policies, reportDir)
                : factory.CreateGpoBackup(policies, backupDir);
            foreach (GroupPolicyResult result in results)
            {
                if (result.Result == GroupPolicyGenerationResult.Succeeded)
                {
                    Trace.TraceInformation("{0} {1}: {2}", result.Id, result.Name, result.Result);
                }
                else
                {
                    Trace.TraceError("{0} {1}: {2} {3}", result.Id, result.Name, result.Result, result.Error);
                }
            }
        }

        private static IGroupPolicyReportFactory CreateFactory(IGroupPolicyReportFactoryCreator factoryCreator, string domain, Dictionary<string, string> options)
        {
            string value;
            if (options.TryGetValue("--dc", out value))
            {
                return factoryCreator.CreateFactory(domain, value);
            }

            if (options.TryGetValue("--dc-mode", out value))
            {
                DCMode mode;
                if (!Enum.TryParse(value, true, out mode) || !Enum.IsDefined(typeof(DCMode), mode))
                {
                    throw new ArgumentException("Unknown --dc-mode " + value + ".");
                }

                return factoryCreator.CreateFactory(domain, mode);
            }

            return factoryCreator.CreateFactory(domain);
        }

        private static Dictionary<string, string> ReadOptions(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i += 2)
            {
                if (Array.IndexOf(KnownSwitches, args[i]) < 0 || options.ContainsKey(args[i]))
                {
                    throw new ArgumentException("Unknown or repeated switch " + args[i] + ".");
                }

                if (i + 1 == args.Length)
                {
                    throw new ArgumentException("No value after " + args[i] + ".");
                }

                options.Add(args[i], args[i + 1]);
            }

            return options;
        }
    }
}
