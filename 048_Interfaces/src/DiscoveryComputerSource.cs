/*
 * Wraps a discovery object whose source is a computer name and presents that name as a one-item
 * computer source. The constructor casts the shared object's Source and builds the single item,
 * which enumeration then yields.
 */
using System.Collections;
using System.Collections.Generic;
using ComputerCollectionManagement.Interfaces;
using sessioninterfaces.ComputerCollectionTypes;

internal sealed class DiscoveryComputerSource : IComputerSource
{
    private readonly DiscoverySharedObject discoverySharedObject;
    private readonly ComputerNameSource source;

    private readonly List<IComputerItem> items;

    public DiscoveryComputerSource(DiscoverySharedObject discoverySharedObject)
    {
        this.discoverySharedObject = discoverySharedObject;
        // A Source that is not a ComputerNameSource makes this cast throw InvalidCastException.
        source = (ComputerNameSource)discoverySharedObject.Source;

        items = new List<IComputerItem>(new ComputerItem[]
        {
            new ComputerItem(source.Name)
        });
    }

    public DiscoverySharedObject DiscoveryObject => discoverySharedObject;

    public IEnumerator<IComputerItem> GetEnumerator() => items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public ComputerSourceType Type => ComputerSourceType.ComputerName;
}
