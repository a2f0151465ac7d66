/*
 * Plain data holder for one event log entry: its numeric id, category, entry type from
 * System.Diagnostics, and the strings to insert into its message. It does no checking; every
 * property is a get/set pair over its own field.
 */
namespace SCMLib.LogManagement
{
    using System.Diagnostics;
    using System.Resources;

    public class EventData
    {
        private int id;
        private Category category;
        private EventLogEntryType entryType;
        private string[] insertionStrings;

        public int Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public Category Category
        {
            get
            {
                return this.category;
            }
            set
            {
                this.category = value;
            }
        }

        public EventLogEntryType EntryType
        {
            get
            {
                return this.entryType;
            }
            set
            {
                this.entryType = value;
            }
        }

        /// <summary>
        /// The array is stored and returned by reference, so a change made through any holder of it
        /// is seen by all.
        /// </summary>
        public string[] InsertionStrings
        {
            get
            {
                return this.insertionStrings;
            }
            set
            {
                this.insertionStrings = value;
            }
        }
    }
}
