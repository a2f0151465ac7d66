/*
 * Links a local path to the server paths it maps to, holding one current target and a collection
 * of possible targets. DereferencePath takes a path nested under this link's LocalPath and
 * rewrites its server path onto the current target or onto every possible target. The class is
 * serializable, and a serializing hook rebuilds the target collection before it is written.
 * PathLinkComparer1 treats two links as equal when their LocalPath values match under a supplied
 * comparer, so links can be keyed in hashed collections.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Security;
using FSCRLib.UFunctions;
using FSCRLib.Database;
using FSCRLib.TaskInfo.Version1;
using System.Xml.Serialization;
using FSCRLib.ServerAnalysis;
using FSCRLib.Database.ExchangeTables;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;

namespace FSCRLib.ShareAnalysis
{
    /// <summary>
    /// There is path on local computer
    /// A corresponding path on server is given
    /// </summary>
    [Serializable]
    public class PathLink
    {
        /// <summary>
        /// When this field is null, PossibleTargets returns a new empty collection that is not
        /// stored, so items added to it are not kept.
        /// </summary>
        private System.Collections.ObjectModel.Collection<LocalPath> possibleTargets = new System.Collections.ObjectModel.Collection<LocalPath>();

        LocalPath localPath;
        public LocalPath LocalPath
        {
            get { return localPath; }
            set { localPath = value; }
        }

        LocalPath currentTarget;
        public LocalPath CurrentTarget
        {
            get { return currentTarget; }
            set { currentTarget = value; }
        }

        public Collection<LocalPath> PossibleTargets
        {
            get
            {
                if (possibleTargets == null) return new Collection<LocalPath>();
                return possibleTargets;
            }
        }

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            if (possibleTargets != null)
            {
                // Rewraps the items in a new List-backed Collection, so the serialized value is a
                // plain list copy.
                possibleTargets = new Collection<LocalPath>(new List<LocalPath>(possibleTargets));
            }
        }

        PathLink()
        {
        }
        public PathLink(BaseNode node)
        {
            localPath = new LocalPath(node as BaseNode);
        }

        public PathLink(LocalPath lp)
        {
            localPath = lp;
        }
        public ICollection<LocalPath> DereferencePath(LocalPath link, bool onlyCurrentLocalTarget, bool strict)
        {
            // A null link is rejected at once.
            if (link == null) throw new ArgumentNullException(v.mv(912335811));

            List<LocalPath> dereferenced = new List<LocalPath>();
            LocalPath res = null;

            // The result is non-empty only when CheckNesting accepts link, with strict passed
            // through; otherwise an empty list is returned.
            if (LocalPath.CheckNesting(link, strict))
            {
                // This branch requires CurrentTarget to be set, because its Node, ServerName and
                // PathOnServer are read.
                if (onlyCurrentLocalTarget)
                {
                    res = new LocalPath(this.CurrentTarget.Node);
                    res.ServerName = this.CurrentTarget.ServerName;
                    // The server path is rebuilt by handing ReplaceCI the link's path, this link's
                    // server path and the target's server path, with trailing slashes trimmed and
                    // null values turned into empty strings.
                    res.PathOnServer = Funcs.ReplaceCI(Funcs.RemoveTrailingSlash(link.PathOnServer) ?? string.Empty,
                                                       Funcs.RemoveTrailingSlash(this.LocalPath.PathOnServer) ?? string.Empty,
                                                       Funcs.RemoveTrailingSlash(this.CurrentTarget.PathOnServer) ?? string.Empty, 1);
                    dereferenced.Add(res);
                }
                else
                {
                    // Produces one result per possible target, in collection order, and none when
                    // the collection is empty.
                    foreach (LocalPath lp in PossibleTargets)
                    {
                        res = new LocalPath(lp.Node);
                        res.ServerName = lp.ServerName;
                        res.PathOnServer = Funcs.ReplaceCI(Funcs.RemoveTrailingSlash(link.PathOnServer) ?? string.Empty,
                                                           Funcs.RemoveTrailingSlash(this.LocalPath.PathOnServer) ?? string.Empty,
                                                           Funcs.RemoveTrailingSlash(lp.PathOnServer) ?? string.Empty, 1);
                        dereferenced.Add(res);
                    }
                }
            }
            return dereferenced;
        }
    }

    internal class PathLinkComparer1 : IEqualityComparer<PathLink>
    {
        IEqualityComparer<LocalPath> localPathComparer;
        public PathLinkComparer1(IEqualityComparer<LocalPath> localPathComparer)
        {
            this.localPathComparer = localPathComparer;
        }
        public bool Equals(PathLink x, PathLink y)
        {
            // A null on either side counts as unequal, including when both are null.
            if (x == null || y == null) return false;
            return localPathComparer.Equals(x.LocalPath, y.LocalPath);
        }
        public int GetHashCode(PathLink obj)
        {
            if (obj == null) throw new ArgumentNullException(v.mv(912335860));
            // The hash is taken from LocalPath alone, which keeps it consistent with Equals.
            return localPathComparer.GetHashCode(obj.LocalPath);
        }
    }
}
