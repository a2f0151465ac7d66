/*
 * Holds a data collection run's status in the string form that the TreeTranslator attributes
 * persist, and converts between those strings and the DataCollectionStatus enum. The two
 * GetStateString overloads map each of five enum values to one fixed string and back, and throw
 * ArgumentOutOfRangeException for anything else, so a stored state outside that set fails when it
 * is read. Per-item statuses sit in a nested collection marked for storage with ItemId as the item
 * key.
 */
using System;
using System.Collections.ObjectModel;
using SCMLib.ConfServer.TreeTranslator;
using TranslateMember = SCMLib.ConfServer.TreeTranslator.TranslateMember;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.ConfServer.DataCollection
{

    internal class DataCollectionStatusType
    {
        [TranslateMember(TranslateName = "State")]
        private string stateString;

        [TranslateMember(TranslateName = "StatusDateTime")]
        private string statusDateTimeString;

        private string description;

        private Collection<DataCollectionItemStatusType>  itemStatus= new Collection<DataCollectionItemStatusType>();


        public DataCollectionStatusType()
        {
            
        }

        [TranslateMember]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// The getter parses the stored string on every read, so it throws if no state was ever
        /// set, because null matches none of the five names.
        /// </summary>
        public DataCollectionStatus State
        {
            get { return GetStateString(stateString); }
            set { stateString = GetStateString(value); }
        }

        /// <summary>
        /// Write-only: the time is kept only as text, with day, abbreviated month, four-digit year
        /// and 24-hour time to milliseconds, and the month name follows the current culture.
        /// </summary>
        public DateTime StatusDateTime
        {
            set { statusDateTimeString = value.ToString("d MMM yyyy HH:mm:ss.fff"); }
        }

        [TranslateMember(CollectionsStMode = TranslateMember.CollectionsStoreMode.ItemFileld, ItemIdField = "ItemId")]
        public Collection<DataCollectionItemStatusType> ItemStatuses
        {
            get { return itemStatus; }
            set { itemStatus = value; }
        }

        /// <summary>
        /// Comparison is exact and case-sensitive, so "completed" throws; the persisted
        /// "CompletedPartially" maps to PartialCompleted.
        /// </summary>
        static DataCollectionStatus GetStateString(string value)
        {
            if (value == "Completed")
                return DataCollectionStatus.Completed;
            if (value == "CompletedPartially")
                return DataCollectionStatus.PartialCompleted;
            if (value == "Failed")
                return DataCollectionStatus.Failed;
            if (value == "RunInProgress")
                return DataCollectionStatus.RunInProgress;
            if (value == "StopInProgress")
                return DataCollectionStatus.StopInProgress;

            throw new ArgumentOutOfRangeException("value", value, null);
        }

        /// <summary>
        /// Inverse of the string overload, so a round trip returns the same value for all five
        /// states.
        /// </summary>
        static string GetStateString(DataCollectionStatus dcs)
        {
            switch (dcs)
            {
                case DataCollectionStatus.Completed:
                    return "Completed";
                case DataCollectionStatus.PartialCompleted:
                    return "CompletedPartially";
                case DataCollectionStatus.Failed:
                    return "Failed";
                case DataCollectionStatus.RunInProgress:
                    return "RunInProgress";
                case DataCollectionStatus.StopInProgress:
                    return "StopInProgress";
            }

            throw new ArgumentOutOfRangeException("dcs", dcs, null);
        }

        internal class DataCollectionItemStatusType
        {
            [TranslateMember(TranslateName = "ItemId")]
            public string ItemId
            {
                get { return itemId; }
                set { itemId = value; }
            }

            [TranslateMember(TranslateName = "State")]
            public string StateString
            {
                get { return stateSrting; }
                set { stateSrting = value; }
            }

            /// <summary>
            /// Uses the outer class's static converters, so an item whose stored string is unknown
            /// or null throws on read.
            /// </summary>
            internal DataCollectionStatus State
            {
                get { return GetStateString(StateString); }
                set { StateString = GetStateString(value); }
            }

            string itemId;
            string stateSrting;
        }
    }
}
