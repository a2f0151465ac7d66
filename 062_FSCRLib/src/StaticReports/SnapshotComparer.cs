/*
 * Finds the differences between an old and a new file-system snapshot by merging their records in
 * a single pass. Each session's first snapshot is a compressed file under tempPath whose first
 * entry holds one text line per object, and each line is parsed into an FSObject. Both files must
 * be sorted by path, ordinal and case-insensitive, or the merge pairs records wrongly. Paths found
 * only in the old snapshot (reportSession) are written as Remove, and paths found only in the new
 * one (baseSession) are written as Modify. Paths in both go to CompareRecords, which checks
 * attributes and, if enabled, security rules. Diffs go to the caller's accumulator as soon as they
 * are found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.ServerSessions.Version2;
using FSCRLib.Streams.Util;
using Ellavan.Common.Compression;

namespace FSCRLib.StaticReports
{
    internal class SnapshotComparer
    {
        /// <summary>
        /// These flags decide whether CompareRecords inspects access rules (DACL) and audit rules
        /// (SACL) for objects whose attributes match.
        /// </summary>
        bool compareDACL;
        bool compareSACL;

        public SnapshotComparer(bool compareDACL,bool compareSACL)
        {
            this.compareDACL = compareDACL;
            this.compareSACL = compareSACL;
        }

        public void CompareSnapshots(ServerSession reportSession, ServerSession baseSession, 
            string tempPath, AccountTable validAccounts, Accumulator<SnapDiff> output)
        {
            // baseSession is required and supplies the new snapshot; reportSession may be null or
            // have no snapshots, in which case every new record is reported.
            if (baseSession == null || baseSession.FileSystemSnapshots.Count == 0)
            {
                throw new ArgumentException("server session can't be null");
            }


            // Only the first snapshot of each session is read; any further snapshots are ignored.
            string baseSessionFsaFile = Funcs.Combine(tempPath, baseSession.FileSystemSnapshots[0].FileName);


            int baseFileType = baseSession.FileSystemSnapshots[0].FileType;


            string reportSessionFsaFile = null;

            // This default is used only when there is no old snapshot, and then no old line is
            // ever parsed with it.
            int reportFileType = (int)FSObject.FileTypes.REGULAR;


            if (reportSession != null && reportSession.FileSystemSnapshots.Count > 0)
            {
                reportSessionFsaFile = Funcs.Combine(tempPath, reportSession.FileSystemSnapshots[0].FileName);
                reportFileType = reportSession.FileSystemSnapshots[0].FileType;
            }
            else
            {
                Tracer.TraceFormatInfo("No earlier snapshot was found, all objects will be shown as newly created");
            }

            ZipArchiveStream basefile = null;
            ZipArchiveStream reportFile = null;


            System.IO.StreamReader reportStream = null, baseStream = null;

            try
            {
                FSObject base_line = null, report_line = null;

                // The names cross over here. The old snapshot from reportSession is opened as
                // basefile, read through reportStream and parsed into base_line; the new one from
                // baseSession goes through reportFile and baseStream into report_line.
                if (reportSessionFsaFile != null)
                {
                    basefile = new ZipArchiveStream(reportSessionFsaFile, CompressionMode.Decompress, true);
                    ZipArchiveEntry entry = basefile.GetNextEntry();

                    // The first entry must be a file holding the record lines; a missing entry or
                    // a directory aborts the comparison.
                    if (entry == null || entry.IsDirectory)
                    {
                        throw new ArgumentException();
                    }

                    // The reader detects the text encoding from a byte-order mark when one is
                    // present.
                    reportStream = new System.IO.StreamReader(basefile, true);

                    base_line = ReadLine(reportStream, reportFileType);
                }


                reportFile = new ZipArchiveStream(baseSessionFsaFile, CompressionMode.Decompress, true);
                ZipArchiveEntry entry_2 = reportFile.GetNextEntry();

                if (entry_2 == null || entry_2.IsDirectory)
                {
                    throw new ArgumentException();
                }

                baseStream = new System.IO.StreamReader(reportFile, true);

                report_line = ReadLine(baseStream, baseFileType);


                // Each pass consumes at least one record, so the loop ends once both readers reach
                // end of stream. Paths are compared ordinally ignoring case, which must match the
                // files' sort order. Example with old A, C and new B, C: A<B writes A as Remove;
                // C>B writes B as Modify; C=C goes to CompareRecords and both sides advance.
                while (true)
                {
                    if (base_line == null && report_line == null)
                    {
                        break;
                    }

                    // Once the old side is exhausted, every remaining new record is an addition,
                    // which is reported with ChangeType.Modify because this file uses no separate
                    // added type.
                    if (base_line == null && report_line != null)
                    {
                        //this is new file
                        output.Write(new SnapDiff(report_line, ChangeType.Modify, baseSession.Node));
                        report_line = ReadLine(baseStream, baseFileType);
                        continue;
                    }

                    if (base_line != null && report_line == null)
                    {
                        //this is removed file
                        output.Write(new SnapDiff(base_line, ChangeType.Remove, baseSession.Node));
                        base_line = ReadLine(reportStream, reportFileType);
                        continue;
                    }

                    if (base_line == null || report_line == null)
                        continue;

                    // compare strings lexicographically
                    int cmp = string.Compare(base_line.ObjectPath, report_line.ObjectPath,
                                             StringComparison.OrdinalIgnoreCase);

                    // if old < new
                    if (cmp < 0)
                    {
                        // old was earlier in the sorts so old must have been deleted
                        output.Write(new SnapDiff(base_line, ChangeType.Remove, baseSession.Node));

                        base_line = ReadLine(reportStream, reportFileType);
                    }
                    else if (cmp > 0)
                    {
                        // new must have been earlier in the sort, so new must have been added
                        output.Write(new SnapDiff(report_line, ChangeType.Modify, baseSession.Node));

                        report_line = ReadLine(baseStream, baseFileType);
                    }
                    else if (cmp == 0)
                    {
                        //check if records are equal
                        output.WriteRange(CompareRecords(base_line, report_line, validAccounts, baseSession.Node));

                        // Both sides advance after a match, so each shared path is compared
                        // exactly once.
                        base_line = ReadLine(reportStream, reportFileType);
                        report_line = ReadLine(baseStream, baseFileType);
                    }
                }
            }
            finally
            {
                // Disposing a StreamReader also closes the zip stream under it. The zip stream is
                // disposed directly only when its reader was never created, for example when the
                // entry check threw.
                if (reportStream != null)
                {
                    reportStream.Dispose();
                }
                else if (basefile != null)
                {
                    basefile.Dispose();
                }

                if (baseStream != null)
                {
                    baseStream.Dispose();
                }
                else if (reportFile != null)
                {
                    reportFile.Dispose();
                }
            }
        }


        /// <summary>
        /// Returns the diffs for one path present in both snapshots, with fso1 old and fso2 new.
        /// Any attribute difference reported by CompareTo yields exactly one Modify and skips the
        /// security checks. Otherwise, with DACL or SACL checking on, each qualifying rule of the
        /// new object adds its own Modify, so one object can appear several times. An empty list
        /// means nothing was reported.
        /// </summary>
        private List<SnapDiff> CompareRecords(FSObject fso1, FSObject fso2, AccountTable validAccounts, BaseNode node)
        {
            List<SnapDiff> snapDiffs = new List<SnapDiff>();

            //Compare the basic differneces of files
            if (fso1.CompareTo(fso2).Count > 0)
            {
                snapDiffs.Add(new SnapDiff(fso2, ChangeType.Modify, node));
            }
            else if (compareDACL || compareSACL)
            {
                //if the above comparison is equal then compare the security information
                FileSystemSecurity fss = FSObject.GetSecurity(fso2);

                if (this.compareDACL)
                {
                    // Both explicit and inherited rules are listed, with identities as SIDs, which
                    // makes the cast below valid.
                    foreach (FileSystemAccessRule fsar in fss.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                    {
                        // With no account table, every rule counts.
                        if (validAccounts == null)
                        {
                            snapDiffs.Add(new SnapDiff(fso2, ChangeType.Modify, node));
                            continue;
                        }
                        SecurityIdentifier sid = (SecurityIdentifier)fsar.IdentityReference;
                        // Account SIDs carry their own domain SID. Others, such as well-known
                        // built-in SIDs, have none and are looked up with the server's account
                        // domain SID instead.
                        if (sid.AccountDomainSid != null)
                        {
                            if (validAccounts.Contains(new AccountData(sid, sid.AccountDomainSid)))
                            {
                                snapDiffs.Add(new SnapDiff(fso2, ChangeType.Modify, node));
                            }
                            continue;
                        }
                        if (validAccounts.Contains(new AccountData(sid, node.ServerData.AccountDomainSid)))
                        {
                            snapDiffs.Add(new SnapDiff(fso2, ChangeType.Modify, node));
                        }
                    }
                }
                

                if (this.compareSACL)
                {
                    // Audit rules are filtered by account in the same way as the access rules
                    // above.
                    foreach (FileSystemAuditRule fsar in fss.GetAuditRules(true, true, typeof(SecurityIdentifier)))
                    {
                        if (validAccounts == null)
                        {
                            snapDiffs.Add(new SnapDiff(fso2, ChangeType.Modify, node));

                            continue;
                        }
                        SecurityIdentifier sid = (SecurityIdentifier)fsar.IdentityReference;

                        if (sid.AccountDomainSid != null)
                        {
                            if (validAccounts.Contains(new AccountData(sid, sid.AccountDomainSid)))
                            {
                                snapDiffs.Add(new SnapDiff(fso2, ChangeType.Modify, node));
                            }

                            continue;
                        }

                        if (validAccounts.Contains(new AccountData(sid, node.ServerData.AccountDomainSid)))
                        {
                            snapDiffs.Add(new SnapDiff(fso2, ChangeType.Modify, node));
                        }

                    }
                }
            }

            return snapDiffs;
        }

        /// <summary>
        /// Returns null at end of stream, which the merge treats as that side being exhausted; each
        /// line is parsed with its own snapshot's file type.
        /// </summary>
        static FSObject ReadLine(StreamReader stream, int fileType)
        {
            FSObject res = null;

            string line = stream.ReadLine();

            if (line != null)
            {
                res = new FSObject(line, fileType);
            }

            return res;
        }
    }
}
