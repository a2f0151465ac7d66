using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Text;
using Microsoft.Win32;
using Ellavan.RegistryKey;
using static Ellavan.Win32Api.Security;
using Ellavan.Registry;
using Ellavan.Win32Api;

namespace WinAPIRegistry.RegistryKey
{
    /// <summary>
    /// Provides the basic services for managing the Windows registry keys and sub-keys.
    /// </summary>
    public class RegistryKeyTracingWrapper : IRegistryKey, IDisposable
    {
        /// <summary>
        /// Close the key.
        /// </summary>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        /// <remarks>
        /// Closes a handle to the specified registry key.
        /// </remarks>
        public int Close()
        {
            // The method group converts to Operation<int> and selects the int overload of
            // TraceOperation, so Close's return code is both traced and returned.
            return TraceOperation(Target.Close, nameof(Close));
        }

        /// <summary>
        /// Writes all the attributes of the specified registry key into the registry.
        /// </summary>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        /// <remarks>
        /// The function writes all the attributes of the specified open registry key
        /// into the registry.
        /// </remarks>
        public int Flush()
        {
            return TraceOperation(Target.Flush, nameof(Flush));
        }

        /// <summary>
        /// Releases all resources used by this <see cref="RegistryKeyTracingWrapper" />.
        /// </summary>
        /// <remarks>
        /// Calling <code>Dispose</code> allows the resources used by this <see cref="RegistryKeyTracingWrapper" /> to be
        /// reallocated for other purposes.
        /// </remarks>
        public void Dispose()
        {
            // The lambda body is a block with no return value. This makes it bind to the
            // VoidOperation overload, so Dispose is traced only as success or exception.
            TraceOperation(
                () => { Target.Dispose(); }, nameof(Dispose));
        }

        /// <summary>
        /// Saves the specified registry key and all of its subkeys and values to a new file,
        /// in standard format.
        /// </summary>
        /// <param name="filePath">The path of the file to save.</param>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        /// <remarks>
        /// Subsequent changes to the key or its subkeys are not included in the saved file.
        /// Under Windows, this method cannot save volatile key. 
        /// </remarks>
        public int Save(string filePath)
        {
            // Arguments are captured by the lambda so the shared TraceOperation can run the call
            // without knowing its signature. The same pattern is used for every forwarded method
            // below.
            return TraceOperation(() => Target.Save(filePath), nameof(Save));
        }

        /// <summary>
        /// Deletes the specified registry key's value.
        /// </summary>
        /// <param name="keyValueName">The name of the key's value to be deleted.</param>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        /// <remarks>
        /// Removes a named value from the specified registry key.
        /// If keyValueName is NULL or an empty string, "", the value set by the <see cref="SetValue" /> 
        /// method is removed.
        /// Key value names are not case-sensitive.
        /// </remarks>
        public int DeleteValue(string keyValueName)
        {
            return TraceOperation(() => Target.DeleteValue(keyValueName), nameof(DeleteValue));
        }

        /// <summary>
        /// Deletes a sub-key.
        /// </summary>
        /// <param name="subkeyName">The name of the subkey to be deleted.</param>
        /// <param name="desiredAccess"><see cref="REGSAM" /></param>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        /// <remarks>
        ///   <para>
        /// An application cannot delete a key that has subkeys.
        ///   </para>
        ///   <para>
        /// On WOW64, 32-bit applications view the registry through the 32-bit view,
        /// and 64-bit applications view the registry through the 64-bit view.
        /// However, there are some exceptions. 
        ///   </para>
        ///   <para>
        /// The following listing is an example of what gets deleted.
        /// Suppose you have a key called 1stLevel with three subkeys named 2ndLevelA, 
        /// 2ndLevelB, and 2ndLevelC. If you call the function with the subkeyName value set to  
        /// "1stLevel\2ndLevelB", the method deletes only the 2ndLevelB subkey.
        /// Similarly, if you call the function with the subkeyName value set to "1stLevel", 
        /// the method fails, because 1stLevel has three subkeys.
        ///   </para>
        /// </remarks>
        public int DeleteSubkey(string subkeyName, REGSAM desiredAccess)
        {
            return TraceOperation(() => Target.DeleteSubkey(subkeyName, desiredAccess), nameof(DeleteSubkey));
        }

