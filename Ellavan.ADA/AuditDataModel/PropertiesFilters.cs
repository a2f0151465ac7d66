using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.AuditDataModel
{
    /// <summary>Leaves properties out of a comparison of directory states.</summary>
    public interface IPropertiesFilter
    {
        bool IsFiltered(string objectType, string propertyName);
    }

    /// <summary>A property is left out when any of the filters leaves it out.</summary>
    public class CompositePropertiesFilter : IPropertiesFilter
    {
        private readonly List<IPropertiesFilter> filters;

        public CompositePropertiesFilter(List<IPropertiesFilter> filters)
        {
            this.filters = filters;
        }

        public bool IsFiltered(string objectType, string propertyName)
        {
            return filters.Any(f => f.IsFiltered(objectType, propertyName));
        }
    }

    /// <summary>The properties the directory keeps itself, which a rollback cannot write.</summary>
    public class RollbackWizardFilter : IPropertiesFilter
    {
        private static readonly HashSet<string> systemProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "objectGUID", "objectSid", "whenCreated", "whenChanged", "uSNCreated", "uSNChanged", "distinguishedName",
            "instanceType", "objectCategory", "replPropertyMetaData", "dSCorePropagationData", "name", "memberOf", "isDeleted"
        };

        private readonly string domainName;

        public RollbackWizardFilter(string domainName)
        {
            this.domainName = domainName;
        }

        public bool IsFiltered(string objectType, string propertyName)
        {
            return systemProperties.Contains(propertyName);
        }
    }

    /// <summary>The properties each domain controller changes on its own (logons, password tries).</summary>
    public class DatabaseModifiedPropertiesFilter : IPropertiesFilter
    {
        private static readonly HashSet<string> replicationProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "lastLogon", "lastLogonTimestamp", "lastLogoff", "logonCount", "badPwdCount", "badPasswordTime", "lockoutTime"
        };

        public bool IsFiltered(string objectType, string propertyName)
        {
            return replicationProperties.Contains(propertyName);
        }
    }

    /// <summary>Object kinds a change list is split by.</summary>
    public enum OBJECT_TYPE
    {
        EXCHANGESERVER
    }
}
