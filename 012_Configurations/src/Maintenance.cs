/*
 * Decides whether a container's legacy host-object storage is stale, and deletes it on request.
 * TryCheckAndRemoveStale returns true only for a container that no host item references, that
 * still has a directory under containersPath, and whose storage holds an XML file naming the host.
 * Errors during that check become a health record and a false result. DeleteStateSafely separately
 * removes the container's VmaHost directory, tracing rather than throwing on failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations.Host;
using Ellavan.Vma.Common.Logging;
using Ellavan.Vma.Host.Properties;

internal static class Maintenance
{
    public static class StaleStateCleaner
    {
        public static bool TryCheckAndRemoveStale(string containerId, string hostName, 
            IEnumerable<HostItemKey> hostItemKeys, string storageRootPath, string containersPath, IHealthDataProvider healthDataProvider)
        {
            try
            {
                var ret = DoRemoveNonApplicableObjects(containerId, hostName, hostItemKeys,
                    storageRootPath, containersPath);
                return ret;
            }
            catch (AggregateException ae)
            {
                // Inner messages are deduplicated and joined by newlines; for example, failures
                // "a", "a", "b" give "a" and "b" on two lines. Aggregate needs at least one inner
                // exception, which productUpgradeDetector guarantees when it throws.
                var errorMessages = ae.InnerExceptions.Select(e=>e.Message).Distinct().Aggregate((e1,e2)=>e1 + Environment.NewLine + e2);
                var eventDescription = string.Format(Resources2.GetResourceString12(), errorMessages);

                healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(eventDescription, hostName));

                Trace.TraceError(string.Format(Resources.LegacySUCheckSitPassedObsoleteFormat, ae));
            }
            catch (Exception e)
            {
                var eventDescription = string.Format(Resources2.GetResourceString12(), e.Message);

                healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(eventDescription, hostName));

                Trace.TraceError(string.Format(Resources.LegacySUCheckSitPassedObsoleteFormat, e));                
            }

            // Both error paths fall through to false.
            return false;
        }

        public static void DeleteStateSafely(string containerId, string storageRootPath)
        {
            try
            {
                removeLegacyStorage(containerId, storageRootPath);
            }
            catch (Exception e)
            {
                Trace.TraceError(string.Format(Resources.LegacySUCheckSitPassedObsoletePathFormat, e));
            }
        }

        private static bool DoRemoveNonApplicableObjects(string containerId, string hostName, 
            IEnumerable<HostItemKey> hostItemKeys, string storageRootPath, string containersPath)
        {
            // A container still referenced by any host item key is kept, and so is one with no
            // matching subdirectory in containersPath. Directory.GetDirectories throws if
            // containersPath is missing, which the caller turns into a health record.
            if (hostItemKeys.Any(p => p.ContainerId == containerId))
            {
                return false;
            }
            if (!Directory.GetDirectories(containersPath).Any(p => Path.GetFileName(p) == containerId))
            {
                return false;
            }

            return productUpgradeDetector(containerId, hostName, storageRootPath);
        }

        /// <summary>
        /// Returns true at the first file whose objectName matches the host. Per-file failures are
        /// collected and thrown as one AggregateException only when every file failed. Example:
        /// with 2 unreadable files and 1 naming another host the result is false; with 3 unreadable
        /// it throws. An empty directory gives false.
        /// </summary>
        private static bool productUpgradeDetector(string containerId, string hostName, string storageRootPath)
        {
            var directoryHostObjects = GetDirectoryHostObjectsForDelete(containerId, storageRootPath);
            if (!Directory.Exists(directoryHostObjects))
            {
                return false;
            }

            var files = Directory.GetFiles(directoryHostObjects);
            IList<Exception> exceptions = new List<Exception>();
            foreach (var file in files)
            {
                try
                {
                    if (ContainLegacyStorageHostName(file, hostName))
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                    Trace.TraceError(string.Format(Resources.FailedGetFromLegacyStorageFileInfoFormat, file, e));
                }
            }

            if (exceptions.Count > 0 && exceptions.Count == files.Length)
            {
                throw new AggregateException(exceptions);
            }

            return false;
        }

        private static bool ContainLegacyStorageHostName(string file, string hostName)
        {
            var sitCorrectContent = File.ReadAllText(file);

            // With XmlResolver set to null, external resources are not fetched while parsing.
            var xmlDoc = new XmlDocument { XmlResolver = null };
            xmlDoc.LoadXml(sitCorrectContent);

            // Takes the first objectProvenance/objectName at any depth; the host comparison is
            // exact and case-sensitive.
            var xmlNode = xmlDoc.DocumentElement.SelectSingleNode("//objectProvenance/objectName");

            if (xmlNode == null)
            {
                return false;
            }

            return xmlNode.InnerText == hostName;
        }

        private static void removeLegacyStorage(string containerId, string storageRootPath)
        {
            var directoryHostObjectsForDelete = GetDirectoryHostObjectsForDelete(containerId, storageRootPath);
            // Recursive delete; a missing directory throws, which DeleteStateSafely traces and
            // swallows.
            Directory.Delete(directoryHostObjectsForDelete, true);
            Trace.TraceInformation(Resources.RemovedDirectoryForLegacySUCheckFormat + directoryHostObjectsForDelete);
        }

        /// <summary>
        /// Example: root R and container C give R\objectsProvenance\C\VmaHost.
        /// </summary>
        private static string GetDirectoryHostObjectsForDelete(string containerId, string storageRootPath)
        {
            var objectsProvenance = Path.Combine(storageRootPath, "objectsProvenance");

            return Path.Combine(Path.Combine(objectsProvenance, containerId), "VmaHost");
        }
    }
}