        /// <summary>
        /// Sets the SecurityDescriptor of the of the specified key.
        /// </summary>
        /// <param name="securityInfo"></param>
        /// <param name="securityDescriptor">A pointer to the security descriptor
        /// that is to be assigned to the specified key.</param>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        /// <remarks>
        /// The security descriptor must be in self-relative format.
        /// The key must have been opened with 
        /// <see cref="REGSAM.KEY_WRITE" /> access
        /// to perform this operation.
        /// </remarks>
        public int SetSecurity(SecurityInfo securityInfo, byte[] securityDescriptor)
        {
            return TraceOperation(() => Target.SetSecurity(securityInfo, securityDescriptor), nameof(SetSecurity));
        }

        /// <summary>
        /// Sets the data for the specified value in the specified registry key. 
        /// </summary>
        /// <param name="keyValueName">The name of the key value to be set.
        /// <code>key_value_name</code> can be null.</param>
        /// <param name="keyValueDataType">The type of the information to be sotred.</param>
        /// <param name="keyValueData">A pointer to the data to be stored.</param>
        /// <param name="keyValueDataSize">The size of the information pointed to by keyValueData</param>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        /// <remarks>
        /// The key must have been opened with <see cref="REGSAM.KEY_SET_VALUE" /> access.
        /// Viewing or modifying values with different registry views on 64-bit Windows operating systems,
        /// including WOW view controls with WOW64-specific registry redirection for 32-bit applications,
        /// is described in the <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms724285(v=vs.85).aspx">Registry Keys Affected by WOW64</see> documentation.
        ///  Storing registry values through <see cref="SetValue" /> does not automatically flush changes to disk.
        /// Call the <see cref="Flush" /> method to write the data to disk immediately.
        /// </remarks>
        public int SetValue(string keyValueName, RegistryValueKind keyValueDataType,
                            IntPtr keyValueData, int keyValueDataSize)
        {
            return TraceOperation(
                () => Target.SetValue(keyValueName, keyValueDataType, keyValueData, keyValueDataSize), nameof(SetValue));
        }

        /// <summary>
        /// Sets the security of an open registry key.
        /// </summary>
        /// <param name="objectType"><see cref="SE_OBJECT_TYPE" /></param>
        /// <param name="securityInformation"><see cref="SecurityInfo" /></param>
        /// <param name="owner">Owner</param>
        /// <param name="group">Group</param>
        /// <param name="dacl">DACL</param>
        /// <param name="sacl">SACL</param>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        /// <remarks>
        /// To write to a registry key, the key must have been opened with 
        /// KEY_WRITE <see cref="REGSAM.KEY_WRITE" /> access for
        /// System Access Control List (SACL) information.
        /// </remarks>
        public int SetSecurityInfo(SE_OBJECT_TYPE objectType, SecurityInfo securityInformation, byte[] owner,
                                   byte[] group, IntPtr dacl, IntPtr sacl)
        {
            return TraceOperation(() => Target.SetSecurityInfo(
                objectType,
                securityInformation,
                owner, group,
                dacl, sacl), nameof(SetSecurityInfo));
        }

        /// <summary>
        /// Opens the specified registry key.
        /// </summary>
        /// <param name="subkeyName">The name of the registry key to be opened.</param>
        /// <param name="desiredAccess">Specifies an access mask that describes
        /// the desired security access for the key. <see cref="REGSAM" /></param>
        /// <param name="subkey">The output subkey.</param>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        /// <remarks>
        /// 	<para>
        /// If the key name includes characters outside of the normal string sequence, use the 
        /// <see cref="Win32Consts.WIN_API_PREFIX" /> prefix to support extended characters.
        /// If the prefix is used in the <code>key_name</code> parameter, the prefixed path cannot contain 
        /// forward slash characters ("/"); use backslashes ("\").
        ///   </para>
        /// </remarks>
        public int OpenSubkey(string subkeyName, REGSAM desiredAccess, out IRegistryKey subkey)
        {
            // This extra entry records the requested name, which the TraceOperation messages do
            // not include.
            Trace.TraceInformation($"Opening subkey '{subkeyName}'.");

            // An out parameter cannot be used inside a lambda, so the subkey is received into this
            // local and copied out afterwards.
            IRegistryKey output = null;
            
            // The open call is timed and traced like every other operation. Its code is returned
            // as is, even when it is nonzero.
            int result = TraceOperation(() => Target.OpenSubkey(subkeyName, desiredAccess, out output), nameof(OpenSubkey));

            // A returned subkey is wrapped in a new tracing wrapper so operations on it are traced
            // too. When the wrapped key gives back null, the caller also gets null rather than a
            // wrapper, because the constructor rejects null.
            subkey = output != null ? new RegistryKeyTracingWrapper(output) : null;
            
            return result;
        }

