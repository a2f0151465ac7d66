/*
 * Stores section-to-value pairs as a serializable list and copies them into a dictionary keyed by
 * section.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.Impl {
    [Serializable]
    public class SectionSettings<T> {
        protected List<SectionToValue<T>> settings = new List<SectionToValue<T>>();

        public SectionSettings() { }

        public List<SectionToValue<T>> Settings {
            // Creates an empty list when the field is null, for example after Settings was set to
            // null.
            get { return settings == null ? settings = new List<SectionToValue<T>>() : settings; }
            set { settings = value; }
        }

        public static void InitSections(IDictionary<Section, T> map, ICollection<SectionToValue<T>> col) {
            foreach (var e in col) {
                // A later entry with the same section overwrites an earlier one, and keys already
                // in map but absent from col are left untouched.
                map[e.Section] = e.Value;
            }
        }
    }

    [Serializable]
    public class SectionToValue<T> {
        protected Section section;
        protected T value;

        public SectionToValue(Section key, T value) {
            section = key;
            this.value = value;
        }

        public Section Section {
            get { return section; }
            set { section = value; }
        }

        public T Value {
            get { return value; }
            set { this.value = value; }
        }
    }
}
