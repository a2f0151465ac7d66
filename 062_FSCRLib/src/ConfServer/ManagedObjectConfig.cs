using System.Collections.ObjectModel;

namespace FSCRLib.ConfServer
{
    /// <summary>
    /// Represents the metadata section of for generic computer collections.
    /// </summary>
    class ManagedObjectConfig
    {
        /// <summary>
        /// Metadata about the agent installation.
        /// </summary>
        internal class AgentsType
        {
            /// <summary>
            /// This field has no explicit name, so it is stored under its member name.
            /// </summary>
            [TranslateMember]
            internal bool Enabled;
        }


        /// <summary>
        /// The display name of the collection
        /// </summary>
        [TranslateMember("Name")]
        internal string DisplayName;

        /// <summary>
        /// Holds credentials for access to computers in the collection.
        /// </summary>
        [TranslateMember]
        internal AuditorConfig.AccountInfoType AccountInfo = new AuditorConfig.AccountInfoType();

        /// <summary>
        /// The agent section of the collection.
        /// </summary>
        [TranslateMember]
        internal AgentsType Agents;

        /// <summary>
        /// Items of the computer collection.
        /// </summary>
        [TranslateMember(TranslateMember.CollectionsStoreMode.GuidId)]
        internal Collection<DsoType> ComputerCollectionItems = new Collection<DsoType>();
    }
}
