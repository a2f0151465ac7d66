/*
 * Holds one difference found between two file-system snapshots: the object it concerns, the kind
 * of change, and a node; the class is marked serializable.
 */
using System;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.ServerAnalysis;

namespace FSCRLib.StaticReports
{
    [Serializable]
    public class SnapDiff
    {
        FSObject fsObject;
        ChangeType changeType;
        /// <summary>
        /// SnapshotComparer always sets this to baseSession's node, whichever snapshot the object
        /// came from.
        /// </summary>
        private BaseNode node;

        public SnapDiff(FSObject fsobj, ChangeType ct, BaseNode node)
        {
            this.fsObject = fsobj;
            this.changeType = ct;
            this.node = node;
        }

        /// <summary>
        /// Returns the FSObject
        /// </summary>
        public FSObject FSObject
        {
            get { return fsObject; }
            set { fsObject = value; }
        }

        /// <summary>
        /// Returns the changetype, Modified,Added or Deleted
        /// </summary>
        public ChangeType ChangeType
        {
            get { return changeType; }
            set { changeType = value; }
        }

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
    }
}
