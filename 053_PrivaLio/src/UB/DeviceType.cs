/*
 * Describes one kind of device: a display name, the system names that map to it, a description and
 * two flags, each held in a private field behind a public property that XmlSerializer can read and
 * write. Clone copies an instance, and CompareTo orders instances by display name, with one
 * looked-up name always sorting first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace PrivaLio.UB
{
	public sealed class DeviceType : IComparable
	{
		// Properties
		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
			set
			{
				this.displayName = value;
			}
		}
		public List<string> SystemNames
		{
			get
			{
				return this.systemNames;
			}
			set
			{
				this.systemNames = value;
			}
		}
		/// <summary>
		/// Written as an XML attribute of the device element, not as a child element, and
		/// NeedWarning is written the same way.
		/// </summary>
		[XmlAttribute]
		public bool IsDefault
		{
			get
			{
				return this.isDefault;
			}
			set
			{
				this.isDefault = value;
			}
		}
		[XmlAttribute]
		public bool NeedWarning
		{
			get
			{
				return this.needWarning;
			}
			set
			{
				this.needWarning = value;
			}
		}
		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				this.description = value;
			}
		}

		// Constructors
		public DeviceType()
		{
		}

		// Methods
		public DeviceType Clone()
		{
			DeviceType clone = new DeviceType();
			clone.DisplayName = this.DisplayName;
			// Names go into the clone's own new list, so later edits to either list do not reach
			// the other object.
			foreach (string systemName in this.SystemNames)
			{
				clone.SystemNames.Add(systemName);
			}
			clone.Description = this.Description;
			clone.NeedWarning = this.NeedWarning;
			return clone;
		}
		public int CompareTo(object obj)
		{
			// A name equal to this looked-up value returns -1 before obj is read, so that entry
			// sorts ahead of the rest; for any other name, obj must be a DeviceType or the cast
			// throws.
			if (this.DisplayName == StringLookup.hg(284530988))
			{
				return -1;
			}
			return this.DisplayName.CompareTo(((DeviceType) obj).DisplayName);
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isDefault;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool needWarning;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string description;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string displayName = String.Empty;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<string> systemNames = new List<string>();
	}
}
