using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SCMLib.Properties;
using SCMLib.TaskInfo.Version3;

namespace SCMLib.EventAnalysis.Rules
{
    /// <summary>
    /// The audit categories and the objects (WMI object name masks, registry paths) each one
    /// covers; read from the embedded audit set.
    /// </summary>
    [Serializable]
    public class AuditSet
    {
        private static XmlSerializer s_xs = new XmlSerializer(typeof(AuditSet));

        public List<Category> Categories = new List<Category>();

        [Serializable]
        public class Category
        {
            public ReportFlags flags;

            [XmlElement(typeof(ObjectRegexMask))]
            [XmlElement(typeof(RegistryPathMask))]
            public List<ObjectMask> masks = new List<ObjectMask>();
        }

        /// <summary>
        /// Each call deserializes afresh, so callers may remove categories from their copy.
        /// </summary>
        public static AuditSet GetAuditSet()
        {
            return XmlHelper.XmlDeserialize<AuditSet>(Resources.auditset.ToString(), s_xs);
        }

        public static AuditSet GetSitAuditSet()
        {
            return XmlHelper.XmlDeserialize<AuditSet>(Resources.SitAuditset.ToString(), s_xs);
        }

        /// <summary>
        /// The recursive registry paths of each category of the audit set.
        /// </summary>
        public static Dictionary<ReportFlags, List<string>> GetRecursiveRegistryPaths()
        {
            var result = new Dictionary<ReportFlags, List<string>>();
            foreach (Category category in GetAuditSet().Categories)
            {
                foreach (ObjectMask mask in category.masks)
                {
                    if (mask is RegistryPathMask registryPathMask && registryPathMask.Recursive)
                    {
                        if (!result.TryGetValue(category.flags, out List<string> paths))
                            result[category.flags] = paths = new List<string>();
                        paths.Add(registryPathMask.KeyPath);
                    }
                }
            }
            return result;
        }
    }

    [Serializable]
    public abstract class ObjectMask
    {
    }

    /// <summary>
    /// Objects whose name matches a pattern and, where listed, whose properties match theirs.
    /// </summary>
    [Serializable]
    public class ObjectRegexMask : ObjectMask
    {
        public string objectName;
        public List<PropertyEntry> propertyList = new List<PropertyEntry>();

        [Serializable]
        public class PropertyEntry
        {
            public string propName;
            public string propValue;
        }
    }

    /// <summary>
    /// A registry key, alone or with every key under it.
    /// </summary>
    [Serializable]
    public class RegistryPathMask : ObjectMask
    {
        public string KeyPath;
        public bool Recursive;
    }
}
