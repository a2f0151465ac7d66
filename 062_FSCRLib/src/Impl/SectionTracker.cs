/*
 * Section names the stages of a run, and ISectionTracker is told when each one is entered and
 * exited.
 */
using System;

namespace FSCRLib.Impl
{
    [Serializable]
    public enum Section
    {
        None,
        Validation,
        AgentMode,
        ShapshotCollection,
        EventCollection,
        DataAnalysis
    }

    public interface ISectionTracker
    {
        void EnterSection(Section s);
        void ExitSection(Section s);
    }
}
