/*
 * A file event that also carries the name of the moved object, copied from a NetApp C-mode or an
 * Isilon event. NetAppCModeFilter rewrites this name with the same path mapping it applies to
 * ObjectName.
 */
using System;
using FSCRLib.NetAppFunctions.Helper.NonSdk.OaEvent.EventParser;
using FSCRLib.ServerAnalysis;
using FSCRLib.Isilon;

namespace FSCRLib.EventAnalysis
{
    [Serializable]
    class MoveFileEvent :FileEvent
    {
        private string movedObjectName;

        public MoveFileEvent(BaseNode b,NetAppCModeOaEvent e):base(b,e)
        {
            movedObjectName = e.MovedObjectName;
        }
        public MoveFileEvent(BaseNode b,IsilonEvent e):base(b,e)
        {
            movedObjectName = e.MovedObjectName;
        }
        public string MovedObjectName
        {
            get { return movedObjectName; }
            set { movedObjectName = value; }
        }
    }
}
