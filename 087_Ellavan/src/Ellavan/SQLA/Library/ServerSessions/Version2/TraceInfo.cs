/*
 * Serializable record of a trace's log path, locale identifier, removal flag and format version,
 * with an implicit conversion from the Version1 TraceInfo so older records can be used wherever
 * this type is expected.
 */
using System;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
    [Serializable]
    public class TraceInfo
    {
        #region Fields

        private int m_lcid;
        private string m_pathToLog = String.Empty;
        private bool m_isTraceRemoved;
        /// <summary>
        /// New instances default to version 2, but the conversion below copies the old object's
        /// Version, so a converted record keeps its Version1 value.
        /// </summary>
        private int m_version = 2;

        #endregion

        #region Constructor

        public TraceInfo()
        {

        }

        #endregion

        #region Properties

        public String PathToLog
        {
            get { return m_pathToLog; }
            set { m_pathToLog = value; }
        }

        public Int32 Lcid
        {
            get { return m_lcid; }
            set { m_lcid = value; }
        }

        public Boolean IsTraceRemoved
        {
            get { return m_isTraceRemoved; }
            set { m_isTraceRemoved = value; }
        }

        public int Version
        {
            get { return m_version; }
            set { m_version = value; }
        }

        #endregion

        #region Operators

        /// <summary>
        /// Being implicit, assigning a Version1 TraceInfo to this type converts it with no cast,
        /// copying all four values one to one.
        /// </summary>
        public static implicit operator TraceInfo(SQLCRLib.ServerSessions.Version1.TraceInfo oldInfo)
        {
            return new TraceInfo
                       {
                           IsTraceRemoved = oldInfo.IsTraceRemoved,
                           Lcid = oldInfo.Lcid,
                           PathToLog = oldInfo.PathToLog,
                           Version = oldInfo.Version
                       };
        }

        #endregion
    }
}
