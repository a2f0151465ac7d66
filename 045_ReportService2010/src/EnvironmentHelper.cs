/*
 * Static helpers for process and assembly facts, type enumeration and default values, plus
 * splitting account names and decoding Base64 text, either plain or protected with
 * ProtectedMemory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

internal static class EnvironmentHelper
{
	public static string GetCommandLine()
	{
		return Environment.CommandLine;
	}

	public static Version GetVersion()
	{
		// Reads the version from the entry assembly's file on disk rather than from the loaded
		// assembly.
		return AssemblyName.GetAssemblyName(GetExecutablePath()).Version;
	}

	public static string GetExecutablePath()
	{
		return Assembly.GetEntryAssembly().Location;
	}

	public static string GetExecutableFileName()
	{
		return Path.GetFileName(GetExecutablePath());
	}

	public static string GetExecutableName()
	{
		return Path.GetFileNameWithoutExtension(GetExecutablePath());
	}

	public static IEnumerable<Type> GetTypes()
	{
		return GetTypes(Assembly.GetExecutingAssembly());
	}

	public static IEnumerable<Type> GetTypes(Assembly assembly)
	{
		if (assembly == null)
			throw new ArgumentNullException(StringResolver.GetString(-1851569009));

		foreach (Type type in assembly.GetTypes())
			yield return type;
	}

	public static object CreateDefault(Type type)
	{
		// Value types yield their zero-initialised instance and reference types yield null,
		// matching default(T).
		return type.IsValueType ? Activator.CreateInstance(type) : null;
	}

	public static void SplitQualifiedName(string qualifiedName, out string user, out string domain)
	{
		if (qualifiedName == null)
			throw new ArgumentNullException(StringResolver.GetString(-1851568962));

		// The backslash form is checked first: DOM\ann gives domain DOM and user ann, and a\b@c
		// gives user b@c. The form ann@dom gives user ann and domain dom. With neither separator,
		// the domain is null.
		int index = qualifiedName.IndexOf('\\');
		if (index != -1)
		{
			domain = qualifiedName.Substring(0, index);
			user = qualifiedName.Substring(index + 1);
		}
		else
		{
			index = qualifiedName.IndexOf('@');
			if (index != -1)
			{
				domain = qualifiedName.Substring(index + 1);
				user = qualifiedName.Substring(0, index);
			}
			else
			{
				domain = null;
				user = qualifiedName;
			}
		}
	}

	public static string UnprotectString(string value)
	{
		if (value == null)
			throw new ArgumentNullException(StringResolver.GetString(-1851568971));

		byte[] bytes = Convert.FromBase64String(value);
		// Decryption happens in place and works only in the same logon session that protected the
		// bytes. ProtectedMemory works on 16-byte blocks, so trailing NUL padding is trimmed after
		// UTF-16 decoding.
		ProtectedMemory.Unprotect(bytes, MemoryProtectionScope.SameLogon);
		return Encoding.Unicode.GetString(bytes).TrimEnd('\0');
	}

	public static string DecodeBase64(string value)
	{
		if (value == null)
			throw new ArgumentNullException(StringResolver.GetString(-1851568984));

		return Encoding.Unicode.GetString(Convert.FromBase64String(value));
	}
}
