/*
 * Serializable record of one change to a SQL object, holding who made it, from which workstation
 * and application, and a list of detail entries. SQLChangeCollection wraps a list of such records.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Library.Common
{
    [Serializable]
    public class SQLChange
    {
        #region Instance variables

        public ChangeType ctChangeType;
        public string strObjectType;
        public string strObjectPath;
        public string WhenChanged;
        public string strObjectGuid;
        public DateTime when;
        public string ChangedBy;
        /// <summary>
        /// Initialized at construction, so a new change starts with an empty details list rather
        /// than null.
        /// </summary>
        public List<SQLChangeDetail> arrDetails = new List<SQLChangeDetail>();
        public string ObjectId;
        public string Workstation;
        public string ApplicationName;

        #endregion
        #region Methods

        public SQLChange ShallowCopy()
        {
            // MemberwiseClone copies field values only, so the copy shares the same arrDetails
            // list with the original, and a detail added to one shows in both.
            return (SQLChange) this.MemberwiseClone();
        }
        #endregion
    }//SQLChange

    [Serializable]
    public class SQLChangeCollection
    {
        public readonly List<SQLChange> sql_changes;

        public SQLChangeCollection(List<SQLChange> sql_changes)
        {
            // The caller's list is stored as is, not copied, so later edits to it show here.
            // Readonly fixes only the reference.
            this.sql_changes = sql_changes;
        }
    }
} // namespace Ellavan.SQLA.Library.Common
