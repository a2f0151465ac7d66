using System;
using System.Collections;
using System.Diagnostics;
using System.DirectoryServices;
using System.Globalization;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using PrivaLio.DataBase;
using PrivaLio.DataBase.AD;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// The objects of a domain deleted in a period, read from its tombstones (isDeleted objects,
    /// searched with deleted objects shown), each as a removed object.
    /// </summary>
    public class TombstoneObjBuilder
    {
        private readonly string domainName;

        public TombstoneObjBuilder(string domainName)
        {
            this.domainName = domainName;
        }

        public ArrayList GetChanges(DateTime fromUtc, DateTime toUtc)
        {
            var changes = new ArrayList();
            string filter = string.Format(CultureInfo.InvariantCulture, "(&(isDeleted=TRUE)(whenChanged>={0:yyyyMMddHHmmss}.0Z)(whenChanged<={1:yyyyMMddHHmmss}.0Z))", fromUtc, toUtc);
            using (DirectoryEntry root = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + domainName))
            using (DirectorySearcher searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(root, filter,
                new[] { "objectGUID", "objectClass", "distinguishedName", "lastKnownParent", "name" }, SearchScope.Subtree))
            {
                searcher.Tombstone = true;
                foreach (SearchResult result in searcher.FindAll())
                {
                    ResultPropertyValueCollection classes = result.Properties["objectClass"];
                    changes.Add(new ADChangeElem
                    {
                        ctChangeType = ChangeType.ctRemove,
                        strObjectType = classes.Count > 0 ? classes[classes.Count - 1].ToString() : string.Empty,
                        strObjectPath = Value(result, "distinguishedName"),
                        strObjectGuid = result.Properties["objectGUID"].Count > 0 ? new Guid((byte[])result.Properties["objectGUID"][0]).ToString() : string.Empty
                    });
                }
            }
            Trace.TraceInformation("{0} objects of [{1}] deleted between {2:o} and {3:o}", changes.Count, domainName, fromUtc, toUtc);
            return changes;
        }

        private static string Value(SearchResult result, string name)
        {
            return result.Properties[name].Count > 0 ? result.Properties[name][0].ToString() : string.Empty;
        }
    }
}
