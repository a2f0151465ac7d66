using System;
using System.Diagnostics;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Reads the agent's command line. Each switch is named after the AdArguments property it sets:
    /// /ContainerId:{guid} /AuditSystemId:{guid} /ScopeItemId:{guid} /ScopeItemName:{text}
    /// /DataCollectionType:{All|Domain|Exchange|GroupPolicy} /ErrorFileName:{path}, and the flags
    /// /IsAuditMode /IsRemoveServiceMode /IncrementalUpdateRequired. An unknown switch or value, or a
    /// run without a container and audited system (outside audit mode), is refused. In audit mode
    /// other arguments (the wizard's own) are left to it.
    /// </summary>
    public static class AdArgumentsParser
    {
        public static bool TryParse(string[] args, out AdArguments arguments)
        {
            arguments = new AdArguments();
            bool auditMode = Array.Exists(args, arg => string.Equals(arg, "/IsAuditMode", StringComparison.OrdinalIgnoreCase));

            foreach (string arg in args)
            {
                int separator = arg.IndexOf(':');
                string name = separator < 0 ? arg : arg.Substring(0, separator);
                string value = separator < 0 ? null : arg.Substring(separator + 1);

                if (!TrySet(arguments, name, value) && !auditMode)
                {
                    Trace.TraceError("Argument refused: {0}", arg);
                    arguments = null;
                    return false;
                }
            }

            if (!arguments.IsAuditMode && (arguments.ContainerId == Guid.Empty || arguments.AuditSystemId == Guid.Empty))
            {
                Trace.TraceError("No container or audited system given");
                arguments = null;
                return false;
            }
            return true;
        }

        private static bool TrySet(AdArguments arguments, string name, string value)
        {
            Guid guid;
            DataCollectionType type;
            switch (name.ToLowerInvariant())
            {
                case "/containerid":
                    if (!Guid.TryParse(value, out guid)) return false;
                    arguments.ContainerId = guid;
                    return true;
                case "/auditsystemid":
                    if (!Guid.TryParse(value, out guid)) return false;
                    arguments.AuditSystemId = guid;
                    return true;
                case "/scopeitemid":
                    if (!Guid.TryParse(value, out guid)) return false;
                    arguments.ScopeItemId = guid;
                    return true;
                case "/scopeitemname":
                    if (string.IsNullOrEmpty(value)) return false;
                    arguments.ScopeItemName = value;
                    return true;
                case "/datacollectiontype":
                    if (!Enum.TryParse(value, true, out type) || !Enum.IsDefined(typeof(DataCollectionType), type)) return false;
                    arguments.DataCollectionType = type;
                    return true;
                case "/errorfilename":
                    if (string.IsNullOrEmpty(value)) return false;
                    arguments.ErrorFileName = value;
                    return true;
                case "/isauditmode":
                    arguments.IsAuditMode = value == null;
                    return value == null;
                case "/isremoveservicemode":
                    arguments.IsRemoveServiceMode = value == null;
                    return value == null;
                case "/incrementalupdaterequired":
                    arguments.IncrementalUpdateRequired = value == null;
                    return value == null;
                default:
                    return false;
            }
        }
    }
}
