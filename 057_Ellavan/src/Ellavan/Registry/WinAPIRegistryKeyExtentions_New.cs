/*
 * Offers a read-only view in which a fixed set of names maps to registry key objects supplied by
 * the caller, and shields those objects from being disposed through the view. The fixed-subkeys
 * wrapper answers existence checks and open requests by dictionary lookup. Each successful open
 * returns the mapped key wrapped in the no-disposable wrapper. That wrapper forwards every member
 * to its target except Dispose, so a caller can dispose the returned key in a using block and
 * leave the mapped instance usable. Most other members of the fixed wrapper throw
 * NotSupportedException.
 */
#region

using static Ellavan.Win32Api.Security;
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.AccessControl;
using Microsoft.Win32;

#endregion

namespace Ellavan.Registry
{
	/// <summary>
	/// Acts as a parent key whose only children are the entries of the supplied dictionary. It has
	/// no name, path, hive, values or security descriptor of its own.
	/// </summary>
	public class WinAPIRegistryKeyFixedSubkeysWrapper_New : WinAPIRegistryKeyBase
	{
		/// <summary>
		/// Stores the caller's dictionary reference rather than a copy, so entries added or removed
		/// later are seen by SubKeyExist and OpenSubKeyBase. A null map is rejected here, so the
		/// lookups below never see a null field.
		/// </summary>
		public WinAPIRegistryKeyFixedSubkeysWrapper_New(
			IDictionary<string, WinAPIRegistryKeyBase> pathToKeyMap
			)
		{
			if (pathToKeyMap == null)
			{
				throw new ArgumentNullException("pathToKeyMap");
			}
			this.pathToKeyMap = pathToKeyMap;
		}

		/// <summary>
		/// Reports a fixed set of read and notify rights, whatever rights the mapped keys were
		/// opened with.
		/// </summary>
		public override REGSAM LiteSam
		{
			get
			{
				return
					REGSAM.ACCESS_SYSTEM_SECURITY
					| REGSAM.READ_CONTROL
					| REGSAM.KEY_QUERY_VALUE
					| REGSAM.KEY_ENUMERATE_SUB_KEYS
					| REGSAM.KEY_NOTIFY;
			}
		}

		/// <summary>
		/// Matching is a plain ContainsKey, so whether names differing only in case match depends
		/// on the comparer of the dictionary passed in.
		/// </summary>
		public override bool SubKeyExist(string name)
		{
			return this.pathToKeyMap.ContainsKey(name);
		}

		/// <summary>
		/// The calculateParent flag is ignored; the lookup result does not depend on it.
		/// </summary>
		public override WinAPIRegistryKeyBase OpenSubKeyBase(string p, bool calculateParent = false)
		{
			return this.OpenSubKeyBase(p);
		}

		/// <summary>
		/// The requested access mask and calculateParent are ignored, because the mapped keys are
		/// already open with whatever rights they have.
		/// </summary>
		public override WinAPIRegistryKeyBase OpenSubKeyBase(string name, REGSAM sam, bool calculateParent = false)
		{
			return this.OpenSubKeyBase(name);
		}

		/// <summary>
		/// Throws InvalidOperationException for an unmapped name instead of returning null. Each
		/// call creates a new wrapper around the same mapped instance, so opening "A" twice gives
		/// two distinct wrappers over one key.
		/// </summary>
		private WinAPIRegistryKeyBase OpenSubKeyBase(string p)
		{
			if (!this.pathToKeyMap.ContainsKey(p))
			{
				throw new InvalidOperationException("key does not exists : " + p);
			}
			return new WinAPIRegistryKeyNoDisposableWrapper_New(this.pathToKeyMap[p]);
		}

		public override string ToString()
		{
			return "fixed wrapper";
		}

		/// <summary>
		/// Does nothing because the mapped keys belong to whoever built the dictionary, not to this
		/// wrapper.
		/// </summary>
		public override void Dispose()
		{
			//empty
		}

		/// <summary>
		/// This view has no default access mask, and both get and set throw. Callers must not rely
		/// on it, or on any of the properties below.
		/// </summary>
		public override REGSAM DefaultREGSAM
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override Microsoft.Win32.RegistryHive HiveBase
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override string Name
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override WinAPIRegistryKeyBase ParentBase
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override string Path
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override int SubKeyCount
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override PlatformInfo TargetPlatformBase
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override int ValueCount
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// From here on, every key operation, including Close, enumeration, value access and
		/// security, throws NotSupportedException. Only the lookup-based members above work.
		/// </summary>
		public override void Close()
		{
			throw new NotSupportedException();
		}

		public override WinAPIRegistryKeyBase CreateSubKeyBase(string subkey, bool calculateParent = false)
		{
			throw new NotSupportedException();
		}

