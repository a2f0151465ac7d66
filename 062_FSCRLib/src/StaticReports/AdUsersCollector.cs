/*
 * Static Active Directory helpers: two list the targets of outbound or bidirectional trusts of a
 * domain or a forest, and one finds the forest a domain belongs to.
 */
using System;
using System.Security.Principal;
using FSCRLib.ServerAnalysis;
using Microsoft.Win32;
using System.Collections.Generic;
using FSCRLib.ServerSessions;
using FSCRLib.ServerAnalysis.FilePermissions;
using sessioninterfaces;


namespace FSCRLib.StaticReports
{
    class AdUsersCollector
    {
        /// <summary>
        /// Every trust is traced, but only those whose direction is Outbound or Bidirectional are
        /// returned. An inbound-only trust is left out, and a domain with no trusts gives an empty
        /// list.
        /// </summary>
        internal static ICollection<String> EnumerateTrustedDomains(System.DirectoryServices.ActiveDirectory.Domain domain)
        {
            List<String> domains = new List<string>();
            foreach (System.DirectoryServices.ActiveDirectory.TrustRelationshipInformation info in domain.GetAllTrustRelationships())
            {
                Tracer.TraceFormatInfo("ActiveDirectoryUser.EnumerateTrustedDomains: Domain '{0}', Trusted Domain '{1}'; Trust Direction '{2}'; Trust Type '{3}'", domain.Name, info.TargetName, info.TrustDirection, info.TrustType);
                if (info.TrustDirection == System.DirectoryServices.ActiveDirectory.TrustDirection.Outbound || info.TrustDirection == System.DirectoryServices.ActiveDirectory.TrustDirection.Bidirectional)
                    domains.Add(info.TargetName);
            }
            return domains;
        }
        /// <summary>
        /// Applies the same direction rule as EnumerateTrustedDomains to the forest's own trusts.
        /// </summary>
        internal static ICollection<String> EnumerateTrustedForest(System.DirectoryServices.ActiveDirectory.Forest forest)
        {
            List<String> forests = new List<string>();
            foreach (System.DirectoryServices.ActiveDirectory.TrustRelationshipInformation info in forest.GetAllTrustRelationships())
            {
                Tracer.TraceFormatInfo("ActiveDirectoryUser.EnumerateTrustedForest: Forest '{0}', Trusted Forest '{1}'; Trust Direction '{2}'; Trust Type '{3}'", forest, info.TargetName, info.TrustDirection, info.TrustType);
                if (info.TrustDirection == System.DirectoryServices.ActiveDirectory.TrustDirection.Outbound || info.TrustDirection == System.DirectoryServices.ActiveDirectory.TrustDirection.Bidirectional)
                    forests.Add(info.TargetName);
            }
            return forests;
        }
        /// <summary>
        /// Binds to the named domain and returns the name of its forest. The Domain object is
        /// disposed on return, and lookup failures reach the caller.
        /// </summary>
        internal static String GetDomainForestName(String domainName)
        {
            using (System.DirectoryServices.ActiveDirectory.Domain directoryDomain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, domainName)))
            {
                return directoryDomain.Forest.Name;
            }
        }
    }
}