        /// <summary>
        /// Enumerates the subkeys of an open registry key.
        /// </summary>
        /// <param name="subkeyIndex">The index of the subkey to be retrieved. </param>
        /// <param name="subkeyName">A pointer to a string buffer that receives the name of the subkey.</param>
        /// <param name="subkeyNameSize">A pointer to a variable that specifies the size indicating the size of the buffer pointed to by
        /// <code>subkey_name_size</code>, in characters.</param>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        /// <remarks>
        ///   <para>
        /// The function retrieves information about one subkey of the specified open key. 
        /// For each call of <see cref="EnumSubkey" />, the method enumerates one subkey. 
        /// An application should call <see cref="EnumSubkey" /> repeatedly to enumerate 
        /// all the subkeys of a key.
        ///   </para>
        ///   <para>
        /// You must call <see cref="EnumSubkey" /> repeatedly for the same key
        /// until all keys are retrieved. The index is incremented for each subkey.
        ///   </para>
        ///   <para>
        /// You cannot predict the order in which subkey indices will be given.
        ///   </para>
        /// </remarks>
        public int EnumSubkey(int subkeyIndex, StringBuilder subkeyName, out int subkeyNameSize)
        {
            // A local is needed because the out parameter subkeyNameSize cannot be captured by the
            // lambda. Its value is copied to the caller once the call returns.
            int size = 0;

            int result = TraceOperation(() => Target.EnumSubkey(subkeyIndex, subkeyName, out size), nameof(EnumSubkey));

            // This is reached only if TraceOperation did not rethrow. On an exception the out
            // parameter is never assigned, because the exception leaves the method first.
            subkeyNameSize = size;

            return result;
        }

        /// <summary>
        /// Enumerates the values of the current registry key.
        /// </summary>
        /// <param name="keyValueIndex">The index of the key value to be retrieved.</param>
        /// <param name="keyValueName">A pointer to a buffer that receives the name of the value,
        /// including the terminating null character.</param>
        /// <param name="keyValueNameSize">A pointer to a variable that specifies the size, in characters,
        /// indicating the size of the buffer pointed to by the <code>key_value_name</code> parameter.</param>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        /// <remarks>
        ///   <para>
        /// The method retrieves information about the key value at the specified index.
        /// For each call of the <see cref="EnumValue" /> method, an application can enumerate
        /// one key value. It should call the method repeatedly until all the key values are
        /// retrieved.
        ///   </para>
        ///   <para>
        /// You must call <see cref="EnumValue" /> repeatedly for the same key until all
        /// key values are retrieved. The index is incremented for each value.
        ///   </para>
        ///   <para>
        /// You cannot predict the order in which value indices will be given.
        ///   </para>
        /// </remarks>
        public int EnumValue(int keyValueIndex, StringBuilder keyValueName, out int keyValueNameSize)
        {
            // Same reason as in EnumSubkey: out parameters cannot be captured by a lambda, so a
            // local receives the size.
            int size = 0;
            
            int result = TraceOperation(() => Target.EnumValue(keyValueIndex, keyValueName, out size), nameof(EnumValue));

            keyValueNameSize = size;

            return result;
        }

        /// <summary>
        /// Gets the SecurityDescriptor of the specified key.
        /// </summary>
        /// <param name="securityInfo"></param>
        /// <param name="securityDescriptor">A pointer to a buffer to receive a copy of the security descriptor
        /// of the specified key.
        /// If this parameter is null and no error occurs, <code>securityDescriptorSize</code>
        /// receives the size, in bytes, of the security descriptor.</param>
        /// <param name="securityDescriptorSize">Size of <code>securityDescriptor</code>.</param>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        public int GetSecurity(SecurityInfos securityInfo, byte[] securityDescriptor,
                               out int securityDescriptorSize)
        {
            // The size is received through a local because the out parameter cannot be captured.
            // When securityDescriptor is null, this is where the required size comes back.
            int size = 0;
            
            int result = TraceOperation(() => Target.GetSecurity(securityInfo, securityDescriptor, out size), nameof(GetSecurity));

            securityDescriptorSize = size;

            return result;
        }

