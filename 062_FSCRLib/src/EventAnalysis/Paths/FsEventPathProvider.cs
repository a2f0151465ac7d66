/*
 * Path provider for FsEvent whose two sides use different properties: SetPath writes ObjectPath
 * while GetPath reads ObjectPathLocal. Clone uses FsEvent's own Clone rather than a shallow copy.
 * Null events throw ArgumentNullException.
 */
using System;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis.Paths
{
    /// <summary>
    /// PathProvider for <see cref="FsEvent"/> class
    /// </summary>
    class FsEventPathProvider : PathProvider<FsEvent>
    {
        public override void SetPath(FsEvent obj, string path)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            obj.ObjectPath = path;
        }

        public override string GetPath(FsEvent obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            return obj.ObjectPathLocal;
        }

        public override FsEvent Clone(FsEvent obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            return (FsEvent)obj.Clone();
        }
    }
}
