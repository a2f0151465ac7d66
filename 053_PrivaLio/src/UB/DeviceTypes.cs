/*
 * Holds a list of device types and moves it to and from XML with XmlSerializer, through a file, a
 * string or an in-memory stream. Lists are combined by display name: AddDevice and Merge skip
 * names already present, and Merge also joins their system names. RemoveUnsupported strips system
 * names not found in another list. An unknown-devices entry is built in the constructor and,
 * having only a getter, is not written to XML.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace PrivaLio.UB
{
	public sealed class DeviceTypes
	{
		// Properties
		public DeviceType UnknownDevices
		{
			get
			{
				return this.unknownDevices;
			}
		}
		public List<DeviceType> Devices
		{
			get
			{
				return this.devices;
			}
			set
			{
				this.devices = value;
			}
		}

		// Constructors
		public DeviceTypes()
		{
			// This runs on every construction, including deserialization and the fallback in
			// LoadFromXmlFile, so UnknownDevices is never null.
			this.unknownDevices = new DeviceType();
			this.unknownDevices.DisplayName = StringLookup.hg(284530961);
			this.unknownDevices.SystemNames = new List<string>();
			this.unknownDevices.SystemNames.Add(StringLookup.hg(284531432));
		}

		// Methods
		public void AddDevice(DeviceType Device)
		{
			// A linear scan by display name; when a match exists the passed device is dropped, so
			// the first device added under a name is kept.
			bool found = false;
			foreach (DeviceType device in this.devices)
			{
				if (device.DisplayName == Device.DisplayName)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				this.devices.Add(Device);
			}
		}
		public static DeviceTypes LoadFromXmlFile(string fileName)
		{
			DeviceTypes types = null;
			if (!File.Exists(fileName))
			{
				throw new FileNotFoundException(StringLookup.hg(284531416), fileName);
			}
			try
			{
				types = DeviceTypes.LoadFromXmlString(File.ReadAllText(fileName));
			}
			catch
			{
				// Any read or parse failure yields an empty list instead of an exception; only a
				// missing file throws.
				types = new DeviceTypes();
			}
			return types;
		}
		public static DeviceTypes LoadFromXmlString(string xml)
		{
			MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
			XmlSerializer serializer = new XmlSerializer(typeof(DeviceTypes));
			return (serializer.Deserialize(stream) as DeviceTypes);
		}
		private MemoryStream SerializeToStream()
		{
			MemoryStream stream = new MemoryStream();
			XmlSerializer serializer = new XmlSerializer(base.GetType());
			serializer.Serialize(stream, this);
			return stream;
		}
		public void Merge(DeviceTypes MergeWith)
		{
			bool nameMissing;
			foreach (DeviceType mergeDevice in MergeWith.Devices)
			{
				// Example: this list holds A[x], and MergeWith holds A[x,y] and B[z]. A becomes
				// A[x,y], and the B object itself, not a copy, is appended, so both lists then
				// share it.
				DeviceType newDevice = mergeDevice;
				bool deviceMissing = true;
				foreach (DeviceType existingDevice in this.Devices)
				{
					if (existingDevice.DisplayName == newDevice.DisplayName)
					{
						deviceMissing = false;
						foreach (string newName in newDevice.SystemNames)
						{
							nameMissing = true;
							foreach (string existingName in existingDevice.SystemNames)
							{
								if (newName == existingName)
								{
									nameMissing = false;
								}
							}
							if (nameMissing)
							{
								existingDevice.SystemNames.Add(newName);
							}
						}
					}
				}
				if (deviceMissing)
				{
					this.Devices.Add(newDevice);
				}
			}
		}
		public void RemoveUnsupported(DeviceTypes SupportedDevices)
		{
			bool supported;
			// Every system name of every supported device goes into one flat list, which is
			// searched linearly for each of this list's names.
			ICollection<string> supportedNames = new LinkedList<string>();
			ICollection<string> namesToRemove = new LinkedList<string>();
			foreach (DeviceType supportedDevice in SupportedDevices.Devices)
			{
				foreach (string supportedName in supportedDevice.SystemNames)
				{
					supportedNames.Add(supportedName);
				}
			}
			foreach (DeviceType device in this.Devices)
			{
				foreach (string systemName in device.SystemNames)
				{
					supported = false;
					foreach (string supportedName in supportedNames)
					{
						if (supportedName == systemName)
						{
							supported = true;
							break;
						}
					}

					if (!supported)
					{
						namesToRemove.Add(systemName);
					}
				}
				// Removal waits until the scan over SystemNames ends, because changing a List
				// while enumerating it makes foreach throw. A device whose names are all removed
				// stays in Devices with an empty list.
				foreach (string nameToRemove in namesToRemove)
				{
					device.SystemNames.Remove(nameToRemove);
				}
				namesToRemove.Clear();
			}
		}
		public void SaveToXmlFile(string fileName)
		{
			File.WriteAllText(fileName, this.GetXmlString());
		}
		public string GetXmlString()
		{
			MemoryStream stream = this.SerializeToStream();
			// Serialize leaves the position at the end, so without this rewind ReadToEnd would
			// return an empty string.
			stream.Position = 0L;
			return new StreamReader(stream).ReadToEnd();
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly DeviceType unknownDevices;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<DeviceType> devices = new List<DeviceType>();
	}
}
