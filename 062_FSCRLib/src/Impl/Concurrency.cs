using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace FSCRLib.Impl
{
    /// <summary>
    /// The class applies maximum concurrency for threads and processes in different Sections
    /// concerning that the concrete task is in the Section
    /// </summary>
    public class Concurrency : ISectionTracker, IDisposable
    {
        /// <summary>
        /// "Lockable" Mapping of Section to Semaphore
        /// </summary>
        private Dictionary<Section, Semaphore> m_section2semaphore = 
            new Dictionary<Section, Semaphore>();

        private IDictionary<Section, Int32> m_concurrency = new Dictionary<Section, Int32>();

        public Concurrency(ICollection<SectionToValue<Int32>> concur)
        { 
            // The built-in limits are loaded first, and the configured values then overwrite them
            // section by section, so any section left out of the configuration keeps its built-in
            // limit.
            ThreadLimits.DefaultThreadLimits.InitSections(m_concurrency);
            new SectionSettings<Int32>(concur).InitSections(m_concurrency);
            
            ApplyConcurrency(m_concurrency);
        }

        /// <summary>
        /// Returns Default Concurrency
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822")]
        static public IDictionary<Section, Int32> DefaultConcurrency
        {
            get
            {
                Dictionary<Section, Int32> concurrency = new Dictionary<Section, int>();
                // Suppress no section entering
                concurrency[Section.None] = 100;
                // Concurrency of "AgentMode" Section defines concurrency for all other Sections,
                // thereby size can be set from the config
                concurrency[Section.AgentMode] = 100;
                concurrency[Section.Validation] = 10;
                // These values are copied from AgentMode at the time this runs. A later change to
                // AgentMode does not carry over to them.
                concurrency[Section.EventCollection] = concurrency[Section.AgentMode];
                concurrency[Section.ShapshotCollection] = concurrency[Section.AgentMode];
                concurrency[Section.DataAnalysis] = 10;
                return concurrency;
            }
        }

        private static void ConvertConcurrency(IDictionary<Section, Int32> concurrency, 
            ICollection<SectionToValue<Int32>> concur)
        {
            foreach (SectionToValue<Int32> sectionToValue in concur)
            {
                concurrency[sectionToValue.Section] = sectionToValue.Value;
            }
        }

        private void ApplyConcurrency(IDictionary<Section, Int32> concurrency)
        {
            foreach (Section section in Enum.GetValues(typeof(Section)))
            { 
                Int32 count;
                if (!concurrency.TryGetValue(section, out count))
                {
                    // Any enum value that has no entry falls back to the defaults, and then to
                    // 100, so every section always has a semaphore and EnterSection never misses a
                    // key.
                    if (!DefaultConcurrency.TryGetValue(section, out count))
                    {
                        count = 100;
                    }
                }
                // Each semaphore starts full, so up to count tasks can enter the section before
                // the next caller blocks.
                m_section2semaphore[section] = new Semaphore(count, count);
            }
        }

        public Int32 GetConcurrency(Section s)
        {
            foreach (var kv in m_concurrency)
            {
                if (kv.Key == s)
                {
                    return kv.Value;
                }
            }
            // -1 means the section has no configured or built-in limit. It is not a real count.
            return -1;
        }

        #region ISectionTracker Members

        public void EnterSection(Section s)
        {
            // This blocks with no timeout until a slot is free. A section that is entered but
            // never exited permanently reduces how many tasks can run.
            bool dummy = m_section2semaphore[s].WaitOne();
        }

        public void ExitSection(Section s)
        {
            try
            { 
                // Releasing more times than entering would go past the maximum. That exception is
                // traced and then ignored, so an extra exit is harmless.
                Int32 dummy = m_section2semaphore[s].Release();
            }
            catch (SemaphoreFullException)
            {
                // We suppress the exception since
                // the number of released semaphores
                // doesn't play any role
                Tracer.TraceFormatInfo("ExitSection({0}) cause SemaphoreFullException", s);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Release unmanaged resources
        /// </summary>
        /// <remarks>
        /// Implemented according to the standard shema
        /// for the code that implement IDisposbale interface.
        /// The routine does the release of unmanaged
        /// resources (that accounts for all the semaphores).
        /// </remarks>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release unmanaged resources
        /// </summary>
        /// <param name="disposing">True if called from Dispose, Falso if called from finalizer</param>
        /// <remarks>
        /// Implemented according to the standard shema
        /// for the code that implement IDisposbale interface.
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            { 
                foreach (Semaphore semaphore in m_section2semaphore.Values)
                {
                    // Callers still waiting in EnterSection are not woken. Disposing while
                    // sections are in use is only valid once they have all finished.
                    semaphore.Close();
                }
            }
        }

        #endregion
    }
}
