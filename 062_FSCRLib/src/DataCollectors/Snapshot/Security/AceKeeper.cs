/*
 * Precomputes, for tree positions and file kinds, the audit ACEs that a given ACE list would yield
 * once inherited there, and sums such ACEs into per-SID effective access masks. InitAceList fills
 * a two-level dictionary keyed by TreeType and then FileType. For each bucket, UpdateAceFlags
 * picks one rule per position and kind; the rule decides whether an ACE reaches that bucket and
 * with which flags, and a rewritten copy is stored. GetAudit returns a bucket as it is, while
 * GetEffectiveAudit runs CalculateEffective over one. The constructor runs InitAceList on an empty
 * list, so the inner dictionaries and lists exist before any ACEs are added.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace FSCRLib.DataCollectors.Snapshot.Security
{
    class AceKeeper
    {
        public enum FileType
        {
            File = 1,
            Folder
        }

        /// <summary>
        /// Position of an object relative to the analyzed root: Direct is the root itself, Child
        /// one level below, Leaf anything deeper, matching how SecurityInterceptor.GetTreeType maps
        /// offsets 0, 1 and higher.
        /// </summary>
        public enum TreeType
        {
            Direct = 1,
            Child,
            Leaf = 4
        }

        /// <summary>
        /// Buckets of rewritten ACE copies, indexed first by tree position and then by file kind; a
        /// list holds only ACEs whose flags the matching rule accepted.
        /// </summary>
        private Dictionary<TreeType, Dictionary<FileType, ICollection<CommonAce>>> awl =
            new Dictionary<TreeType, Dictionary<FileType, ICollection<CommonAce>>>();

        public AceKeeper()
        {
            InitAceList(new List<CommonAce>());
        }

        /// <summary>
        /// Count of ACEs held for the root folder itself.
        /// </summary>
        public int RootFolderAceCount
        {
            get
            {
                return this.awl[TreeType.Direct][FileType.Folder].Count;
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes made by the caller alter this
        /// keeper's bucket.
        /// </summary>
        public ICollection<CommonAce> GetAudit(TreeType treeType, FileType fileType)
        {
            return this.awl[treeType][fileType];
        }

        public Dictionary<SecurityIdentifier, int> GetEffectiveAudit(TreeType treeType, FileType fileType, AuditFlags auditFlag)
        {
            return CalculateEffective(this.awl[treeType][fileType], auditFlag);
        }

        /// <summary>
        /// Adds to the existing buckets rather than replacing them: missing dictionaries and lists
        /// are created, and each ACE of aceList is appended to every bucket whose rule accepts it.
        /// </summary>
        public void InitAceList(ICollection<CommonAce> aceList)
        {
            foreach (TreeType treeType in Enum.GetValues(typeof(TreeType)))
            {
                if (!this.awl.ContainsKey(treeType))
                    this.awl[treeType] = new Dictionary<FileType, ICollection<CommonAce>>();
                foreach (FileType fileType in Enum.GetValues(typeof(TreeType)))
                {
                    if (!this.awl[treeType].ContainsKey(fileType))
                        this.awl[treeType][fileType] = new List<CommonAce>();
                    foreach (CommonAce commonAce in aceList)
                    {
                        // The flags go into a local so the rule can rewrite them by ref without
                        // touching the source ACE.
                        AceFlags flags = commonAce.AceFlags;
                        if (this.UpdateAceFlags(treeType, fileType, ref flags))
                        {
                            // A copy is stored with the rewritten flags, so the caller's ACE and
                            // the copies in other buckets stay independent of each other.
                            CommonAce copy = (CommonAce)commonAce.Copy();
                            copy.AceFlags = flags;
                            this.awl[treeType][fileType].Add(copy);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges audit ACEs into one access mask per SID, ORing the masks of ACEs with the same
        /// SID. For example, two matching ACEs for one SID with masks 0x1 and 0x4 give 0x5. An
        /// empty list gives an empty dictionary.
        /// </summary>
        public static Dictionary<SecurityIdentifier, int> CalculateEffective(ICollection<CommonAce> aclList, AuditFlags flag)
        {
            CommonAce commonAce1;
            Dictionary<SecurityIdentifier, int> dictionary = new Dictionary<SecurityIdentifier, int>();
            foreach (CommonAce commonAce2 in aclList)
            {
                commonAce1 = commonAce2;
                // An ACE whose propagation flags are exactly InheritOnly does not apply to this
                // object, so it adds nothing to the effective mask.
                if (commonAce1.PropagationFlags == PropagationFlags.InheritOnly)
                    continue;
                SecurityIdentifier key = commonAce1.SecurityIdentifier;
                // ACEs carrying none of the requested audit flags (success or failure) are
                // ignored.
                if ((commonAce1.AuditFlags & flag) <= (AuditFlags)0)
                    continue;
                int result;
                if (dictionary.TryGetValue(key, out result))
                    dictionary[key] = result | commonAce1.AccessMask;
                else
                    dictionary[key] = commonAce1.AccessMask;
            }
            return dictionary;
        }

        /// <summary>
        /// Returns false when the ACE does not reach this position and kind; otherwise leaves the
        /// adjusted flags in aceFlag. Any TreeType other than Direct, Child or Leaf raises
        /// ArgumentException.
        /// </summary>
        private bool UpdateAceFlags(TreeType treeType, FileType fileType, ref AceFlags aceFlag)
        {
            if (treeType == TreeType.Leaf)
            {
                if (fileType == FileType.Folder)
                    return this.UpdateForLeafFolder(ref aceFlag);
                return this.UpdateForLeafFile(ref aceFlag);
            }
            if (treeType == TreeType.Child)
            {
                if (fileType == FileType.Folder)
                    return this.UpdateForChildFolder(ref aceFlag);
                return this.UpdateForChildFile(ref aceFlag);
            }
            if (treeType != TreeType.Direct)
                throw new ArgumentException(treeType.ToString() + " " + fileType.ToString());
            if (fileType == FileType.Folder)
                return this.UpdateForDirectFolder(ref aceFlag);
            return this.UpdateForDirectFile(ref aceFlag);
        }

        /// <summary>
        /// An ACE reaches a folder two or more levels down only if it inherits at all and
        /// NoPropagateInherit does not stop it. With ContainerInherit it applies to the folder, so
        /// InheritOnly is cleared. With only ObjectInherit it stays InheritOnly so it can pass on
        /// to files; for example, ObjectInherit alone becomes ObjectInherit, InheritOnly and
        /// Inherited.
        /// </summary>
        private bool UpdateForLeafFolder(ref AceFlags aceFlag)
        {
            if ((aceFlag & AceFlags.NoPropagateInherit) != (AceFlags)0)
                return false;
            if ((aceFlag & (AceFlags.ObjectInherit | AceFlags.ContainerInherit)) <= (AceFlags)0)
                return false;
            if ((aceFlag & AceFlags.ContainerInherit) != (AceFlags)0)
                aceFlag &= ~AceFlags.InheritOnly;
            else
                aceFlag |= AceFlags.InheritOnly;
            aceFlag |= AceFlags.Inherited;
            return true;
        }

        /// <summary>
        /// A deep file gets only ObjectInherit ACEs not blocked by NoPropagateInherit. A file
        /// passes nothing on, so all inheritance bits and InheritOnly are removed and Inherited is
        /// set.
        /// </summary>
        private bool UpdateForLeafFile(ref AceFlags aceFlag)
        {
            if ((aceFlag & AceFlags.NoPropagateInherit) != (AceFlags)0)
                return false;
            if ((aceFlag & AceFlags.ObjectInherit) <= (AceFlags)0)
                return false;
            aceFlag = (aceFlag | AceFlags.Inherited) & ~(AceFlags.ObjectInherit | AceFlags.ContainerInherit | AceFlags.InheritOnly);
            return true;
        }

        /// <summary>
        /// Unlike the leaf rule, NoPropagateInherit does not keep an ACE off a direct child folder.
        /// The ACE still lands here, but its ObjectInherit, ContainerInherit and NoPropagateInherit
        /// bits are stripped so it goes no further.
        /// </summary>
        private bool UpdateForChildFolder(ref AceFlags aceFlag)
        {
            if ((aceFlag & (AceFlags.ContainerInherit | AceFlags.ObjectInherit)) <= (AceFlags)0)
                return false;
            if ((aceFlag & AceFlags.ContainerInherit) != (AceFlags)0)
            {
                aceFlag &= ~AceFlags.InheritOnly;
            }
            else
            {
                aceFlag |= AceFlags.InheritOnly;
            }
            if ((aceFlag & AceFlags.NoPropagateInherit) != (AceFlags)0)
                aceFlag &= ~(AceFlags.ObjectInherit | AceFlags.ContainerInherit | AceFlags.NoPropagateInherit);
            aceFlag |= AceFlags.Inherited;
            return true;
        }

        /// <summary>
        /// A direct child file takes every ObjectInherit ACE, whether or not NoPropagateInherit is
        /// set. All inheritance and InheritOnly bits are removed and Inherited is set.
        /// </summary>
        private bool UpdateForChildFile(ref AceFlags aceFlag)
        {
            if ((aceFlag & AceFlags.ObjectInherit) <= (AceFlags)0)
                return false;
            aceFlag &= ~(AceFlags.ObjectInherit | AceFlags.ContainerInherit | AceFlags.NoPropagateInherit | AceFlags.InheritOnly);
            aceFlag |= AceFlags.Inherited;
            return true;
        }

        /// <summary>
        /// ACEs on the root object are kept with unchanged flags, for folders here and for files in
        /// UpdateForDirectFile.
        /// </summary>
        private bool UpdateForDirectFolder(ref AceFlags aceFlag)
        {
            return true;
        }

        private bool UpdateForDirectFile(ref AceFlags aceFlag)
        {
            return true;
        }
    }
}
