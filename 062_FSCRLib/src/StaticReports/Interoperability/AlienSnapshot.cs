/*
 * Converts a stream of file-system object records into a set of binary snapshot files under a temp
 * folder, then records the snapshot in an XML info file. ConvertToAlien locks the instance and
 * calls GenerateAlienSnapshot. That method opens each output file with a placeholder header,
 * registers account SIDs, sorts the input externally and feeds it object by object through
 * ThunkedDescriptionsProcessor. A TreeState decides when a new root begins; NextWorkingDirectory
 * then closes the previous root through FinalizeFilesWithAces and opens a GUID-named directory
 * with its own data and child-sequence files. Security descriptors and SIDs are interned into
 * dictionaries that hand out 1-based ids, and once all objects are written the shared files'
 * headers are rewritten with final counts.
 */
using FSCatalog.FilterLib.FilteringEngine;
using FSCRLib;
using FSCRLib.Streams;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;
using FSCRLib.Accounts;
using FSCRLib.ConfServer;
using FSCRLib.ConfServer.ConfRepTypes;
using FSCRLib.Properties;
using FSCRLib.ShareAnalysis;
using FSCRLib.StaticReports.DataBase;
using FSCRLib.StaticReports.Interoperability.ImportConverters;
using FSCRLib.UFunctions;
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace FSCRLib.StaticReports.Interoperability
{
    /// <summary>
    /// Keeps one conversion's state in fields; the per-root writers and the per-root descriptor
    /// dictionary are only valid between NextWorkingDirectory and the matching
    /// FinalizeFilesWithAces.
    /// </summary>
    internal class AlienSnapshot
    {
        /// <summary>
        /// With only a working directory, converter and settings stay null and both DACL flags stay
        /// false, so ProcessDacl, which uses the converter, is never reached and no accounts are
        /// written.
        /// </summary>
        public AlienSnapshot(string workingDirectory)
        {
            this.m_workingDirectory = workingDirectory;
        }

        /// <summary>
        /// The DACL flags are copied at construction, while the account list is read from settings
        /// only when ConvertToAlien runs.
        /// </summary>
        public AlienSnapshot(string workingDirectory, ImportConverter converter, ImportInfo settings)
        {
            this.m_workingDirectory = workingDirectory;

            this.processDacl = settings.ProcessDacl;
            this.processDaclWithShareLevel = settings.ProcessDaclWithShareLevel;

            this.importConverter = converter;
            this.currentSettings = settings;
        }

        internal void ConvertToAlien(IInputProvider<FSObject> objects, ConvertInfo info, ICollection<SharePath> sharePaths, string tempFolderPath)
        {
            // The lock serializes conversions on one instance, because GenerateAlienSnapshot keeps
            // its dictionaries, writers and root tracking in fields that it resets at the start.
            lock (this.lockObj)
            {
                // Without settings an empty account list is passed, so the SID file then holds
                // only SIDs met inside descriptors.
                this.GenerateAlienSnapshot(objects, info, sharePaths,
                    this.currentSettings != null ? this.currentSettings.Accounts.Keys : (ICollection<AccountData>)new List<AccountData>(),
                    tempFolderPath);
            }
        }

        /// <summary>
        /// Order matters. Headers are first written as placeholders with zero counts so each writer
        /// sits just past its header. Accounts are registered before any object so they take the
        /// lowest SID ids. The last root is closed only after the input is consumed, and then the
        /// headers are rewritten with real counts and the info file is updated.
        /// </summary>
        private void GenerateAlienSnapshot(IInputProvider<FSObject> objects, ConvertInfo info, ICollection<SharePath> sharePaths,
            ICollection<AccountData> accounts, string tempFolderPath)
        {
            this.timestamp = info.Timestamp;

            // A later share path that produces the same UNC key under FSObjectPathEqualityComparer
            // replaces the earlier one.
            this.TreeStates = new Dictionary<string, SharePath>(new FSObjectPathEqualityComparer());
            foreach (SharePath p in sharePaths)
            {
                this.TreeStates[p.ConstructUncPath()] = p;
            }
            // Resets root tracking and the id dictionaries for this conversion, so descriptor and
            // SID ids start again at 1.
            this.currentRoot = null;
            this.currentRootInd = 0;
            this.currentTreeState = new TreeState();
            this.sdDescriptionsPerSnapshot = new Dictionary<SdWrapper, uint>();
            this.sdAliens = new Dictionary<SdWrapper, uint>();
            this.sidAliens = new Dictionary<SidWrapper, uint>();

            // The Descriptions directory holds the index file and one GUID directory per root; the
            // SID, DHT, SAC and share files sit one level up.
            this.snapshotDir = Funcs.Combine(tempFolderPath, info.ItemId, TechnicalResources.AlienSnapshot, TechnicalResources.Descriptions);
            Directory.CreateDirectory(this.snapshotDir);

            FileStream fs = null;
            try
            {
                // Each output file is opened with CreateNew, which throws if the file already
                // exists; the catch disposes the stream when BinaryWriter construction fails, then
                // rethrows.
                fs = new FileStream(Funcs.Combine(tempFolderPath, info.ItemId, TechnicalResources.AlienSnapshot, TechnicalResources.Info), FileMode.CreateNew);
                this.sidFile = new BinaryWriter(fs);
            }
            catch (Exception)
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
                throw;
            }
            // Writes version 2 and count 0; because the stream is at offset 0, the helper leaves
            // the writer after the 8-byte header, ready for SID records.
            WriteDhtHeader(this.sidFile, 2, 0);

            fs = null;
            try
            {
                fs = new FileStream(Funcs.Combine(tempFolderPath, info.ItemId, TechnicalResources.AlienSnapshot, TechnicalResources.Dhts), FileMode.CreateNew);
                this.dhtFile = new BinaryWriter(fs);
            }
            catch (Exception)
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
                throw;
            }
            WriteDhtStub(this.dhtFile, 1, 0);

            fs = null;
            try
            {
                fs = new FileStream(Funcs.Combine(tempFolderPath, info.ItemId, TechnicalResources.AlienSnapshot, TechnicalResources.Sacs), FileMode.CreateNew);
                this.sacFile = new BinaryWriter(fs);
            }
            catch (Exception)
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
                throw;
            }
            WriteSacStub(this.sacFile, 2, 0);

            fs = null;
            try
            {
                fs = new FileStream(Funcs.Combine(tempFolderPath, info.ItemId, TechnicalResources.AlienSnapshot, TechnicalResources.ShareSacs), FileMode.CreateNew);
                this.shareSacFile = new BinaryWriter(fs);
            }
            catch (Exception)
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
                throw;
            }
            // The two share files use a 12-byte header, a uint version and a ulong count, unlike
            // the 8-byte headers of the SID, DHT and SAC files.
            WriteShareLinkStub(this.shareSacFile, 5, 0);

            fs = null;
            try
            {
                fs = new FileStream(Funcs.Combine(tempFolderPath, info.ItemId, TechnicalResources.AlienSnapshot, TechnicalResources.ShareResourceSacs), FileMode.CreateNew);
                this.shareResourceSacFile = new BinaryWriter(fs);
            }
            catch (Exception)
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
                throw;
            }
            WriteShareLinkStub(this.shareResourceSacFile, 5, 0);

            try
            {
                fs = new FileStream(Funcs.Combine(this.snapshotDir, TechnicalResources.DescriptionsIndex), FileMode.CreateNew);
                this.wdiFile = new BinaryWriter(fs);
            }
            catch (Exception)
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
                throw;
            }

            // Placeholder index header: version, timestamp as FILETIME and a root count of 0, 20
            // bytes in all.
            WriteWdiHeader(this.wdiFile, 1, this.timestamp, 0);

            // Accounts claim SID ids 1..n in enumeration order; an account whose SID is already
            // present writes nothing, so n can be smaller than the account count.
            foreach (AccountData ad in accounts)
            {
                WriteSidToDhtMap(this.sidAliens, ad, this.sidFile);
            }

            // The sort spill files go in a randomly named directory under the working directory,
            // which has to exist before the sorter writes into it.
            using (TempPathCleaner tempDir = new TempPathCleaner(Funcs.Combine(this.m_workingDirectory, Path.GetRandomFileName())))
            {
                Directory.CreateDirectory(tempDir.TempDir);
                using (var sortedInput = this.GetSortedInput(objects, tempDir.TempDir))
                {
                    this.ProcessDescriptionsInternal(new ConveyerToReader<FSObject>(sortedInput));
                }
            }

            // currentRoot is still null when no root was ever started, for example on empty input
            // or when every object is root-filtered; then no per-root writers exist to close.
            if (this.currentRoot != null)
            {
                // Closing the tree yields the counters still pending for open sequences; they must
                // be patched into the data file before FinalizeFilesWithAces closes it.
                this.currentTreeState.CloseTree(0, (ulong)this.curDescrWriter.BaseStream.Position);
                this.UpdateCounters(this.curDescrWriter, this.currentTreeState.CurrentCounters);
                this.FinalizeFilesWithAces();
            }

            // The index, DHT and SAC headers count roots through currentRootInd, the SID header
            // counts interned SIDs, and the two share headers count the rows ProcessDacl wrote.
            WriteWdiHeader(this.wdiFile, 1, this.timestamp, this.currentRootInd);
            this.wdiFile.Close();

            WriteDhtHeader(this.sidFile, 2, (uint)this.sidAliens.Count);
            this.sidFile.Close();

            WriteDhtStub(this.dhtFile, 1, this.currentRootInd);
            this.dhtFile.Close();

            WriteSacStub(this.sacFile, 2, this.currentRootInd);
            this.sacFile.Close();

            WriteShareLinkStub(this.shareSacFile, 5, this.resourceDaclCount);
            this.shareSacFile.Close();

            WriteShareLinkStub(this.shareResourceSacFile, 5, this.resourceSaclCount);
            this.shareResourceSacFile.Close();

            // The merged info XML is written into tempFolderPath and also traced.
            Tracer.TraceInfo(this.GetOrUpdateAliasInfo(tempFolderPath, info.ItemId, info.ItemName,
                info.ManagedObjectId, info.ManagedObjectDisplayName));
        }

        /// <summary>
        /// Builds the info XML. It either parses the existing XML text or, when there is none,
        /// serializes a new data-scope object under a node named ManagedObjectId. If any share
        /// paths were given, it appends one subitem describing this snapshot and serializes the
        /// tree back to a UTF-8 string. The node in res is disposed in finally, even when
        /// serialization throws.
        /// </summary>
        private string UpdateAndGetApInfo(
            string currentApInfoData,
            string alienSnapshotName,
            string alienSnapshotManagedObjectName,
            string ManagedObjectId,
            string managedObjectDisplayName)
        {
            IACNode res = null;
            try
            {
                var aliasInfo = new StateInTimeDataScopeType();
                aliasInfo.ManagedObjectDisplayName = managedObjectDisplayName;
                aliasInfo.AgentsEnabled = false;
                aliasInfo.ProvideFilePermissions = this.processDacl;
                aliasInfo.ProvideFilePlusSharePermissions = this.processDaclWithShareLevel;
                aliasInfo.IncludeOwnership = this.importConverter != null ? this.importConverter.IncludeOwnership : false;

                // With existing XML, the stored node is parsed and reused, and this run only adds
                // a child to it.
                if (currentApInfoData != null)
                {
                    byte[] currentData = Encoding.UTF8.GetBytes(currentApInfoData);
                    using (var deserializer = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.XmlText))
                    {
                        res = deserializer.DeserializeNode(currentData, NodeDeSerializationOpts.None);
                    }
                }
                else
                {
                    using (var dataScopeNode = ACNodeFactory.CreateNode())
                    {
                        CollectorConfigLoader.WriteType(null, aliasInfo, dataScopeNode, ManagedObjectId);
                        res = dataScopeNode.GetChildByName(ManagedObjectId);
                    }
                }

                // Each run that has share paths adds one child, so repeated conversions into the
                // same storage accumulate subitems.
                if (this.TreeStates.Count > 0)
                {
                    //there is a virtual subitem for a scope
                    var subItem = new StateInTimeDataScopeSubItemType();
                    // The server name comes from whichever UNC key the dictionary enumerates
                    // first, while all keys are stored as SharedFolders.
                    subItem.ServerName = ShareHelper.GetServerPart(new List<string>(this.TreeStates.Keys)[0]);
                    subItem.SnapshotTime = this.timestamp;
                    subItem.WorkingDirectory = Funcs.CultureFormatter(CultureInfo.InvariantCulture, TechnicalResources.ReportsTempDir, alienSnapshotName);
                    subItem.ItemType = 0;
                    subItem.SharedFolders = new List<string>(this.TreeStates.Keys);
                    subItem.ItemName = alienSnapshotManagedObjectName;

                    using (var subItemNode = ACNodeFactory.CreateNode(alienSnapshotName))
                    {
                        CollectorConfigLoader.WriteType(null, subItem, subItemNode, alienSnapshotName.ToString());
                        res.AddChild(subItemNode);
                    }
                }

                var byteArray = ACNodeFactory.MakeSerializer(NodeSerializationFormat.XmlText).Serialize(res, NodeSerializationOpts.None, true).GetData();
                return Encoding.UTF8.GetString(byteArray);
            }
            finally
            {
                if (res != null)
                {
                    ((IDisposable)res).Dispose();
                }
            }
        }

        /// <summary>
        /// Read-modify-write of the info file in repositoryStorage: a missing file means starting
        /// from scratch, and the merged text overwrites the file and is returned.
        /// </summary>
        private string GetOrUpdateAliasInfo(string repositoryStorage, string alienSnapshotName, string alienSnapshotManagedObjectName, string ManagedObjectId, string managedObjectDisplayName)
        {
            string apInfoPath = Funcs.Combine(repositoryStorage, TechnicalResources.ApInfoFile);
            string currentApInfoData = null;
            if (File.Exists(apInfoPath))
            {
                currentApInfoData = File.ReadAllText(apInfoPath, Encoding.UTF8);
            }

            string newAliasInfo = this.UpdateAndGetApInfo(currentApInfoData,
                alienSnapshotName, alienSnapshotManagedObjectName, ManagedObjectId, managedObjectDisplayName);

            File.WriteAllText(apInfoPath, newAliasInfo, Encoding.UTF8);

            return newAliasInfo;
        }

        /// <summary>
        /// The header helpers share one pattern: remember the position, write at offset 0, then
        /// seek back. On a fresh file the position is 0, so no seek back happens and the writer
        /// stays just past the header, which is where the first record must go.
        /// </summary>
        private static void WriteShareLinkStub(BinaryWriter writer, uint version, ulong count)
        {
            long prevOffset = writer.BaseStream.Position;
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write(version);
            writer.Write(count);
            if (prevOffset != 0)
            {
                writer.Seek(prevOffset, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Same seek-and-restore pattern with an 8-byte header, uint version and uint count.
        /// </summary>
        private static void WriteDhtStub(BinaryWriter writer, uint version, uint count)
        {
            long prevOffset = writer.BaseStream.Position;
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write(version);
            writer.Write(count);
            if (prevOffset != 0)
            {
                writer.Seek(prevOffset, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Writes one DHT record per root: root name, number of per-root descriptors, then for each
        /// its per-root id and the conversion-wide id of its owner-plus-DACL form. The sdToSacAlien
        /// lookup relies on ProcessDacl having interned that reduced form for every per-root
        /// descriptor; a missing key would throw.
        /// </summary>
        private static void WriteSidDescr(BinaryWriter writer, string managedObjectName, IDictionary<SdWrapper, uint> sdToNameAlien, IDictionary<SdWrapper, uint> sdToSacAlien)
        {
            WriteFileWithNpath(writer, managedObjectName);
            writer.Write(sdToNameAlien.Count);
            foreach (var item in sdToNameAlien)
            {
                writer.Write(item.Value);
                byte[] sddlBytes = GetCorrespondingSddl(item.Key.BinSd, AccessControlSections.Access | AccessControlSections.Owner);
                writer.Write(sdToSacAlien[new SdWrapper(sddlBytes)]);
            }
        }

        /// <summary>
        /// Writes one SAC record per root: root name, descriptor count, then for each descriptor
        /// its per-root id followed by SID ids for owner and group. A missing owner or group is
        /// written as uint.MaxValue, and new SIDs are appended to the SID file through
        /// WriteSidAlien.
        /// </summary>
        private static void WriteFsDescr(BinaryWriter writer, string managedObjectName, IDictionary<SdWrapper, uint> sdToNameAlien, IDictionary<SidWrapper, uint> sidToDhtAlien, BinaryWriter beReferencedFile)
        {
            WriteFileWithNpath(writer, managedObjectName);
            writer.Write(sdToNameAlien.Count);
            foreach (var item in sdToNameAlien)
            {
                writer.Write(item.Value);
                var rawDesc = new RawSecurityDescriptor(item.Key.BinSd, 0);
                var arr = new SecurityIdentifier[] { rawDesc.Owner, rawDesc.Group };
                for (int i = 0; i < arr.Length; i++)
                {
                    var sid = arr[i];
                    uint alien = uint.MaxValue;
                    if (sid != null)
                    {
                        alien = WriteSidAlien(sidToDhtAlien, sid, beReferencedFile);
                    }
                    writer.Write(alien);
                }
            }
        }

        /// <summary>
        /// Same 8-byte header layout and seek-and-restore pattern as WriteDhtStub.
        /// </summary>
        private static void WriteSacStub(BinaryWriter writer, uint version, uint count)
        {
            long prevOffset = writer.BaseStream.Position;
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write(version);
            writer.Write(count);
            if (prevOffset != 0)
            {
                writer.Seek(prevOffset, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Interns a SID. On first sight it appends a record to the SID file: the SID string twice,
        /// type byte 1 and the id. Ids are Count+1 and nothing is removed, so they run 1, 2, 3
        /// without gaps and match the count written to the header.
        /// </summary>
        private static uint WriteSidAlien(IDictionary<SidWrapper, uint> sidToDhtAlien, SecurityIdentifier sid, BinaryWriter beReferencedFile)
        {
            SidWrapper sw = new SidWrapper(sid);
            uint alID;
            if (!sidToDhtAlien.TryGetValue(sw, out alID))
            {
                alID = (uint)sidToDhtAlien.Count + 1;
                sidToDhtAlien.Add(sw, alID);

                WriteFileWithNpath(beReferencedFile, sid.Value);
                WriteFileWithNpath(beReferencedFile, sid.Value);

                beReferencedFile.Write((byte)1);

                beReferencedFile.Write(alID);
            }
            return alID;
        }

        /// <summary>
        /// Same interning as WriteSidAlien, but for accounts: the record carries the down-level
        /// logon name and the SID string, and the type byte is 1 only for AccountType.User and 0
        /// for any other type.
        /// </summary>
        private static uint WriteSidToDhtMap(IDictionary<SidWrapper, uint> sidToDhtAlien, AccountData ad, BinaryWriter beReferencedFile)
        {
            var sid = ad.Sid;
            SidWrapper sw = new SidWrapper(ad.Sid);
            uint alID;
            if (!sidToDhtAlien.TryGetValue(sw, out alID))
            {
                alID = (uint)sidToDhtAlien.Count + 1;
                sidToDhtAlien.Add(sw, alID);

                WriteFileWithNpath(beReferencedFile, ad.DownLevelLogonName);
                WriteFileWithNpath(beReferencedFile, sid.Value);

                beReferencedFile.Write((byte)((ad.Type != AccountType.User) ? 0 : 1));

                beReferencedFile.Write(alID);
            }
            return alID;
        }

        /// <summary>
        /// 8-byte header, uint version and uint count, written with the same seek-and-restore
        /// pattern.
        /// </summary>
        private static void WriteDhtHeader(BinaryWriter writer, uint version, uint count)
        {
            long prevOffset = writer.BaseStream.Position;
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write(version);
            writer.Write(count);
            if (prevOffset != 0)
            {
                writer.Seek(prevOffset, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// When the share has no permissions, falls back to a DirectorySecurity built from an empty
        /// SDDL string, so NextWorkingDirectory always gets a binary descriptor for the root.
        /// </summary>
        private static FileSystemSecurity GetShareLevelSecurity(SharePath sharePath)
        {
            FileSystemSecurity res = sharePath.Share.SharePermissions;
            if (res == null)
            {
                res = new DirectorySecurity();
                res.SetSecurityDescriptorSddlForm(String.Empty, AccessControlSections.All);
            }
            return res;
        }

        /// <summary>
        /// Picks the most specific share: among keys whose nesting check with psPath succeeds, the
        /// longest after trailing-slash removal wins. With keys \\s\a and \\s\a\b both passing for
        /// a path under \\s\a\b, \\s\a\b is chosen. No match throws ArgumentOutOfRangeException,
        /// which propagates out of the conversion.
        /// </summary>
        private static SharePath GetMappedSharePath(IDictionary<string, SharePath> sharePaths, string psPath)
        {
            string res = null;
            foreach (string path in sharePaths.Keys)
            {
                if (ShareHelper.CheckDereferencedPathNesting(path, psPath, false))
                {
                    // The strict less-than keeps the first key enumerated when two matching keys
                    // have equal trimmed length.
                    if (res == null || Funcs.RemoveTrailingSlash(res).Length < Funcs.RemoveTrailingSlash(path).Length)
                    {
                        res = path;
                    }
                }
            }

            if (res == null)
            {
                throw new ArgumentOutOfRangeException("psPath", psPath, null);
            }

            return sharePaths[res];
        }

        /// <summary>
        /// Index entry for one root: its path and its GUID directory name, each as a
        /// byte-length-prefixed UTF-8 string.
        /// </summary>
        private static void WriteWdiData(BinaryWriter writer, string psPath, string uncPath)
        {
            WriteFileWithUtf8Path(writer, psPath);
            WriteFileWithUtf8Path(writer, uncPath);
        }

        private static void WriteWdiData(BinaryWriter writer, string psPath)
        {
            WriteFileWithNpath(writer, psPath);
        }

        /// <summary>
        /// Closes the current root. Its share-level descriptor is processed first, with
        /// isAdditionalOnly set, so it joins the per-root descriptor set before the SAC, DHT and
        /// aces files are written from that set. Its per-root id goes into the data header, or
        /// uint.MaxValue when DACL processing is off.
        /// </summary>
        private void FinalizeFilesWithAces()
        {
            uint descridx = uint.MaxValue;
            if (this.processDacl || this.processDaclWithShareLevel)
            {
                uint dummy;
                this.ProcessDacl(this.currentRootSD, true, true, out descridx, out dummy);
            }

            // Rewrites the data header with the child-sequence file length. The rewrite only fits
            // over the original header if Remark and LocalPath encode to the same length as
            // before; both come from the same ShareInfo.
            WriteWdiType2Header(this.curDescrWriter, 6, this.timestamp, (ulong)this.curDescrChildSeqWriter.BaseStream.Length, 0, this.currentSharePath.Share, descridx);
            this.curDescrWriter.Close();
            this.curDescrChildSeqWriter.Close();

            WriteFsDescr(this.sacFile, this.currentRoot, this.sdDescriptionsPerSnapshot, this.sidAliens, this.sidFile);
            WriteSidDescr(this.dhtFile, this.currentRoot, this.sdDescriptionsPerSnapshot, this.sdAliens);

            // One aces file per root, in its GUID directory, listing every descriptor that root
            // used together with its per-root id.
            this.FinalizeFilesWithAces(Funcs.Combine(this.snapshotDir, this.currentRootGuid, TechnicalResources.Aces), this.sdDescriptionsPerSnapshot);
        }

        private static void WriteAtOffset(BinaryWriter writer, long offset, uint value)
        {
            long prevOffset = writer.BaseStream.Position;
            writer.Seek(offset, SeekOrigin.Begin);
            writer.Write(value);
            if (prevOffset != 0)
            {
                writer.Seek(prevOffset, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// The previous root is finalized first because it owns the descriptor dictionary and the
        /// writers that are replaced here. currentRootInd is incremented after the index entry is
        /// written, so it ends as the number of roots.
        /// </summary>
        private void NextWorkingDirectory(string path)
        {
            if (this.currentRoot != null)
            {
                this.FinalizeFilesWithAces();
            }
            // Per-root descriptor ids restart at 1 for each root, while sdAliens and sidAliens
            // keep growing across roots.
            this.sdDescriptionsPerSnapshot = new Dictionary<SdWrapper, uint>();

            Guid currentRootGuid;
            this.currentRootGuid = (currentRootGuid = Guid.NewGuid()).ToString();
            this.currentRoot = path;
            // Throws if the root path lies under no known share path.
            this.currentSharePath = GetMappedSharePath(this.TreeStates, this.currentRoot);
            this.currentRootSD = GetShareLevelSecurity(this.currentSharePath).GetSecurityDescriptorBinaryForm();

            WriteWdiData(this.wdiFile, path, this.currentRootGuid);

            this.currentRootInd++;

            Directory.CreateDirectory(Funcs.Combine(this.snapshotDir, this.currentRootGuid));
            FileStream dataFile = null;
            FileStream childSeqFile = null;
            // If either stream fails to open, both are disposed before rethrowing.
            try
            {
                dataFile = new FileStream(Funcs.Combine(this.snapshotDir, this.currentRootGuid, TechnicalResources.DescriptionsData), FileMode.CreateNew);
                this.curDescrWriter = new BinaryWriter(dataFile);
                childSeqFile = new FileStream(Funcs.Combine(this.snapshotDir, this.currentRootGuid, TechnicalResources.DescriptionsChildSeq), FileMode.CreateNew);
                this.curDescrChildSeqWriter = new BinaryWriter(childSeqFile);
            }
            catch (Exception)
            {
                if (dataFile != null)
                {
                    dataFile.Dispose();
                }
                if (childSeqFile != null)
                {
                    childSeqFile.Dispose();
                }
                throw;
            }

            // The data header is a placeholder, with position and descriptor id 0 until
            // FinalizeFilesWithAces rewrites it; the child-sequence header (sign 10 and timestamp)
            // is never rewritten.
            WriteWdiType2Header(this.curDescrWriter, 6, this.timestamp, 0, 0, this.currentSharePath.Share, 0);
            WriteWdiFinalHeader(this.curDescrChildSeqWriter, 10, this.timestamp);
        }

        /// <summary>
        /// Variable-length header: sign, FILETIME timestamp, two ulong positions, the root
        /// descriptor id, share remark and local path as UTF-16 strings, a zero uint, user limit
        /// and share flags.
        /// </summary>
        private static void WriteWdiType2Header(BinaryWriter writer, uint sign, DateTime timestamp, ulong position, ulong positionChildFileSeq, ShareInfo share, uint saclAI)
        {
            long prevOffset = writer.BaseStream.Position;
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write(sign);
            writer.Write(timestamp.ToFileTimeUtc());
            writer.Write(position);
            writer.Write(positionChildFileSeq);
            writer.Write(saclAI);
            WriteFileWithNpath(writer, share.Remark);
            WriteFileWithNpath(writer, share.LocalPath);
            writer.Write(0u);
            writer.Write((uint)share.UserLimit);
            writer.Write((uint)share.ShareFlags);
            if (prevOffset != 0)
            {
                writer.Seek(prevOffset, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Length-prefixed UTF-16LE string whose prefix counts UTF-16 code units, not bytes: "ab"
        /// writes 2 and then 4 bytes, and null is written like an empty string, a 0 prefix and no
        /// bytes.
        /// </summary>
        private static void WriteFileWithNpath(BinaryWriter writer, string str)
        {
            if (str == null)
            {
                str = string.Empty;
            }
            byte[] buffer = Encoding.Unicode.GetBytes(str);
            writer.Write((uint)(buffer.Length / 2));
            writer.Write(buffer);
        }

        /// <summary>
        /// The prefix is the UTF-8 byte count, so "é" writes 2 followed by two bytes, and null
        /// writes just 0.
        /// </summary>
        private static void WriteFileWithUtf8Path(BinaryWriter writer, string str)
        {
            if (str == null)
            {
                str = string.Empty;
            }
            byte[] buffer = Encoding.UTF8.GetBytes(str);
            writer.Write((uint)(buffer.Length));
            writer.Write(buffer);
        }

        /// <summary>
        /// 20-byte header: uint version, FILETIME timestamp and ulong root count.
        /// </summary>
        private static void WriteWdiHeader(BinaryWriter writer, uint version, DateTime timestamp, ulong offset)
        {
            long prevOffset = writer.BaseStream.Position;
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write(version);
            writer.Write(timestamp.ToFileTimeUtc());
            writer.Write(offset);
            if (prevOffset != 0)
            {
                writer.Seek(prevOffset, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Objects flagged RootFiltered are skipped entirely and never reach TreeState.
        /// </summary>
        private void ProcessDescriptionsInternal(IEnumerable<FSObject> file)
        {
            foreach (FSObject o in file)
            {
                if (!(o.FilteringMark.HasFlag(Filtering.RootFiltered)))
                {
                    this.ThunkedDescriptionsProcessor(o);
                }
            }
        }

        /// <summary>
        /// Appends one object. In the data file it writes any 5-byte counter placeholders the tree
        /// state asks for, the name, the offset of this object's record in the child-sequence file
        /// and a zero byte. The fixed-size record itself goes into the child-sequence file, and a
        /// root's first object carries its full path while later ones carry only their file name.
        /// </summary>
        private void ThunkedDescriptionsProcessor(FSObject fsObject)
        {
            bool isDirectory = fsObject.ObjectType != TechnicalResources.File;

            // The position is captured before any bytes for this object are written;
            // ulong.MaxValue is passed while no data file is open.
            ulong childPos = this.curDescrWriter != null ? (ulong)this.curDescrWriter.BaseStream.Position : ulong.MaxValue;
            this.currentTreeState.NextPath(fsObject.ObjectPath, isDirectory, childPos);
            // Pending counters are patched before NextWorkingDirectory may switch writers, so they
            // land in the file they belong to.
            this.UpdateCounters(this.curDescrWriter, this.currentTreeState.CountersToUpdate);

            if (this.currentTreeState.NextRoot)
            {
                this.NextWorkingDirectory(fsObject.ObjectPath);
            }

            // Each placeholder is 5 zero bytes, the size UpdateCounters later overwrites with a
            // zero byte and a uint count; both placeholders can be written for one object.
            if (this.currentTreeState.IsChildFileSequenceStart)
            {
                this.curDescrWriter.Write(new byte[5]);
            }
            if (this.currentTreeState.IsChildFolderSequenceStart)
            {
                this.curDescrWriter.Write(new byte[5]);
            }
            string str = this.currentTreeState.NextRoot ? fsObject.ObjectPath : FileInfoU.GetFileName(fsObject.ObjectPath);
            WriteFileWithNpath(this.curDescrWriter, str);

            // Captured before WriteFsDescr, so the data file points at the start of this object's
            // record.
            ulong curDescrChildSeqOffset = (ulong)this.curDescrChildSeqWriter.BaseStream.Position;

            uint alienSacNumber = uint.MaxValue;
            // DACL-filtered objects, and all objects when DACL processing is off, get
            // uint.MaxValue as their descriptor id.
            if (this.processDacl || this.processDaclWithShareLevel)
            {
                if (!fsObject.FilteringMark.HasFlag(Filtering.DaclFiltered))
                {
                    // The SecDesc property holds a base64 binary descriptor; invalid base64 throws
                    // FormatException.
                    var sd = Convert.FromBase64String(fsObject.GetPropValue(TechnicalResources.SecDesc));
                    uint sacAlienNumber;
                    this.ProcessDacl(sd, isDirectory, false, out alienSacNumber, out sacAlienNumber);
                }
            }

            WriteFsDescr(this.curDescrChildSeqWriter, fsObject, isDirectory, alienSacNumber);

            this.curDescrWriter.Write(curDescrChildSeqOffset);
            this.curDescrWriter.Write((byte)0);
        }

        /// <summary>
        /// Round-trips a binary descriptor through SDDL limited to the given sections, so parts
        /// outside them are dropped. Two descriptors with the same owner and DACL but different
        /// groups therefore give identical bytes under Access | Owner.
        /// </summary>
        private static byte[] GetCorrespondingSddl(byte[] bSd, AccessControlSections sections)
        {
            byte[] x = null;
            var rsd = new RawSecurityDescriptor(bSd, 0);
            var rsd2 = new RawSecurityDescriptor(rsd.GetSddlForm(sections));
            var bytes = new byte[rsd2.BinaryLength];
            rsd2.GetBinaryForm(x = bytes, 0);

            return x;
        }

        /// <summary>
        /// Interns the descriptor twice: unchanged in the per-root set (sdAI), and reduced to owner
        /// plus DACL in the conversion-wide set (sacAI). alreadyExisted comes from the second call,
        /// so rows are expanded and written once per distinct reduced descriptor, except for root
        /// descriptors, which are always expanded. Each row is the SID id, sacAI, PropertyFlagValue
        /// and Calculated.
        /// </summary>
        private void ProcessDacl(byte[] sd, bool isDirectory, bool isAdditionalOnly, out uint sdAI, out uint sacAI)
        {
            bool alreadyExisted;
            sdAI = GetAlienID(this.sdDescriptionsPerSnapshot, sd, out alreadyExisted);
            sacAI = GetAlienID(this.sdAliens, GetCorrespondingSddl(sd, AccessControlSections.Access | AccessControlSections.Owner), out alreadyExisted);

            if (alreadyExisted && !isAdditionalOnly)
            {
                return;
            }

            // The file descriptor and the root's share descriptor are expanded with the same
            // isDirectory flag and settings, and the loop walks both results in step.
            var eFileSacUnexp = this.importConverter.PreExpand(new byte[][] { sd }, isDirectory, this.currentSettings);
            var eShareSacUnexp = this.importConverter.PreExpand(new byte[][] { this.currentRootSD }, isDirectory, this.currentSettings);

            var eFileSacExp = this.importConverter.ExpandDacl(eFileSacUnexp, isDirectory, this.currentSettings);
            var eShareSacExp = this.importConverter.ExpandDacl(eShareSacUnexp, isDirectory, this.currentSettings);

            IEnumerator<IConfRepSecurityEntry2> e1 = null;
            if (this.processDaclWithShareLevel)
            {
                e1 = eShareSacExp.GetEnumerator();
            }
            IConfRepSecurityEntry2 item2 = null;

            foreach (var item in eFileSacExp)
            {
                if (this.processDaclWithShareLevel)
                {
                    // With share-level processing, the share expansion must yield at least as many
                    // entries as the file expansion; running out throws InvalidOperationException
                    // after the debug assertion.
                    if (!e1.MoveNext())
                    {
                        System.Diagnostics.Debug.Assert(false, "share sac size must be the same as file sac size");
                        throw new InvalidOperationException();
                    }
                    item2 = e1.Current;
                }
                if (item.EntryResult[0] != EntryResult.Error) // skip error conditions
                {
                    // Omited entries become rows only in the root-descriptor pass
                    // (isAdditionalOnly); otherwise only Granted entries are written.
                    if (item.EntryResult[0] == EntryResult.Granted || (item.EntryResult[0] == EntryResult.Omited && isAdditionalOnly)) // skip unapplicable
                    {
                        SecurityIdentifier sid = new SecurityIdentifier(item.SID);
                        uint alId = WriteSidAlien(sidAliens, sid, this.sidFile);
                        this.shareSacFile.Write(alId);
                        this.shareSacFile.Write(sacAI);
                        this.shareSacFile.Write(item.PropertyFlagValue);
                        this.shareSacFile.Write(item.Calculated);

                        resourceDaclCount++;
                    }

                    // The second table receives entries that the file level omits but the share
                    // level grants at the same position; item2 is set in this iteration because
                    // processDaclWithShareLevel is true.
                    if ((this.processDaclWithShareLevel) && item.EntryResult[0] == EntryResult.Omited && item2.EntryResult[0] == EntryResult.Granted)
                    {
                        SecurityIdentifier sid = new SecurityIdentifier(item.SID);
                        uint alId = WriteSidAlien(sidAliens, sid, this.sidFile);
                        this.shareResourceSacFile.Write(alId);
                        this.shareResourceSacFile.Write(sacAI);
                        this.shareResourceSacFile.Write(item.PropertyFlagValue);
                        this.shareResourceSacFile.Write(item.Calculated);

                        resourceSaclCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Patches counts into earlier placeholders: for each offset it writes a zero byte and the
        /// uint count, 5 bytes, then seeks back to the end so later appends do not overwrite data.
        /// An empty map leaves the position untouched.
        /// </summary>
        private void UpdateCounters(BinaryWriter totWriter, IDictionary<ulong, uint> counts)
        {
            if (counts.Count == 0)
            {
                return;
            }
            foreach (var item in counts)
            {
                totWriter.Seek(item.Key, SeekOrigin.Begin);
                totWriter.Write((byte)0);
                totWriter.Write(item.Value);
            }
            totWriter.Seek(0, SeekOrigin.End);
        }

        private static uint GetAlienID(IDictionary<SidWrapper, uint> sDescriptions, SecurityIdentifier sid)
        {
            bool alreadyExisted;
            return GetGeneralAlienId(sDescriptions, new SidWrapper(sid), out alreadyExisted);
        }

        private static uint GetAlienID(IDictionary<SdWrapper, uint> sDescriptions, byte[] bSd, out bool alreadyExisted)
        {
            var sw = new SdWrapper(bSd);

            return GetGeneralAlienId(sDescriptions, sw, out alreadyExisted);
        }

        /// <summary>
        /// Returns the existing id or assigns Count+1; ids start at 1 and stay contiguous because
        /// nothing is removed. Interning A, B, A yields 1, 2, 1 with alreadyExisted false, false,
        /// true.
        /// </summary>
        private static uint GetGeneralAlienId<T>(IDictionary<T, uint> sDescriptions, T sw, out bool alreadyExisted)
        {
            uint alId;

            alreadyExisted = (sDescriptions.TryGetValue(sw, out alId));
            if (!alreadyExisted)
            {
                alId = (uint)sDescriptions.Count + 1;

                sDescriptions.Add(sw, alId);
            }
            return alId;
        }

        /// <summary>
        /// CreateNew makes this throw if the aces file already exists; the writer is disposed
        /// either way.
        /// </summary>
        private void FinalizeFilesWithAces(string fileName, IDictionary<SdWrapper, uint> sDescriptions)
        {
            using (var writer = new BinaryWriter(new FileStream(fileName, FileMode.CreateNew)))
            {
                FinalizeFilesWithAces(writer, sDescriptions);
            }
        }

        /// <summary>
        /// Layout: uint version 2, uint count, then per descriptor an int byte length, the raw
        /// bytes and its uint id.
        /// </summary>
        private static void FinalizeFilesWithAces(BinaryWriter file, IDictionary<SdWrapper, uint> sDescriptions)
        {
            file.Write((uint)2);
            file.Write((uint)sDescriptions.Count);
            foreach (var item in sDescriptions)
            {
                byte[] row = item.Key.BinSd;
                file.Write(row.Length);
                file.Write(row);
                file.Write(item.Value);
            }
        }

        /// <summary>
        /// 12-byte child-sequence header, uint sign and FILETIME timestamp, written with the same
        /// seek-and-restore pattern.
        /// </summary>
        private static void WriteWdiFinalHeader(BinaryWriter writer, uint sign, DateTime timestamp)
        {
            long prevOffset = writer.BaseStream.Position;
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write(sign);
            writer.Write(timestamp.ToFileTimeUtc());
            if (prevOffset != 0)
            {
                writer.Seek(prevOffset, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Fixed 57-byte record: ulong creation time, directory byte, uint attributes, four longs
        /// of time, a zero ulong and the uint descriptor id. All numeric properties are parsed as
        /// hexadecimal, and a missing or malformed value throws.
        /// </summary>
        private static void WriteFsDescr(BinaryWriter writer, FSObject fsObject, bool isDirectory, uint saclAlienId)
        {
            // Directories store 0 for creation time; files store the parsed value as is, without
            // the epoch shift applied to the other times.
            writer.Write(isDirectory ? (ulong)0 : ulong.Parse(fsObject.GetPropValue(TechnicalResources.AlienTimeCreated), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
            writer.Write((byte)(isDirectory ? 1 : 0));
            writer.Write(uint.Parse(fsObject.GetPropValue(TechnicalResources.AlienFileAttributes), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));

            // The null slot writes 0, which keeps four time fields in every record.
            string[] timestampNames = new string[] { TechnicalResources.AlienTimeAcessed, null, TechnicalResources.AlienTimeLogged, TechnicalResources.AlienTimeModified };

            for (int i = 0; i < timestampNames.Length; i++)
            {
                long time = 0;
                if (timestampNames[i] != null)
                {
                    // Subtracting dateToInt0 moves a tick count from DateTime's epoch to the
                    // FILETIME epoch, so a parsed value equal to dateToInt0 is written as 0.
                    time = long.Parse(fsObject.GetPropValue(timestampNames[i]), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture) - dateToInt0;
                }
                writer.Write(time);
            }
            // Zero-filled field that keeps the record at its fixed size before the descriptor id.
            writer.Write((ulong)0);
            writer.Write(saclAlienId);
        }

        /// <summary>
        /// FileFirstComparer sets the order in which TreeState sees paths. The sorter spills to
        /// tempDir through FastSerializer2 and sizes items with FsObjectSizeProvider, and the
        /// caller disposes the returned input.
        /// </summary>
        private ExternalSorter<FSObject>.ISortedInput GetSortedInput(IInputProvider<FSObject> objects, string tempDir)
        {
            var sorter = new ExternalSorter<FSObject>(3000000, new FileFirstComparer(), new FsObjectSizeProvider(), new FastSerializer2<FSObject>());
            return sorter.GetSortedInput(tempDir, objects);
        }

        /// <summary>
        /// Guards ConvertToAlien; it is per instance, so it only serializes calls on the same
        /// object.
        /// </summary>
        object lockObj = new object();

        /// <summary>
        /// Equals the size of the counter placeholders in the data file: one zero byte plus a uint
        /// count.
        /// </summary>
        internal const int ChildSeqLength = 5;

        private string m_workingDirectory;
        ImportConverter importConverter;
        ImportInfo currentSettings;
        private TreeState currentTreeState;
        private DateTime timestamp;
        private string currentRootGuid;
        string snapshotDir;
        string currentRoot;
        SharePath currentSharePath;
        /// <summary>
        /// Binary share-level descriptor of the current root, used as the share side of every
        /// expansion in ProcessDacl.
        /// </summary>
        byte[] currentRootSD;
        /// <summary>
        /// Number of roots started so far; it becomes the root count in the index, DHT and SAC
        /// headers.
        /// </summary>
        uint currentRootInd;
        bool processDacl;
        bool processDaclWithShareLevel;

        BinaryWriter curDescrWriter;
        BinaryWriter curDescrChildSeqWriter;

        /// <summary>
        /// Maps each descriptor to its per-root id; it is replaced for each root and written to
        /// that root's aces file.
        /// </summary>
        Dictionary<SdWrapper, uint> sdDescriptionsPerSnapshot;
        /// <summary>
        /// Maps each owner-plus-DACL descriptor to its conversion-wide id, the sacAI written in
        /// share rows and DHT records.
        /// </summary>
        Dictionary<SdWrapper, uint> sdAliens;
        /// <summary>
        /// Maps each SID to its id in the SID file; shared by accounts, owners, groups and ACE
        /// trustees.
        /// </summary>
        IDictionary<SidWrapper, uint> sidAliens;

        BinaryWriter wdiFile;

        /// <summary>
        /// Maps the UNC path of each share path to its SharePath, so root paths can be matched to
        /// their share.
        /// </summary>
        IDictionary<string, SharePath> TreeStates;

        BinaryWriter sidFile;
        BinaryWriter dhtFile;
        BinaryWriter sacFile;
        BinaryWriter shareSacFile;
        BinaryWriter shareResourceSacFile;

        /// <summary>
        /// Row counts of the share and share-resource files, written into their headers at the end.
        /// </summary>
        ulong resourceDaclCount;
        ulong resourceSaclCount;

        /// <summary>
        /// Ticks of the FILETIME epoch, 504911232000000000; FILETIME and DateTime ticks are both
        /// 100 ns, so subtracting this converts between the two epochs.
        /// </summary>
        static long dateToInt0 = DateTime.FromFileTimeUtc(0).Ticks;
    }
}
