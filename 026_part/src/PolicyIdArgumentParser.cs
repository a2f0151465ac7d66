/*
 * Turns parsed command-line options into a container that holds a policy id list and says whether
 * those ids are included or excluded. ParsePolicyIdArguments checks --policy, then
 * --include-policies, then --exclude-policies, and uses only the first one present. The file
 * options read one GUID per line through GetIdListFromFile. With none of these options, or when an
 * include file can't be read, the result is an Exclude action with an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using GPReportingLib.CommandLine;

internal sealed class PolicyIdArgumentParser
{
    public PolicyIdCmdArgumentContainer ParsePolicyIdArguments(Dictionary<string, string> options)
    {
        var retVal = CreateDefault();
        string policyId;
        string includeFile;
        string excludeFile;
        // A malformed --policy value makes new Guid throw a FormatException, which isn't caught
        // here.
        if (options.TryGetValue("--policy", out policyId))
        {
            retVal.PolicyIdList.Add(new Guid(policyId));
            retVal.CmdTypeArgument = PolicyIdCmdActionType.Include;
        }
        else if (options.TryGetValue("--include-policies", out includeFile))
        {
            return CreateFromIncludeFile(includeFile);
        }
        else if (options.TryGetValue("--exclude-policies", out excludeFile))
        {
            return CreateFromExcludeFile(excludeFile);
        }

        return retVal;
    }

    private PolicyIdCmdArgumentContainer CreateDefault()
    {
        return new PolicyIdCmdArgumentContainer()
        {
            CmdTypeArgument = PolicyIdCmdActionType.Exclude
        };
    }

    private PolicyIdCmdArgumentContainer CreateFromExcludeFile(string excludeFile)
    {
        var retVal = CreateDefault();
        IEnumerable<Guid> retValList;
        // The success flag is ignored, so an unreadable exclude file still yields Exclude with an
        // empty list.
        GetIdListFromFile(excludeFile, out retValList);
        retVal.PolicyIdList.AddRange(retValList);
        retVal.CmdTypeArgument = PolicyIdCmdActionType.Exclude;
        return retVal;
    }

    private PolicyIdCmdArgumentContainer CreateFromIncludeFile(string includeFile)
    {
        PolicyIdCmdArgumentContainer retVal = CreateDefault();

        IEnumerable<Guid> policyIdList;
        if (GetIdListFromFile(includeFile, out policyIdList))
        {
            retVal.CmdTypeArgument = PolicyIdCmdActionType.Include;
        }
        else
        {
            Trace.TraceInformation("Could not find file with id list. Using default action instead.");
        }
        
        // On failure policyIdList is the empty list assigned first in GetIdListFromFile, so this
        // adds nothing.
        retVal.PolicyIdList.AddRange(policyIdList);
        return retVal;
    }

    private static bool GetIdListFromFile(string filePath, out IEnumerable<Guid> idList)
    {
        idList = new List<Guid>();
        try
        {
            using (var sr = new StreamReader(filePath))
            {
                // idList is replaced only after every line parses, so one bad line leaves the
                // whole result empty and returns false.
                idList = sr.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => new Guid(x)).ToList();
            }
        }
        catch (Exception ex)
        {
            Trace.TraceInformation("Could not get IDs from file. Using default action instead.");
            Trace.TraceWarning(ex.ToString());
            return false;
        }
        return true;
    }
}