        /// <summary>
        /// Returns the type and it's corresponding data for the specified 
        /// registry value.
        /// </summary>
        /// <param name="keyValueName">The name of the key to be queried.</param>
        /// <param name="keyValueDataType">A pointer to a variable that receives one of the <see cref="RegistryValueKind" /> 
        /// code that specifies the type of the key's value.</param>
        /// <param name="keyValueData">A pointer to a buffer that receives the key's value.
        /// If this parameter is null, and no error occurs, the <code>key_value_data_size</code>
        /// parameter receives the amount, in bytes, of data required to hold the key's value.</param>
        /// <param name="keyValueDataSize">A pointer to a variable that specifies the size of the buffer pointed to by
        /// <code>key_value_data</code> parameter, in bytes.</param>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        /// <remarks>
        /// Retrieves the type and data for the specified value name associated with an open
        /// registry key.
        /// </remarks>
        public int GetValue(string keyValueName, out RegistryValueKind keyValueDataType,
                            byte[] keyValueData, out int keyValueDataSize)
        {
            // Both out values go through locals because a lambda cannot capture out parameters.
            var size = 0;
            // Unknown is only a placeholder needed for definite assignment. The wrapped call's out
            // argument overwrites it.
            var dataType = RegistryValueKind.Unknown;
            
            int result = TraceOperation(() => Target.GetValue(keyValueName,out dataType, keyValueData, out size), nameof(GetValue));

            // The locals are copied to the out parameters only after a normal return. On an
            // exception neither out parameter is assigned.
            keyValueDataType = dataType;
            keyValueDataSize = size;

            return result;
        }

        /// <summary>
        /// Creates a subkey or opens the existing one in the specified open registry key.
        /// </summary>
        /// <param name="subkeyName">The name of the key to be created or opened.</param>
        /// <param name="subkeyClass">The class (object type) of this key.</param>
        /// <param name="options"><see cref="CreateKeyOptions" /></param>
        /// <param name="desiredAccess">A mask that specifies the access rights
        /// for the key. <see cref="REGSAM" /></param>
        /// <param name="subkeySecurityDescriptor"><see cref="SecurityAttributes" /></param>
        /// <param name="subkeyDisposition">The result of creating or opening the sub-key.</param>
        /// <param name="newKey">New registry key handle.</param>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        /// <remarks>
        ///   <para>
        /// Creates the specified subkey. If a subkey with the specified name already exists, 
        /// the <code>create_key</code> function opens it.
        ///   </para>
        ///   <para>
        /// Subkeys created in the permanent registry with this function are permanent. Subkeys
        /// created in the registry as part of a hive that is loaded with the 
        /// <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms724883(v=vs.85).aspx">RegLoadKey</see>
        /// function or remotely with the <code>RegConnectRegistry</code> function are volatile.
        /// Subkeys created in the in-memory registry with this function are volatile, and are not
        /// preserved when Windows is restarted.
        ///   </para>
        ///   <para>
        /// If the key name includes characters outside of the normal string sequence, use the
        /// <see cref="Win32Consts.WIN_API_PREFIX" /> prefix to support extended characters.
        /// If the prefix is used in the <code>subkeyName</code> parameter, the prefixed path cannot
        /// contain forward slash characters ("/"); use backslashes ("\").
        ///   </para>
        /// </remarks>
        public int CreateSubkey(string subkeyName, string subkeyClass, CreateKeyOptions options,
                                 REGSAM desiredAccess, SecurityAttributes subkeySecurityDescriptor,
                                 out RegResult subkeyDisposition, out IRegistryKey newKey)
        {
            // Locals receive both out values, since the lambda cannot capture the out parameters
            // of this method.
            IRegistryKey key = null;
            // The default value only satisfies definite assignment and is replaced by the wrapped
            // call.
            RegResult keyDisposition = default(RegResult);

            int result = TraceOperation(() => Target.CreateSubkey(subkeyName, subkeyClass, options,
                                                   desiredAccess,
                                                   subkeySecurityDescriptor, out keyDisposition,
                                                   out key), nameof(CreateSubkey));

            // As in OpenSubkey, a created or opened subkey is wrapped so its own operations are
            // traced, and a null key stays null.
            newKey = key != null ? new RegistryKeyTracingWrapper(key) : null;

            // The disposition is copied as returned, whether the key was created or an existing
            // one was opened.
            subkeyDisposition = keyDisposition;
            
            return result;
        }

