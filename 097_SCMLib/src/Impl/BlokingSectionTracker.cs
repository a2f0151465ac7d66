namespace SCMLib.Impl;

using System.Collections.Generic;

/// <summary>
/// Represents a ISectionTracker implemented by keeping track of the previously defeniened trackers
/// and invoking them one after another.
/// </summary>
public class BlokingSectionTracker : ISectionTracker
{
    /// <summary>
    /// This is the last section entered, and it is not cleared on exit.
    /// </summary>
    protected Section currentSection;
    protected List<ISectionTracker> blockers     = new List<ISectionTracker>();
    protected List<ISectionTracker> nonBlockers  = new List<ISectionTracker>();

    public BlokingSectionTracker() { }

    /// <summary>
    /// Adds a section listener
    /// </summary>
    /// <param name="ist">
    /// Listener to add.
    /// </param>
    /// <param name="isBlocker">
    /// Specifies if the listener should be called immediately
    /// or should I'll wait until he completes it's section logic
    /// </param>
    public void AddTracker(ISectionTracker ist, bool isBlocker)
    {
        if (isBlocker)
        {
            blockers.Add(ist);
        }
        else
        {
            nonBlockers.Add(ist);
        }
    }

    #region Section Tracking members
    public void EnterSection(Section s)
    {
        // Blockers are always notified before non-blockers, on enter and on exit. Within each
        // list, trackers run in the order they were added.
        EnterSection(s, blockers);
        EnterSection(s, nonBlockers);
        // The current section is set only after every tracker has seen the enter, so a tracker
        // that throws leaves the old value in place.
        currentSection = s;
    }

    public void ExitSection(Section s)
    {
        ExitSection(s, blockers);
        ExitSection(s, nonBlockers);
    }

    protected void EnterSection(Section s, IEnumerable<ISectionTracker> listeners)
    {
        foreach (var c in listeners)
            c.EnterSection(s);
    }

    protected void ExitSection(Section s, IEnumerable<ISectionTracker> listeners)
    {
        foreach (var c in listeners)
            c.ExitSection(s);
    }
    #endregion

    public Section CurrentSection
    {
        get => currentSection;
    }
}
