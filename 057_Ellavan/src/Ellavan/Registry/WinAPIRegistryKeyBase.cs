using System;
using System.Security.AccessControl;
using Microsoft.Win32;
using static Ellavan.Win32Api.Security;

namespace Ellavan.Registry
{
	/// <summary>
	/// A registry key as the registry auditing uses it: the members of Microsoft.Win32.RegistryKey
	/// plus access masks, the hive, the target platform and security descriptor transfer.
	/// </summary>
	public abstract class WinAPIRegistryKeyBase : IDisposable
	{
		public abstract REGSAM LiteSam { get; }
		public abstract REGSAM DefaultREGSAM { get; set; }
		public abstract RegistryHive HiveBase { get; }
		public abstract string Name { get; }
		public abstract string Path { get; }
		public abstract WinAPIRegistryKeyBase ParentBase { get; }
		public abstract int SubKeyCount { get; }
		public abstract int ValueCount { get; }
		public abstract PlatformInfo TargetPlatformBase { get; }

		public abstract void Dispose();
		public abstract void Close();
		public abstract void Flush();

		public abstract bool SubKeyExist(string name);
		public abstract WinAPIRegistryKeyBase OpenSubKeyBase(string p, bool calculateParent = false);
		public abstract WinAPIRegistryKeyBase OpenSubKeyBase(string name, REGSAM sam, bool calculateParent = false);
		public abstract WinAPIRegistryKeyBase CreateSubKeyBase(string subkey, bool calculateParent = false);
		public abstract WinAPIRegistryKeyBase CreateSubKeyBase(string subkey, REGSAM regSam, bool calculateParent = false);
		public abstract void DeleteSubKey(string subkey);
		public abstract void DeleteSubKey(string subkey, bool throwOnMissingSubKey);
		public abstract void DeleteSubKeyTree(string subkey);
		public abstract string[] GetSubKeyNames();

		public abstract bool ValueExists(string valueName);
		public abstract object GetValue(string p);
		public abstract object GetValue(string p, object def);
		public abstract object GetValue(string name, out RegistryValueKind type, object def = null);
		public abstract string[] GetValueNames();
		public abstract void SetValue(string name, object value);
		public abstract void SetValue(string name, object value, RegistryValueKind valueKind);
		public abstract void DeleteValue(string name);
		public abstract void DeleteValue(string name, bool throwOnMissingValue);
		public abstract bool ValuesEqualsBase(WinAPIRegistryKeyBase ext, params string[] valNames);

		public abstract RegistrySecurity GetAccessControl();
		public abstract RegistrySecurity GetAccessControl(AccessControlSections accessControlSections);
		public abstract void SetAccessControl(CommonObjectSecurity registrySecurity);
		public abstract void SetAccessControl(GenericSecurityDescriptor rawSD);
		public abstract void SetAccessControl(CommonObjectSecurity registrySecurity, SecurityInfo secInfos);
		public abstract byte[] RemotedGetAccessControl(AccessControlSections accessControlSections);
		public abstract void RemotedSetAccessControl(byte[] sddlBin);
		public abstract void RemotedSetAccessControl(byte[] sddlBin, SecurityInfo secInfos);
		public abstract void SaveKey(string path);
	}
}
