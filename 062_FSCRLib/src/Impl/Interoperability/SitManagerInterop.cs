/*
 * Handles snapshot management requests. Perform picks enumerate, convert or remove from the run
 * mode, builds a SitManager for the requested server and credentials, and disposes it when the
 * operation ends. Enumeration results are written back as a node tree through an output pipe,
 * while convert and remove send no response here. Request types carry their fields as translated
 * members, and credentials and snapshot time are worked out when read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FSCRLib.ConfServer;
using FSCRLib.ShareAnalysis;
using FSCRLib.StaticReports.DataBase;
using FSCRLib.StaticReports.Interoperability;
using Ellavan.AuditCore;

namespace FSCRLib.Impl.Interoperability
{
    public class SitManagerInterop
    {
        internal const string SitMgmtEnumNodeTypeName = "SitMgmtEnum";
        internal const string SitMgmtRemoveNodeTypeName = "SitMgmtRemove";
        internal const string SitMgmtConvertNodeTypeName = "SitMgmtConvert";

        public static void Perform(InteropInfo ii)
        {
            // Each mode casts the info to its matching subtype; any other run mode does nothing.
            switch (ii.RunMode)
            {
                case RunMode.SitMgmtEnum:
                    PerformSitMgmtEnum(((SitMgmtEnumInfo)ii).SitMgmtEnum);
                    break;
                case RunMode.SitMgmtConvert:
                    PerformSitMgmtConvert(((SitMgmtConvertInfo)ii).SitMgmtConvert);
                    break;
                case RunMode.SitMgmtRemove:
                    PerformSitMgmtRemove(((SitMgmtRemoveInfo)ii).SitMgmtRemove);
                    break;
            }
        }

        private static void PerformSitMgmtEnum(SitMgmtEnumType aSitMgmtEnumType)
        {
            IDictionary<string, ICollection<DateTime>> manogeobjects;
            using(var sitmanager = new SitManager(aSitMgmtEnumType.LTS, aSitMgmtEnumType.LtsCredentials))
            {
                // With a managed object ID only that object is listed; otherwise every object
                // found on the server is listed.
                manogeobjects = aSitMgmtEnumType.ManagedObjectID != null ? 
                            new Dictionary<string, ICollection<DateTime>> { { aSitMgmtEnumType.ManagedObjectID, sitmanager.EnumerateSnapshots(aSitMgmtEnumType.ManagedObjectID) } } : sitmanager.EnumerateSnapshots();
            }

            // Prepare response IAcNode
            using (var pipeout = new AcNodePipeStreamOutput(SitMgmtEnumNodeTypeName, ShareHelper.GetPathPart(aSitMgmtEnumType.PipePath)))
            using (var responseNode = ACNodeFactory.CreateNode())
            {
                responseNode.SetType(SitMgmtEnumNodeTypeName);
                foreach (var manogeobject in manogeobjects)
                {
                    // Snapshot child nodes are numbered from 1 within each managed object, so two
                    // snapshots give children "1" and "2", and numbering restarts for the next
                    // object; the time itself is stored as a UTC FILETIME attribute.
                    var snapper = 1;
                    using (var node = responseNode.AddChild(manogeobject.Key))
                    {
                        foreach (var idate in manogeobject.Value)
                        {
                            using (var node2 = node.AddChild(snapper.ToString(CultureInfo.InvariantCulture)))
                            {
                                node2.SetAttribute("SnapshotTime", (ulong)idate.ToFileTimeUtc());
                            }
                            snapper++;
                        }
                    }
                }
                // The SitManager is already disposed at this point; only the collected dictionary
                // is written.
                pipeout.Write(responseNode);
            }
        }

        private static void PerformSitMgmtConvert(SitMgmtConvertType aSitMgmtConvertType)
        {
            using (var sitmanager = new SitManager(aSitMgmtConvertType.LTS, aSitMgmtConvertType.LtsCredentials))
            {
                sitmanager.ConvertSnapshot(aSitMgmtConvertType.LTS, aSitMgmtConvertType.ManagedObjectID, aSitMgmtConvertType.SnapshotTime, aSitMgmtConvertType.ResultPath);
            }
        }

        private static void PerformSitMgmtRemove(SitMgmtRemoveType aSitMgmtRemoveType)
        {
            using (var sitmanager = new SitManager(aSitMgmtRemoveType.LTS, aSitMgmtRemoveType.LtsCredentials))
            {
                sitmanager.RemoveSnapshots(aSitMgmtRemoveType.LTS, aSitMgmtRemoveType.ManagedObjectID, aSitMgmtRemoveType.SnapshotTime);
            }
        }
    }

    internal class SitMgmtBaseType
    {
        [TranslateMember]
        internal AccountInfoType AccountInfo;

        /// <summary>
        /// Returns null when there is no account or the user name is empty, so SitManager runs
        /// without logon credentials.
        /// </summary>
        internal System.Net.NetworkCredential LtsCredentials
        {
            get
            {
                return (AccountInfo == null || String.IsNullOrEmpty(AccountInfo.UserName)) ? 
                    null : new System.Net.NetworkCredential(AccountInfo.UserName, AccountInfo.Password);
            }
        }
    }

    internal class SitMgmtRemoveType : SitMgmtBaseType
    {
        [TranslateMember]
        internal string PipePath;

        [TranslateMember]
        internal string LTS;

        [TranslateMember]
        internal string ManagedObjectID;

        [TranslateMember]
        internal ulong SnapshotTimestamp;

        /// <summary>
        /// SnapshotTimestamp is a FILETIME count of 100-nanosecond intervals since 1601 UTC. A
        /// value above long.MaxValue turns negative in the cast, and FromFileTimeUtc then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal DateTime SnapshotTime
        {
            get { return DateTime.FromFileTimeUtc((long)SnapshotTimestamp); }
            set { SnapshotTimestamp = (ulong)value.ToFileTimeUtc(); }
        }
    }
}
