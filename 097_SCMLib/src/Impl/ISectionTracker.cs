/*
 * Tracks entry into and exit from named Section phases, whose implicit values run 0 to 4.
 */
using System;


namespace SCMLib.Impl
{
    [Serializable]
    public enum Section { Validation, AgentMode, ShapshotCollection, EventCollection, DataAnalysis }

    public interface ISectionTracker
    {
        void EnterSection(Section s);

        void ExitSection(Section s);
    }
}
