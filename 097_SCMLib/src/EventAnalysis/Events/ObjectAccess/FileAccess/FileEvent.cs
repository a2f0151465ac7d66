/*
 * Serializable record of one object-access event on a node. It is copied field by field from an
 * OaEvent and can be updated afterwards through its setters, for example when a filter copies User
 * and Domain or sets Closed. EffectiveMask decides which of the requested or used masks describes
 * the access, based on the event type and whether a close has been recorded. ValidObjectType
 * accepts a missing object type or one specific type string.
 */
using System;
using SCMLib.DatabaseManagement;
using SCMLib.ServerAnalysis;

namespace SCMLib.EventAnalysis.Events.ObjectAccess.FileAccess
{
    [Serializable]
    public class FileEvent : IOaEvent
    {
        public FileEvent()
        {
        }

        /// <summary>
        /// Copies each OaEvent value into its own field. Later changes to oape's properties are not
        /// reflected in those fields, although BaseEvent still refers to oape itself.
        /// </summary>
        public FileEvent(BaseNode logNode, OaEvent oape)
        {
            baseEvent = oape;
            node = logNode;
            domain = oape.Domain;
            etValue = oape.EtValue;
            handleId = oape.HandleId;
            objectType = oape.ObjectType;
            objectName = oape.ObjectName;
            requestedMask = oape.RequestedAccessMask;
            usedMask = oape.UsedAccessMask;
            user = oape.User;
            time = oape.Time;
            eventId = oape.EventId;
        }

        #region Properties

        private OaEvent baseEvent;

        internal OaEvent BaseEvent
        {
            get { return baseEvent; }
            set { baseEvent = value; }
        }
        private BaseNode node;

        public BaseNode Node
        {
            get { return node; }
            set { node = value; }
        }
        private int eventId;

        public int EventId
        {
            get { return eventId; }
            set { eventId = value; }
        }
        private int requestedMask;

        /// <summary>
        /// An Attempt event always reports the requested mask. Otherwise a nonzero used mask wins.
        /// If the used mask is 0, the result depends on Closed. Example: with requested 3, used 0
        /// and Closed unset, the result is 3. After Closed is set, the result is usedMask, which is
        /// 0.
        /// </summary>
        public int EffectiveMask
        {
            get
            {
                if (etValue == EventType.Attempt)
                    return requestedMask;
                if (usedMask != 0)
                    return usedMask;
                if (closed != DateTime.MaxValue)
                    return usedMask;
                return requestedMask;
            }
        }

        public int RequestedMask
        {
            get { return requestedMask; }
            set { requestedMask = value; }
        }
        private int usedMask;

        public int UsedMask
        {
            get { return usedMask; }
            set { usedMask = value; }
        }
        /// <summary>
        /// DateTime.MaxValue means no close has been recorded. W2k8OaFilter replaces it with the
        /// time of the closing event.
        /// </summary>
        private DateTime closed = DateTime.MaxValue;

        public DateTime Closed
        {
            get { return closed; }
            set { closed = value; }
        }
        private string user;

        public string User
        {
            get { return user; }
            set { user = value; }
        }
        private string domain;

        public string Domain
        {
            get { return domain; }
            set { domain = value; }
        }
        private string objectName;

        public string ObjectName
        {
            get { return objectName; }
            set { objectName = value; }
        }
        private long handleId;

        public long HandleId
        {
            get { return handleId; }
            set { handleId = value; }
        }
        private EventType etValue;

        public EventType EtValue
        {
            get { return etValue; }
            set { etValue = value; }
        }
        private DateTime time;

        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }
        private string objectType;

        public string ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }

        /// <summary>
        /// A null object type counts as valid, so events without that field are not rejected.
        /// </summary>
        public bool ValidObjectType()
        {
            return (objectType == null) || (objectType == af.xh(-1183050308));
        }

        #endregion
    }
}
