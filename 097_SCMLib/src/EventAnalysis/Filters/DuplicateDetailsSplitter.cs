using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Filters.Comparers;
using SCMLib.Streams.Util.Filters;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Filters
{
    /// <summary>
    /// Filter for splitting collections of ScEvent.Details. 
    /// Details with the same property name are placed into separate events.
    /// </summary>
    public class DuplicateDetailsSplitter : AlteringFilter2<ScEvent>
    {
        /// <summary>
        /// The core is created once here and handed back on every CreateFilterCore call, so all
        /// cores of this filter share one instance.
        /// </summary>
        private DDSFilterCore m_FilterCore;

        /// <summary>
        /// Initializes a new instance of the DuplicateDetailsSplitter class.
        /// </summary>
        public DuplicateDetailsSplitter()
        {
            m_FilterCore = new DDSFilterCore();
        }

        /// <summary>
        ///  CreateFilterCore method is overreaded in the count of configurable core
        /// </summary>
        /// <returns>FilterCore instance</returns>
        protected override AlteringFilter2<ScEvent>.FilterCore CreateFilterCore()
        {
            return m_FilterCore;
        }
        # region Private members

        private sealed class DDSFilterCore : AlteringFilter2<ScEvent>.FilterCore
        {
            public override IEnumerable<ScEvent> Mangle(ScEvent scEvent)
            {
                return Split(scEvent);
            }

        }

        // Split event to the several events with the same Details
        static IEnumerable<ScEvent> Split(ScEvent scEvent)
        {
            // Usual case when there is no duplicates
            if (scEvent.Details.Count == 0)
            {
                yield return scEvent;
                yield break;
            }

            //create a list of details in which will hold disticnt property names
            List<HashSet<IScDetail>> pairwiseDetails = new List<HashSet<IScDetail>>();
            // Each detail goes into the first set that has no detail equal to it under
            // PropertiesNameComparer, so a property name appears at most once per set. Example:
            // details A, B, A2 (A2 has the same name as A) give sets {A, B} and {A2}.
            foreach (IScDetail detail in scEvent.Details)
            {
                bool success = false;
                foreach (HashSet<IScDetail> hashSet in pairwiseDetails)
                {
                    if (!hashSet.Contains(detail))
                    {
                        hashSet.Add(detail);
                        success = true;
                        break;
                    }
                }
                if (!success)
                {
                    // A new set is opened only when every existing set already holds a detail that
                    // the comparer treats as equal.
                    pairwiseDetails.Add(new HashSet<IScDetail>(new PropertiesNameComparer()) { detail });
                }
            }


            // One cloned event is yielded per set, each carrying only that set's details; the
            // original event is yielded only when it has no details.
            foreach (HashSet<IScDetail> hashSet in pairwiseDetails)
            {
                //using the safe clone method.

                ScEvent newEvent = (ScEvent)scEvent.Clone(); 
                // The clone's details are cleared before refilling, so the clone must own a
                // Details collection separate from the source event.
                newEvent.Details.Clear();
                foreach (IScDetail detail in hashSet)
                {
                    newEvent.Details.Add(detail);
                }

                yield return newEvent;
            }
        }
        #endregion

    }
}
