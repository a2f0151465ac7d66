using System;

namespace Ellavan.ADA.GroupPolicy
{
    public static class GroupPolicySettings
    {
        /// <summary>The audited system of Group Policy tasks in the configuration server.</summary>
        public static readonly Guid GroupPolicyAuditedSystemGuid = new Guid("5e4e0b2c-6f0d-4d8e-9a43-2f4c1b7d9a03");
    }
}
