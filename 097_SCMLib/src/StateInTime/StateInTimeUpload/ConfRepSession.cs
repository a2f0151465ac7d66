/*
 * Carries a session's numeric identifier, its date and a flag named ZeroSession as plain settable
 * properties behind IConfRepSession, with no validation or coupling between them.
 */
namespace SCMLib.StateInTime.StateInTimeUpload
{
    using System;

    public class ConfRepSession : IConfRepSession
    {
        /// <summary>
        /// Until set, sessionId is 0, sessionDate is DateTime.MinValue and zeroSession is false,
        /// the default field values.
        /// </summary>
        private long sessionId;
        private DateTime sessionDate;
        private bool zeroSession;

        public long SessionId
        {
            get
            {
                return this.sessionId;
            }

            set
            {
                this.sessionId = value;
            }
        }

        public DateTime SessionDate
        {
            get
            {
                return this.sessionDate;
            }

            set
            {
                this.sessionDate = value;
            }
        }

        public bool ZeroSession
        {
            get
            {
                return this.zeroSession;
            }

            set
            {
                this.zeroSession = value;
            }
        }
    }
}
