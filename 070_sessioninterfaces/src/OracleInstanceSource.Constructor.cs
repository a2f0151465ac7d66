namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>
    /// The other half of OracleInstanceSource: the empty instance Clone fills in.
    /// </summary>
    public partial class OracleInstanceSource
    {
        public OracleInstanceSource()
        {
        }
    }
}
