namespace WinAPIRegistry
{
    using System;

    using Microsoft.Win32;

    using Ellavan.Registry;

    /// <summary>
    /// Registry key wrapper that forwards all operations to the target key and disposes the satellite objects together with it.
    /// </summary>
    public class WinAPIRegistryKeySatteliteDisposablesWrapper : WinAPIRegistryKeyBase
    {
        /// <summary>
        /// The wrapper keeps this array by reference, so later changes the caller makes to its
        /// elements change what Dispose releases.
        /// </summary>
        private readonly IDisposable[] satelliteDisposablesVariable;
        private readonly WinAPIRegistryKeyBase targePollenRegKey;

        /// <summary>Initializes a new instance of the <see cref="WinAPIRegistryKeySatteliteDisposablesWrapper"/> class.</summary>
        /// <param name="target">The target.</param>
        /// <param name="satelliteDisposables">The satellite disposables.</param>
        /// <exception cref="ArgumentNullException">
        /// target
        /// or
        /// satelliteDisposables
        /// </exception>
        public WinAPIRegistryKeySatteliteDisposablesWrapper(WinAPIRegistryKeyBase target, IDisposable[] satelliteDisposables)
        {
            // Both arguments are checked here so that Dispose can use them without null checks.
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (satelliteDisposables == null)
            {
                throw new ArgumentNullException("satelliteDisposables");
            }

            // The wrapper does not check whether the target is already disposed or shared with
            // another owner; Dispose releases it unconditionally.
            this.targePollenRegKey = target;
            this.satelliteDisposablesVariable = satelliteDisposables;
        }

        /// <summary>
        /// Disposes the target key and then all satellite disposables.
        /// </summary>
        public override void Dispose ()
        {
            // Holds only the most recent satellite failure; if several satellites throw, earlier
            // exceptions are overwritten and lost.
            Exception disposeExceptionHolder = null;

            // The target is disposed before any satellite, so satellites stay alive while the key
            // may still depend on them.
            try
            {
                // If this throws, the finally block still disposes every satellite, but that
                // exception then propagates and the rethrow below is never reached, so satellite
                // failures are dropped.
                this.targePollenRegKey.Dispose();
            }
            finally
            {
                // Satellites are disposed in array order; an empty array disposes only the target.
                IDisposable[] localVariableArray = this.satelliteDisposablesVariable;
                
                for(int localVariableInt=0; localVariableInt<localVariableArray.Length; localVariableInt++)
                {
                    IDisposable localVariableIdispVariable = localVariableArray[localVariableInt];

                    // Each satellite has its own try so that one failure does not stop the rest
                    // from being disposed. A null element raises NullReferenceException, which is
                    // caught and stored like any other failure.
                    try
                    {
                        localVariableIdispVariable.Dispose();
                    }
                    catch (Exception ex)
                    {
                        disposeExceptionHolder = ex;
                    }
                }
            }

            // This is reached only when the target disposed cleanly. The caller then sees the last
            // satellite failure, after all satellites have been attempted.
            if (disposeExceptionHolder != null)
            {
                // Nothing marks this instance as disposed, so a second call disposes the target
                // and every satellite again.
                throw disposeExceptionHolder;
            }
        }

        /// <summary>
        /// Gets the default SAM.
        /// </summary>
        /// <value>
        /// The default SAM.
        /// </value>
        public override REGSAM DefaultREGSAM
        {
            get { return this.targePollenRegKey.DefaultREGSAM; }
            // The setter changes the target's default access mask, so the new value is seen
            // through every other reference to the target, not only through this wrapper.
            set { this.targePollenRegKey.DefaultREGSAM = value; }
        }

        /// <summary>
        /// Gets the number of values that are associated with the current key.
        /// </summary>
        /// <returns>
        /// The number of name/value pairs that are associated with the key.
        ///   </returns>
        public override int ValueCount
        {
            get { return this.targePollenRegKey.ValueCount; }
        }

        /// <summary>
        /// Gets the number of subkeys contained in the current subkey.
        /// </summary>
        /// <returns>
        /// The number of subkeys contained in the current subkey.
        ///   </returns>
        public override int SubKeyCount
        {
            get { return this.targePollenRegKey.SubKeyCount; }
        }

        /// <summary>
        /// Retrieves the name of the key.
        /// </summary>
        /// <returns>
        /// The name of the key.
        ///   </returns>
        public override string Name
        {
            get { return this.targePollenRegKey.Name; }
        }

        /// <summary>Gets registry path.</summary>
        /// <value>A string value containing the specified key path</value>
        public override string Path
        {
            get
            {
                return this.targePollenRegKey.Path;
            }
        }