		public override WinAPIRegistryKeyBase CreateSubKeyBase(string subkey, REGSAM regSam, bool calculateParent = false)
		{
			throw new NotSupportedException();
		}

		public override void DeleteSubKey(string subkey)
		{
			throw new NotSupportedException();
		}

		public override void DeleteSubKey(string subkey, bool throwOnMissingSubKey)
		{
			throw new NotSupportedException();
		}

		public override void DeleteSubKeyTree(string subkey)
		{
			throw new NotSupportedException();
		}

		public override void DeleteValue(string name)
		{
			throw new NotSupportedException();
		}

		public override void DeleteValue(string name, bool throwOnMissingValue)
		{
			throw new NotSupportedException();
		}

		public override void Flush()
		{
			throw new NotSupportedException();
		}

		public override RegistrySecurity GetAccessControl()
		{
			throw new NotSupportedException();
		}

		public override RegistrySecurity GetAccessControl(AccessControlSections accessControlSections)
		{
			throw new NotSupportedException();
		}

		public override string[] GetSubKeyNames()
		{
			throw new NotSupportedException();
		}

		public override object GetValue(string p)
		{
			throw new NotSupportedException();
		}

		public override object GetValue(string p, object def)
		{
			throw new NotSupportedException();
		}

		public override object GetValue(string name, out RegistryValueKind type, object def = null)
		{
			throw new NotSupportedException();
		}

		public override string[] GetValueNames()
		{
			throw new NotSupportedException();
		}

		public override byte[] RemotedGetAccessControl(AccessControlSections accessControlSections)
		{
			throw new NotSupportedException();
		}

		public override void RemotedSetAccessControl(byte[] sddlBin)
		{
			throw new NotSupportedException();
		}

		public override void RemotedSetAccessControl(byte[] sddlBin, SecurityInfo secInfos)
		{
			throw new NotSupportedException();
		}

		public override void SaveKey(string path)
		{
			throw new NotSupportedException();
		}

		public override void SetAccessControl(CommonObjectSecurity registrySecurity)
		{
			throw new NotSupportedException();
		}

		public override void SetAccessControl(GenericSecurityDescriptor rawSD)
		{
			throw new NotSupportedException();
		}

		public override void SetAccessControl(CommonObjectSecurity registrySecurity, SecurityInfo secInfos)
		{
			throw new NotSupportedException();
		}

		public override void SetValue(string name, object value)
		{
			throw new NotSupportedException();
		}

		public override void SetValue(string name, object value, RegistryValueKind valueKind)
		{
			throw new NotSupportedException();
		}

		public override bool ValueExists(string valueName)
		{
			throw new NotSupportedException();
		}

		public override bool ValuesEqualsBase(WinAPIRegistryKeyBase ext, params string[] valNames)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Maps a subkey name to a key object the caller keeps ownership of.
		/// </summary>
		private readonly IDictionary<string, WinAPIRegistryKeyBase> pathToKeyMap;
	}

	/// <summary>
	/// Forwards every member to a single target key but turns Dispose into a no-op. Handing out
	/// this wrapper lets callers use and dispose it without releasing the target.
	/// </summary>
	public class WinAPIRegistryKeyNoDisposableWrapper_New : WinAPIRegistryKeyBase
	{
		/// <summary>
		/// A null target is rejected, so each forwarding member below can call Target without a
		/// null check.
		/// </summary>
		public WinAPIRegistryKeyNoDisposableWrapper_New(WinAPIRegistryKeyBase target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			this.Target = target;
		}

		/// <summary>
		/// Leaves the target open. Its lifetime stays with whoever created it.
		/// </summary>
		public override void Dispose()
		{
			//empty
		}

		public override int ValueCount
		{
			get
			{
				return this.Target.ValueCount;
			}
		}

		public override int SubKeyCount
		{
			get
			{
				return this.Target.SubKeyCount;
			}
		}

		public override string Name
		{
			get
			{
				return this.Target.Name;
			}
		}

		public override string Path
		{
			get
			{
				return Target.Path;
			}
		}

		/// <summary>
		/// Forwards to the target, unlike the fixed wrapper, which reports its own fixed mask.
		/// </summary>
		public override REGSAM LiteSam
		{
			get
			{
				return Target.LiteSam;
			}
		}

		public override Microsoft.Win32.RegistryHive HiveBase
		{
			get
			{
				return Target.HiveBase;
			}
		}

		public override PlatformInfo TargetPlatformBase
		{
			get
			{
				return Target.TargetPlatformBase;
			}
		}

		public override WinAPIRegistryKeyBase ParentBase
		{
			get
			{
				return Target.ParentBase;
			}
		}

		public override REGSAM DefaultREGSAM
		{
			get
			{
				return Target.DefaultREGSAM;
			}
			set
			{
				Target.DefaultREGSAM = value;
			}
		}

