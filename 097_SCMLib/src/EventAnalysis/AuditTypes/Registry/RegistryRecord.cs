using System;
using System.Collections.Generic;
using SCMLib.EventAnalysis.Rules;

namespace SCMLib.EventAnalysis.AuditTypes.Registry
{
    /// <summary>
    /// A registry key (and optionally a value under it) that a rule's object is linked to, as
    /// templates filled from the object's properties.
    /// </summary>
    [Serializable]
    public class RegistryRecord : ICloneable
    {
        public StringTemplate registryKey;
        public StringTemplate registryValue;

        public object Clone()
        {
            return new RegistryRecord
            {
                registryKey = (StringTemplate)registryKey?.Clone(),
                registryValue = (StringTemplate)registryValue?.Clone()
            };
        }
    }
}
