using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace FSCRLib.DatabaseManagement
{
    /// <summary>
    /// Lets saved records load under current type names: it maps the assembly name and removes the
    /// listed wrapper-type fragments before it resolves the type.
    /// </summary>
    public class PrivaLioDeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// The 'remove' string list.
        /// </summary>
        private readonly List<string> removeStringList = new List<string>(new[] { "ObjectCloner", "ObjectCloner1" });

        /// <summary>
        ///     The type dictionary.
        /// </summary>
        private readonly Dictionary<string, Type> typeDictionary =
            new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        ///     Returns the real type.
        /// </summary>
        /// <param name="assemblyName">
        ///     The assembly name.
        /// </param>
        /// <param name="typeName">
        ///     The type name.
        /// </param>
        /// <returns>
        ///     The <see cref="Type" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (assemblyName == null)
            {
                throw new ArgumentNullException("assemblyName");
            }

            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            Type resultType;

            string shortAssemblyName = assemblyName;

            // Remove any public key tokens from the assembly name
            int pos = assemblyName.IndexOf(',');
            if (pos != -1)
            {
                shortAssemblyName = assemblyName.Substring(0, pos);
            }

            // Records saved under the old assembly name share cache keys with those saved under
            // FSCRLib.
            if (shortAssemblyName == "EllaVanFileSecurity")
            {
                shortAssemblyName = "FSCRLib";
            }
            string typeLookupKey = string.Format(
                CultureInfo.InvariantCulture, 
                "{0}:{1}", 
                typeName, 
                shortAssemblyName);

            string finalTypeName = typeLookupKey;
            // The key is "type:shortAssembly", compared without regard to case, so each distinct
            // name is resolved only once.
            if (typeDictionary.TryGetValue(typeLookupKey, out resultType))
            {
                return resultType;
            }
            // Only the first fragment found is removed. "ObjectCloner" comes before
            // "ObjectCloner1", so for a name with "ObjectCloner1" the trailing "1" stays.
            foreach (string removeString in this.removeStringList)
            {
                if (typeName.Contains(removeString))
                {
                    finalTypeName = string.Format(
                        CultureInfo.InvariantCulture, 
                        "{0}, EllaVanFileSecurity", 
                        typeName.Replace(removeString, string.Empty));
                    break;
                }
            }

            // Resolve the typename into an actual type handle and cache it.
            resultType = Type.GetType(finalTypeName, true);
            this.typeDictionary[typeLookupKey] = resultType;

            return resultType;
        }
    }
}
