using System;

namespace Ellavan.ADA.ActiveDirectory
{
    public static class ActiveDirectorySettings
    {
        /// <summary>The audited system of Active Directory tasks in the configuration server.</summary>
        public static readonly Guid ActiveDirectoryAuditedSystemGuid = new Guid("10276E96-6425-43FF-ABD0-43160B6CF5BB");
    }
}