        /// <summary>
        /// Gets the access modifiers used when opening this instance.
        /// </summary>
        /// <value>The effective rights.</value>
        public override REGSAM LiteSam
        {
            get { return this.targePollenRegKey.LiteSam; }
        }

        /// <summary>
        /// Gets the registry hive of the key.
        /// </summary>
        /// <value>
        /// The registry hive.
        /// </value>
        public override RegistryHive HiveBase
        {
            get
            {
                return this.targePollenRegKey.HiveBase;
            }
        }

        /// <summary>Gets the target platform base.</summary>
        /// <value>The target platform base.</value>
        public override PlatformInfo TargetPlatformBase
        {
            get { return this.targePollenRegKey.TargetPlatformBase; }
        }

        /// <summary>
        /// Gets the parent base.
        /// </summary>
        /// <value>
        /// The parent base.
        /// </value>
        public override WinAPIRegistryKeyBase ParentBase
        {
                // Returns the target's parent rather than this wrapper, so code that walks up from
                // here leaves the wrapper and its satellites behind.
                get { return this.targePollenRegKey.ParentBase; }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public override void Close()
        {
            // Only the target is closed here; the satellites are released only by Dispose.
            this.targePollenRegKey.Close();
        }

        /// <summary>
        /// Creates a new subkey or opens an existing subkey for write access, using the specified subkey path.
        /// </summary>
        /// <param name="subkey">The name or path of the subkey to create. This string is not case-sensitive.</param>
        /// <param name="calculateParent">if set to <c>true</c> [calculate parent].</param>
        /// <returns>
        /// The newly created subkey, or null if the operation failed.
        /// </returns>
        public override WinAPIRegistryKeyBase CreateSubKeyBase(string subkey, bool calculateParent = false)
        {
            // The returned subkey comes from the target unwrapped, so the satellites are not tied
            // to its lifetime.
            return this.targePollenRegKey.CreateSubKeyBase(subkey, calculateParent);
        }

        /// <summary>
        /// Creates a new subkey or opens an existing subkey for write access, using the specified subkey path.
        /// </summary>
        /// <param name="subkey">The name or path of the subkey to create. This string is not case-sensitive.</param>
        /// <param name="regSam">REGSAM permissions flags</param>
        /// <param name="calculateParent">if set to <c>true</c> [calculate parent].</param>
        /// <returns>
        /// The newly created subkey, or null if the operation failed.
        /// </returns>
        public override WinAPIRegistryKeyBase CreateSubKeyBase(string subkey, REGSAM regSam, bool calculateParent = false)
        {
            // As with the overload above, the result is not wrapped, and its lifetime is
            // independent of the satellites.
            return this.targePollenRegKey.CreateSubKeyBase(subkey, regSam, calculateParent);
        }

        /// <summary>
        /// Deletes the specified subkey.
        /// </summary>
        /// <param name="subkey">The name or path of the subkey to be deleted. This string is not case-sensitive.</param>
        public override void DeleteSubKey(string subkey)
        {
            this.targePollenRegKey.DeleteSubKey(subkey);
        }

        /// <summary>Deletes the specified subkey.</summary>
        /// <param name="subkey">The subkey.</param>
        /// <param name="throwOnMissingSubKey">if set to <c>true</c> [throw on missing sub key].</param>
        public override void DeleteSubKey(string subkey, bool throwOnMissingSubKey)
        {
            this.targePollenRegKey.DeleteSubKey(subkey, throwOnMissingSubKey);
        }

        /// <summary>Deletes the specified subkey and its child keys.</summary>
        /// <param name="subkey">The subkey.</param>
        public override void DeleteSubKeyTree(string subkey)
        {
            this.targePollenRegKey.DeleteSubKeyTree(subkey);
        }

        /// <summary>Removes the specified value from this key.</summary>
        /// <param name="name">The name.</param>
        public override void DeleteValue(string name)
        {
            this.targePollenRegKey.DeleteValue(name);
        }

        /// <summary>Removes the specified value from this key.</summary>
        /// <param name="name">The name.</param>
        /// <param name="throwOnMissingValue">if set to <c>true</c> [throw on missing value].</param>
        public override void DeleteValue(string name, bool throwOnMissingValue)
        {
            this.targePollenRegKey.DeleteValue(name, throwOnMissingValue);
        }

        /// <summary>
        /// Writes all the attributes of the key into the registry.
        /// </summary>
        public override void Flush()
        {
            this.targePollenRegKey.Flush();
        }

        /// <summary>
        /// Retrieves the systemSecurity for the current key.
        /// </summary>
        /// <returns>
        /// A RegistrySecurity object that represents the access control the systemSecurity for the key.
        /// </returns>
        public override System.Security.AccessControl.RegistrySecurity GetAccessControl()
        {
            return this.targePollenRegKey.GetAccessControl();
        }

        /// <summary>
        /// Retrieves the specified systemSecurity information for the current registry key.
        /// </summary>
        /// <param name="accessControlSections">The access control security information to retrieve.</param>
        /// <returns>
        /// A RegistrySecurity object that represents the specified security settings for
        /// the current key.
        /// </returns>
        public override System.Security.AccessControl.RegistrySecurity GetAccessControl(
            System.Security.AccessControl.AccessControlSections accessControlSections)
        {
            return this.targePollenRegKey.GetAccessControl(accessControlSections);
        }

        /// <summary>
        /// Retrieves an array of strings containing all the subkey names.
        /// </summary>
        /// <returns>
        /// An array of strings that contains the names of the subkeys for the current key.
        /// </returns>
        public override string[] GetSubKeyNames()
        {
            return this.targePollenRegKey.GetSubKeyNames();
        }

        /// <summary>
        /// Retrieves the value associated with the specified name. Returns null if the name/value pair does not exist in the registry.
        /// </summary>
        /// <param name="p">The value name.</param>
        /// <returns>
        /// The value associated with <paramref name="p"/>, or null if <paramref name="p"/> is not found.
        /// </returns>
        public override object GetValue(string p)
        {
            return this.targePollenRegKey.GetValue(p);
        }

        /// <summary>
        /// Retrieves the value associated with the specified name. Returns the specified default value if the name/value pair does not exist in the registry.
        /// </summary>
        /// <param name="p">The value name.</param>
        /// <param name="def">The default value.</param>
        /// <returns>
        /// The value associated with <paramref name="p"/>, or <paramref name="def"/> if <paramref name="p"/> is not found.
        /// </returns>
        public override object GetValue(string p, object def)
        {
            return this.targePollenRegKey.GetValue(p, def);
        }

        /// <summary>
        /// Retrieves the value associated with the specified name, with optional default value. Returns the specified default value if the name/value pair does not exist in the registry.
        /// </summary>
        /// <param name="name">The name of the value to retrieve. This string is not case-sensitive.</param>
        /// <param name="type">Type of the property value (may be <see cref="F:Microsoft.Win32.RegistryValueKind.Unknown" />)</param>
        /// <param name="def">A def.</param>
        /// <returns>
        /// The value associated with <paramref name="name"/>, or the default value if <paramref name="name"/> is not found.
        /// </returns>
        public override object GetValue(string name, out Microsoft.Win32.RegistryValueKind type, object def = null)
        {
            return this.targePollenRegKey.GetValue(name, out type, def);
        }

        /// <summary>
        /// Retrieves an array of strings containing all the value names associated with this key.
        /// </summary>
        /// <returns>
        /// An array of strings that contains the value names for the current key.
        /// </returns>
        public override string[] GetValueNames()
        {
            return this.targePollenRegKey.GetValueNames();
        }

        /// <summary>
        /// Retrieves a subkey.
        /// </summary>
        /// <param name="p">The subkey name.</param>
        /// <param name="calculateParent">if set to <c>true</c> [calculate parent].</param>
        /// <returns>
        /// The subkey requested, or null if the operation failed.
        /// </returns>
        public override WinAPIRegistryKeyBase OpenSubKeyBase(string p, bool calculateParent = false)
        {
            // The opened subkey is the target's own object and is not wrapped, so disposing it
            // leaves the satellites alone.
            return this.targePollenRegKey.OpenSubKeyBase(p, calculateParent);
        }

        /// <summary>
        /// Retrieves a subkey with the specified access rights.
        /// </summary>
        /// <param name="name">Name of subkey to open.</param>
        /// <param name="sam">REGSAM permissions flags</param>
        /// <param name="calculateParent">if set to <c>true</c> [calculate parent].</param>
        /// <returns>
        /// The subkey requested, or null if the operation failed.
        /// </returns>
        public override WinAPIRegistryKeyBase OpenSubKeyBase(string name, REGSAM sam, bool calculateParent = false)
        {
            // The access mask goes to the target unchanged; this wrapper adds no default or check
            // of its own.
            return this.targePollenRegKey.OpenSubKeyBase(name, sam, calculateParent);
        }

        /// <summary>
        /// Execute SDDL Based Access Control reading
        /// </summary>
        /// <param name="accessControlSections">The access control sections.</param>
        /// <returns>The security descriptor bytes.</returns>
        public override byte[] RemotedGetAccessControl(System.Security.AccessControl.AccessControlSections accessControlSections)
        {
            return this.targePollenRegKey.RemotedGetAccessControl(accessControlSections);
        }

        /// <summary>
        /// Execute SDDL Based Access Control applying
        /// </summary>
        /// <param name="sddlBin">The SDDL bin.</param>
        public override void RemotedSetAccessControl(byte[] sddlBin)
        {
            this.targePollenRegKey.RemotedSetAccessControl(sddlBin);
        }

        /// <summary>
        /// Execute SDDL Based Access Control applying
        /// </summary>
        /// <param name="sddlBin">The SDDL bin.</param>
        /// <param name="secInfos">The sec infos.</param>
        public override void RemotedSetAccessControl(byte[] sddlBin, Ellavan.Win32Api.Security.SecurityInfo secInfos)
        {
            this.targePollenRegKey.RemotedSetAccessControl(sddlBin, secInfos);
        }

        /// <summary>
        /// Saves the current key and its child keys to the specified <paramref name="path" />.
        /// </summary>
        /// <param name="path">File path</param>
        public override void SaveKey(string path)
        {
            this.targePollenRegKey.SaveKey(path);
        }

        /// <summary>
        /// Applies Access Control security to an existing system registry key.
        /// </summary>
        /// <param name="registrySecurity">The registry security.</param>
        public override void SetAccessControl(System.Security.AccessControl.CommonObjectSecurity registrySecurity)
        {
            this.targePollenRegKey.SetAccessControl(registrySecurity);
        }

        /// <summary>
        /// Sets the systemSecurity values for a registry key.
        /// </summary>
        /// <param name="rawSD">Specifies the systemSecurity descriptor.</param>
        public override void SetAccessControl(System.Security.AccessControl.GenericSecurityDescriptor rawSD)
        {
            this.targePollenRegKey.SetAccessControl(rawSD);
        }

        /// <summary>
        /// Applies Access Control security to an existing system registry key.
        /// </summary>
        /// <param name="registrySecurity">The registry security.</param>
        /// <param name="secInfos">The security information to apply.</param>
        public override void SetAccessControl(
            System.Security.AccessControl.CommonObjectSecurity registrySecurity,
            Ellavan.Win32Api.Security.SecurityInfo secInfos)
        {
            this.targePollenRegKey.SetAccessControl(registrySecurity, secInfos);
        }

        /// <summary>
        /// Sets the specified name value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public override void SetValue(string name, object value)
        {
            this.targePollenRegKey.SetValue(name, value);
        }

        /// <summary>
        /// Sets the specified name value with the specified value kind.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueKind">Kind of the value.</param>
        public override void SetValue(string name, object value, Microsoft.Win32.RegistryValueKind valueKind)
        {
            this.targePollenRegKey.SetValue(name, value, valueKind);
        }

        /// <summary>
        /// Determines whether [is sub key exist] [the specified name].
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        ///   <c>true</c> if [is sub key exist] [the specified name]; otherwise, <c>false</c>.
        /// </returns>
        public override bool SubKeyExist(string name)
        {
            return this.targePollenRegKey.SubKeyExist(name);
        }

        /// <summary>
        /// Retrieves a string representation of this key.
        /// </summary>
        /// <returns>
        /// A string that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Returns the target's text, so the wrapper and its key look the same in logs.
            return this.targePollenRegKey.ToString();
        }

        /// <summary>
        /// Determines whether [value exists] [the specified value name].
        /// </summary>
        /// <param name="valueName">Name of the value.</param>
        /// <returns>
        ///   <c>true</c> if [value exists]  [the specified value name]; otherwise, <c>false</c>.
        /// </returns>
        public override bool ValueExists(string valueName)
        {
            return this.targePollenRegKey.ValueExists(valueName);
        }

        /// <summary>Determines whether [values equals base] [the specified ext].</summary>
        /// <param name="ext">The ext.</param>
        /// <param name="valNames">The value names.</param>
        /// <returns><c>true</c> if [values equals base] [the specified ext]; otherwise, <c>false</c>.</returns>
        public override bool ValuesEqualsBase(
            WinAPIRegistryKeyBase ext,
            params string[] valNames)
        {
            // Compares the target with the given key; the wrapper takes no part in the comparison.
            return this.targePollenRegKey.ValuesEqualsBase(ext, valNames);
        }
    }
}
