/*
 * A serializable list of section-to-value pairs that can be written into a dictionary keyed by
 * Section. Callers fill Settings, or pass a collection to the constructor, then call InitSections
 * to copy every pair into their map.
 */
using System;
using System.Collections.Generic;

namespace FSCRLib.Impl
{
    [Serializable]
    public class SectionSettings<T>
    {
        private ICollection<SectionToValue<T>> settings = new List<SectionToValue<T>>();

        public SectionSettings()
        {
        }

        /// <summary>
        /// Copies the items into its own list, so later changes to col are not reflected here.
        /// </summary>
        public SectionSettings(ICollection<SectionToValue<T>> col)
        {
            if (col == null)
            {
                throw new ArgumentNullException("col");
            }
            foreach (SectionToValue<T> it in col)
            {
                settings.Add(it);
            }
        }

        public ICollection<SectionToValue<T>> Settings
        {
            get
            {
                // If the field is ever null, the getter replaces it with an empty list, so callers
                // never receive null.
                if (settings == null)
                {
                    settings = new List<SectionToValue<T>>();
                }
                return settings;
            }
        }

        public void InitSections(IDictionary<Section, T> map)
        {
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }
            // Assigning through the indexer overwrites existing keys, so the last pair for a
            // section wins: (A,1) then (A,2) leaves map[A] = 2.
            foreach (SectionToValue<T> elem in settings)
            {                
                map[elem.Section] = elem.Value;
            }
        }
    }

    /// <summary>
    /// A mutable Section and value pair; both members can be reassigned after construction.
    /// </summary>
    [Serializable]
    public class SectionToValue<T>
    {
        private Section section;        

        private T value;

        public SectionToValue(Section key, T value)
        {
            section = key;
            this.value = value;
        }

        public Section Section
        {
            get
            {
                return section;
            }
            set
            {
                this.section = value;
            }
        }

        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }
    }
}
