using sessioninterfaces;
using ComputerCollectionTypes = sessioninterfaces.ComputerCollectionTypes;

/// <summary>
/// NetApp connection type together with its display name
/// </summary>
internal sealed class ConnectionItem
{
    // NetApp connection type to query
    private ComputerCollectionTypes.NetAppFileServerSource.ConnectionType connectionType;
    // display name of the connection type
    private string displayName;


    /// <summary>
    /// NetApp connection type containing query type and display name
    /// </summary>
    /// <param name="value">Connection protocol type</param>
    /// <param name="display">Display name of the connection type</param>
    internal ConnectionItem(ComputerCollectionTypes.NetAppFileServerSource.ConnectionType value, string display)
    {
        // Pairs the connection type with the text shown for it, so a list can display Display
        // while keeping Value for the query.
        Value = value;
        Display = display;
    }

    /// <summary>
    /// Property Value - Network connection type
    /// </summary>
    public ComputerCollectionTypes.NetAppFileServerSource.ConnectionType Value
    {
        get { return this.connectionType; }
        set { this.connectionType = value; }
    }

    /// <summary>
    /// Property Display - Display Name of NetApp connection type
    /// </summary>
    public string Display
    {
        get { return this.displayName; }
        set { this.displayName = value; }
    }
}