        /// <summary>
        /// Retrieves information about the specified registry key.
        /// </summary>
        /// <param name="keyClass">Class type of the key</param>
        /// <param name="keyClassSize">The size of <code>keyClass</code>.</param>
        /// <param name="subkeysCount">The number of subkeys that the key containes.</param>
        /// <param name="subkeyNameMaxSize">The length of the key's sub-key with the longest name,</param>
        /// <param name="subkeyClassNameMaxSize">The length of the key's subkey with the longest 
        /// class string.</param>
        /// <param name="keyValuesCount">The number of values that are associated with the key.</param>
        /// <param name="keyValueNameMaxSize">The length of the key's longest value name.</param>
        /// <param name="keyValueMaxSize">The length of the key's longest value data component.</param>
        /// <param name="keySecurityDescriptorSize">The size of the key's security descriptor.</param>
        /// <param name="lastWriteTime">The last time the key or any of its values has changed.</param>
        /// <returns>
        ///   <para>
        /// If the operation succeeds, the return value is <see cref="Win32Consts.ERROR_SUCCESS" />.
        ///   </para>
        ///   <para>
        /// If the operation fails, the return value is a nonzero error code.
        ///   </para>
        /// </returns>
        public int QueryInfoKey(StringBuilder keyClass, out int keyClassSize, out int subkeysCount,
                                out int subkeyNameMaxSize, out int subkeyClassNameMaxSize, out int keyValuesCount, 
                                out int keyValueNameMaxSize, out int keyValueMaxSize, out int keySecurityDescriptorSize,
                                out Win32Unicode.FILETIME lastWriteTime)
        {
            // Each out value of QueryInfoKey has its own local because out parameters cannot be
            // used inside the lambda. The locals are copied to the caller in the same order after
            // the call.
            int keyClassSizeInternally = 0;
            int subkeysCountInternally = 0;
            int subkeyNameMaxSizeInternally = 0;
            int subkeyClassNameMaxInteranally = 0;
            int keyValuesCountInternally = 0;
            int keyValueNameMaxSizeInternally = 0;
            int keyValueMaxSizeInternally = 0;
            int keySecurityDescriptorSizeInternally = 0;
            // Default value for definite assignment only. The wrapped call overwrites it.
            Win32Unicode.FILETIME lastWriteTimeInternally = default(Win32Unicode.FILETIME);
            
            int result = TraceOperation(() => Target.QueryInfoKey(keyClass, out keyClassSizeInternally,
                                                   out subkeysCountInternally,
                                                   out subkeyNameMaxSizeInternally,
                                                   out subkeyClassNameMaxInteranally,
                                                   out keyValuesCountInternally,
                                                   out keyValueNameMaxSizeInternally, 
                                                   out keyValueMaxSizeInternally,
                                                   out keySecurityDescriptorSizeInternally, 
                                                   out lastWriteTimeInternally), nameof(QueryInfoKey));

            // These assignments run only when TraceOperation returns normally, including when it
            // returns a nonzero code.
            keyClassSize = keyClassSizeInternally;
            subkeysCount = subkeysCountInternally;
            subkeyNameMaxSize = subkeyNameMaxSizeInternally;
            subkeyClassNameMaxSize = subkeyClassNameMaxInteranally;
            keyValuesCount = keyValuesCountInternally;
            keyValueNameMaxSize = keyValueNameMaxSizeInternally;
            keyValueMaxSize = keyValueMaxSizeInternally;
            keySecurityDescriptorSize = keySecurityDescriptorSizeInternally;
            lastWriteTime = lastWriteTimeInternally;

            return result;
        }

        /// <summary>
        /// Checks if key is invalid. Key is invalid if the managed handle is closed or invalid (i.e null).
        /// </summary>
        /// <value><c>true</c> if this instance is invalid; otherwise, <c>false</c>.</value>
        public bool IsInvalid
        {
            get
            {
                // This read is forwarded without tracing, unlike the methods above.
                return Target.IsInvalid;
            }
        }

        /// <summary>
        ///   <para>
        /// Initializes a new instance of the <see cref="RegistryKeyTracingWrapper" /> class that is bound
        /// to the supplied value.
        ///   </para>
        /// </summary>
        /// <param name="target">A wrapped registry key.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="target">target</paramref> is null.</exception>
        public RegistryKeyTracingWrapper(IRegistryKey target)
        {
            // Rejecting null here is what guarantees Target is set for every forwarded call and
            // for the type name in trace messages.
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            this.Target = target;
        }

        /// <summary>
        /// Set only by the constructor and never null afterwards, so every forwarded call and every
        /// trace message that reads Target.GetType() can rely on it.
        /// </summary>
        private readonly IRegistryKey Target;

		#region Tracing

