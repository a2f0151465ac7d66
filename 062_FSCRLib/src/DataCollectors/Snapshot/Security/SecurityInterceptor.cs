/*
 * Reads each scanned object's security descriptor and returns it in binary form. Depending on the
 * tune mode, it also checks the SACL against the audit expected for the object's tree position, or
 * rewrites it. ProcessSecurity calls GetSecurity, which opens the object with every section except
 * the filtered ones, falls back to reading without the SACL when the audit privilege is missing,
 * and records what was left out in a Filtering value. In Append and Overwrite, ProcessAccess asks
 * the SystemAclTuner2 for a new SACL and writes it when it differs. In Check, CheckBySddl reports
 * missing entries, and Append and Check both look for unnecessary ones. Failures while tuning or
 * checking go to the ErrorHandler2 instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FSCRLib.UFunctions;
using System.Security.AccessControl;
using FSCRLib.DataCollectors.Snapshot.File;
using FSCRLib.ShareAnalysis;
using FSCRLib.DataCollectors.Snapshot.Folder;
using EllaVan.Logging;
using System.ComponentModel;
using FSCRLib.Shared;

namespace FSCRLib.DataCollectors.Snapshot.Security
{
    class SecurityInterceptor
    {
        /// <summary>
        /// None only reads. Check reports missing and unnecessary audit. Append rewrites the SACL
        /// and reports unnecessary entries. Overwrite rewrites it after dropping callback alarm
        /// ACEs.
        /// </summary>
        internal enum TuneMode
        {
            None,
            Check,
            Append,
            Overwrite
        };

        /// <summary>
        /// Win32 ERROR_PRIVILEGE_NOT_HELD, raised when reading the SACL without the needed
        /// privilege; GetSecurity then retries without the audit section.
        /// </summary>
        private const int ErrorPrivilegeNotHeld = 1314;

        private SystemAclTuner2 aceInfo;
        private ErrorHandler2 errorHandler;
        private AccessControlSections sacSections;

        private TuneMode mode ;

        internal TuneMode Mode
        {
            get { return  this.mode; }
        }

        private TreePathConverter dirPath;

        /// <summary>
        /// Callback alarm ACE types; in Overwrite mode they are left out of the SACL copy handed to
        /// the tuner.
        /// </summary>
        private readonly List<AceType> incorrectAceList = new List<AceType>
        {
            AceType.AccessAlarmCallback,
            AceType.AccessAlarmCallbackObject,
            AceType.SystemAlarmCallback,
            AceType.SystemAlarmCallbackObject
        };

        /// <summary>
        /// Sections to skip when reading; GetSecurity reads all others and sets the matching
        /// Filtering bits.
        /// </summary>
        public AccessControlSections FilteredAcSections { get { return this.sacSections; } set { this.sacSections = value; } }

        /// <summary>
        /// Opens the object for the given sections; GetSecurity disposes the returned FileSecurityU
        /// in its finally block.
        /// </summary>
        public static FileSecurityU OpenSecurity(String filePath, AccessControlSections sacSections, bool forFolder)
        {
            FileSecurityU access = new FileSecurityU(filePath, sacSections, forFolder);
            var sd = access.RawSd;
            return access;
        }

        /// <summary>
        /// Treats a null SACL and an empty one as equal, then compares the two as sets. With equal
        /// counts, the ACEs of both go into one dictionary, and the SACLs match when the number of
        /// keys equals the first list's count. For example, {A,B} against {B,A} gives 2 keys and is
        /// equal, while {A,B} against {A,C} gives 3 and is not; order is ignored.
        /// </summary>
        private bool EqualSecurity(RawAcl sacl1, RawAcl sacl2)
        {
            if (sacl1 == null && sacl2 == null)
                return true;

            if (sacl1 == null && sacl2.Count == 0)
                return true;

            if (sacl2 == null && sacl1.Count == 0)
                return true;

            if (sacl1 == null || sacl2 == null)
                return false;

            if (sacl1.Count != sacl2.Count)
                return false;

            // GenericAce compares by its binary form, so equal ACEs from the two lists land on one
            // key.
            Dictionary<GenericAce, bool> aceDict = new Dictionary<GenericAce, bool>();
            var enumerator = sacl1.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var ace = enumerator.Current ;
                aceDict[ace] = true;
            }
            enumerator = sacl2.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var ace = enumerator.Current;
                aceDict[ace] = true;
            }
            return aceDict.Count == sacl1.Count;
        }

        /// <summary>
        /// Computes the SACL the object should have and writes it only when it differs from the
        /// current one or the SACL control flags are not in the wanted state. Returns the
        /// descriptor bytes reflecting the result. Throws ArgumentException if the descriptor was
        /// opened without the audit section.
        /// </summary>
        private byte[] ProcessAccess(FileSecurityU securityAccess, SystemAclTuner2 realtimeService, AceKeeper.TreeType treeType, AceKeeper.FileType fileType, bool isContainerInherit)
        {
            if ((securityAccess.AcSections & AccessControlSections.Audit) == 0)
                throw new ArgumentException();
            RawSecurityDescriptor rawDesc = null;

            rawDesc = securityAccess.RawSd;
            RawAcl saclCloned = rawDesc.SystemAcl;
            if (saclCloned != null)
            {
                // Overwrite starts from a new SACL without callback alarm ACEs; each kept ACE goes
                // to index 0, so the copy holds them in reverse order. In other modes the tuner
                // gets the current SACL object as is, or null when there is none.
                if  (this.mode == TuneMode.Overwrite)
                {
                    saclCloned = new RawAcl(rawDesc.SystemAcl.Revision, 0);
                    var enumer = rawDesc.SystemAcl.GetEnumerator();
                    while (enumer.MoveNext())
                    {
                        var ace = enumer.Current;
                        if (!this.incorrectAceList.Contains(ace.AceType))
                            saclCloned.InsertAce(0, ace);
                    }
                }
            }
             
            RawAcl saclNew = realtimeService.GetNewAudit(saclCloned, treeType, fileType, isContainerInherit);
            ControlFlags ctrlFlag;
            ctrlFlag = ControlFlags.SystemAclPresent | ControlFlags.SystemAclAutoInherited;
            ctrlFlag |= ControlFlags.SystemAclAutoInheritRequired;

            // The flag test is true unless, of the three flags, exactly SystemAclPresent and
            // SystemAclAutoInherited are set. So a missing flag, or a set
            // SystemAclAutoInheritRequired, also forces a write.
            if (!this.EqualSecurity(rawDesc.SystemAcl, saclNew) || (ctrlFlag & rawDesc.ControlFlags) != (ctrlFlag & ~ControlFlags.SystemAclAutoInheritRequired))
            {
                // The change is written to the object and then mirrored into rawDesc, so the
                // returned bytes show the new SACL and flags.
                securityAccess.SetSystemAcl(saclNew, ctrlFlag, ctrlFlag);
                rawDesc.SetFlags(rawDesc.ControlFlags | ctrlFlag);
                rawDesc.SystemAcl = saclNew;
            }
            return ConvertSecurity(rawDesc);
        }

        /// <summary>
        /// For a reparse point, the descriptor read with isSymlink set is returned along with its
        /// filtering. A second read with isSymlink cleared also runs the tuning and checks, but its
        /// bytes and filtering are dropped.
        /// </summary>
        public byte[] ProcessSecurity(Details dtl, ref uint offset, out Filtering filtering)
        {
            byte[] security = null;
            filtering = Filtering.None;
            if (((int)dtl.Attributes & (int)System.IO.FileAttributes.ReparsePoint) > 0)
            {
                security = this.GetSecurity(dtl.FullPath, dtl.DetailsType, true, ref offset, out filtering);
                // The caller's offset is reset to 0 as well, so the second pass treats the object
                // as the Direct root.
                offset = 0;
                Filtering filtering1 ;
                this.GetSecurity(dtl.FullPath, dtl.DetailsType, false, ref offset, out filtering1);
            }
            else
            { 
                security = this.GetSecurity(dtl.FullPath, dtl.DetailsType, false, ref offset, out filtering);
            }
            return security;
        }
        
        /// <summary>
        /// The resulting Filtering value covers both the configured filter and any audit section
        /// that could not be read. Any Win32 error other than a missing privilege propagates, and
        /// the FileSecurityU is disposed in every case.
        /// </summary>
        private byte[] GetSecurity(string filePath, DetailsType detailType, bool isSymlink, ref uint offset, out Filtering filtering)
        {
            Win32Exception ex = null;
            FileSecurityU securityAccess = null;

            // Reads every section except the filtered ones; for example, filtering only Audit
            // leaves Access, Owner and Group.
            AccessControlSections sections = (AccessControlSections)((int)AccessControlSections.All & ~(int)this.sacSections);
            filtering = Filtering.None;
            if (((int)this.sacSections & ((int)AccessControlSections.Access | (int)AccessControlSections.Owner | (int)AccessControlSections.Group)) > 0)
            { 
                filtering |= Filtering.DaclFiltered;
            }
            if (((int)this.sacSections & (int)AccessControlSections.Audit) > 0)
            {
                filtering |= Filtering.SaclFiltered;
            }
            securityAccess = null;
            try
            {
                try
                {
                    securityAccess = OpenSecurity(filePath, sections, isSymlink);
                }
                catch (Win32Exception err)
                {
                    ex = err;
                    // Audit is dropped from the sections before the error code is checked, so the
                    // retry reads the rest without it.
                    int tmpSections = (int)sections & ~(int)AccessControlSections.Audit;
                    sections = (AccessControlSections)tmpSections;
                    if (err.NativeErrorCode == ErrorPrivilegeNotHeld)
                    {
                        securityAccess = OpenSecurity(filePath, sections, isSymlink); ;
                        // The missing privilege is reported but not thrown, and the SACL counts as
                        // filtered.
                        this.errorHandler.ProceedError(ex, this.dirPath.ConvertToFirstPath(filePath));
                        filtering |= Filtering.SaclFiltered;
                    }
                    else
                        throw;
                }

                // These bytes are returned when no tuning happens; ProcessAccess may replace them
                // with the rewritten descriptor.
                byte[] security = ConvertSecurity(securityAccess.RawSd); 
                if ((sections & AccessControlSections.Audit) == 0)
                    return security;

                // isContainerInherit is set from the descriptor's SystemAclProtected flag.
                bool isContainerInherit = (securityAccess.RawSd.ControlFlags & ControlFlags.SystemAclProtected) > 0;
                try
                {
                    if (this.mode == TuneMode.Overwrite || this.mode == TuneMode.Append)
                    {
                        security = this.ProcessAccess(securityAccess, this.aceInfo, GetTreeType(offset), this.ConvertBrowseTypeToFileType(detailType), isContainerInherit);
                    }
                    else if (this.mode == TuneMode.Check)
                    {
                        this.CheckBySddl(this.dirPath.ConvertToFirstPath(filePath), securityAccess.RawSd, GetTreeType(offset), this.ConvertBrowseTypeToFileType(detailType));
                    }
                }
                catch (IncorrectAuditException ex1)
                {
                    // The audit exception carries its own path, so it is reported directly, while
                    // other failures are reported with the converted path. Neither kind stops the
                    // call from returning bytes.
                    this.errorHandler.ProceedError(ex1);
                }
                catch (Exception ex1)
                {
                    this.errorHandler.ProceedError(ex1, this.dirPath.ConvertToFirstPath(filePath));
                }

                // Append and Check also look for audit entries beyond what is expected; Overwrite
                // skips this check.
                if (this.mode == TuneMode.Append || this.mode == TuneMode.Check)
                {
                    try
                    {
                        this.CheckBySddlUnnecessary(this.dirPath.ConvertToFirstPath(filePath), securityAccess.RawSd, GetTreeType(offset), this.ConvertBrowseTypeToFileType(detailType));
                    }
                    catch (UnnecessaryAuditException ex1)
                    {
                        this.errorHandler.ProceedError(ex1);
                    }
                    catch (Exception ex1)
                    {
                        this.errorHandler.ProceedError(ex1, this.dirPath.ConvertToFirstPath(filePath));
                    }
                }
                return security;
            }
            finally
            {
                if (securityAccess != null)
                    securityAccess.Dispose();
            }
        }

        /// <summary>
        /// Direct when the path equals the analyzed directory; Child when it matches the parent of
        /// analyzedDir under ShareHelper's comparison; otherwise Leaf.
        /// </summary>
        private AceKeeper.TreeType RefreshTreeType(string fileName, string analyzedDir)
        {
            if (fileName == analyzedDir)
                return AceKeeper.TreeType.Direct;
            if (ShareHelper.CheckDereferencedPathEquality(FileInfoU.GetParent(analyzedDir), fileName))
                return AceKeeper.TreeType.Child;
            return AceKeeper.TreeType.Leaf;
        }

        /// <summary>
        /// Maps depth below the root to a tree position: 0 is Direct, 1 is Child, and any larger
        /// offset, such as 5, is Leaf.
        /// </summary>
        internal static AceKeeper.TreeType GetTreeType(uint offset)
        {
            if (offset == 0)
                return AceKeeper.TreeType.Direct;
            if (offset == 1)
                return AceKeeper.TreeType.Child;
            return AceKeeper.TreeType.Leaf;
        }

        /// <summary>
        /// Only DetailsType.File maps to File; every other type counts as Folder.
        /// </summary>
        private  AceKeeper.FileType ConvertBrowseTypeToFileType(DetailsType browseType)
        {
            if (browseType == DetailsType.File)
                return AceKeeper.FileType.File;
            return AceKeeper.FileType.Folder;
        }

        /// <summary>
        /// A first pass over the raw SACL lists expected ACEs that were not found. Only if it
        /// reports some does the effective comparison run, and whatever that still reports is
        /// thrown as IncorrectAuditException with the audit section in SDDL.
        /// </summary>
        private void CheckBySddl(string fullPath, RawSecurityDescriptor sd, AceKeeper.TreeType treeType, AceKeeper.FileType fileType)
        {
            var collection = aceInfo.CheckExisting(sd.SystemAcl, treeType, fileType);
            if (collection.Count > 0)
            {
                collection = aceInfo.CheckExistingEffective2(sd, treeType, fileType);
            }
            if (collection.Count > 0)
            {
                throw new IncorrectAuditException(fullPath, fileType == AceKeeper.FileType.Folder,
                    sd.GetSddlForm(AccessControlSections.Audit), collection);
            }
        }

        /// <summary>
        /// Same two-stage test for entries beyond the expected audit, thrown as
        /// UnnecessaryAuditException.
        /// </summary>
        private void CheckBySddlUnnecessary(string fullPath, RawSecurityDescriptor sd, AceKeeper.TreeType treeType, AceKeeper.FileType fileType)
        {
            var collection = aceInfo.CheckExistingUnnecessary(sd.SystemAcl, treeType, fileType);
            if (collection.Count > 0)
            {
                collection = aceInfo.CheckExistingEffectiveUnnecessary2(sd, treeType, fileType);
            }
            if (collection.Count > 0)
            {
                
                throw new UnnecessaryAuditException(fullPath, fileType == AceKeeper.FileType.Folder,
                    sd.GetSddlForm(AccessControlSections.Audit), collection);
                
            }

            
        }
       
        /// <summary>
        /// Serializes the whole descriptor into a new array sized by BinaryLength.
        /// </summary>
        public static byte[] ConvertSecurity(RawSecurityDescriptor rsd)
        {
            byte[] bytes = null;
            {
                bytes = new byte[rsd.BinaryLength];
                rsd.GetBinaryForm(bytes, 0);
            }
            return bytes;
        }
    }
}
