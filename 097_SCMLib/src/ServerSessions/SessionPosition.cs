using System;
using System.Collections.Generic;

namespace SCMLib.ServerSessions
{
    /// <summary>
    /// How far an older (version 2 and 3) server session got: its stage and the time up to which
    /// the event-based analysis has run. Saved with the session.
    /// </summary>
    [Serializable]
    public class SessionPosition
    {
        public SessionStageType Stage { get; set; }

        public DateTime DataAnalysisEventOffset { get; set; }
    }
}
