/*
 * Holds a shared-object type (a name plus an icon) and offers two static helpers over discovery
 * shared objects. FilterSharedObjects reconciles a target list with a source list, considering
 * only entries that the platform filter supports in the target. GetComputers expands objects of
 * one platform group into plain computer names or addresses according to each object's source
 * kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace sessioninterfaces.SharedObjectType
{
    public class ISharedObjectType
    {
        public const string SharedObjectComputer = "Computer";
        public const string SharedObjectSqlInstance = "SQL Server Instance";
        public const string SharedObjectUncPath = "UNC Path";

        private string type = string.Empty;
        private Icon icon;

        public ISharedObjectType() { }

        public ISharedObjectType(string Type, Icon Icon)
        {
            type = Type;
            icon = Icon;
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public Icon Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        /// <summary>
        /// Mutates listDiscoverySharedObject in place and leaves sharedObjList and platformList
        /// unchanged, working on copies of both. For example, if the target is [A,B], the filter
        /// supports A and B, and the source is [B,C], then A is removed and C is added, giving
        /// [B,C].
        /// </summary>
        public static void FilterSharedObjects(
                List<sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject> sharedObjList,
                List<sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject> listDiscoverySharedObject,
                List<sessioninterfaces.ComputerCollectionTypes.Platform> platformList)
        {
            List<sessioninterfaces.ComputerCollectionTypes.Platform> copyPlatforms = new List<sessioninterfaces.ComputerCollectionTypes.Platform>();
            copyPlatforms.AddRange(platformList);
            List<sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject> cloneSharedObjList = new List<sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject>();
            cloneSharedObjList.AddRange(sharedObjList);
            sessioninterfaces.ComputerCollectionTypes.SharedObjectFilter sharedObjectFilter = new sessioninterfaces.ComputerCollectionTypes.SharedObjectFilter(copyPlatforms);
            List<sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject> filterSupportedSharedObjects = sharedObjectFilter.FilterSupportedSharedObjects(listDiscoverySharedObject);
            foreach (sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject item in filterSupportedSharedObjects)
            {
                // A supported target entry missing from the source is dropped. Unsupported target
                // entries are never removed here.
                if (!cloneSharedObjList.Contains(item))
                    listDiscoverySharedObject.Remove(item);
            }
            foreach (sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject item in cloneSharedObjList)
            {
                // Each source entry not among the supported target entries is appended. Membership
                // in both checks relies on the items' Equals.
                if (!filterSupportedSharedObjects.Contains(item))
                    listDiscoverySharedObject.Add(item);
            }
        }

        /// <summary>
        /// Returns names in encounter order, without removing duplicates. Elements whose source is
        /// none of the four handled kinds contribute nothing.
        /// </summary>
        public static List<string> GetComputers(ICollection<sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject> objects, bool winComputers)
        {
            List<string> computers = new List<string>();
            foreach (sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject elem in objects)
            {
                // When winComputers is true, only elements with platform ID 4 are kept. When it is
                // false, every element except those is kept.
                if ((elem.Platform.ID == 4) != winComputers)
                    continue;

                if (elem.Source is sessioninterfaces.ComputerCollectionTypes.IPRangeSource)
                {
                    // An IP range is expanded to every address it covers, each added as its string
                    // form.
                    foreach (sessioninterfaces.ComputerCollectionTypes.IP ip in sessioninterfaces.ComputerCollectionTypes.IPRangeSource.GetAllAddresses((sessioninterfaces.ComputerCollectionTypes.IPRangeSource)elem.Source))
                    {
                        computers.Add(ip.ToString());
                    }
                }
                else if (elem.Source is sessioninterfaces.ComputerCollectionTypes.ComputerNameSource)
                {
                    computers.Add(((sessioninterfaces.ComputerCollectionTypes.ComputerNameSource)elem.Source).Name);
                }
                else if (elem.Source is sessioninterfaces.ComputerCollectionTypes.ADContainerSource)
                {
                    computers.AddRange(((sessioninterfaces.ComputerCollectionTypes.ADContainerSource)elem.Source).GetComputers());
                }
                else if (elem.Source is sessioninterfaces.ComputerCollectionTypes.FilePathSource)
                {
                    sessioninterfaces.ComputerCollectionTypes.FilePathSource filePathSource = (sessioninterfaces.ComputerCollectionTypes.FilePathSource)elem.Source;
                    // A missing file yields no names rather than an error. Only empty lines are
                    // skipped, so lines containing only whitespace are still added.
                    if (System.IO.File.Exists(filePathSource.Path))
                    {
                        foreach (string computer in System.IO.File.ReadAllLines(filePathSource.Path))
                        {
                            if (!string.IsNullOrEmpty(computer))
                            {
                                computers.Add(computer);
                            }
                        }
                    }
                }
            }
            return computers;
        }
    }
}
