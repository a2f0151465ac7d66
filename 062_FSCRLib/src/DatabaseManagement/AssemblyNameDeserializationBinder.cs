/*
 * Maps type references read during deserialization to types that can be loaded, sending one
 * assembly name to another. BindToType keeps only the short assembly name, swaps it when it equals
 * oldName and rewrites oldName inside the type name. It then resolves the result and caches it for
 * this instance.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace FSCRLib.DatabaseManagement
{
    /// <summary>
    /// Represent a AssemblyNameDeserializationBinder
    /// </summary>
    public class AssemblyNameDeserializationBinder : SerializationBinder
    {
        string oldName;
        string newName;

        /// <summary>
        /// Keyed by the type name plus the short source assembly name, ignoring case, so repeated
        /// lookups skip resolution.
        /// </summary>
        readonly Dictionary<string, Type> cachedTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Constructor
        /// </summary>
        public AssemblyNameDeserializationBinder(string oldName, string newName)
        {
            this.oldName = oldName;
            this.newName = newName;
        }

        /// <summary>
        /// Binds an assembly name and a type name to a type.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (assemblyName == null)
            {
                throw new ArgumentNullException(ApplicationText.dt);
            }

            if (typeName == null)
            {
                throw new ArgumentNullException(ApplicationText.dn);
            }

            Type type;

            //If assemblyName is a strong name, keep only the part before the first comma.
            string shortAssemblyName = assemblyName;
            int commaIndex = assemblyName.IndexOf(',');

            if (commaIndex != -1)
            {
                shortAssemblyName = assemblyName.Substring(0, commaIndex);
            }

            string cacheKey = Funcs.Formatter(ApplicationText.cw, typeName, shortAssemblyName);

            string targetAssemblyName = shortAssemblyName;
            // This comparison is exact and case-sensitive, and any other assembly name passes
            // through unchanged.
            if (shortAssemblyName == oldName)
            {
                targetAssemblyName = newName;
            }

            string targetTypeName =
                Funcs.Formatter(ApplicationText.cw, typeName.Replace(ApplicationText.cz + oldName, ApplicationText.cz + newName), targetAssemblyName);

            if (cachedTypes.TryGetValue(cacheKey, out type))
            {
                return type;
            }

            // Passing true makes an unresolvable name throw instead of returning null, so a failed
            // lookup is never cached.
            type = Type.GetType(targetTypeName, true);

            cachedTypes[cacheKey] = type;
            
            return type;
        }
    }
}
