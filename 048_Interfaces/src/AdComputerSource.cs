/*
 * Exposes an AD container's computer names as a lazily built sequence of computer items, keeping
 * the discovery object it came from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ComputerCollectionManagement.Interfaces;
using sessioninterfaces.ComputerCollectionTypes;

internal sealed class AdComputerSource : IComputerSource
{
	private readonly DiscoverySharedObject _managementObject;
	private readonly ADContainerSource _source;

	public AdComputerSource(DiscoverySharedObject discoverySourceData)
	{
		// The cast throws InvalidCastException if Source is not an ADContainerSource.
		_source = (ADContainerSource) discoverySourceData.Source;
		_managementObject = discoverySourceData;
	}

	public DiscoverySharedObject DiscoveryObject
	{
		get { return _managementObject; }
	}

	public IEnumerator<IComputerItem> GetEnumerator()
	{
		return GetComputersInternal().GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	/// <summary>
	/// Iterator: GetComputers runs only when enumeration starts, and again for every new
	/// enumeration.
	/// </summary>
	private IEnumerable<IComputerItem> GetComputersInternal()
	{
		foreach (string computerName in _source.GetComputers())
		{
			yield return new ComputerItem(computerName);
		}
	}

	public ComputerSourceType Type
	{
		get { return ComputerSourceType.AD; }
	}
}