		/// <summary>
		/// Runs an operation that returns a Win32 code and traces its name, its elapsed time and
		/// its outcome. A zero code is traced as information and any other code as an error. The
		/// code is returned unchanged, and an exception is traced and then rethrown.
		/// </summary>
		private int TraceOperation(Operation<int> operation, string operationName)
		{
            // Stays at ERROR_SUCCESS unless the operation reports another code. Because of this,
            // the value returned always equals the operation's own code.
            int result = default(int);

            Stopwatch stopWatch = new Stopwatch();
            
			try
			{
                // Starting the stopwatch inside the outer try means an exception thrown here is
                // still traced by the catch below.
                stopWatch.Start();
                
                try
                {
                    // Any exception thrown by the wrapped key leaves this block and reaches the
                    // catch below. In that case result is never assigned and no code is returned.
                    int operationCode = operation();

                    if (operationCode != Win32Consts.ERROR_SUCCESS)
                    {
                        result = operationCode;
                    }
                }
                finally
                {
                    // The stopwatch is stopped in finally so the elapsed time covers only the
                    // wrapped call. Building and writing the trace message is not counted, whether
                    // the call returned or threw.
                    stopWatch.Stop();
                }

                // A nonzero code is a normal return value here, not an exception. It is traced as
                // an error and then handed back to the caller unchanged.
                if (result == Win32Consts.ERROR_SUCCESS)
                {
                    // The full type name of the wrapped key is logged rather than this wrapper's
                    // name. This tells apart traces from different IRegistryKey implementations.
                    string succeededMessage = string.Format("Operation {0} of object {1} finished successfully in {2} ms.", operationName, this.Target.GetType().FullName, stopWatch.ElapsedMilliseconds);

                    Trace.TraceInformation(succeededMessage);
                }
                else
                {
                    Trace.TraceError(string.Format("Operation {0} of object {1} failed in {2} ms with code {3}.", operationName, this.Target.GetType().FullName, stopWatch.ElapsedMilliseconds, result));
                }

            }
			catch (Exception e)
			{
                // This Stop is needed when the exception came from outside the inner try, for
                // example from Start or from the trace write. Stopping an already stopped
                // Stopwatch has no effect, so the finally block above and this line do not
                // conflict.
                stopWatch.Stop();
                
                // The exception is written on a new line after the message because its text
                // usually spans several lines.
                Trace.TraceError(string.Format("Operation {0} of object {1} failed in {2} ms with exception {3}{4}.", operationName, this.Target.GetType().FullName, stopWatch.ElapsedMilliseconds, Environment.NewLine, e));
                
                // A bare throw keeps the original stack trace. The caller therefore sees the same
                // exception the wrapped key raised, and the trace entry is only a side record. An
                // exception raised while writing the success or error trace inside the try is also
                // caught here, reported and rethrown.
                throw;
			}

            return result;
		}
        
		/// <summary>
		/// This delegate has no parameters, so each caller wraps its arguments in a lambda or
		/// passes a method group such as Target.Close.
		/// </summary>
		private delegate T Operation<T>();

		private delegate void VoidOperation();
        
		/// <summary>
		/// This overload is for operations with no return code, such as Dispose. Only two outcomes
		/// are traced: success, or an exception that is then rethrown.
		/// </summary>
		private void TraceOperation(VoidOperation operation, string operationName)
		{
		    // The exception is only held for the trace message below and is never returned.
		    Exception exception = default(Exception);

            Stopwatch stopwatch = new Stopwatch();

			try
			{
                stopwatch.Start();

                try
                {
                    operation();
                }
                finally
                {
                    // Stopped in finally, as in the int overload, so the elapsed time excludes the
                    // trace write.
                    stopwatch.Stop();
                }

				string succeededMessage = string.Format("Operation {0} of object {1} finished successfully in {2} ms.", operationName, this.Target.GetType().FullName, stopwatch.ElapsedMilliseconds);
                
				Trace.TraceInformation(succeededMessage);
			}
			catch (Exception e)
			{
                exception = e;

                // Stopping again is harmless. It covers exceptions raised outside the inner try.
                stopwatch.Stop();
                
                Trace.TraceError(string.Format("Operation {0} of object {1} failed in {2} ms with exception {3}{4}.", operationName, this.Target.GetType().FullName, stopwatch.ElapsedMilliseconds, Environment.NewLine, exception));
                
				// A bare throw preserves the original stack trace for the caller.
				throw;
			}
		}

        #endregion
    }
}
