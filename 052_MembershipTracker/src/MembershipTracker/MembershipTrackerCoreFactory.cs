/*
 * Builds an IMembershipHistoryTracker in three variants, each pairing a local storage file with a
 * different IMembershipSource. Two variants use a DomainContext opened by name: one with an
 * auditing-domain refresher and one with a forest reader. The third uses a domain-controller
 * importer limited to the given search roots. Each variant has one overload that takes
 * ADCredentials and one that does not.
 */
using System.Collections.Generic;
using MembershipTracker.AD;

namespace MembershipTracker
{
    public static class MembershipTrackerCoreFactory
    {
        public static Interfaces.Core.IMembershipHistoryTracker GetAuditingDomainMembershipTracker(string auditingDomainName, string localStorageFilePath)
        {
            // Without credentials, the DomainContext is built from the name alone; the source and
            // the storage path are then handed to MembershipHistoryTracker.
            IMembershipSource source = new MembershipRefresher2(new DomainContext(auditingDomainName));
            return new MembershipHistoryTracker(localStorageFilePath, source);
        }

        public static Interfaces.Core.IMembershipHistoryTracker GetAuditingDomainMembershipTracker(string auditingDomainName, string localStorageFilePath, ADCredentials adCredentials)
        {
            IMembershipSource source = new MembershipRefresher2(new DomainContext(auditingDomainName, adCredentials));
            return new MembershipHistoryTracker(localStorageFilePath, source);
        }

        public static Interfaces.Core.IMembershipHistoryTracker GetForestMembershipTracker(string domainOrForestName, string localStorageFilePath)
        {
            // Unlike the auditing-domain variant, the source here is a ForestMembershipReader.
            IMembershipSource source = new ForestMembershipReader(new DomainContext(domainOrForestName));
            return new MembershipHistoryTracker(localStorageFilePath, source);
        }

        public static Interfaces.Core.IMembershipHistoryTracker GetForestMembershipTracker(string domainOrForestName, string localStorageFilePath, ADCredentials adCredentials)
        {
            IMembershipSource source = new ForestMembershipReader(new DomainContext(domainOrForestName, adCredentials));
            return new MembershipHistoryTracker(localStorageFilePath, source);
        }

        public static Interfaces.Core.IMembershipHistoryTracker GetDomainControllerMembershipTracker(string localStorageFilePath, IEnumerable<string> searchRoots)
        {
            // No DomainContext is built here. The credential-less overload passes ADCredentials
            // with both fields null instead of omitting the argument, and the search roots go
            // straight to the importer.
            IMembershipSource source = new ForestMembershipImporter(new ADCredentials(null, null), searchRoots);
            return new MembershipHistoryTracker(localStorageFilePath, source);
        }

        public static Interfaces.Core.IMembershipHistoryTracker GetDomainControllerMembershipTracker(string localStorageFilePath, IEnumerable<string> searchRoots, ADCredentials adCredentials)
        {
            IMembershipSource source = new ForestMembershipImporter(adCredentials, searchRoots);
            return new MembershipHistoryTracker(localStorageFilePath, source);
        }
    }
}
