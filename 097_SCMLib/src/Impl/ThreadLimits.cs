/*
 * Supplies default per-section limits for thread counts and times, built on the
 * SectionSettings<int> base as lists of section-to-value pairs. Each default property builds a new
 * object on every read, so callers can change the result without affecting later defaults.
 * ToString flattens the settings into one line for logging.
 */
namespace SCMLib.Impl
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class ThreadLimits : SectionSettings<int>
    {
        public const int DefaultMaxThreads = 100;
        private int maxThreads = 100;

        /// <summary>
        /// Event and snapshot collection copy the AgentMode value, so changing that one entry here
        /// changes all three; validation and data analysis are set to 10.
        /// </summary>
        public static IDictionary<Section, int> DefaultConcurrency
        {
            get
            {
                Dictionary<Section, int> dictionary1 = new Dictionary<Section, int>();
                dictionary1.Add(Section.AgentMode, 100);
                dictionary1.Add(Section.Validation, 10);
                dictionary1.Add(Section.EventCollection, dictionary1[Section.AgentMode]);
                dictionary1.Add(Section.ShapshotCollection, dictionary1[Section.AgentMode]);
                dictionary1.Add(Section.DataAnalysis, 10);
                return dictionary1;
            }
        }

        /// <summary>
        /// Settings is replaced with a new list before filling, so the result holds exactly the
        /// five DefaultConcurrency pairs plus a MaxThreads of 100.
        /// </summary>
        public static ThreadLimits DefaultThreadLimits
        {
            get
            {
                ThreadLimits limits = new ThreadLimits();
                limits.Settings = new List<SectionToValue<int>>();
                foreach (KeyValuePair<Section, int> pair in DefaultConcurrency)
                {
                    limits.Settings.Add(new SectionToValue<int>(pair.Key, pair.Value));
                }
                limits.MaxThreads = 100;
                return limits;
            }
        }

        public int MaxThreads
        {
            get
            {
                return this.maxThreads;
            }
            set
            {
                this.maxThreads = value;
            }
        }

        /// <summary>
        /// Produces text such as "maxthreads=100.(AgentMode=100)(Validation=10)", with one
        /// bracketed pair per entry in Settings order.
        /// </summary>
        public override string ToString()
        {
            string str = string.Empty;
            str = str + $"maxthreads={this.maxThreads}.";
            foreach (SectionToValue<int> value2 in base.Settings)
            {
                str = str + $"({value2.Section}={value2.Value})";
            }
            return str;
        }
    }
    [Serializable]
    public class TimeLimits : SectionSettings<int>
    {
        /// <summary>
        /// Unlike DefaultThreadLimits, the pairs are added to the Settings list the new object
        /// already has rather than to a freshly created one.
        /// </summary>
        public static TimeLimits DefaultTimeLimits
        {
            get
            {
                TimeLimits limits1 = new TimeLimits();
                Dictionary<Section, int> dictionary1 = new Dictionary<Section, int>();
                dictionary1.Add(Section.AgentMode, 360);
                dictionary1.Add(Section.Validation, 5);
                dictionary1.Add(Section.EventCollection, 360);
                dictionary1.Add(Section.ShapshotCollection, 420);
                dictionary1.Add(Section.DataAnalysis, 120);
                foreach (KeyValuePair<Section, int> pair in dictionary1)
                {
                    limits1.Settings.Add(new SectionToValue<int>(pair.Key, pair.Value));
                }
                return limits1;
            }
        }

        /// <summary>
        /// Same format as ThreadLimits.ToString but without the maxthreads prefix; an empty
        /// Settings gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string str = string.Empty;
            foreach (SectionToValue<int> value2 in base.Settings)
            {
                str = str + $"({value2.Section}={value2.Value})";
            }
            return str;
        }
    }
}
