using System.Collections.Generic;
using Lib;

namespace FSCRLib.Impl
{
    /// <summary>
    /// This class provides the following functionallity.
    /// If there are "blocking" trackers then only if all
    /// of them allows entering a section then the section
    /// can be entered.
    /// </summary>
    class BlockingSectionTracker : ISectionTracker
    {
        private Section m_currentSection = Section.None;
        
        /// <summary>
        /// List of "blocking" trackers
        /// </summary>
        protected ICollection<ISectionTracker> blockers = new List<ISectionTracker>();
        /// <summary>
        /// List of "nonblocking" trackers
        /// </summary>
        protected ICollection<ISectionTracker> nonBlockers = new List<ISectionTracker>();

        #region ISectionTracker Members

        /// <summary>
        /// Adds tracker that controls the given section
        /// </summary>
        /// <param name="tracker">ISectionTracker to be added</param>
        /// <param name="bBlocking">if True, the tracker is
        /// considered as "blocking"</param>
        public void AddTracker(ISectionTracker tracker, bool bBlocking)
        {
            if (bBlocking)
            {
                blockers.Add(tracker);
            }
            else
            {
                nonBlockers.Add(tracker);
            }
        }

        public void EnterSection(Section s)
        {
            // All blocking trackers are entered before the non-blocking ones, and each one may
            // wait. A blocked tracker therefore holds back entry to every non-blocking tracker.
            EnterSection(s, blockers);
            EnterSection(s, nonBlockers);
            // This is set only after every tracker has let the caller in. ExitSection does not
            // reset it, so it still shows the last section entered.
            m_currentSection = s;
        }

        static protected void EnterSection(Section s, IEnumerable<ISectionTracker> trackers)
        {
            foreach (ISectionTracker tracker in trackers)
            {
                tracker.EnterSection(s);
            }
        }

        public void ExitSection(Section s)
        {
            // Exit uses the same order as entry, and each tracker's own ExitSection decides how to
            // handle an exit that does not match an entry.
            ExitSection(s, blockers);
            ExitSection(s, nonBlockers);
        }

        static protected void ExitSection(Section s, IEnumerable<ISectionTracker> trackers)
        {
            foreach (ISectionTracker tracker in trackers)
            {
                tracker.ExitSection(s);
            }
        }

        #endregion

        #region ISectionTracker Members


        public Section CurrentSection
        {
            get { return m_currentSection; }
        }

        #endregion
    }
}