		/// <summary>
		/// Unlike Dispose, Close is forwarded, so calling Close on this wrapper does close the
		/// shared target.
		/// </summary>
		public override void Close()
		{
			Target.Close();
		}

		public override void Flush()
		{
			Target.Flush();
		}

		public override object GetValue(string p)
		{
			return Target.GetValue(p);
		}

		public override string[] GetSubKeyNames()
		{
			return Target.GetSubKeyNames();
		}

		public override string[] GetValueNames()
		{
			return Target.GetValueNames();
		}

		public override void DeleteValue(string name)
		{
			Target.DeleteValue(name);
		}

		public override void DeleteSubKey(string subkey)
		{
			Target.DeleteSubKey(subkey);
		}

		public override RegistrySecurity GetAccessControl()
		{
			return Target.GetAccessControl();
		}

		public override void DeleteSubKeyTree(string subkey)
		{
			Target.DeleteSubKeyTree(subkey);
		}

		public override object GetValue(string p, object def)
		{
			return Target.GetValue(p, def);
		}

		public override void DeleteValue(string name, bool throwOnMissingValue)
		{
			Target.DeleteValue(name, throwOnMissingValue);
		}

		public override void DeleteSubKey(string subkey, bool throwOnMissingSubKey)
		{
			Target.DeleteSubKey(subkey, throwOnMissingSubKey);
		}

		public override RegistrySecurity GetAccessControl(AccessControlSections accessControlSections)
		{
			return Target.GetAccessControl(accessControlSections);
		}

		/// <summary>
		/// Returns the target's new subkey as is, not wrapped, so disposing the returned key
		/// disposes that subkey.
		/// </summary>
		public override WinAPIRegistryKeyBase CreateSubKeyBase(string subkey, bool calculateParent = false)
		{
			return Target.CreateSubKeyBase(subkey, calculateParent);
		}

		public override WinAPIRegistryKeyBase CreateSubKeyBase(string subkey, REGSAM regSam, bool calculateParent = false)
		{
			return Target.CreateSubKeyBase(subkey, regSam, calculateParent);
		}

		public override object GetValue(string name, out RegistryValueKind type, object def = null)
		{
			return Target.GetValue(name, out type, def);
		}

		/// <summary>
		/// Returns the target's subkey as is, not wrapped. Only this wrapper itself has a no-op
		/// Dispose; keys opened through it do not.
		/// </summary>
		public override WinAPIRegistryKeyBase OpenSubKeyBase(string p, bool calculateParent = false)
		{
			return Target.OpenSubKeyBase(p, calculateParent);
		}

		public override WinAPIRegistryKeyBase OpenSubKeyBase(string name, REGSAM sam, bool calculateParent = false)
		{
			return Target.OpenSubKeyBase(name, sam, calculateParent);
		}

		public override byte[] RemotedGetAccessControl(AccessControlSections accessControlSections)
		{
			return Target.RemotedGetAccessControl(accessControlSections);
		}

		public override void RemotedSetAccessControl(byte[] sddlBin)
		{
			Target.RemotedSetAccessControl(sddlBin);
		}

		public override void RemotedSetAccessControl(byte[] sddlBin, SecurityInfo secInfos)
		{
			Target.RemotedSetAccessControl(sddlBin, secInfos);
		}

		public override void SaveKey(string path)
		{
			Target.SaveKey(path);
		}

		public override void SetAccessControl(CommonObjectSecurity registrySecurity)
		{
			Target.SetAccessControl(registrySecurity);
		}

		public override void SetAccessControl(GenericSecurityDescriptor rawSD)
		{
			Target.SetAccessControl(rawSD);
		}

		public override void SetAccessControl(CommonObjectSecurity registrySecurity, SecurityInfo secInfos)
		{
			Target.SetAccessControl(registrySecurity, secInfos);
		}

		public override void SetValue(string name, object value)
		{
			Target.SetValue(name, value);
		}

		public override void SetValue(string name, object value, RegistryValueKind valueKind)
		{
			Target.SetValue(name, value, valueKind);
		}

		public override bool SubKeyExist(string name)
		{
			return Target.SubKeyExist(name);
		}

		/// <summary>
		/// Shows the target's text, so log output does not reveal that a wrapper is in between.
		/// </summary>
		public override string ToString()
		{
			return Target.ToString();
		}

		public override bool ValueExists(string valueName)
		{
			return Target.ValueExists(valueName);
		}

		/// <summary>
		/// Compares using the target, with ext passed through unchanged.
		/// </summary>
		public override bool ValuesEqualsBase(WinAPIRegistryKeyBase ext, params string[] valNames)
		{
			return Target.ValuesEqualsBase(ext, valNames);
		}

		/// <summary>
		/// Set once in the constructor and never null; all forwarding goes through this reference.
		/// </summary>
		private readonly WinAPIRegistryKeyBase Target;
	}
}
