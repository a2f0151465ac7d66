/*
 * Reads a compressed system snapshot file line by line and turns each parsed WMI object line into
 * ScObject records, after audit filtering and rule expansion. SnapshotFileReader keeps the
 * directory, file descriptor, audit flags and an optional open wrapper, and passes them to a new
 * nested conveyer on each CreateInput call. The conveyer opens the stream on the first Read,
 * decodes text as UTF-16, skips lines starting with "[" or "%", and queues the objects built from
 * one line. Read drains that queue before reading more lines, and returns null once no remaining
 * line yields objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Ellavan.Common.Compression;

using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Filters;
using SCMLib.EventAnalysis.Rules;
using SCMLib.ServerSessions;
using SCMLib.Streams.Util;
using SCMLib.WMIObjects;
using SCMLib.TaskInfo.Version3;
using WMISCMValueType = PrivaLio.DataBase.WMISCMValueType;

namespace SCMLib.EventAnalysis
{
	/// <summary>
	/// Supplies snapshot readers: it holds only configuration, and each conveyer it creates does
	/// the file access.
	/// </summary>
	public class SnapshotFileReader : IInputProvider<ScObject>
	{
        private readonly SystemSnapshotFile m_snapshotFile;
        private readonly string             m_snapshotDir;
        private readonly AuditType          m_auditFlags;
        /// <summary>
        /// Not readonly because the FileOpenWrapper property can replace it after construction;
        /// null is allowed.
        /// </summary>
        private Action<Action>              m_fileOpenWrapper;


        public SnapshotFileReader(string snapshotDir, SystemSnapshotFile snapshotFile, AuditType auditFlags, Action<Action> fileOpenWrapper = null)
        {
            m_snapshotDir = snapshotDir;
            m_snapshotFile = snapshotFile;
            m_auditFlags = auditFlags;
            FileOpenWrapper = fileOpenWrapper;
        }

        /// <summary>
        /// Single-pass reader over one snapshot file that owns its stream, reader, parser, filters
        /// and buffered results.
        /// </summary>
        private sealed class DisposableSnapshotFileConveyer : DisposableInputConveyer<ScObject>
        {
            private readonly AuditFilter1 m_filter;
            private readonly AuditFilter2 m_filter2;

            private WMIParser           m_parser = new WMIParser(null, Funcs.GetVersion());
            private readonly SystemSnapshotFile m_snapshotFile;
            private readonly string m_snapshotDir;

            private Stream m_stream;
            private StreamReader m_reader;
            /// <summary>
            /// Gates EnsureOpenFile so the file is opened once; FlushOutput clears it so a later
            /// Read opens the file again.
            /// </summary>
            private bool m_opened;
            private readonly RuleDictionary m_ruleDict;

            /// <summary>
            /// Holds the remaining objects from the last line that produced any, handed out one per
            /// Read.
            /// </summary>
            private Queue<ScObject> m_objects = new Queue<ScObject>();
            private readonly Action<Action> m_fileOpenWrapper;


            public DisposableSnapshotFileConveyer(string snapshotDir, SystemSnapshotFile snapshotFile, AuditType auditFlags, Action<Action> fileOpenWrapper)
            {
                m_snapshotDir = snapshotDir;
                m_snapshotFile = snapshotFile;
                // A null wrapper becomes one that just runs the action, so EnsureOpenFile can
                // always call it.
                m_fileOpenWrapper = fileOpenWrapper ?? (x => x());

                m_ruleDict = RuleSet.GetSitRuleHSet();
                AuditSet auditSet = AuditSet.GetSitAuditSet();

                m_filter = new AuditFilter1(null, auditSet, auditFlags, new List<string>());
                m_filter2 = new AuditFilter2(auditFlags);
            }

            private void EnsureOpenFile()
            {
                if (!m_opened)
                {
                    string path = Funcs.Combine(m_snapshotDir, m_snapshotFile.FileName);
                    switch (m_snapshotFile.FileType)
                    {
                        case SnapshotFileType.File:
                            // m_stream is assigned inside the callback, so it is set only when the
                            // wrapper actually runs the action.
                            m_fileOpenWrapper(()=> m_stream = new GZipStream(path, CompressionMode.Decompress, CompressionLevel.Default));
                            break;
                        case SnapshotFileType.Archive:
                            m_fileOpenWrapper(()=>
                                {
                                    m_stream = new ZipArchiveStream(path, CompressionMode.Decompress, true);
                                    // Moves the archive to its first entry; only that entry is
                                    // read.
                                    var zipEntry = ((ZipArchiveStream)m_stream).GetNextEntry();

                                    // An archive with no entries, or whose first entry is a
                                    // directory, cannot be read as a snapshot; m_stream is already
                                    // assigned, so Dispose still releases it.
                                    if (zipEntry == null || zipEntry.IsDirectory)
                                    {
                                        throw new ArgumentException();
                                    }
                                });
                            break;
                        default:
                            throw new ArgumentException(String.Format("InvalidSnapshot - Unknown SnapshotFileType {0}", m_snapshotFile.FileType));
                    }

                    // Encoding.Unicode is UTF-16 little-endian.
                    m_reader = new StreamReader(m_stream, Encoding.Unicode);

                    // Set only after the reader exists, so if opening throws, the next Read tries
                    // to open the file again.
                    m_opened = true;
                }
            }

            /// <summary>
            /// Reads lines until one yields a non-empty collection and returns it, leaving the
            /// reader just after that line; at end of file it returns an empty list. For example,
            /// "[x]", "%y", then an object line giving two objects returns those two.
            /// </summary>
            private ICollection<ScObject> TryReadPortion(int fileType)
            {
                ICollection<ScObject> scObjects = null;
                for (string strObj = m_reader.ReadLine(); strObj != null; strObj = m_reader.ReadLine())
                {
					// A line can succeed yet yield an empty collection when the audit filter drops
					// it; the loop then moves on.
					if (TryProcessString(strObj, out scObjects) && scObjects.Count > 0)
                    {
                        return scObjects;
                    }
                    continue;
                }
                return new List<ScObject>();
            }

            private bool TryProcessString(string line, out ICollection<ScObject> scObjects)
            {
                scObjects = null;
                try
                {
                    var trimmed = line.Trim();
                    line = trimmed;

                    // On an empty trimmed line Substring throws, the catch below traces it, and
                    // the line is skipped.
                    if (line.Substring(0, 1) == "[")
                    {
                        return false;
                    }
                    else if (line.Substring(0, 1) == "%")
                    {
                        return false;
                    }

					WMIObject wmiObj = WMIObject.ReadFromLine(line);

                    scObjects = ProcessWmiObject(WMIChangeBuilder.ConvertWmiObjToScEvent(wmiObj), wmiObj);
                    // Returns true even for an empty collection; the caller checks Count.
                    return scObjects != null;
                }
                catch (Exception ex)
                {
                    // Any failure in parsing, converting, filtering or building is traced with the
                    // line text, and the line is skipped rather than stopping the read.
                    Tracer.TraceFormatInfo("Error reading snapshot file line {0}, exception: {1}", line, ex);
                    return false;
                }
            }

            /// <summary>
            /// Filters one event, expands it through the rule set and merges the results by
            /// ObjectPath, so several changes to one path become one ScObject whose details
            /// accumulate.
            /// </summary>
            private ICollection<ScObject> ProcessWmiObject(ScEvent wmiChange, WMIObject wmiObj)
            {
                var processedChanges = new Dictionary<string, ScObject>();

                var change = new ExtChange { Change = wmiChange };
                // Mangle may replace change through ref; false drops the whole object, returning
                // an empty collection.
                if (!m_filter.Mangle(ref change, wmiObj))
                {
                    return processedChanges.Values;
                }

                foreach (var extChange in WMIChangeBuilder.ProcessChanges(m_ruleDict, m_parser, change, wmiObj, null))
                {
                    // The rule flag is nullable: only an explicit false skips the change, while
                    // null or true let it through.
                    if (extChange.Rule != null && extChange.Rule.flags != null && !(bool)extChange.Rule.flags)
                    {
                        continue;
                    }

                    if (m_filter2.Filter(extChange))
                    {
                        string path = extChange.Change.ObjectPath;
                        ScObject scObject;
                        // Grouped by ObjectPath, though the stored ObjectPath may be the local
                        // path set below.
                        if (!processedChanges.TryGetValue(extChange.Change.ObjectPath, out scObject))
                        {
                            scObject = new ScObject();
                            processedChanges.Add(extChange.Change.ObjectPath, scObject);
                        }
                        if (extChange.Change.ObjectPathLocal != null)
                        {
                            path = extChange.Change.ObjectPathLocal;
                        }

                        // Overwritten by each change for the same key, so the last change's path
                        // and type win.
                        scObject.ObjectPath = path;
                        scObject.ObjectType  = extChange.Change.ObjectType;

                        // Only PropertyChange details become properties; other detail kinds are
                        // ignored.
                        foreach (IScDetail scDetail in extChange.Change.Details)
                        {
                            PropertyChange change2 = scDetail as PropertyChange;
                            if (change2 != null)
                            {
                                ScObjectProperty scProp = new ScObjectProperty();
                                scProp.Name = change2.Name;
                                // InternalName is filled only for Virtual or NotManaged rule
                                // property types and is otherwise left unset.
                                if (extChange.Rule.propertyType == WMISCMValueType.Virtual || extChange.Rule.propertyType == WMISCMValueType.NotManaged)
                                {
                                    scProp.InternalName = extChange.Rule.PropertyName;
                                }
                                scProp.Value = change2.NewValue;

                                scObject.Details.Add(scProp);
                            }
                        }
                    }
                }

                return processedChanges.Values;
            }

            /// <summary>
            /// Opens the file if needed, refills the queue from the next productive line when it is
            /// empty, and returns null at the end of the file.
            /// </summary>
            public override ScObject Read()
            {
                EnsureOpenFile();

                if (m_objects.Count == 0)
                {
                    m_objects = new Queue<ScObject>(TryReadPortion((int)m_snapshotFile.FileType));
                    if (m_objects.Count == 0)
                    {
                        return null;
                    }
                }
                return m_objects.Dequeue();
            }

            /// <summary>
            /// Releases the reader and stream and marks the file closed; the next Read reopens it
            /// from the start, but objects still queued are returned first.
            /// </summary>
            public void FlushOutput()
            {
                Dispose();
                m_opened = false;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (m_reader != null)
                    {
                        m_reader.Dispose();
                    }

                    if (m_stream != null)
                    {
                        m_stream.Dispose();
                    }
                }
            }
        }

        #region IInputProvider Members

        public Action<Action> FileOpenWrapper
        {
            get { return m_fileOpenWrapper; }
            set { m_fileOpenWrapper = value; }
        }

        /// <summary>
        /// Each call builds an independent conveyer with its own file handle, parser and filters,
        /// using the wrapper set at that moment.
        /// </summary>
        public IDisposableInputConveyer<ScObject> CreateInput()
        {
            return new DisposableSnapshotFileConveyer(m_snapshotDir, m_snapshotFile, m_auditFlags, FileOpenWrapper);
        }

        #endregion

        /// <summary>
        /// Union of six ReportFlags values cast to AuditType bits.
        /// </summary>
        private static readonly AuditType s_individualReportAuditTypes = (AuditType)ReportFlags.General | (AuditType)ReportFlags.Software | (AuditType)ReportFlags.Services | (AuditType)ReportFlags.LUG | (AuditType)ReportFlags.FileShares | (AuditType)ReportFlags.ScheduledTasks;
    }
}
