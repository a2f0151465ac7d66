using SCMLib.ConfServer;

namespace SCMLib.Omits
{
    /// <summary>
    /// Tells, for each column index, whether an empty string is parsed and whether wildcards are
    /// supported.
    /// </summary>
    internal interface IColumnBehavior
    {
        bool ParseEmptyString( int p0 );
        bool SupportWildcards( int p0 );
    }
}
