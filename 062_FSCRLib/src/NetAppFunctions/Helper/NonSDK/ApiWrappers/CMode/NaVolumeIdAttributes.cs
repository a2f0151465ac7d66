/*
 * Plain holder for one volume's identification fields, as read from a volume-get-iter reply. The
 * two id fields are nullable longs and the rest are strings. Each stays null unless VolumeIdData
 * found the matching element, so callers check for null before use.
 */
namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode
{
    /// <summary>
    /// Represents the identification attributes of a NetApp volume
    /// </summary>
    internal class NaVolumeIdAttributes
    {
        private long? dataSetId;
        private string filesystemId;
        private long? masterDataSetId;
        private string junctionPath;
        private string name;

        public long? DataSetId
        {
            get { return dataSetId; }
            set { dataSetId = value; }
        }

        public string FilesystemId
        {
            get { return filesystemId; }
            set { filesystemId = value; }
        }

        public long? MasterDataSetId
        {
            get { return masterDataSetId; }
            set { masterDataSetId = value; }
        }

        public string JunctionPath
        {
            get { return junctionPath; }
            set { junctionPath = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
