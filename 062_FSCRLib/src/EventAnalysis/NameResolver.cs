/*
 * Resolves account names to security identifiers by asking each configured server in turn. Every
 * outcome is cached per account name, case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.DirectoryServices;
using System.Security.Principal;
using FSCRLib.ServerAnalysis;

namespace FSCRLib.EventAnalysis
{
    class NameResolver
    {
        List<String> serverNames = new List<String> ();
        Dictionary<String, SecurityIdentifier> resolved = new Dictionary<String, SecurityIdentifier> (System.StringComparer.OrdinalIgnoreCase);

        public NameResolver(IList<String> server_names)
        {
            // Copies the list, so later changes to the caller's list do not affect lookups.
            serverNames = new List<String> (server_names);
        }

        public bool TryResolve(String account, out SecurityIdentifier id)
        {
            // A cached null records an earlier failure, so the result is false without a new
            // lookup.
            if (resolved.TryGetValue (account, out id))
                return id != null;
            foreach (var compName in serverNames)
            {
                try
                {
                    // An exception moves on to the next server, so the first server that answers
                    // wins.
                    id = ServerHelper.LookupAccountName (compName, account);
                    resolved.Add (account, id);
                    return true;
                }
                catch (Exception) { }
            }

            // Caching the failure stops later calls for this account from querying the servers
            // again.
            resolved.Add (account, null);
            return false;
        }
    }
}
