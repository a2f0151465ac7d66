/*
 * Decides whether a reflected property is blocked, using a list of Class.Property entries read
 * once from a CSV file beside the running executable. The static constructor loads the list into a
 * set and turns on caching when more than 15 entries were loaded. IsBlockedProperty then checks
 * the property's reflected type and each base type by simple type name, and stores results per
 * type and name while caching is on. If the file is missing or cannot be parsed, a warning is
 * traced and the set stays empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
namespace PrivaLio
{
	public static class ReflectStoreOptions
	{
		/// <summary>
		/// Value-equality key for the set and the cache: two keys are equal when both items are
		/// equal, and the hash is the sum of both items' hashes.
		/// </summary>
		private sealed class PairKey<T0, T1>
		{
			public readonly T0 FirstItem;

			public readonly T1 SecondItem;

			public PairKey(T0 first, T1 second)
			{
				FirstItem = first;
				SecondItem = second;
			}

			public override bool Equals(object obj)
			{
				if (!(obj is PairKey<T0, T1>))
				{
					return false;
				}
				PairKey<T0, T1> other = obj as PairKey<T0, T1>;
                if (FirstItem.Equals(other.FirstItem))
                {
                    return SecondItem.Equals(other.SecondItem);
                }
                return false;
			}

			public override int GetHashCode()
			{
                return FirstItem.GetHashCode() + SecondItem.GetHashCode();
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static readonly string blockedPropertiesFileName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static readonly HashSet<PairKey<string, string>> blockedProperties;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static readonly Dictionary<PairKey<Type, string>, bool> blockedPropertyCache;

        /// <summary>
        ///     Determines whether it is necessary to optimize reflection property invocations.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static bool optimizationEnabled;

		static ReflectStoreOptions()
		{
			blockedPropertiesFileName = "AccessModuleDB.blocked.properties.csv";
			blockedProperties = new HashSet<PairKey<string, string>>();
			blockedPropertyCache = new Dictionary<PairKey<Type, string>, bool>();
			optimizationEnabled = false;
			try
			{
				// Cuts the executable path after its last backslash and appends the CSV name, so
				// a\b\app.exe becomes a\b\ followed by the file name.
				string text = Process.GetCurrentProcess().MainModule.FileName;
				text = text.Remove(text.LastIndexOf("\\"));
				text = text + "\\" + blockedPropertiesFileName;
                if (File.Exists(text))
				{
					if (!LoadBlockedProperties(text))
					{
						Trace.TraceWarning("\t + Attempt to parse {0} failed", blockedPropertiesFileName);
					}
				}
				else
				{
					Trace.TraceWarning(string.Format("\t + File '{0}' is not found", blockedPropertiesFileName));
				}
			}
			catch (Exception ex)
			{
				Trace.TraceWarning("\t + Unexpected error occured during {0} parsing: " + ex.Message);
			}
			// Caching starts on only for lists of more than 15 entries; IsOptimisationTurnedOn can
			// change this later.
			optimizationEnabled = blockedProperties.Count > 15;
		}

		public static bool IsOptimisationTurnedOn
		{
			get
			{
				return optimizationEnabled;
			}
			set
			{
				optimizationEnabled = value;
			}
		}

		private static bool LoadBlockedProperties(string path)
		{
			if (path == null)
			{
				return false;
			}
            string recordString;
			using (StreamReader streamReader = new StreamReader(path))
			{
				for (recordString = streamReader.ReadLine(); recordString != null; recordString = streamReader.ReadLine())
				{
					if (recordString.Contains("//"))
					{
						int commentIndex = recordString.IndexOf('#');
                        recordString = recordString.Remove(commentIndex);
					}
					// Lines shorter than three characters are skipped. The rest are split at the
					// last dot, so "Control.Text" gives class Control and property Text. Entries
					// with an empty part trigger a warning but are still added.
					if (recordString.Length >= 3)
					{
						int field = recordString.LastIndexOf('.');
						string classField_fault_i = recordString.Remove(field);
						string propertyField_i = recordString.Substring(field + 1);
						if (string.IsNullOrEmpty(classField_fault_i) || string.IsNullOrEmpty(propertyField_i))
						{
							Trace.TraceWarning(string.Format(string.Format("File '{0}' contains invalid properties settings", blockedPropertiesFileName), new object[0]));
						}
						blockedProperties.Add(new PairKey<string, string>(classField_fault_i, propertyField_i));
					}
				}
			}
			return true;
		}

		private static bool IsBlockedInHierarchy(Type reflectedType, string propertyName)
		{
			Type type = reflectedType;
			// Walks up from the reflected type through its base types comparing Type.Name, so only
			// entries whose class part is an unqualified type name can match. System.Object itself
			// is never checked.
			while (type != typeof(object))
			{
				if (blockedProperties.Contains(new PairKey<string, string>(type.Name, propertyName)))
				{
					return true;
				}
				type = type.BaseType;
			}
			return false;
		}

		public static bool IsBlockedProperty(PropertyInfo info)
		{
			StackTrace stackTrace = new StackTrace();
			// Throws StackFullException when the current call stack is deeper than 150 frames,
			// before any lookup is made.
			if (stackTrace.FrameCount > 150)
			{
				throw new StackFullException("Attempt to get TL from StackTrace failed " + "Property name: " + info.Name + "; Type name: " + info.ReflectedType.FullName);
			}
			string name = info.Name;
			Type reflectedType = info.ReflectedType;
			if (!optimizationEnabled)
			{
				return IsBlockedInHierarchy(reflectedType, name);
			}
			// With caching on, the first result for each type and name pair is stored and returned
			// on every later call; entries are only ever added.
			PairKey<Type, string> cacheKey = new PairKey<Type, string>(reflectedType, name);
			if (blockedPropertyCache.ContainsKey(cacheKey))
			{
				return blockedPropertyCache[cacheKey];
			}
			bool value = IsBlockedInHierarchy(reflectedType, name);
			blockedPropertyCache.Add(cacheKey, value);
			return value;
        }
	}
}
