/*
 * Models network shares and translates paths between linked shares. ShareInfo holds one share's
 * server, share name, local path, flags and a serialisable copy of its access rules, and builds
 * UNC paths from them. SharePath pairs a ShareInfo with a folder inside it. ShareLink ties one
 * SharePath to lists of current and possible target SharePaths, and maps paths in both directions
 * by swapping the matching UNC prefix. The comparer classes supply the equality and ordering that
 * collections of these objects need, keyed on UNC path, local path or owning node. Shares holds
 * private helpers that classify a path and turn a flag word into a permission list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.AccessControl;
using System.Management;
using System.IO;
using System.Security.Permissions;
using System.Security.Principal;
using System.Security;
using System.Windows.Forms;
using Ellavan.Utils;
using FSCRLib.UFunctions;
using FSCRLib.Files;
using System.Collections;
using Ellavan;
using Ellavan.RuntimeExceptions;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using FSCRLib.ServerAnalysis;

namespace FSCRLib.ShareAnalysis
{
    /// <summary>
    /// Serialisable description of one share on one server. The owning node is kept as a reference
    /// but is skipped by XML serialisation.
    /// </summary>
    [Serializable]
    public class ShareInfo
    {
        private BaseNode node;
        private string serverName;
        private string shareName;
        private string localPath;
        /// <summary>
        /// Base64 text of a binary security descriptor. This string is the stored form;
        /// SharePermissions converts to and from it on every access.
        /// </summary>
        private string sharePermissionsBinary;
        private int userLimit;
        private string remark;
        private int shareFlags;

        public ShareInfo(BaseNode node)
        {
            this.node = node;
        }

        [XmlIgnore()]
        public BaseNode Node
        {
            get
            {
                return node;
            }
            set
            {
                node = value;
            }
        }

        public string ServerName
        {
            get
            {
                return serverName;
            }
            set
            {
                serverName = value;
            }
        }

        public string ShareName
        {
            get
            {
                return shareName;
            }
            set
            {
                shareName = value;
            }
        }

        public string LocalPath
        {
            get
            {
                return localPath;
            }
            set
            {
                localPath = value;
            }
        }

        public string SharePermissionsBinary
        {
            get
            {
                return sharePermissionsBinary;
            }
            set
            {
                sharePermissionsBinary = value;
            }
        }

        [XmlIgnore()]
        public FileSystemSecurity SharePermissions
        {
            // Builds a new DirectorySecurity on every read and loads only the Access section from
            // the stored bytes. Changes made to the returned object are therefore not kept unless
            // the object is assigned back through the setter.
            get
            {
                if (sharePermissionsBinary == null)
                {
                    return null;
                }
                DirectorySecurity directorySecurity = new DirectorySecurity();
                directorySecurity.SetSecurityDescriptorBinaryForm(Convert.FromBase64String(sharePermissionsBinary), AccessControlSections.Access);
                return directorySecurity;
            }
            set
            {
                // Stores the complete binary descriptor that the given object returns, as Base64.
                // Assigning null clears the stored form, and the getter then returns null.
                if (value != null)
                {
                    sharePermissionsBinary = Convert.ToBase64String(value.GetSecurityDescriptorBinaryForm());
                }
                else
                {
                    sharePermissionsBinary = null;
                }
            }
        }

        public int UserLimit
        {
            get
            {
                return userLimit;
            }
            set
            {
                userLimit = value;
            }
        }

        public string Remark
        {
            get
            {
                return remark;
            }
            set
            {
                remark = value;
            }
        }

        public int ShareFlags
        {
            get
            {
                return shareFlags;
            }
            set
            {
                shareFlags = value;
            }
        }

        /// <summary>
        /// Gives the UNC path of the share root, with no folder part.
        /// </summary>
        public string ConstructUncPath()
        {
            return GetShareUncPath(string.Empty);
        }

        /// <summary>
        /// Joins the fixed prefix and the server name, then the share name and the folder, using
        /// Funcs.Combine. An empty folderPath yields the share root.
        /// </summary>
        public string GetShareUncPath(string folderPath)
        {
            return Funcs.Combine(v.mv(912381646) + serverName, shareName, folderPath);
        }

        /// <summary>
        /// A null path never belongs to the share. Otherwise the nesting test runs against the
        /// share root with strict set to false.
        /// </summary>
        public bool IsPathBelongTo(string path)
        {
            return (path == null) ? false : ShareHelper.CheckDereferencedPathNesting(ConstructUncPath(), path, false);
        }

        public bool CompareByUncPath(ShareInfo si)
        {
            if (si == null)
            {
                throw new ArgumentNullException(v.mv(912335204));
            }
            // Matching ignores case, so share names that differ only in letter case on the same
            // server count as the same share.
            return string.Equals(ConstructUncPath(), si.ConstructUncPath(), StringComparison.OrdinalIgnoreCase);
        }

        public bool CompareByLocalPath(ShareInfo si)
        {
            if (si == null)
            {
                throw new ArgumentNullException(v.mv(912335209));
            }
            
            // string.Equals returns true when both local paths are null. The null branch below is
            // reached only when one side is null and the other is not, and so it returns false.
            if (string.Equals(localPath, si.localPath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else if (localPath == null)
            {
                return si.localPath == null;
            }
            else
            {
                return false;
            }
        }

    }
    /// <summary>
    /// Treats two shares as equal when their UNC paths match without regard to case. The hash uses
    /// the same case-insensitive comparer, so it agrees with Equals.
    /// </summary>
    internal class ShareInfoComparer1 : IEqualityComparer<ShareInfo>
    {
        public bool Equals(ShareInfo b, ShareInfo e)
        {
            // Returns false whenever either side is null, including when both are null.
            if (b != null)
            {
                if (e != null)
                {
                    return b.CompareByUncPath(e);
                }
            }
            return false;
        }

        public int GetHashCode(ShareInfo b)
        {
            if (b == null)
            {
                // Null cannot be hashed; placing a null in a set or dictionary keyed by this
                // comparer throws.
                throw new ArgumentNullException(v.mv(912335122));
            }
            else
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(b.ConstructUncPath());
            }
        }
    }

    /// <summary>
    /// A stricter match than ShareInfoComparer1: the UNC paths and the local paths must both match.
    /// </summary>
    internal class ShareInfoComparer2 : IEqualityComparer<ShareInfo>
    {
        public bool Equals(ShareInfo b, ShareInfo e)
        {
            if (b != null)
            {
                if (e != null)
                {
                    if (b.CompareByUncPath(e))
                    {
                        return b.CompareByLocalPath(e);
                    }
                }
            }
            return false;
        }

        public int GetHashCode(ShareInfo b)
        {
            if (b == null)
            {
                throw new ArgumentNullException(v.mv(912335111));
            }
            else
            {
                // A null LocalPath is hashed as an empty string. Two shares with equal UNC paths
                // and both local paths null therefore get equal hashes, as Equals requires.
                return StringComparer.OrdinalIgnoreCase.GetHashCode(b.ConstructUncPath()) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(b.LocalPath ?? string.Empty);
            }
        }
    }

    /// <summary>
    /// Identifies a share by its owning node plus its share name, and ignores the server-name text.
    /// Node equality and node hashing are delegated to the comparer passed in.
    /// </summary>
    internal class ShareInfoComparer3 : IEqualityComparer<ShareInfo>
    {
        private IEqualityComparer<BaseNode> nodeC;

        public ShareInfoComparer3(IEqualityComparer<BaseNode> nodeC)
        {
            this.nodeC = nodeC;
        }

        public bool Equals(ShareInfo b, ShareInfo e)
        {
            if (b != null)
            {
                if (e != null)
                {
                    // The nodes are checked first. The share name is compared, ignoring case, only
                    // when the nodes match.
                    if (nodeC.Equals(b.Node, e.Node))
                    {
                        return StringComparer.OrdinalIgnoreCase.Equals(b.ShareName, e.ShareName);
                    }
                }
            }
            return false;
        }

        public int GetHashCode(ShareInfo b)
        {
            if (b == null)
            {
                throw new ArgumentNullException(v.mv(912335112));
            }
            else
            {
                // Combines the node hash and the case-insensitive share-name hash with XOR, which
                // mirrors the two checks in Equals.
                return nodeC.GetHashCode(b.Node) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(b.ShareName);
            }
        }
    }

    /// <summary>
    /// Links a source SharePath to the share paths it resolves to. CurrentTargets and
    /// PossibleTargets are kept apart so that callers can resolve against either list.
    /// </summary>
    [Serializable]
    public class ShareLink
    {
        SharePath sharePath;
        Collection<SharePath> currentTargets = new Collection<SharePath>();
        Collection<SharePath> possibleTargets = new Collection<SharePath>();

        private ShareLink() { }

        public ShareLink(SharePath sp)
        {
            sharePath = sp;
        }

        /// <summary>
        /// Before serialisation, each non-null list is rebuilt as a fresh Collection over a List
        /// copy of its items. The object keeps these new collections after serialisation finishes.
        /// </summary>
        [OnSerializing()]
        internal void OnSerializingMethod(StreamingContext context)
        {
            if (currentTargets != null)
            {
                currentTargets = new Collection<SharePath>(new List<SharePath>(currentTargets));
            }

            if (possibleTargets != null)
            {
                possibleTargets = new Collection<SharePath>(new List<SharePath>(possibleTargets));
            }
        }

        public SharePath SharePath
        {
            get
            {
                return sharePath;
            }
            set
            {
                sharePath = value;
            }
        }

        public Collection<SharePath> CurrentTargets
        {
            get
            {
                // Recreates an empty collection if the field is null, so callers can always add to
                // the returned list.
                if (currentTargets == null)
                {
                    currentTargets = new Collection<SharePath>();
                }
                return currentTargets;
            }
        }

        public Collection<SharePath> PossibleTargets
        {
            get
            {
                if (possibleTargets == null)
                {
                    possibleTargets = new Collection<SharePath>();
                }
                return possibleTargets;
            }
        }

        /// <summary>
        /// Resolves sp through every target in the chosen list. If sp does not lie under this
        /// link's SharePath, as judged by strict, the result is empty. Otherwise each target yields
        /// one path: the link's prefix in sp is replaced by that target's prefix, and the result is
        /// split back into a share name and a path on share.
        /// </summary>
        public IEnumerable<SharePath> DereferencePath(SharePath sp, bool onlyCurrentShareTarget, bool strict)
        {
            if (sp == null)
            {
                throw new ArgumentNullException(v.mv(912335165));
            }
            List<SharePath> lsp = new List<SharePath>();
            if (!SharePath.CheckNesting(sp, strict))
            {
                return lsp;
            }
            SharePath derefPath;
            List<SharePath> tShares = new List<SharePath>();
            if (onlyCurrentShareTarget)
            {
                tShares.AddRange(CurrentTargets);
            }
            else
            {
                tShares.AddRange(PossibleTargets);
            }
            foreach (SharePath target in tShares)
            {
                // The clone supplies the server and node, and its share name and path on share are
                // then overwritten with the parts of the resolved UNC.
                derefPath = target.Clone();
                string derefPathUnc = ConstructDerefPathString(SharePath.ConstructUncPath(), target.ConstructUncPath(), sp.ConstructUncPath());
                derefPath.Share.ShareName = ShareHelper.GetSharePart(derefPathUnc);
                derefPath.PathOnShare = ShareHelper.GetPathPart(derefPathUnc);
                lsp.Add(derefPath);
            }
            return lsp;
        }

        /// <summary>
        /// The string form of the same mapping. A path that does not lie under link is returned
        /// unchanged, not mapped.
        /// </summary>
        public static string DereferencePath(string link, string linkTarget, string path, bool strict)
        {
            return ShareHelper.CheckDereferencedPathNesting(link, path, strict) ? ConstructDerefPathString(link, linkTarget, path) : path;
        }

        /// <summary>
        /// Takes the share-and-path parts of the link, the target and the path, with null parts
        /// read as empty. It replaces the first match of the link part inside the path part with
        /// the target part, ignoring case, and places the result under the target's server. For
        /// example, a path part pub\docs with link part pub and target part data\pub becomes
        /// data\pub\docs on the target server.
        /// </summary>
        static string ConstructDerefPathString(string pSok, string rSok, string path)
        {
            string pSokPathPart = ShareHelper.GetSharePathPart(pSok);
            string rSokPathPart = ShareHelper.GetSharePathPart(rSok);
            string pathPathPart = ShareHelper.GetSharePathPart(path);

            if (pathPathPart == null)
            {
                pathPathPart = string.Empty;
            }
            string derefPathString = Funcs.ReplaceCI(pathPathPart, pSokPathPart ?? string.Empty, rSokPathPart ?? string.Empty, 1);
            string derefPathUnc = (v.mv(912381646) + Funcs.Combine(ShareHelper.GetServerPart(rSok), derefPathString));
            return derefPathUnc;
        }

        /// <summary>
        /// Does the reverse of DereferencePath. For each target in the chosen list that contains
        /// spTarget (non-strict), it rewrites spTarget back into the namespace of this link's own
        /// share. Targets that do not contain spTarget add nothing, so the result can be empty.
        /// </summary>
        public IEnumerable<SharePath> ReferencePath(SharePath spTarget, bool onlyCurrentShareTarget)
        {
            if (spTarget == null)
            {
                throw new ArgumentNullException(v.mv(912335165));
            }
            SharePath spath;
            List<SharePath> refPaths = new List<SharePath>();
            List<SharePath> tShares = new List<SharePath>();
            if (onlyCurrentShareTarget)
            {
                tShares.AddRange(CurrentTargets);
            }
            else
            {
                tShares.AddRange(PossibleTargets);
            }
            foreach (SharePath target in tShares)
            {
                if (target.CheckNesting(spTarget, false))
                {
                    spath = SharePath.Clone();
                    string tPath = ShareHelper.GetSharePathPart(spTarget.ConstructUncPath());
                    string sAndTUnc;
                    string share = ShareHelper.GetSharePathPart(SharePath.ConstructUncPath());
                    string tshare = ShareHelper.GetSharePathPart(target.ConstructUncPath());
                    if (tPath == null)
                    {
                        tPath = string.Empty;
                    }
                    // The first match of the target's share part is replaced by the link's share
                    // part, ignoring case. The result is rebuilt on the link's server and then
                    // split into a share name and a path on share.
                    string tPathInS = Funcs.ReplaceCI(tPath, tshare ?? string.Empty, share ?? string.Empty, 1);
                    sAndTUnc = v.mv(912381646) + Funcs.Combine(SharePath.Share.ServerName, tPathInS);
                    spath.Share.ShareName = ShareHelper.GetSharePart(sAndTUnc);
                    spath.PathOnShare = ShareHelper.GetPathPart(sAndTUnc);
                    refPaths.Add(spath);
                }
            }
            return refPaths;
        }
    }

    /// <summary>
    /// Two links are equal when their source SharePaths are equal under the SharePath comparer
    /// passed in. The targets are not compared.
    /// </summary>
    internal class ShareLinkComparer1 : IEqualityComparer<ShareLink>
    {
        private IEqualityComparer<SharePath> s;

        public ShareLinkComparer1(IEqualityComparer<SharePath> s)
        {
            this.s = s;
        }

        public bool Equals(ShareLink b, ShareLink e)
        {
            if (b != null)
            {
                if (e != null)
                {
                    return s.Equals(b.SharePath, e.SharePath);
                }
            }
            return false;
        }

        public int GetHashCode(ShareLink b)
        {
            if (b == null)
            {
                throw new ArgumentNullException(v.mv(912335142));
            }
            else
            {
                return s.GetHashCode(b.SharePath);
            }
        }
    }

    /// <summary>
    /// Orders links by share name and path on share, with the result negated, so the order is the
    /// reverse of FSObjectPathComparer's. Server names are not part of the key. Null links throw
    /// instead of sorting first.
    /// </summary>
    class ShareLinkComparer2 : IComparer<ShareLink>
    {
        FSObjectPathComparer c = new FSObjectPathComparer();

        public ShareLinkComparer2() { }

        public int Compare(ShareLink x, ShareLink y)
        {
            if (x == null)
            {
                throw new ArgumentNullException(v.mv(912335147));
            }
            else if (y == null)
            {
                throw new ArgumentNullException(v.mv(912335324));
            }
            else
            {
                string xPath = Funcs.Combine(x.SharePath.Share.ShareName, x.SharePath.PathOnShare);
                string yPath = Funcs.Combine(y.SharePath.Share.ShareName, y.SharePath.PathOnShare);
                return -c.Compare(xPath, yPath);
            }
        }
    }

    /// <summary>
    /// A folder location inside one share, stored as the ShareInfo plus a relative path.
    /// </summary>
    [Serializable]
    public class SharePath
    {
        ShareInfo share;
        string pathOnShare;

        public SharePath(ShareInfo si)
        {
            share = si;
        }

        public ShareInfo Share
        {
            get
            {
                return share;
            }
            set
            {
                share = value;
            }
        }

        public string PathOnShare
        {
            get
            {
                return pathOnShare;
            }
            set
            {
                pathOnShare = value;
            }
        }

        /// <summary>
        /// Builds the UNC path through the share, so Share must be set before this is called.
        /// </summary>
        public string ConstructUncPath()
        {
            return share.GetShareUncPath(pathOnShare);
        }

        /// <summary>
        /// Turns the share-relative location into a server-local one by joining the share's local
        /// folder with the path on share, on the same node and server.
        /// </summary>
        public LocalPath ConstructLocalPath()
        {
            var localPath = new LocalPath(share.Node);
            localPath.ServerName = Share.ServerName;
            localPath.PathOnServer = Funcs.Combine(share.LocalPath, pathOnShare);

            return localPath;
        }

        /// <summary>
        /// Checks whether subPath lies under this path, comparing their full UNC forms, with strict
        /// passed through to the helper.
        /// </summary>
        public bool CheckNesting(SharePath subPath, bool strict)
        {
            if (subPath == null)
            {
                throw new ArgumentNullException(v.mv(912335297));
            }
            else
            {
                return ShareHelper.CheckDereferencedPathNesting(ConstructUncPath(), subPath.ConstructUncPath(), strict);
            }
        }

        /// <summary>
        /// A shallow copy: the clone shares this path's ShareInfo instance, so setting
        /// Share.ShareName on a clone also changes it for the original.
        /// </summary>
        public SharePath Clone()
        {
            return (SharePath)MemberwiseClone();
        }
    }

    /// <summary>
    /// Equality by full UNC path through CheckDereferencedPathEquality, which includes the server
    /// name.
    /// </summary>
    internal class SharePathComparer1 : IEqualityComparer<SharePath>
    {
        public bool Equals(SharePath b, SharePath e)
        {
            if (b != null)
            {
                if (e != null)
                {
                    return ShareHelper.CheckDereferencedPathEquality(b.ConstructUncPath(), e.ConstructUncPath());
                }
            }
            return false;
        }

        public int GetHashCode(SharePath b)
        {
            if (b == null)
            {
                throw new ArgumentNullException(v.mv(912335306));
            }
            else
            {
                // The trailing slash is removed before hashing, so UNC strings that differ only by
                // a final separator hash alike. A null result is hashed as empty.
                string path = Funcs.RemoveTrailingSlash(b.ConstructUncPath());
                if (path == null)
                {
                    path = string.Empty;
                }
                return StringComparer.OrdinalIgnoreCase.GetHashCode(path);
            }
        }
    }


    /// <summary>
    /// Equality by owning node plus the share-and-path part of the UNC. Two paths reached through
    /// different server names on the same node can therefore match.
    /// </summary>
    internal class SharePathComparer2 : IEqualityComparer<SharePath>
    {
        private IEqualityComparer<BaseNode> nodeC;

        public SharePathComparer2(IEqualityComparer<BaseNode> nodeC)
        {
            this.nodeC = nodeC;
        }

        public bool Equals(SharePath b, SharePath e)
        {
            if (b != null)
            {
                if (e != null)
                {
                    if (!nodeC.Equals(b.Share.Node, e.Share.Node))
                    {
                        return false;
                    }
                    return ShareHelper.CheckDereferencedPathEquality(ShareHelper.GetSharePathPart(b.ConstructUncPath()), ShareHelper.GetSharePathPart(e.ConstructUncPath()));
                }
            }
            return false;
        }

        public int GetHashCode(SharePath b)
        {
            if (b == null)
            {
                throw new ArgumentNullException(v.mv(912335359));
            }
            else
            {
                // XORs the node hash with a case-insensitive hash of the share-and-path part. The
                // trailing slash is removed, and a null part is hashed as empty.
                int h = nodeC.GetHashCode(b.Share.Node);
                string a = Funcs.RemoveTrailingSlash(ShareHelper.GetSharePathPart(b.ConstructUncPath()));
                if (a == null)
                {
                    a = string.Empty;
                }
                return h ^ StringComparer.OrdinalIgnoreCase.GetHashCode(a);
            }
        }
    }

    public class Shares
    {
        private bool useAgentForAddMon;
        private ExceptionCounter<UnauthorizedAccessException> ueac = Tracer.CreateCounter<UnauthorizedAccessException>(Tracer.AccessErrorLimit);

        public Shares(bool useAgent)
        {
            useAgentForAddMon = useAgent;
        }

        /// <summary>
        /// Classifies a path as Folder, File or NotFound through FileInfoU. The finally block
        /// disposes the FileInfoU on both the success path and the error path.
        /// </summary>
        private DetailsType GetObjectType(string path)
        {
            DetailsType detailType;
            FileInfoU info = null;
            try
            {
                info = new FileInfoU(path);
                if (info.Exists())
                {
                    if (info.IsDirectory())
                    {
                        detailType = DetailsType.Folder;
                    }
                    else
                    {
                        detailType = DetailsType.File;
                    }
                }
                else
                {
                    detailType = DetailsType.NotFound;
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                if (info != null)
                {
                    info.Dispose();
                    info = null;
                }
            }

            return detailType;
        }

        /// <summary>
        /// Turns the flag word into a list of permission names. Bit i of flags selects entry i of
        /// the table.
        /// </summary>
        private static string getPermissions(int flags)
        {
            string permissions = string.Empty;

            string[] permission = new string[] 
            {
                v.mv(912335328),
                v.mv(912335238),
                v.mv(912335270),
                v.mv(912334915),
                v.mv(912334944),
                v.mv(912334848),
                v.mv(912334895),
                v.mv(912335049),
                v.mv(912335079),
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                v.mv(912358139),
                v.mv(912335004),
                v.mv(912335029),
                v.mv(912335020),
                v.mv(912357750)
            };

            for (int i = 0; i < permission.Length - 1; i++)
            {
                // A bit is skipped when it is clear or when its table entry is empty. With flags =
                // 5, bits 0 and 2 are set, so entries 0 and 2 are appended, each followed by the
                // separator string.
                if (((flags & (1 << i)) == 0) || string.IsNullOrEmpty(permission[i]))
                    continue;

                permissions += permission[i] + v.mv(912389040);
            }
            // Removes trailing spaces and commas, which strips the separator left after the last
            // entry. A flag word with no matching bits gives an empty string.
            return permissions.TrimEnd(new char[] { ' ', ',' });
        }
    }
}
