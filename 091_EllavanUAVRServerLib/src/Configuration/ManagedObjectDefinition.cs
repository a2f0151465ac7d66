/*
 * Holds one managed object's identity, its ServerConfiguration and its computer sources, plus a
 * reference to the root UavrServerConfiguration used to build storage paths. ToString produces a
 * readable summary followed by the XML-serialized ServerConfiguration. ContainsComputers checks
 * whether any source yields at least one computer item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Configuration;
using Ellavan.UAVR.ConfigServer;

namespace Ellavan.UAVR.ServerLib.Configuration
{
	public class ManagedObjectDefinition
	{
		public string Name;
		public string DisplayName;
		public readonly ServerConfiguration ServerConfiguration;
		private readonly List<IComputerSource2> _computers = new List<IComputerSource2>();

		public ManagedObjectDefinition(UavrServerConfiguration rootConfig, ServerConfiguration serverConfiguration)
		{
			ServerConfiguration = serverConfiguration;
			SetRootConfig(rootConfig);
		}

		/// <summary>
		/// Returns a copy, so callers cannot change the internal list.
		/// </summary>
		public IComputerSource2[] ComputerSources => _computers.ToArray();

		public void AddComputer(IComputerSource2 computerName)
		{
			_computers.Add(computerName);
		}

		public override string ToString()
		{
			var str = new StringBuilder();

			str.AppendLine($"Name: {Name}");
			str.AppendLine($"Display Name: {DisplayName}");

			foreach (IComputerSource2 computerName in _computers)
			{
				// Only IPRangeSource discovery objects are printed via ToString; every other
				// source type is shown by its hash code.
				if (computerName.DiscoveryObject.Source.GetType() == typeof(sessioninterfaces.ComputerCollectionTypes.IPRangeSource))
				{
					str.AppendLine(computerName.DiscoveryObject.ToString());
				}
				else
				{
					str.AppendLine(computerName.DiscoveryObject.GetHashCode().ToString());
				}

				str.AppendLine($"\tAccount: {computerName.Account}");
			}

			// The StringWriter writes into the same StringBuilder, so the XML is appended after
			// the text summary.
			using (var writer = new StringWriter(str))
			{
				var serializer = new XmlSerializer(typeof(ServerConfiguration));
				serializer.Serialize(writer, ServerConfiguration);
			}

			return str.ToString();
		}

		public UavrServerConfiguration RootConfig { get; private set; }

		private void SetRootConfig(UavrServerConfiguration rootConfig)
		{
			RootConfig = rootConfig;
		}

		public int VideoRetentionPeriodDays
		{
			get
			{
				// Disabled retention reports 0 regardless of the stored day count; for example,
				// enabled=false with 30 days gives 0.
				if (!ServerConfiguration.videoRetentionEnabled)
					return 0;

				return ServerConfiguration.videoRetentionPeriodDays;
			}
		}

		public string StoragePath
		{
			get
			{
				// For example, storage root S and Name G give S\G.
				return Path.Combine(RootConfig.AbsoluteSessionStorage, Name);
			}
		}

		public string StsStoragePath
		{
			get
			{
				return Path.Combine(RootConfig.AbsoluteStsSessionStorage, Name);
			}
		}

		public bool ContainsComputers()
		{
			bool result = false;
			foreach (IComputerSource2 computer in _computers.ToArray())
			{
				// The empty handler ignores any exception the SafeEnumerator reports for a source.
				bool any = new ComputerSources.SafeEnumerator<ComputerCollectionManagement.Interfaces.IComputerItem>(
					computer.GetEnumerator(), (Exception ex) => { }).Any();
				// Every source is enumerated, and the result is true if at least one of them
				// yields an item.
				if (any)
				{
					result = true;
				}
			}
			return result;
		}
	}
}
